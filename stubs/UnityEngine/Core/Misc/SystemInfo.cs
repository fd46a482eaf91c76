// Stand-in for UnityEngine.SystemInfo (Unity engine): facts about this Linux machine; no GPU compute.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string s_Id;

        // Stable per machine: SHA-1 of /etc/machine-id, else a GUID kept beside PlayerPrefs.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id != null) return s_Id;
                string seed = null;
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    try { if (File.Exists(f)) { seed = File.ReadAllText(f).Trim(); if (seed.Length > 0) break; } } catch { }
                if (string.IsNullOrEmpty(seed))
                {
                    var file = Path.Combine(Application.persistentDataPath, "device-id");
                    try
                    {
                        if (File.Exists(file)) seed = File.ReadAllText(file).Trim();
                        if (string.IsNullOrEmpty(seed)) { seed = Guid.NewGuid().ToString("N"); File.WriteAllText(file, seed); }
                    }
                    catch { seed = Environment.MachineName; }
                }
                using var sha = SHA1.Create();
                return s_Id = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
            }
        }
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription + " 64bit";
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Fixed here: no compute shaders and the Null graphics device, while Unity reports what
        /// the running GPU and graphics API support.
        /// </summary>
        public static bool supportsComputeShaders => false;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES3 = 11, Null = 4, Vulkan = 21, OpenGLCore = 17 }
}
