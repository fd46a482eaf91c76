// Stand-in for RenderHeads AVProMovieCapture Codec: a video or audio encoder offered by the platform.
namespace RenderHeads.Media.AVProMovieCapture
{
    public class Codec
    {
        internal Codec(int index, string name, MediaApi mediaApi) { Index = index; Name = name; MediaApi = mediaApi; }

        public int Index { get; }
        public string Name { get; }
        public MediaApi MediaApi { get; }
    }
}
