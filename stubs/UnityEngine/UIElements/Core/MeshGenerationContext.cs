// Stand-in for UnityEngine.UIElements.MeshGenerationContext, MeshWriteData and Vertex (Unity UI Toolkit): what generateVisualContent receives; nothing is drawn.
using System;

namespace UnityEngine.UIElements
{
    public struct Vertex
    {
        public static readonly float nearZ = -1f;
        public Vector3 position;
        public Color32 tint;
        public Vector2 uv;
    }

    public class MeshWriteData
    {
        public int vertexCount { get; internal set; }
        public int indexCount { get; internal set; }
        /// <summary>
        /// This is always the whole unit square here. In Unity, a texture packed into an atlas
        /// yields its sub-rectangle.
        /// </summary>
        public Rect uvRegion => new Rect(0, 0, 1, 1);
        public void SetNextVertex(Vertex vertex) { }
        public void SetNextIndex(ushort index) { }
        public void SetAllVertices(Vertex[] vertices) { }
        public void SetAllIndices(ushort[] indices) { }
    }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement ve)
        {
            visualElement = ve;
        }

        public VisualElement visualElement { get; }

        public Painter2D painter2D { get; } = new Painter2D();

        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null) =>
            new MeshWriteData { vertexCount = vertexCount, indexCount = indexCount };

        public void DrawText(string text, Vector2 pos, float fontSize, Color color) { }
    }
}
