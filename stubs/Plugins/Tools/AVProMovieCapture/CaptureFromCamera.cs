// Stand-in for RenderHeads AVProMovieCapture CaptureFromCamera: captures what one camera renders, at a chosen render size.
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureFromCamera : CaptureBase
    {
        public Camera Camera { get; private set; }
        public int CameraRenderAntiAliasing { get; set; } = -1;
        public Resolution CameraRenderResolution { get; set; } = Resolution.Original;
        public Vector2 CameraRenderCustomResolution { get; set; } = new Vector2(1920, 1080);

        public void SetCamera(Camera camera) => Camera = camera;

        protected override Vector2 OutputSize()
        {
            int w = Camera != null ? Camera.pixelWidth : Screen.width, h = Camera != null ? Camera.pixelHeight : Screen.height;
            if (CameraRenderResolution == Resolution.Custom) { w = (int)CameraRenderCustomResolution.x; h = (int)CameraRenderCustomResolution.y; }
            else GetResolution(CameraRenderResolution, ref w, ref h);
            return GetRecordingResolution(w, h, ResolutionDownScale, ResolutionDownscaleCustom);
        }
    }
}
