// Stand-in for OpenCVForUnity CoreModule Scalar: up to four channel values.
namespace OpenCVForUnity.CoreModule
{
    public class Scalar
    {
        public double[] val = new double[4];

        public Scalar(double v0) { val[0] = v0; }

        internal OpenCvSharp.Scalar ToCv() => new OpenCvSharp.Scalar(val[0], val[1], val[2], val[3]);
    }
}
