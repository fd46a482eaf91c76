// Stand-in for RenderHeads AVProMovieCapture Device: an audio input device.
namespace RenderHeads.Media.AVProMovieCapture
{
    public class Device
    {
        internal Device(int index, string name) { Index = index; Name = name; }

        public int Index { get; }
        public string Name { get; }
    }
}
