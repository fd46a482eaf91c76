using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Dravinor.IO
{
    /// <summary>
    /// Path helpers that accept both separators and file URIs alongside plain paths.
    /// </summary>
    public static class Path
    {
        /*
         * Paths longer than MAX_PATH (260 characters) are rejected by the Win32 API unless they carry the
         * Win32 namespace prefix '\\?\', which makes Windows pass the string to the file system unchecked.
         * UNC paths ('\\server\share') get the form '\\?\UNC\server\share'.
         */
        public static string ToLongPath(this string path)
        {
            // The prefix is a Windows namespace; other systems take the path as it is.
            if (System.IO.Path.DirectorySeparatorChar != '\\')
                return path;
            // ReSharper disable once StringLiteralTypo
            path = path.Replace('/', '\\');
            
            // Already prefixed paths are returned unchanged, so applying ToLongPath twice is
            // harmless.
            if (path.StartsWith("\\\\?\\"))
                return path;

            if (path.StartsWith("\\\\"))
            {
                // The two leading backslashes are dropped: "\\server\share" becomes
                // "\\?\UNC\server\share".
                path = "\\\\?\\UNC\\" + path.Substring(2, path.Length - 2);
                return path;
            }
            
            // The prefix is added without resolving the path, so relative paths and "." or ".."
            // segments are not normalised here.
            path = "\\\\?\\" + path;
            return path;
        }
        
        /// <summary>
        /// Combines two path into one using the appropiate directory separator char.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }
        
        /// <summary>
        /// Combines three paths into one using the appropiate directory separator char.
        /// </summary>
        public static string Combine(string path1, string path2, string path3)
        {
            return System.IO.Path.Combine(path1, path2, path3);
        }
        
        /// <summary>
        /// Combines four paths into one using the appropiate directory separator char.
        /// </summary>
        public static string Combine(string path1, string path2, string path3, string path4)
        {
            return System.IO.Path.Combine(path1, path2, path3, path4);
        }
        
        /// <summary>
        /// Combines the given paths into one using the appropiate directory separator char.
        /// </summary>
        public static string Combine(params string[] paths)
        {
            return System.IO.Path.Combine(paths);
        }
        
        
        /// <summary>
        /// Returns the filename without its extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(this string path)
        {
            // The long-path prefix does not affect the result, since only the last segment is
            // returned.
            return System.IO.Path.GetFileNameWithoutExtension(path.ToLongPath());
        }
        
        /// <summary>
        /// Returns the canonicalized (long) version of a path.
        /// </summary>
        public static string GetFullPath(this string path)
        {
            return System.IO.Path.GetFullPath(path.ToLongPath());
        }
        
        
        /// <summary>
        /// Converts a file URI to a local path; null, empty and whitespace-only input is returned
        /// trimmed, with null staying null.
        /// </summary>
        public static string FromFileUri(string fileUri)
        {
            if (string.IsNullOrWhiteSpace(fileUri))
                return fileUri?.Trim();

            string path = fileUri.Trim();
            // The scheme check ignores case, but the fallback branches below compare
            // case-sensitively.
            if (!path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return path; // Already a plain path (fine for existence checks)

            try
            {
                // Uri.LocalPath handles percent-decoding and converts
                // "file:///C:/a%20b.stl" -> @"C:\a b.stl"
                return new Uri(path).LocalPath;
            }
            catch (UriFormatException)
            {
                // Fall through to a simple manual conversion if System.Uri can't parse
                if (path.StartsWith("file:///"))
                {
                    string p = path.Substring("file:///".Length); // e.g. "C:/Users/..."
                                                                  // Convert forward slashes to backslashes and keep '%20' as is (actual use cases would
                                                                  // likely only have spaces as characters that are more prominent)
                    return p.Replace('/', '\\');
                }
                if (path.StartsWith("file://"))
                {
                    // e.g. file://host/share/path -> //host/share/path
                    string p = path.Substring("file://".Length);
                    return p; // leave as-is for UNC-ish cases
                }
                return path;
            }
        }

        /// <summary>
        /// Accepts either a plain path or a file URI; blank input is false rather than an
        /// exception.
        /// </summary>
        public static bool ExistsFromUri(string pathOrUri)
        {
            if (string.IsNullOrWhiteSpace(pathOrUri))
                return false;

            var localPath = FromFileUri(pathOrUri);
            return File.Exists(localPath);
        }
        
    }
}
