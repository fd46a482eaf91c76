// Stand-in for RenderHeads AVProMovieCapture CaptureFromScreen: captures the screen, optionally with a mouse cursor.
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureFromScreen : CaptureBase
    {
        public bool CaptureMouseCursor { get; set; }
        public MouseCursor MouseCursor { get; set; }

        protected override Vector2 OutputSize() =>
            GetRecordingResolution(Screen.width, Screen.height, ResolutionDownScale, ResolutionDownscaleCustom);
    }
}
