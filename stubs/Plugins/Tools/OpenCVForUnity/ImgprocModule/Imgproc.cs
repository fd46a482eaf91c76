// Stand-in for OpenCVForUnity ImgprocModule Imgproc: the image processing calls, done by OpenCvSharp's Cv2.
using System.Collections.Generic;
using OpenCVForUnity.CoreModule;
using Cv2 = OpenCvSharp.Cv2;

namespace OpenCVForUnity.ImgprocModule
{
    public static class Imgproc
    {
        public const int COLOR_RGBA2GRAY = 11;
        public const int FLOODFILL_FIXED_RANGE = 1 << 16;
        public const int FLOODFILL_MASK_ONLY = 1 << 17;
        public const int MORPH_ELLIPSE = 2;
        public const int RETR_EXTERNAL = 0;
        public const int CHAIN_APPROX_NONE = 1;

        public static void cvtColor(Mat src, Mat dst, int code) => Cv2.CvtColor(src.Cv, dst.Cv, (OpenCvSharp.ColorConversionCodes)code);

        public static void GaussianBlur(Mat src, Mat dst, Size ksize, double sigmaX) => Cv2.GaussianBlur(src.Cv, dst.Cv, ksize.ToCv(), sigmaX);

        /// <summary>Fills from seedPoint; rect receives the bounds of the filled area; returns the number of pixels filled.</summary>
        public static int floodFill(Mat image, Mat mask, Point seedPoint, Scalar newVal, Rect rect, Scalar loDiff, Scalar upDiff, int flags)
        {
            int n = Cv2.FloodFill(image.Cv, mask.Cv, seedPoint.ToCv(), newVal.ToCv(), out OpenCvSharp.Rect r, loDiff.ToCv(), upDiff.ToCv(),
                (OpenCvSharp.FloodFillFlags)flags);
            if (rect != null) { rect.x = r.X; rect.y = r.Y; rect.width = r.Width; rect.height = r.Height; }
            return n;
        }

        public static Mat getStructuringElement(int shape, Size ksize) => new Mat(Cv2.GetStructuringElement((OpenCvSharp.MorphShapes)shape, ksize.ToCv()));

        public static void erode(Mat src, Mat dst, Mat kernel) => Cv2.Erode(src.Cv, dst.Cv, kernel.Cv);
        public static void dilate(Mat src, Mat dst, Mat kernel) => Cv2.Dilate(src.Cv, dst.Cv, kernel.Cv);

        /// <summary>Replaces the list's contents with the contours found.</summary>
        public static void findContours(Mat image, List<MatOfPoint> contours, Mat hierarchy, int mode, int method)
        {
            Cv2.FindContours(image.Cv, out OpenCvSharp.Mat[] found, hierarchy.Cv, (OpenCvSharp.RetrievalModes)mode,
                (OpenCvSharp.ContourApproximationModes)method);
            contours.Clear();
            foreach (var c in found) contours.Add(new MatOfPoint(c));
        }

        public static double contourArea(Mat contour) => Cv2.ContourArea(contour.Cv);
        public static double arcLength(MatOfPoint2f curve, bool closed) => Cv2.ArcLength(curve.Cv, closed);
        public static void approxPolyDP(MatOfPoint2f curve, MatOfPoint2f approxCurve, double epsilon, bool closed) =>
            Cv2.ApproxPolyDP(curve.Cv, approxCurve.Cv, epsilon, closed);
    }
}
