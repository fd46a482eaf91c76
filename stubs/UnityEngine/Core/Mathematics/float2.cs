// Stand-in for Unity.Mathematics.float2 (Unity Mathematics package): converts to and from UnityEngine.Vector2.
#pragma warning disable CS8981 // Unity.Mathematics names its types in lower case
namespace Unity.Mathematics
{
    public struct float2 : System.IEquatable<float2>
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 f && Equals(f);
        /// <summary>
        /// The hash differs from Unity.Mathematics, which uses math.hash; System.HashCode.Combine
        /// gives values that change from run to run.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }
}
