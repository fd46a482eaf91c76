// Stand-in for OpenCVForUnity CoreModule MatOfPoint: a contour of integer points (OpenCvSharp CV_32SC2 Mat).
using System;
using System.Linq;

namespace OpenCVForUnity.CoreModule
{
    public class MatOfPoint : Mat
    {
        public MatOfPoint() { }
        internal MatOfPoint(OpenCvSharp.Mat cv) : base(cv) { }

        public Point[] toArray()
        {
            if (Cv.Empty()) return Array.Empty<Point>();
            Cv.GetArray(out OpenCvSharp.Point[] a);
            return a.Select(p => new Point(p.X, p.Y)).ToArray();
        }
    }
}
