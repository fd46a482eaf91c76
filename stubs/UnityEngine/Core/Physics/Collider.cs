// Stand-in for UnityEngine.Collider (Unity engine): base of the shapes that Physics.Raycast tests in world space.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => default;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IntersectRay(ray, out float t, out Vector3 normal, out int tri, out Vector3 bary) || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = this, triangleIndex = tri, barycentricCoordinate = bary };
            if (this is MeshCollider mc && tri >= 0) hitInfo.textureCoord = mc.UVAt(tri, bary);
            return true;
        }

        // World-space ray test; t is the distance along the (normalized) ray direction.
        internal virtual bool IntersectRay(Ray ray, out float t, out Vector3 normal, out int triangle, out Vector3 bary)
        { t = 0; normal = default; triangle = -1; bary = default; return false; }

        // Brings a ray into local space keeping its parameter t (world point = origin + t * direction).
        internal void ToLocal(Ray ray, out Vector3 o, out Vector3 d, out Matrix4x4 w2l)
        {
            w2l = transform.worldToLocalMatrix;
            o = w2l.MultiplyPoint3x4(ray.origin);
            d = w2l.MultiplyVector(ray.direction);
        }
        internal static Vector3 NormalToWorld(Matrix4x4 w2l, Vector3 n) => w2l.transpose.MultiplyVector(n).normalized;
    }
}
