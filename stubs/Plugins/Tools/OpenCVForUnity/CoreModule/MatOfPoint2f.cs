// Stand-in for OpenCVForUnity CoreModule MatOfPoint2f: a curve of float points (OpenCvSharp CV_32FC2 Mat).
using System;
using System.Linq;

namespace OpenCVForUnity.CoreModule
{
    public class MatOfPoint2f : Mat
    {
        public MatOfPoint2f() { }
        public MatOfPoint2f(params Point[] a)
            : base(OpenCvSharp.Mat.FromArray(a.Select(p => new OpenCvSharp.Point2f((float)p.x, (float)p.y)).ToArray())) { }

        public Point[] toArray()
        {
            if (Cv.Empty()) return Array.Empty<Point>();
            Cv.GetArray(out OpenCvSharp.Point2f[] a);
            return a.Select(p => new Point(p.X, p.Y)).ToArray();
        }
    }
}
