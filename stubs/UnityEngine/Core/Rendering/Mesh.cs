// Stand-in for UnityEngine.Mesh (Unity engine): vertex and index data with computed normals and bounds.
using System;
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
            set
            {
                m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                if (indexFormat == Rendering.IndexFormat.UInt16 && m_Vertices.Length > 65535)
                    Debug.LogError($"Mesh.vertices is too large. A mesh may not have more than 65000 vertices.");
                RecalculateBounds();
            }
        }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
        public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
        public int[] triangles { get => m_SubMeshes.SelectMany(s => s).ToArray(); set { m_SubMeshes = new List<int[]> { CheckIndices(value) }; } }
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); if (value >= 1 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        int[] CheckIndices(int[] t)
        {
            t = (int[])(t ?? new int[0]).Clone();
            if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return new int[0]; }
            if (t.Any(i => i < 0 || i >= m_Vertices.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return new int[0]; }
            return t;
        }

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            m_SubMeshes[submesh] = CheckIndices(triangles);
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; }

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
