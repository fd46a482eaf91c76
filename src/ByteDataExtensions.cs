using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Dravinor
{
    public static class ByteDataExtensions
    { 
        /// <summary>
        /// Opens a file and calculates the SHA256 checksum
        /// </summary>
        /// <param name="file">Full path to the file</param>
        /// <returns>SHA256 checksum string</returns>
        public static string SHA256Checksum(this string file)
        {
            // Missing paths give an empty string instead of throwing.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return string.Empty;

            using (var fileStream = File.OpenRead(file))
            {
                return fileStream.SHA256Checksum();
            }
        }

        /// <summary>
        /// Calculates the SHA256 checksum from a file stream
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <returns>SHA256 checksum string</returns>
        public static string SHA256Checksum(this Stream stream)
        {
            if (stream == null)
                return string.Empty;

            // The buffered stream is not disposed, because disposing it would also dispose the
            // caller's stream.
            var bufferedStream = new BufferedStream(stream, 32768); //1024 * 32
            using (var algo = SHA256.Create())
            {
                return System.BitConverter.ToString(algo.ComputeHash(bufferedStream)).Replace("-", "");
            }
        }
        
        /// <summary>
        /// Calculates the SHA256 checksum on a byte array
        /// </summary>
        /// <param name="byteArray">Byte Array to cehck</param>
        /// <returns>SHA256 checksum</returns>
        public static string SHA256Checksum(this byte[] byteArray)
        {
            // An empty array gives an empty string, not the hash of no bytes.
            if(byteArray == null || byteArray.Length == 0)
                return string.Empty;
            
            using (var algo = SHA256.Create())
            {
                return System.BitConverter.ToString(algo.ComputeHash(byteArray)).Replace("-", "");
            }
        }
        
        /// <summary>
        /// Converts a byte array to a texture2D
        /// </summary>
        /// <param name="byteArray">Byte Array to convert</param>
        /// <returns>texture2D, if converted. If not returns null</returns>
        public static Texture2D ToTexture2D(this byte[] byteArray)
        {
            // LoadImage resizes the 1x1 texture to the image size; if it fails, the texture is
            // discarded without being destroyed.
            Texture2D tex = new Texture2D(1, 1);
            return (tex.LoadImage(byteArray)) ? tex : null;
        }
    }
}
