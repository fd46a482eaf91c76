// Stand-in for RenderHeads AVProMovieCapture CodecManager: a fixed set of encoders (nothing is encoded; capture writes a placeholder MP4).
namespace RenderHeads.Media.AVProMovieCapture
{
    public static class CodecManager
    {
        public static CodecList VideoCodecs { get; } = new CodecList(new[]
        {
            new Codec(0, "H264", MediaApi.DirectShow),
            new Codec(1, "HEVC", MediaApi.DirectShow),
            new Codec(2, "Motion JPEG", MediaApi.DirectShow),
        });

        public static CodecList AudioCodecs { get; } = new CodecList(new[]
        {
            new Codec(0, "AAC", MediaApi.DirectShow),
            new Codec(1, "PCM", MediaApi.DirectShow),
        });
    }
}
