// Stand-in for RenderHeads AVProMovieCapture FileWritingHandler: the file a finished capture wrote.
namespace RenderHeads.Media.AVProMovieCapture
{
    public class FileWritingHandler
    {
        internal FileWritingHandler(string path) { Path = path; FinalPath = path; }

        public string Path { get; }
        public string FinalPath { get; }
    }
}
