// Stand-in for OpenCVForUnity CoreModule CvType: OpenCV's element type codes.
namespace OpenCVForUnity.CoreModule
{
    public static class CvType
    {
        public const int CV_8UC1 = 0;
        public const int CV_8UC4 = 24;
    }
}
