// Stand-in for UnityEngine.AudioClip (Unity engine): an audio asset's length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }
}
