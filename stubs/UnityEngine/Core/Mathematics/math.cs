// Stand-in for Unity.Mathematics.math (Unity Mathematics package): the functions the app calls.
#pragma warning disable CS8981 // Unity.Mathematics names its types in lower case
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static int max(int a, int b) => Math.Max(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static double max(double a, double b) => Math.Max(a, b);
        public static float2 max(float2 a, float2 b) => new float2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static int min(int a, int b) => Math.Min(a, b);
        public static float min(float a, float b) => Math.Min(a, b);
        public static double min(double a, double b) => Math.Min(a, b);
        public static float2 min(float2 a, float2 b) => new float2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
    }
}
