/*
 * Declares every persisted user setting as a static field, grouped by nested classes, each
 * wrapping one PlayerPrefs key with a typed default. Callers read with Get and write with Set.
 * Every Set and Delete calls PlayerPrefs.Save at once, so no separate save step is needed. Only
 * the key string decides where a value is stored: moving a field to another nested class keeps its
 * data, while changing the string makes the old value unreachable and the default returns.
 */
using UnityEngine;

namespace Dravinor {
    public static class AppPreferences {

        public static class User {
            public static class Login {
                /// <summary>
                /// A field built without a second argument defaults to false, 0 or 0f, or to an
                /// empty string for PrefString.
                /// </summary>
                public static readonly Pref<bool> RememberMe = new("User.Login.RememberMe");
                public static readonly PrefString UserId = new("User.Login.Id");
                public static readonly PrefString UserName = new("User.Login.UserName");
                public static readonly PrefString DisplayName = new("User.Login.DisplayName");
                public static readonly PrefString Email = new("User.Login.Email");
                public static readonly PrefString Institution = new("User.Login.Institution");
                public static readonly PrefString ProfessionalTitle = new("User.Login.ProfessionalTitle");
                public static readonly PrefString ThumbnailPath = new("User.Login.ThumbnailPath");
                public static readonly PrefString AuthAccessToken = new("User.Login.AuthAccessToken");
                public static readonly Pref<int> AuthExpiry = new("User.Login.AuthExpiry");

                /// <summary>
                /// Removes only the id, user name, token and expiry, which return their defaults on
                /// the next Get. RememberMe, DisplayName, Email, Institution, ProfessionalTitle and
                /// ThumbnailPath keep their stored values.
                /// </summary>
                public static void Clear() {
                    UserId.Delete();
                    UserName.Delete();
                    AuthAccessToken.Delete();
                    AuthExpiry.Delete();
                }
            }
        }
        public static class UI {
            public static class Camera {
                public static readonly Pref<float> OrbitSensitivity = new("UI.Camera.OrbitSensitivity", 10f);
                public static readonly Pref<float> ZoomSensitivity = new("UI.Camera.ZoomSensitivity", 40f);
                public static readonly Pref<float> PanSensitivity = new("UI.Camera.PanSensitivity", 10f);
            }

            public static class Popup {
                public static readonly Pref<bool> PinColorPicker = new("UI.Popup.PinColorPicker", true);
                public static readonly Pref<bool> PinHistogramEditor = new("UI.Popup.PinHistogramEditor", true);
            }

            public static class Capture{
                public static class Settings {
                    /// <summary>
                    /// Reads as 0 until first set, like the other index fields here that have no
                    /// explicit default.
                    /// </summary>
                    public static readonly Pref<int> CaptureMode = new("UI.Capture.Settings.Mode");
                    public static readonly Pref<float> FrameRate = new("UI.Capture.Settings.FrameRate", 30f);
                    public static readonly Pref<int> TimelapseScale = new("UI.Capture.Settings.TimelapseScale", 1);
                    public static readonly Pref<float> StartDelaySeconds = new("UI.Capture.Settings.StartDelaySeconds", 0f);
                }

                public static class Source {
                    /// <summary>
                    /// Key strings in this group begin with UI.Capture.Settings rather than the
                    /// class path. Keys only need to be unique, so a new key must not repeat one
                    /// already in use.
                    /// </summary>
                    public static readonly Pref<int> AudioCaptureSource = new("UI.Capture.Settings.AudioCaptureSource");
                    public static readonly PrefString AudioInputDevice = new("UI.Capture.Settings.AudioInputDevice");
                    public static readonly Pref<int> AssetPanelIndex = new("UI.Capture.Settings.AssetPanelIndex");
                }

                public static class Quality {
                    public static readonly Pref<int> DownscaleIndex = new("UI.Capture.Quality.DownscaleIndex");
                    public static readonly Pref<int> DownscaleX = new("UI.Capture.Quality.DownscaleX", 1024);
                    public static readonly Pref<int> DownscaleY = new("UI.Capture.Quality.DownscaleY", 1024);
                    /// <summary>
                    /// The index and the X/Y pair are stored under separate keys, and nothing here
                    /// keeps them consistent, so code that sets one must set the others.
                    /// </summary>
                    public static readonly Pref<int> RenderResolutionsIndex = new("UI.Capture.Quality.RenderResolutionsIndex", 19);
                    public static readonly Pref<int> RenderResolutionX = new("UI.Capture.Quality.RenderResolutionX", 2048);
                    public static readonly Pref<int> RenderResolutionY = new("UI.Capture.Quality.RenderResolutionY", 2048);
                    public static readonly Pref<int> RenderAntiAliasingIndex = new("UI.Capture.Quality.RenderAntiAliasingIndex");
                }

                public static class Cursor {
                    public static readonly Pref<bool> CaptureMouseCursor = new("UI.Capture.Cursor.CaptureMouseCursor", true);
                    public static readonly PrefString CursorTexturePath = new("UI.Capture.Cursor.TexturePath", "UI/Cursors/SpriteCursors/icons8-cursor-32");
                    public static readonly Pref<int> CursorTextureScale = new("UI.Capture.Cursor.TextureScale", 1);
                    public static readonly Pref<int> CursorOffsetX = new("UI.Capture.Cursor.CursorOffsetX", 12);
                    public static readonly Pref<int> CursorOffsetY = new("UI.Capture.Cursor.CursorOffsetY", 4);
                }

