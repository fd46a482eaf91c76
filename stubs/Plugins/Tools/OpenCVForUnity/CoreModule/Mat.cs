// Stand-in for OpenCVForUnity CoreModule Mat: an image matrix held by an OpenCvSharp Mat.
using System;
using System.Runtime.InteropServices;

namespace OpenCVForUnity.CoreModule
{
    public class Mat : IDisposable
    {
        internal OpenCvSharp.Mat Cv;

        public Mat() { Cv = new OpenCvSharp.Mat(); }
        public Mat(int rows, int cols, int type) { Cv = new OpenCvSharp.Mat(rows, cols, new OpenCvSharp.MatType(type)); }
        public Mat(int rows, int cols, int type, Scalar s) { Cv = new OpenCvSharp.Mat(rows, cols, new OpenCvSharp.MatType(type), s.ToCv()); }
        /// <summary>A view of roi inside m: both share the pixels.</summary>
        public Mat(Mat m, Rect roi) { Cv = new OpenCvSharp.Mat(m.Cv, roi.ToCv()); }
        internal Mat(OpenCvSharp.Mat cv) { Cv = cv; }

        public int rows() => Cv.Rows;
        public int cols() => Cv.Cols;

        /// <summary>The channel values of one element, or null when (row, col) is outside the matrix.</summary>
        public double[] get(int row, int col)
        {
            if (row < 0 || col < 0 || row >= Cv.Rows || col >= Cv.Cols) return null;
            IntPtr p = Cv.Ptr(row, col);
            var v = new double[Cv.Channels()];
            for (int i = 0; i < v.Length; i++)
                v[i] = Cv.Depth() switch
                {
                    0 => Marshal.ReadByte(p, i),
                    1 => (sbyte)Marshal.ReadByte(p, i),
                    2 => (ushort)Marshal.ReadInt16(p, 2 * i),
                    3 => Marshal.ReadInt16(p, 2 * i),
                    4 => Marshal.ReadInt32(p, 4 * i),
                    5 => BitConverter.Int32BitsToSingle(Marshal.ReadInt32(p, 4 * i)),
                    _ => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(p, 8 * i)),
                };
            return v;
        }

        public void copyTo(Mat m) => Cv.CopyTo(m.Cv);
        public void release() => Cv.Release();
        public void Dispose() => Cv.Dispose();
    }
}
