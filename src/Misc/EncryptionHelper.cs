/*
 * Encrypts text with AES using a key and IV both derived from a code word, and returns Base64;
 * Decrypt reverses each step. Both methods must use the same text encoding (UTF-16 through
 * Encoding.Unicode), the same salt, and the same order of drawing key bytes then IV bytes, or
 * decryption fails or returns wrong text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Misc {
    public static class EncryptionHelper {
        public static string Encrypt(string clearText, string codeWord) {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);

            using (Aes aes = Aes.Create()) {
                // We use the Rfc2898DeriveBytes to derive a key and IV from the password
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(codeWord, new byte[] {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00  // SALT_PLACEHOLDER
                });
                aes.Key = pdb.GetBytes(32);
                // The IV is the next 16 bytes of the same derivation stream after the 32-byte key,
                // so swapping these two lines changes both values.
                aes.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream()) {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing writes the final padded block into ms; reading ms before this
                        // would lose that block.
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }
            
            return clearText;
        }

        public static string Decrypt(string cipherText, string codeWord) {
            // Small hack to fix missing '+' symbol in deserialized byte arrays
            cipherText = cipherText.Replace(" ", "+");
            // Throws FormatException if the text is still not valid Base64 after the replacement.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create()) {
                // We use the Rfc2898DeriveBytes to derive a key and IV from the password
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(codeWord, new byte[] {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00  // SALT_PLACEHOLDER
                });
                aes.Key = pdb.GetBytes(32);
                aes.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream()) {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write)) {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
                return cipherText;
            }
        }
    }
}
