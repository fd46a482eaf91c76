// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere for Physics.Raycast.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The ray test is done in world space, with the local radius scaled by the largest absolute
    /// lossy-scale axis, and a ray that starts inside the sphere misses it.
    /// </summary>
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius * 2f);

        internal override bool IntersectRay(Ray ray, out float t, out Vector3 normal, out int triangle, out Vector3 bary)
        {
            triangle = -1; bary = default; normal = default; t = 0;
            var c = transform.TransformPoint(center); float r = WorldRadius;
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc < 0) return false; // starts inside
            float disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0) return false;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }
}
