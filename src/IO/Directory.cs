/*
 * Wraps System.IO.Directory so that each existence check, creation, deletion, parent lookup and
 * file listing first converts its path with Path.ToLongPath, letting callers pass ordinary paths.
 */
using System.IO;
using UnityEngine;

namespace Dravinor.IO {
    
    public static class Directory {
        public static bool Exists(string path) {
            return System.IO.Directory.Exists(Path.ToLongPath(path));
        }

        public static void Create(string path) {
            System.IO.Directory.CreateDirectory(Path.ToLongPath(path));
        }
        
        public static void Delete(string path, bool recursive = false) {
            System.IO.Directory.Delete(Path.ToLongPath(path), recursive);
        }
        
        public static string GetParent(string path) {
            return System.IO.Directory.GetParent(Path.ToLongPath(path)).FullName;
        }
        
        public static string[] GetFiles(string path, string searchPattern = "*", bool recursive = false) {
            var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // A null or empty pattern falls back to "*", so the call lists every file in the
            // chosen scope instead of handing an unusable pattern to the framework.
            if (string.IsNullOrEmpty(searchPattern)) {
                searchPattern = "*";
            }
            return System.IO.Directory.GetFiles(Path.ToLongPath(path), searchPattern, searchOption);
        }
    }
    
}
