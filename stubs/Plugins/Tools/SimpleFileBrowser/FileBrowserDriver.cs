// Stand-in for SimpleFileBrowser FileBrowserDriver (the dialog's UI: the hook through which the player or a test answers the open dialog).
using System;
using System.IO;
using System.Linq;

namespace SimpleFileBrowser.StandIn
{
    public static class FileBrowserDriver
    {
        /// <summary>True while a load dialog waits for an answer.</summary>
        public static bool IsWaiting => FileBrowser.IsOpen;

        /// <summary>Extensions the open dialog offers (lower case, with the dot); empty when it offers every file.</summary>
        public static string[] Filters => FileBrowser.OfferedExtensions;

        public static string Title => FileBrowser.IsOpen ? FileBrowser.Title : null;
        public static FileBrowser.PickMode Mode => FileBrowser.Mode;
        public static bool AllowMultiSelection => FileBrowser.AllowMultiSelection;

        /// <summary>
        /// Picks these paths as the user would. Returns null when accepted (the dialog closes with Success and Result
        /// holding the full paths), else why the dialog would not let them be picked (the dialog stays open).
        /// </summary>
        public static string Pick(params string[] paths)
        {
            if (!FileBrowser.IsOpen) return "No file dialog is open.";
            if (paths == null || paths.Length == 0 || paths.Any(string.IsNullOrWhiteSpace)) return "Nothing picked.";
            if (paths.Length > 1 && !FileBrowser.AllowMultiSelection) return "This dialog picks one item only.";
            var full = paths.Select(p => Path.GetFullPath(p.Trim())).ToArray();
            foreach (var p in full)
            {
                bool isDir = Directory.Exists(p), isFile = File.Exists(p);
                if (!isDir && !isFile) return $"No such file or folder: {p}";
                switch (FileBrowser.Mode)
                {
                    case FileBrowser.PickMode.Folders when !isDir: return $"A folder is asked for, not a file: {p}";
                    case FileBrowser.PickMode.Files when isDir: return $"A file is asked for, not a folder: {p}";
                }
                if (isFile && !FileBrowser.Offers(p))
                    return $"The dialog does not offer {Path.GetFileName(p)}: it shows only {string.Join(", ", Filters)}";
            }
            FileBrowser.Close(true, full);
            return null;
        }

        /// <summary>Closes the open dialog as cancelled: Success false, Result null.</summary>
        public static void Cancel()
        {
            if (FileBrowser.IsOpen) FileBrowser.Close(false, null);
        }
    }
}
