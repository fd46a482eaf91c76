// Stand-in for OpenCVForUnity CoreModule Rect: an integer rectangle (filled in place by Imgproc.floodFill).
namespace OpenCVForUnity.CoreModule
{
    public class Rect
    {
        public int x, y, width, height;

        public Rect() { }
        public Rect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        internal OpenCvSharp.Rect ToCv() => new OpenCvSharp.Rect(x, y, width, height);
    }
}
