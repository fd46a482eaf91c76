// Stand-in for TriLibCore ObjReader (OBJ: v with optional r g b, vt, vn, f polygons fanned into triangles; o and g start child meshes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TriLibCore
{
    internal static class ObjReader
    {
        public static List<MeshData> Read(string path)
        {
            var positions = new List<Vector3>(); var colors = new List<Color>(); var uvs = new List<Vector2>(); var normals = new List<Vector3>();
            var meshes = new List<MeshData>();
            string defaultName = Path.GetFileNameWithoutExtension(path);
            MeshData current = null;
            Dictionary<(int, int, int), int> map = null;
            bool allCornersHaveNormals = true;
            var corners = new List<int>();
            int lineNo = 0;

            void Start(string name)
            {
                if (current != null && current.Triangles.Count == 0) { current.Name = name; return; }
                if (current != null) Finish();
                current = new MeshData(name); map = new Dictionary<(int, int, int), int>(); allCornersHaveNormals = true;
            }
            void Finish()
            {
                if (!allCornersHaveNormals) current.Normals.Clear();
                if (!current.UVs.Any(u => u != Vector2.zero)) current.UVs.Clear();
                meshes.Add(current);
            }

            foreach (var raw in File.ReadLines(path))
            {
                lineNo++;
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Lines such as mtllib and usemtl match no case and are skipped, so OBJ materials
                // are never read, unlike TriLib, which applies MTL materials.
                switch (t[0])
                {
                    case "v":
                        positions.Add(new Vector3(F(t, 1, lineNo), F(t, 2, lineNo), F(t, 3, lineNo)));
                        if (t.Length >= 7) colors.Add(new Color(F(t, 4, lineNo), F(t, 5, lineNo), F(t, 6, lineNo), 1f));
                        break;
                    case "vt": uvs.Add(new Vector2(F(t, 1, lineNo), t.Length > 2 ? F(t, 2, lineNo) : 0f)); break;
                    case "vn": normals.Add(new Vector3(F(t, 1, lineNo), F(t, 2, lineNo), F(t, 3, lineNo))); break;
                    case "o":
                    case "g":
                        Start(t.Length > 1 ? string.Join(" ", t.Skip(1)) : defaultName);
                        break;
                    case "f":
                        if (current == null) Start(defaultName);
                        corners.Clear();
                        for (int i = 1; i < t.Length; i++)
                        {
                            var parts = t[i].Split('/');
                            int v = Index(parts[0], positions.Count, lineNo);
                            int vt = parts.Length > 1 && parts[1].Length > 0 ? Index(parts[1], uvs.Count, lineNo) : -1;
                            int vn = parts.Length > 2 && parts[2].Length > 0 ? Index(parts[2], normals.Count, lineNo) : -1;
                            if (vn < 0) allCornersHaveNormals = false;
                            if (!map.TryGetValue((v, vt, vn), out int k))
                            {
                                k = current.Positions.Count;
                                map[(v, vt, vn)] = k;
                                current.Positions.Add(positions[v]);
                                current.UVs.Add(vt >= 0 ? uvs[vt] : Vector2.zero);
                                current.Normals.Add(vn >= 0 ? normals[vn] : Vector3.zero);
                                if (colors.Count == positions.Count) current.Colors.Add(colors[v]);
                            }
                            corners.Add(k);
                        }
                        current.AddPolygon(corners);
                        break;
                }
            }
            if (current != null && current.Triangles.Count > 0) Finish();
            if (meshes.Count == 0 && positions.Count > 0)
            {
                // Only vertices (a point cloud): one mesh holding them, without triangles.
                var cloud = new MeshData(current?.Name ?? defaultName);
                cloud.Positions.AddRange(positions);
                if (colors.Count == positions.Count) cloud.Colors.AddRange(colors);
                meshes.Add(cloud);
            }
            if (meshes.Count == 0) throw new InvalidDataException($"{Path.GetFileName(path)} holds no geometry.");
            // Colours written as 0..255 are brought to 0..1.
            foreach (var m in meshes)
                if (m.Colors.Any(c => c.r > 1f || c.g > 1f || c.b > 1f))
                    for (int i = 0; i < m.Colors.Count; i++) m.Colors[i] = new Color(m.Colors[i].r / 255f, m.Colors[i].g / 255f, m.Colors[i].b / 255f, 1f);
            return meshes;
        }

        static float F(string[] t, int i, int line)
        {
            if (i >= t.Length || !float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                throw new InvalidDataException($"OBJ line {line}: a number is missing or malformed.");
            return f;
        }

        static int Index(string s, int count, int line)
        {
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) || i == 0)
                throw new InvalidDataException($"OBJ line {line}: bad index '{s}'.");
            int k = i > 0 ? i - 1 : count + i;
            if (k < 0 || k >= count) throw new InvalidDataException($"OBJ line {line}: index {i} is out of range.");
            return k;
        }
    }
}
