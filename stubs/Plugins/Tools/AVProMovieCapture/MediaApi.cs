// Stand-in for RenderHeads AVProMovieCapture MediaApi and AudioCaptureSource: enums of the capture settings.
namespace RenderHeads.Media.AVProMovieCapture
{
    public enum MediaApi { Unknown = -1, MediaFoundation = 0, DirectShow = 1, AVFoundation = 2 }

    /// <summary>The settings dropdown lists these by index: None, Unity, Microphone, Manual.</summary>
    public enum AudioCaptureSource { None = 0, Unity = 1, Microphone = 2, Manual = 3 }
}
