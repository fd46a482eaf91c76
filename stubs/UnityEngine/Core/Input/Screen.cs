// Stand-in for UnityEngine.Screen, Resolution and FullScreenMode (Unity engine): a fixed 1920x1080 display at 96 dpi.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        /// <summary>
        /// Lists only the current mode at 60 Hz; Unity lists every supported mode.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        /// <summary>
        /// Applies at once here; Unity waits until the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        internal static void Reset() { width = 1920; height = 1080; fullScreen = true; fullScreenMode = FullScreenMode.FullScreenWindow; }
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
}
