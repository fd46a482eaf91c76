// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): decodes nothing; holds its settings, prepares on the next frame,
// advances time by Time.deltaTime while playing and reaches the loop point at length (a file's length is read from its MP4
// mvhd box; a file without one, or a stream, has none).
using System;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour, ITicker
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        bool m_PreparePending, m_PlayRequested, m_StartedFired, m_Commanded, m_Ticked;
        double m_Time, m_Length;
        RenderTexture m_Internal;
        readonly bool[] m_Mute = new bool[8];
        readonly AudioSource[] m_Targets = new AudioSource[8];

        public VideoPlayer() { EngineLoop.Tickers.Add(this); }

        public event EventHandler prepareCompleted, loopPointReached, started;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get; set; } = "";
        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double length => clip != null ? clip.length : isPrepared ? m_Length : 0.0;
        /// <summary>
        /// Without a clip this is fixed at 30, where Unity reports the URL video's own frame rate
        /// once prepared.
        /// </summary>
        public float frameRate => clip != null ? (float)clip.frameRate : 30f;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        /// <summary>
        /// A prepared URL source always reports 1920×1080 here, and 0 before that; Unity reports
        /// the decoded video's size.
        /// </summary>
        public uint width => clip != null ? clip.width : isPrepared ? 1920u : 0u;
        public uint height => clip != null ? clip.height : isPrepared ? 1080u : 0u;
        public double time
        {
            get => m_Time;
            set => m_Time = Math.Clamp(value, 0.0, Math.Max(0.0, length));
        }
        public long frame { get => (long)Math.Floor(m_Time * frameRate); set => time = value / (double)frameRate; }
        public Texture texture => renderMode == VideoRenderMode.RenderTexture ? targetTexture : isPrepared ? (m_Internal ??= new RenderTexture((int)width, (int)height, 0)) : null;

        public void Prepare() { m_Commanded = true; if (!isPrepared) m_PreparePending = true; }
        public void Play()
        {
            m_Commanded = true;
            if (!isPrepared) m_PreparePending = true;
            m_PlayRequested = true; isPaused = false;
        }
        public void Pause() { m_Commanded = true; if (!isPrepared) m_PreparePending = true; m_PlayRequested = false; isPlaying = false; isPaused = true; }
        public void Stop() { m_Commanded = true; m_PlayRequested = false; m_PreparePending = false; isPlaying = false; isPaused = false; isPrepared = false; m_Time = 0; m_StartedFired = false; }
        public void StepForward() { Pause(); if (isPrepared) m_Time = Math.Min(length, m_Time + 1.0 / frameRate); }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { if (trackIndex < m_Targets.Length) m_Targets[trackIndex] = source; }
        public AudioSource GetTargetAudioSource(ushort trackIndex) => trackIndex < m_Targets.Length ? m_Targets[trackIndex] : null;
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { if (trackIndex < m_Mute.Length) m_Mute[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) => trackIndex < m_Mute.Length && m_Mute[trackIndex];
        /// <summary>
        /// Does nothing, so every track stays as it was, unlike Unity, where this turns a track's
        /// decoding on or off.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }

        bool HasSource => source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null || !string.IsNullOrEmpty(url);

        void ITicker.Tick()
        {
            if (!isActiveAndEnabled) return;
            if (!m_Ticked) { m_Ticked = true; if (playOnAwake && !m_Commanded && HasSource) Play(); }
            if (m_PreparePending)
            {
                m_PreparePending = false;
                string err = SourceError();
                if (err != null) { m_PlayRequested = false; errorReceived?.Invoke(this, err); return; }
                isPrepared = true;
                m_Length = MovieLength(url);
                prepareCompleted?.Invoke(this);
            }
            if (!isPrepared || !m_PlayRequested) return;
            if (!isPlaying) { isPlaying = true; isPaused = false; }
            if (!m_StartedFired) { m_StartedFired = true; started?.Invoke(this); return; }
            m_Time += Time.deltaTime;
            if (m_Time >= length)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) m_Time = length > 0 ? m_Time % length : 0;
                else { m_Time = length; isPlaying = false; m_PlayRequested = false; }
            }
        }

        string SourceError()
        {
            if (!HasSource) return "No video source set";
            string u = source == VideoSource.VideoClip && clip != null ? null : url;
            if (u == null) return null;
            // Web URLs pass without any request, so they never raise errorReceived and their
            // length stays 0; Unity fetches them and reports a failure through errorReceived.
            if (u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;
            return File.Exists(LocalPath(u)) ? null : $"Can't play movie [{u}]";
        }

        static string LocalPath(string u) => u.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(u).LocalPath : u;

        /// <summary>The movie's length from its file's mvhd box (in moov): duration / timescale, version 0 or 1; 0 without one.</summary>
        static double MovieLength(string u)
        {
            string path = LocalPath(u);
            if (!File.Exists(path)) return 0.0;
            using var file = File.OpenRead(path);
            return MovieLength(new BinaryReader(file), file.Length);
        }

        static double MovieLength(BinaryReader reader, long end)
        {
            var stream = reader.BaseStream;
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position, size = BigEndian(reader, 4);
                string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1) size = BigEndian(reader, 8);
                else if (size == 0) size = end - start;
                if (size < 8) return 0.0;
                if (type == "moov") return MovieLength(reader, Math.Min(end, start + size));
                if (type == "mvhd")
                {
                    int version = reader.ReadByte();
                    reader.ReadBytes(3 + (version == 1 ? 16 : 8));
                    long timescale = BigEndian(reader, 4), duration = BigEndian(reader, version == 1 ? 8 : 4);
                    return timescale > 0 ? duration / (double)timescale : 0.0;
                }
                stream.Position = start + size;
            }
            return 0.0;
        }

        static long BigEndian(BinaryReader reader, int bytes)
        {
            long value = 0;
            foreach (var b in reader.ReadBytes(bytes)) value = value << 8 | b;
            return value;
        }
    }

    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
}
