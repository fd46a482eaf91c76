// Stand-in for OpenCVForUnity CoreModule Core: core array operations, done by OpenCvSharp.
namespace OpenCVForUnity.CoreModule
{
    public static class Core
    {
        public static int countNonZero(Mat src) => OpenCvSharp.Cv2.CountNonZero(src.Cv);
    }
}
