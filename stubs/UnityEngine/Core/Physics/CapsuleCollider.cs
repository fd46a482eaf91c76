// Stand-in for UnityEngine.CapsuleCollider (Unity engine): a capsule's values and bounds (rays do not test it).
using System;

namespace UnityEngine
{
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get { var s = Vector3.one * radius * 2f; s[direction] = Math.Max(height, radius * 2f); return Renderer.TransformBounds(new Bounds(center, s), transform.localToWorldMatrix); }
        }
    }
}
