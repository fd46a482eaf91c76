// Stand-in for TriLibCore MeshData (TriLib's in-memory model: one mesh as read from a file, file axes, before it becomes a Unity Mesh).
using System.Collections.Generic;
using UnityEngine;

namespace TriLibCore
{
    internal class MeshData
    {
        public string Name;
        public readonly List<Vector3> Positions = new List<Vector3>();
        /// <summary>Empty, or one per position.</summary>
        public readonly List<Vector3> Normals = new List<Vector3>();
        public readonly List<Vector2> UVs = new List<Vector2>();
        public readonly List<Color> Colors = new List<Color>();
        /// <summary>Counter-clockwise triangles, as files store them.</summary>
        public readonly List<int> Triangles = new List<int>();

        public MeshData(string name) { Name = name; }

        /// <summary>Adds a polygon of vertex indices as a triangle fan.</summary>
        public void AddPolygon(IReadOnlyList<int> corners)
        {
            for (int i = 1; i + 1 < corners.Count; i++) { Triangles.Add(corners[0]); Triangles.Add(corners[i]); Triangles.Add(corners[i + 1]); }
        }
    }
}
