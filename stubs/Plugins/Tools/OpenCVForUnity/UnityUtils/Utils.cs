// Stand-in for OpenCVForUnity UnityUtils Utils: copies a Texture2D's pixels into a Mat (RGBA, top row first when flipped).
using System.Runtime.InteropServices;
using OpenCVForUnity.CoreModule;
using UnityEngine;

namespace OpenCVForUnity.UnityUtils
{
    public static class Utils
    {
        /// <summary>
        /// Fills mat with the texture's pixels as 8-bit RGBA (or RGB / gray when mat has 3 / 1 channels). Unity stores the
        /// bottom row first; flip (flipCode 0 = vertical, as cv::flip) turns that into image order with the top row first.
        /// </summary>
        public static void texture2DToMat(Texture2D texture2D, Mat mat, bool flip = true, int flipCode = 0)
        {
            int w = texture2D.width, h = texture2D.height;
            var pixels = texture2D.GetPixels32();
            var bytes = new byte[w * h * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                bytes[4 * i] = pixels[i].r; bytes[4 * i + 1] = pixels[i].g; bytes[4 * i + 2] = pixels[i].b; bytes[4 * i + 3] = pixels[i].a;
            }
            using var rgba = new OpenCvSharp.Mat(h, w, OpenCvSharp.MatType.CV_8UC4);
            Marshal.Copy(bytes, 0, rgba.Data, bytes.Length);
            if (flip) OpenCvSharp.Cv2.Flip(rgba, rgba, (OpenCvSharp.FlipMode)flipCode);
            switch (mat.Cv.Empty() ? 4 : mat.Cv.Channels())
            {
                case 1: OpenCvSharp.Cv2.CvtColor(rgba, mat.Cv, OpenCvSharp.ColorConversionCodes.RGBA2GRAY); break;
                case 3: OpenCvSharp.Cv2.CvtColor(rgba, mat.Cv, OpenCvSharp.ColorConversionCodes.RGBA2RGB); break;
                default: rgba.CopyTo(mat.Cv); break;
            }
        }
    }
}
