// Stand-in for OpenCVForUnity CoreModule Point: a 2D point with double coordinates.
namespace OpenCVForUnity.CoreModule
{
    public class Point
    {
        public double x, y;

        public Point() { }
        public Point(double x, double y) { this.x = x; this.y = y; }

        internal OpenCvSharp.Point ToCv() => new OpenCvSharp.Point((int)System.Math.Round(x), (int)System.Math.Round(y));
    }
}
