// Stand-in for OpenCVForUnity CoreModule Size: a width and height.
namespace OpenCVForUnity.CoreModule
{
    public class Size
    {
        public double width, height;

        public Size(double width, double height) { this.width = width; this.height = height; }

        internal OpenCvSharp.Size ToCv() => new OpenCvSharp.Size((int)System.Math.Round(width), (int)System.Math.Round(height));
    }
}
