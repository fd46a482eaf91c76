// Stand-in for TriLibCore StlReader (ASCII and binary STL; equal corner positions shared, facets fanned into triangles).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace TriLibCore
{
    internal static class StlReader
    {
        public static List<MeshData> Read(string path)
        {
            var bytes = File.ReadAllBytes(path);
            var mesh = new MeshData(Path.GetFileNameWithoutExtension(path));
            var shared = new Dictionary<Vector3, int>();
            var corners = new List<int>();
            int Corner(Vector3 p)
            {
                if (!shared.TryGetValue(p, out int k)) { k = mesh.Positions.Count; shared[p] = k; mesh.Positions.Add(p); }
                return k;
            }

            bool binary = bytes.Length >= 84 && 84L + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length;
            if (!binary && Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 5)) != "solid")
                throw new InvalidDataException($"{Path.GetFileName(path)} is neither ASCII nor binary STL.");
            if (binary)
            {
                uint n = BitConverter.ToUInt32(bytes, 80);
                for (long f = 0, o = 84 + 12; f < n; f++, o += 50)
                {
                    corners.Clear();
                    for (int c = 0; c < 3; c++)
                        corners.Add(Corner(new Vector3(BitConverter.ToSingle(bytes, (int)o + c * 12), BitConverter.ToSingle(bytes, (int)o + c * 12 + 4),
                            BitConverter.ToSingle(bytes, (int)o + c * 12 + 8))));
                    mesh.AddPolygon(corners);
                }
            }
            else
            {
                var t = Encoding.ASCII.GetString(bytes).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length > 1 && t[1] != "facet") mesh.Name = t[1];
                for (int i = 0; i < t.Length; i++)
                {
                    if (t[i] == "vertex" && i + 3 < t.Length)
                    {
                        corners.Add(Corner(new Vector3(F(t[i + 1]), F(t[i + 2]), F(t[i + 3]))));
                        i += 3;
                    }
                    else if (t[i] == "endloop") { mesh.AddPolygon(corners); corners.Clear(); }
                }
            }
            if (mesh.Triangles.Count == 0) throw new InvalidDataException($"{Path.GetFileName(path)} holds no facets.");
            return new List<MeshData> { mesh };
        }

        static float F(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f
            : throw new InvalidDataException($"STL: malformed number '{s}'.");
    }
}
