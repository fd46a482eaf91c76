// Stand-in for UnityEngine.Mesh (Unity engine): vertex and index data with computed normals and bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        public Rendering.IndexFormat indexFormat { get; set; } = Rendering.IndexFormat.UInt16;
        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            // The vertex count is not checked against the current triangles. Unity logs an error
            // when the new array is smaller than the triangle indices need.
            set
            {
                m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                if (indexFormat == Rendering.IndexFormat.UInt16 && m_Vertices.Length > 65535)
                    Debug.LogError($"Mesh.vertices is too large. A mesh may not have more than 65000 vertices.");
                RecalculateBounds();
            }
        }
        /// <summary>
        /// Lengths are not checked against vertexCount here or in uv and colors. For normals, Unity
        /// logs an error when the array size differs from vertices.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
        /// <summary>
        /// Bounds are not recalculated here, only in the vertices setter. Unity recalculates the
        /// bounding volume when triangles are assigned.
        /// </summary>
        public int[] triangles { get => m_SubMeshes.SelectMany(s => s).ToArray(); set { m_SubMeshes = new List<int[]> { CheckIndices(value) }; } }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        int[] CheckIndices(int[] t)
        {
            t = (int[])(t ?? new int[0]).Clone();
            if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return new int[0]; }
            if (t.Any(i => i < 0 || i >= m_Vertices.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return new int[0]; }
            return t;
        }

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] }; m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            m_Bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var sm in m_SubMeshes)
                for (int i = 0; i + 2 < sm.Length; i += 3)
                {
                    var f = Vector3.Cross(m_Vertices[sm[i + 1]] - m_Vertices[sm[i]], m_Vertices[sm[i + 2]] - m_Vertices[sm[i]]);
                    n[sm[i]] += f; n[sm[i + 1]] += f; n[sm[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal override Object CloneAsset()
        {
            var m = (Mesh)ShallowCopy();
            m.m_SubMeshes = m_SubMeshes.Select(s => (int[])s.Clone()).ToList();
            return m;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
