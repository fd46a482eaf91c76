/*
 * Small helpers for opening paths through the operating system, formatting a time as minutes and
 * seconds, naming and sorting strings that end in numbers, resizing a texture on the GPU, and USS
 * class name constants.
 */
using Dravinor;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Misc {
    #region Single Utilities per Component

    public static class Utils {
        /// <summary>
        /// Opens the folder that holds <paramref name="path"/> in the system's file browser.
        /// </summary>
        public static void ShowInExplorer(string path) {
            if (string.IsNullOrEmpty(path)) return;
            // Accepts folders and files: for a file, or for any path that is not an existing
            // folder, it opens the parent of the absolute path. Uri.AbsoluteUri gives a file URI
            // with characters such as spaces escaped.
            string folder = System.IO.Directory.Exists(path) ? path : System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            Application.OpenURL(new Uri(folder).AbsoluteUri);
        }

        /// <summary>
        /// Opens the file at <paramref name="path"/> with the application the system uses for its
        /// type.
        /// </summary>
        public static void OpenInDefaultApp(string path) {
            if (string.IsNullOrEmpty(path)) return;
            Application.OpenURL(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);
        }

        public static class Video {
            public static string FormatTimer(double time) {
                // The cast applies before %, so the fraction is dropped first: 125.7 gives 2
                // minutes and 5 seconds, "02:05". Minutes do not wrap at an hour, so 3725 gives
                // "62:05".
                int seconds = (int)time % 60;
                int minutes = (int)time / 60;
                return string.Format("{0:00}:{1:00}", minutes, seconds);
            }
        }

        public static class String {
            /// <summary>
            /// Only a final space-separated token counts as a number: "Layer 2" becomes "Layer 3",
            /// "Layer" becomes "Layer 1", and "Layer2" becomes "Layer2 1". Trailing whitespace is
            /// removed first.
            /// </summary>
            public static string InsertOrIncrementTrailingNumber(string text) {
                string trimmedText = text.TrimEnd();
                string[] parts = trimmedText.Split(' ');
                string lastPart = parts.Last();

                // Check if the last part is a number
                if (int.TryParse(lastPart, out int number)) {
                    // Remove the last number and append the incremented number
                    return trimmedText.Remove(trimmedText.Length - lastPart.Length) + (number + 1).ToString();
                }
                else {
                    // Append a space and '1' to the text
                    return trimmedText + " 1";
                }
            }

            public static int AlphanumericCompare(string s1, string s2) {
                // Regex to split the strings into numbers and non-numbers
                var regex = new Regex("([0-9]+)");
                // The capturing group makes Split keep the digit runs, so "file10" gives ["file",
                // "10"]. Empty pieces from a match at the start or end are removed.
                var parts1 = regex.Split(s1).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                var parts2 = regex.Split(s2).Where(s => !string.IsNullOrEmpty(s)).ToArray();

                // Compare each pair of parts
                int minLength = Math.Min(parts1.Length, parts2.Length);
                for (int i = 0; i < minLength; i++) {
                    string part1 = parts1[i];
                    string part2 = parts2[i];

                    int num1, num2;
                    bool isNum1 = int.TryParse(part1, out num1);
                    bool isNum2 = int.TryParse(part2, out num2);

                    // Compare numbers first
                    if (isNum1 && isNum2) {
                        // Numeric comparison puts "file9" before "file10", which ordinal order
                        // would not. Equal values such as "01" and "1" count as equal. Digit runs
                        // too long for int fail TryParse and fall to the ordinal branch.
                        int comparison = num1.CompareTo(num2);
                        if (comparison != 0) return comparison;
                    }
                    // Compare text parts
                    else {
                        int comparison = string.Compare(part1, part2, StringComparison.Ordinal);
                        if (comparison != 0) return comparison;
                    }
                }

                // If all compared parts are equal, compare lengths of arrays
                return parts1.Length.CompareTo(parts2.Length);
            }
        }

        public static class Texture {
            public static Texture2D Resize(Texture2D source, int newWidth, int newHeight) {
                RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
                Graphics.Blit(source, rt);
                var previous = RenderTexture.active;
                // ReadPixels copies from the active RenderTexture, so rt must be made active
                // first; afterwards the previous target is restored and rt is released. The caller
                // owns the returned texture, and the source is left unchanged.
                RenderTexture.active = rt;

                Texture2D resized = new Texture2D(newWidth, newHeight, TextureFormat.RGBA32, false);
                resized.ReadPixels(new Rect(0.0f, 0.0f, newWidth, newHeight), 0, 0);
                resized.Apply();

                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(rt);
                return resized;
            }
        }

        public static class UI {
            public const string SELECTED_BORDER_USS_CLASS = "border--red";
            public const string BORDER_WIDTH_2_USS_CLASS = "border__width--2";
        }
    }

    #endregion
}
