// Stand-in for UnityEngine.Application (Unity engine): Cardioscape by Dravinor as a Linux player; paths under the user's home.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Version, product and company names are fixed in this stub; Unity takes them from the
        /// project's player settings.
        /// </summary>
        public static string version => "1.0.0";
        public static string productName => "Cardioscape";
        public static string companyName => "Dravinor";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string dataPath { get; private set; }
        public static string persistentDataPath { get; private set; }
        public static string temporaryCachePath { get; private set; }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        static Application() => Reset();

        internal static void Reset()
        {
            wantsToQuit = null; quitting = null;
            targetFrameRate = -1; runInBackground = true;
            dataPath = Directory.GetCurrentDirectory();
            string home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            persistentDataPath = Path.Combine(home, ".config", "unity3d", companyName, productName);
            string user = Environment.GetEnvironmentVariable("USER");
            if (string.IsNullOrEmpty(user)) user = Environment.UserName;
            temporaryCachePath = Path.Combine(Path.GetTempPath(), companyName, $"{productName}-{user}");
            try { Directory.CreateDirectory(persistentDataPath); Directory.CreateDirectory(temporaryCachePath); } catch { }
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is ignored here, while Unity ends the player process with it as the exit code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> ask in wantsToQuit.GetInvocationList())
                {
                    bool ok;
                    try { ok = ask(); } catch (Exception e) { Debug.LogException(e); ok = true; }
                    if (!ok) return;
                }
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            EngineLoop.QuitRequested = true;
        }

        public static void OpenURL(string url) => EngineLoop.AddUrl(url);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, LinuxServer = 43, WindowsServer = 44, OSXServer = 45
    }
}
