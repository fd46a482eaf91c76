/*
 * Wraps the System.IO file calls so every path passes through ToLongPath first. Writing, copying
 * and moving go through PrepareFileForWriting, which refuses directories, deletes an existing
 * target only when overwrite is set, and creates the parent directory. Refusals there are logged
 * and returned as false. Reads return null or an empty array for missing files, while the stream
 * helpers hand an open stream to the caller.
 */
using System;
using System.IO;
using System.Text;

// ReSharper disable once CheckNamespace
namespace Dravinor.IO
{
    public static class File
    {
        /// <summary>
        /// Returns false, after logging a warning, when the path is a directory or an existing file
        /// with overwrite false.
        /// </summary>
        public static bool PrepareFileForWriting(string filePath, bool overwrite)
        {
            if (Directory.Exists(filePath))
            {
                Logger.LogWarning($"Cannot write content to a directory ('{filePath}').");
                return false;
            }

            if (Exists(filePath))
            {
                if (!overwrite)
                {
                    Logger.LogWarning($"'{filePath}' already exists.");
                    return false;
                }

                // The old file is removed before anything is written, so a later failure leaves
                // neither the old nor the new content.
                Delete(filePath);
            }

            var containingDirectory = Dravinor.IO.Directory.GetParent(filePath);
            if (!Dravinor.IO.Directory.Exists(containingDirectory))
                Dravinor.IO.Directory.Create(containingDirectory);

            return true;
        }

        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path.ToLongPath());
        }

        public static bool Copy(string source, string destination, bool overwrite = true, bool warnIfFailed = true)
        {
            string warning = null;

            if (!Exists(source))
            {
                warning = $"'{source}' does not exist as a file. Moving failed.";
            }
            else if (PrepareFileForWriting(destination, overwrite))
            {
                try
                {
                    // Overwrite is passed as true because an existing destination was either
                    // deleted by PrepareFileForWriting or made it return false.
                    System.IO.File.Copy(source.ToLongPath(), destination.ToLongPath(), true);
                    return true;
                }
                catch (Exception e)
                {
                    warning = $"Failed to copy '{source}' to '{destination}': {e.Message}";
                }
            }

            // When PrepareFileForWriting fails, warning stays null, so only its own warning is
            // logged and warnIfFailed does not suppress it.
            if (warnIfFailed && warning != null)
                Logger.LogWarning(warning);

            return false;
        }

        public static bool Move(string source, string destination, bool overwrite = true, bool warnIfFailed = true)
        {
            string warning = null;

            if (!Exists(source))
            {
                warning = $"'{source}' does not exist as a file. Moving failed.";
            }
            else if (PrepareFileForWriting(destination, overwrite))
            {
                try
                {
                    // System.IO.File.Move throws when the destination exists, which is why
                    // PrepareFileForWriting must delete it first.
                    System.IO.File.Move(source.ToLongPath(), destination.ToLongPath());
                    return true;
                }
                catch (Exception e)
                {
                    warning = $"Failed to move '{source}' to '{destination}': {e.Message}";
                }
            }

            if (warnIfFailed && warning != null)
                Logger.LogWarning(warning);

            return false;
        }

        public static void Delete(string path)
        {
            // System.IO.File.Delete does nothing when the file is absent.
            System.IO.File.Delete(path.ToLongPath());
        }


        public static bool Write(string filePath, string data, bool overwrite = true)
        {
            if (!PrepareFileForWriting(filePath, overwrite))
                return false;

            // Encoding.UTF8 writes a byte-order mark; exceptions from the write propagate, unlike
            // in Copy and Move.
            System.IO.File.WriteAllText(filePath.ToLongPath(), data, Encoding.UTF8);
            return true;
        }


        public static bool Write(string filePath, byte[] data, bool overwrite = true)
        {
            if (!PrepareFileForWriting(filePath, overwrite))
                return false;

            System.IO.File.WriteAllBytes(filePath.ToLongPath(), data);
            return true;
        }


        /// <summary>
        /// Skips PrepareFileForWriting, so the containing directory must already exist; a missing
        /// file is created.
        /// </summary>
        public static bool AppendAllText(string filePath, string data, bool warnIfFailed = true)
        {
            try
            {
                System.IO.File.AppendAllText(filePath.ToLongPath(), data);
                return true;
            }
            catch (Exception e)
            {
                if (warnIfFailed)
                    Logger.LogWarning($"Failed to append content to '{filePath}': {e.Message}");

                return false;
            }
        }

        public static byte[] ReadAllBytes(string filePath)
        {
            var path = filePath.ToLongPath();
            // A missing file gives null here and in ReadAllText, but an empty array in
            // ReadAllLines.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
        }

        public static string ReadAllText(string filePath)
        {
            var path = filePath.ToLongPath();
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
        }

        public static string[] ReadAllLines(string filePath)
        {
            var path = filePath.ToLongPath();
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path) : new string[0];
        }

        public static FileStream ReadStream(string filePath, bool createFileIfNotExists = false)
        {
            // The caller owns the returned stream and must dispose it; in Open mode a missing file
            // throws.
            return System.IO.File.Open(filePath.ToLongPath(), createFileIfNotExists? FileMode.OpenOrCreate : FileMode.Open);
        }

        public static FileStream WriteStream(string filePath)
        {
            // FileMode.Create truncates an existing file, with no overwrite check and no directory
            // creation.
            return System.IO.File.Open(filePath.ToLongPath(), FileMode.Create);
        }

        public static BinaryWriter BinaryWriter(string filePath)
        {
            return new BinaryWriter(WriteStream(filePath));
        }


        public static BinaryReader BinaryReader(string filePath)
        {
            return new BinaryReader(ReadStream(filePath, false));
        }

        

        public static long SizeInBytes(string filePath)
        {
            // -1 stands for both a missing file and a failed length lookup, so it never collides
            // with a real size.
            if (!Exists(filePath))
                return -1L;

            try
            {
                var size = new System.IO.FileInfo(filePath.ToLongPath()).Length;
                return size;
            }
            catch (Exception)
            {
                return -1L;
            }
        }
    }
}
