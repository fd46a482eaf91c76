// Stand-in for UnityEngine.AudioSource (Unity engine): plays nothing; holds its settings.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        public void Play() { }
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }
}
