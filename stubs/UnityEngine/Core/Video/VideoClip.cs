// Stand-in for UnityEngine.Video.VideoClip (Unity engine): a video asset's facts.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public string originalPath { get; internal set; } = "";
        /// <summary>
        /// Fixed here; Unity reads these from the video.
        /// </summary>
        public double length { get; internal set; } = 10.0;
        public double frameRate { get; internal set; } = 30.0;
        public ulong frameCount => (ulong)(length * frameRate);
        public uint width { get; internal set; } = 1920;
        public uint height { get; internal set; } = 1080;
    }
}
