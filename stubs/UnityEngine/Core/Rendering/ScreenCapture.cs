// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is rendered, so captures are blank (opaque black) at Screen size.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int s = System.Math.Max(1, superSize);
            var t = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGBA32, false);
            var black = new Color[t.width * t.height];
            for (int i = 0; i < black.Length; i++) black[i] = Color.black;
            t.SetPixels(black);
            return t;
        }
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var path = Path.GetFullPath(filename);
            // The PNG is written at once, relative to the current directory, whereas Unity saves
            // the capture only after the frame has rendered.
            File.WriteAllBytes(path, CaptureScreenshotAsTexture(superSize).EncodeToPNG());
        }
    }
}
