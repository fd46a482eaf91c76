// Stand-in for SimpleFileBrowser FileBrowser (yasirkula's runtime file dialog): a load dialog that waits for FileBrowserDriver's answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        public class Filter
        {
            public readonly string name;
            public readonly HashSet<string> extensions;

            public Filter(string name, string extension) : this(name, new[] { extension }) { }
            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = new HashSet<string>((extensions ?? Array.Empty<string>())
                    .Where(e => !string.IsNullOrWhiteSpace(e))
                    .Select(e => "." + e.Trim().TrimStart('.').ToLowerInvariant()));
            }
        }

        static Filter[] s_Filters = Array.Empty<Filter>();
        static bool s_ShowAllFilesFilter = true;

        // A new run of the player (a test's Boot) starts with no dialog open and no filter set.
        static FileBrowser() { UnityEngine.StandIn.EngineLoop.Resetting += () => { SetFilters(true); Close(false, null); }; }

        public static bool IsOpen { get; private set; }
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        internal static PickMode Mode { get; private set; }
        internal static bool AllowMultiSelection { get; private set; }
        internal static string Title { get; private set; }

        /// <summary>Replaces the filters; they stay in force for later dialogs until set again.</summary>
        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            s_ShowAllFilesFilter = showAllFilesFilter;
            s_Filters = filters?.Where(f => f != null).ToArray() ?? Array.Empty<Filter>();
        }

        /// <summary>Opens the dialog (unless one is open) and returns a routine that runs until it is answered.</summary>
        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection = false, string initialPath = null,
            string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            if (!IsOpen)
            {
                IsOpen = true;
                Success = false;
                Result = null;
                Mode = pickMode;
                AllowMultiSelection = allowMultiSelection;
                Title = title;
            }
            return WaitWhileOpen();
        }

        static IEnumerator WaitWhileOpen()
        {
            while (IsOpen) yield return null;
        }

        /// <summary>Extensions the dialog offers (".obj"...); empty when it offers every file (no filter, the all-files
        /// filter, or filters that name no extension).</summary>
        internal static string[] OfferedExtensions =>
            s_ShowAllFilesFilter ? Array.Empty<string>() : s_Filters.SelectMany(f => f.extensions).Distinct().ToArray();

        internal static bool Offers(string file)
        {
            var offered = OfferedExtensions;
            return offered.Length == 0 || offered.Any(e => file.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        }

        internal static void Close(bool success, string[] result)
        {
            Success = success;
            Result = result;
            IsOpen = false;
        }
    }
}
