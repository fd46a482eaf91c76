/*
 * Converts between file paths or bare extensions and FileType members. GetFileType takes the
 * extension without its dot and matches it case-insensitively against member names; numeric or
 * unmatched text gives Undefined. GetExtension reverses this by lowercasing the member name and,
 * by default, adding a dot.
 */
using System;
using System.IO;

namespace Dravinor.Data
{

    internal static class FileTypeExtensions
    {

        public static FileType GetFileType(this string filePathOrExtension)
        {
            if (string.IsNullOrEmpty(filePathOrExtension))
            {
                return FileType.Undefined;
            }
            var ext = Path.GetExtension(filePathOrExtension).Replace(".", string.Empty);
            if (string.IsNullOrEmpty(ext))
            {
                // Input without an extension is tried whole, so both "x" and "a/b.x" reach the
                // parse as "x".
                ext = filePathOrExtension;
            }
            // Enum.TryParse also accepts numeric strings, so "3" parses to whatever member has
            // that value; numeric input is therefore rejected before parsing.
            if (!long.TryParse(ext, out _) && Enum.TryParse(ext, true, out FileType result))
            {
                return result;
            }
            return FileType.Undefined;
        }

        public static string GetExtension(this FileType fileType, bool startWithDot = true)
        {
            if (fileType == FileType.Undefined)
            {
                return string.Empty;
            }
            var result = fileType.ToString().ToLowerInvariant();
            if (startWithDot)
            {
                result = "." + result;
            }
            return result;
        }
    }

}