                public static class Codec {
                    public static readonly PrefString Video = new("UI.Capture.Codec.Video", "H264");
                    public static readonly PrefString Audio = new("UI.Capture.Codec.Audio", "AAC");
                }

                public static class Output {
                    public static readonly PrefString FilenamePrefix = new("UI.Capture.Output.FilenamePrefix", "capture");
                    public static readonly PrefString FilenameExtension = new("UI.Capture.Output.FilenameExtension", "mp4");
                    public static readonly Pref<bool> AppendTimestamp = new("UI.Capture.Output.AppendTimestamp", true);
                    public static readonly Pref<int> OutputFolderIndex = new("UI.Capture.Output.OutputFolderIndex");
                    public static readonly PrefString OutputFolderRelative = new("UI.Capture.Output.OutputFolderRelative", "Captures");
                    /// <summary>
                    /// An empty default means Get returns "" until a value is set; PrefString never
                    /// yields null.
                    /// </summary>
                    public static readonly PrefString OutputFolderAbsolute = new("UI.Capture.Output.OutputFolderAbsolute", "");
                }

            }

            public static class Visuals {
                public static readonly Pref<bool> HighlightSplitscreenOnSelection = new("UI.Splitscreen.HighlightSplitscreenOnSelection", true);
            }
        }

        public static class Controls {
            public static class Hotkeys {
                public static readonly PrefString CaptureKey = new("Controls.Hotkeys.CaptureKey", "F12");
            }
        }

        // Generic preference wrapper for reusability
        public class Pref<T> where T : struct {
            private readonly string preferenceKey;
            private readonly T defaultValue;

            /// <summary>
            /// The struct constraint alone admits any value type, so this check limits T to what
            /// PlayerPrefs stores. Every Pref is built in a static field initializer, so an
            /// unsupported T throws when its nested class is first used and reaches callers as a
            /// TypeInitializationException.
            /// </summary>
            public Pref(string preferenceKey, T defaultValue = default) {
                if (!(typeof(T) == typeof(float) || typeof(T) == typeof(int) || typeof(T) == typeof(bool))) {
                    throw new System.NotSupportedException($"The type {typeof(T)} is not supported. Only int, float or bool is supported!");
                }

                this.preferenceKey = preferenceKey;
                this.defaultValue = defaultValue;
            }

            // Get the preference with the key that was setup in this class
            public T Get() {
                if (typeof(T) == typeof(float)) {
                    // Boxing through object converts between the generic T and the concrete type
                    // this branch has already confirmed; a direct cast from T to float does not
                    // compile.
                    return (T)(object)PlayerPrefs.GetFloat(preferenceKey, (float)(object)defaultValue);
                }
                else if (typeof(T) == typeof(int)) {
                    return (T)(object)PlayerPrefs.GetInt(preferenceKey, (int)(object)defaultValue);
                }
                else if (typeof(T) == typeof(bool)) {
                    // Bools are stored as ints: the default maps to 1 or 0, and any stored nonzero
                    // value reads as true, so a stored 5 reads true.
                    return (T)(object)(PlayerPrefs.GetInt(preferenceKey, (bool)(object)defaultValue ? 1 : 0) != 0);
                }
                else {
                    // Unreachable for instances that passed the constructor check.
                    throw new System.NotSupportedException($"The type {typeof(T)} is not supported. Only int, float or bool is supported!");
                }
            }

            // Set a new preference, overwrite the preference at the preferenceKey position.
            public void Set(T newValue) {
                if (typeof(T) == typeof(float)) {
                    PlayerPrefs.SetFloat(preferenceKey, (float)(object)newValue);
                }
                else if (typeof(T) == typeof(int)) {
                    PlayerPrefs.SetInt(preferenceKey, (int)(object)newValue);
                }
                else if (typeof(T) == typeof(bool)) {
                    // Writes 1 or 0, which is what the bool branch of Get reads back.
                    PlayerPrefs.SetInt(preferenceKey, (bool)(object)newValue ? 1 : 0);
                }
                else {
                    throw new System.NotSupportedException($"The type {typeof(T)} is not supported. Only float, float or bool is supported!");
                }
                // Each Set writes to disk on its own, so a run of many Sets costs one save per
                // call.
                PlayerPrefs.Save();
            }

            public void Delete() {
                // After deletion, Get falls back to the default given to the constructor.
                PlayerPrefs.DeleteKey(preferenceKey);
                PlayerPrefs.Save();
            }
        }

        // Specialized preference class for strings
        public class PrefString {
            private readonly string preferenceKey;
            private readonly string defaultValue;

            /// <summary>
            /// A null default is rejected here, so Get always passes a non-null fallback to
            /// PlayerPrefs.GetString.
            /// </summary>
            public PrefString(string preferenceKey, string defaultValue = "") {
                this.preferenceKey = preferenceKey;
                this.defaultValue = defaultValue ?? throw new System.ArgumentNullException(nameof(defaultValue), "Default value cannot be null.");
            }

            // Get the preference value for this key
            public string Get() {
                return PlayerPrefs.GetString(preferenceKey, defaultValue);
            }

            // Set a new preference value for this key, overwriting any existing value
            public void Set(string newValue) {
                // Null is stored as an empty string. After Set(null) the key exists, so Get
                // returns "" rather than the constructor default: a CaptureKey set to null reads
                // back as "", not F12.
                PlayerPrefs.SetString(preferenceKey, string.IsNullOrEmpty(newValue) ? "" : newValue);
                PlayerPrefs.Save();
            }

            // Delete the preference key
            public void Delete() {
                PlayerPrefs.DeleteKey(preferenceKey);
                PlayerPrefs.Save();
            }
        }
    }
}
