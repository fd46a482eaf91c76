// Stand-in for UnityEngine.MeshCollider (Unity engine): ray tests against its mesh's triangles (front faces unless Physics.queriesHitBackfaces).
using System;

namespace UnityEngine
{
    public sealed class MeshCollider : Collider
    {
        Mesh m_Mesh;
        Vector3[] m_Verts; int[] m_Tris; Vector2[] m_UV;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Verts = null; } }
        /// <summary>
        /// convex is only stored: rays always test the mesh triangles, unlike Unity, where a convex
        /// MeshCollider collides as its convex hull.
        /// </summary>
        public bool convex { get; set; }
        public override Bounds bounds => m_Mesh == null ? default : Renderer.TransformBounds(m_Mesh.bounds, transform.localToWorldMatrix);

        void Cook()
        {
            if (m_Verts != null && m_Verts.Length == m_Mesh.vertexCount) return;
            m_Verts = m_Mesh.vertices; m_Tris = m_Mesh.triangles; m_UV = m_Mesh.uv;
        }
        internal Vector2 UVAt(int tri, Vector3 b) =>
            m_UV == null || m_UV.Length != m_Verts.Length ? Vector2.zero
            : m_UV[m_Tris[tri * 3]] * b.x + m_UV[m_Tris[tri * 3 + 1]] * b.y + m_UV[m_Tris[tri * 3 + 2]] * b.z;

        internal override bool IntersectRay(Ray ray, out float t, out Vector3 normal, out int triangle, out Vector3 bary)
        {
            t = float.PositiveInfinity; normal = default; triangle = -1; bary = default;
            if (m_Mesh == null || !IsAlive(m_Mesh)) return false;
            Cook();
            ToLocal(ray, out var o, out var d, out var w2l);
            bool twoSided = Physics.queriesHitBackfaces;
            Vector3 bestN = default;
            for (int i = 0; i + 2 < m_Tris.Length; i += 3)
            {
                Vector3 a = m_Verts[m_Tris[i]], b = m_Verts[m_Tris[i + 1]], c = m_Verts[m_Tris[i + 2]];
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                var n = Vector3.Cross(e1, e2);
                if (!twoSided && Vector3.Dot(n, d) >= 0) continue;
                float inv = 1f / det;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) * inv;
                if (v < 0 || u + v > 1) continue;
                float tt = Vector3.Dot(e2, q) * inv;
                if (tt < 0 || tt >= t) continue;
                t = tt; triangle = i / 3; bary = new Vector3(1 - u - v, u, v); bestN = Vector3.Dot(n, d) > 0 ? -n : n;
            }
            if (triangle < 0) return false;
            normal = NormalToWorld(w2l, bestN);
            return true;
        }
    }
}
