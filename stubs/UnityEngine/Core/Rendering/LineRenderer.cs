// Stand-in for UnityEngine.LineRenderer and LineAlignment (Unity engine): polyline points, widths and colours held as values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds!"); return; }
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        internal override Bounds LocalBounds()
        {
            if (m_Positions.Length == 0) return default;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (var p in m_Positions) b.Encapsulate(p);
            return b;
        }
        public new Bounds bounds
        {
            get
            {
                var b = LocalBounds();
                b.Expand(Math.Max(startWidth, endWidth) * widthMultiplier);
                return useWorldSpace ? b : TransformBounds(b, transform.localToWorldMatrix);
            }
        }

        // A flat ribbon facing +z: two vertices per point, offset by half the width.
        public void BakeMesh(Mesh mesh, bool useTransform = false) => BakeMesh(mesh, null, useTransform);
        /// <summary>
        /// camera, alignment, loop, numCornerVertices and numCapVertices are all ignored, so the
        /// ribbon always lies flat facing +z. Unity turns a View-aligned line toward the camera and
        /// closes a looped line.
        /// </summary>
        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform = false)
        {
            mesh.Clear();
            int n = m_Positions.Length;
            if (n < 2) return;
            var verts = new List<Vector3>(); var tris = new List<int>(); var cols = new List<Color>();
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / (n - 1);
                float w = Mathf.Lerp(startWidth, endWidth, t) * widthMultiplier * 0.5f;
                var dir = (m_Positions[Math.Min(i + 1, n - 1)] - m_Positions[Math.Max(i - 1, 0)]).normalized;
                var side = Vector3.Cross(dir, Vector3.forward).normalized * w;
                var p = m_Positions[i];
                if (useWorldSpace && !useTransform) p = transform.InverseTransformPoint(p);
                verts.Add(p - side); verts.Add(p + side);
                var c = Color.Lerp(startColor, endColor, t); cols.Add(c); cols.Add(c);
                if (i > 0) { int b = (i - 1) * 2; tris.AddRange(new[] { b, b + 1, b + 2, b + 1, b + 3, b + 2 }); }
            }
            mesh.vertices = verts.ToArray(); mesh.triangles = tris.ToArray(); mesh.colors = cols.ToArray();
            mesh.RecalculateNormals();
        }
    }

    public enum LineAlignment { View, TransformZ }
}
