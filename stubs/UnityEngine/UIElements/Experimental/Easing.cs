// Stand-in for UnityEngine.UIElements.Experimental.Easing (Unity UI Toolkit): easing curves for animations (the namespace is imported by the app).
using System;

namespace UnityEngine.UIElements.Experimental
{
    public static class Easing
    {
        public static float Step(float t) => t < 0.5f ? 0f : 1f;
        public static float Linear(float t) => t;
        public static float InQuad(float t) => t * t;
        public static float OutQuad(float t) => t * (2f - t);
        public static float InOutQuad(float t) => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
        public static float InCubic(float t) => t * t * t;
        public static float OutCubic(float t) => 1f - MathF.Pow(1f - t, 3f);
        public static float InOutCubic(float t) => t < 0.5f ? 4f * t * t * t : 1f - MathF.Pow(-2f * t + 2f, 3f) / 2f;
        public static float InSine(float t) => 1f - MathF.Cos(t * MathF.PI / 2f);
        public static float OutSine(float t) => MathF.Sin(t * MathF.PI / 2f);
        public static float InOutSine(float t) => -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
    }
}
