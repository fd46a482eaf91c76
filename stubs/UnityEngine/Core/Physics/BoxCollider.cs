// Stand-in for UnityEngine.BoxCollider (Unity engine): an oriented box for Physics.Raycast.
using System;

namespace UnityEngine
{
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Renderer.TransformBounds(new Bounds(center, size), transform.localToWorldMatrix);

        internal override bool IntersectRay(Ray ray, out float t, out Vector3 normal, out int triangle, out Vector3 bary)
        {
            triangle = -1; bary = default; normal = default; t = 0;
            ToLocal(ray, out var o, out var d, out var w2l);
            Vector3 mn = center - size * 0.5f, mx = center + size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i], s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < 0 || axis < 0) return false; // starts inside or behind
            t = tmin;
            var n = Vector3.zero; n[axis] = sign;
            normal = NormalToWorld(w2l, n);
            return true;
        }
    }
}
