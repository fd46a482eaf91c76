// Stand-in for UnityEngine.Time (Unity engine): simulated clock, 1/60 s per frame; realtimeSinceStartup is real.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameStep = 1f / 60f;
        internal static Stopwatch s_Real = Stopwatch.StartNew();
        internal static float s_LevelLoadTime;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// fixedTime and smoothDeltaTime just mirror time and deltaTime here; Unity steps fixedTime
        /// by fixedDeltaTime and smooths smoothDeltaTime over frames.
        /// </summary>
        public static float fixedTime => time;
        public static float smoothDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        public static float realtimeSinceStartup => (float)s_Real.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Real.Elapsed.TotalSeconds;
        public static double timeAsDouble => time;
        public static int frameCount => StandIn.EngineLoop.FrameCount;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = s_LevelLoadTime = 0f;
            timeScale = 1f; fixedDeltaTime = 0.02f;
            s_Real = Stopwatch.StartNew();
        }

        internal static void Advance()
        {
            unscaledDeltaTime = FrameStep;
            unscaledTime += FrameStep;
            deltaTime = FrameStep * timeScale;
            time += deltaTime;
        }
    }
}
