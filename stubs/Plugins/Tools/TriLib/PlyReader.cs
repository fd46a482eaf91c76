// Stand-in for TriLibCore PlyReader (ascii and binary little/big endian PLY: vertex x y z, normals, colours, uv; face index lists).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace TriLibCore
{
    internal static class PlyReader
    {
        class Property { public string Name, Type, CountType; public bool IsList => CountType != null; }
        class Element { public string Name; public long Count; public readonly List<Property> Props = new List<Property>(); }

        public static List<MeshData> Read(string path)
        {
            using var stream = new BufferedStream(File.OpenRead(path));
            if (Line(stream) != "ply") throw new InvalidDataException($"{Path.GetFileName(path)} is not a PLY file.");
            string format = null;
            var elements = new List<Element>();
            for (string line; (line = Line(stream)) != "end_header";)
            {
                if (line == null) throw new InvalidDataException("PLY header has no end_header.");
                var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "format") format = t[1];
                else if (t[0] == "element") elements.Add(new Element { Name = t[1], Count = long.Parse(t[2], CultureInfo.InvariantCulture) });
                else if (t[0] == "property" && elements.Count > 0)
                    elements[^1].Props.Add(t[1] == "list" ? new Property { CountType = t[2], Type = t[3], Name = t[4] } : new Property { Type = t[1], Name = t[2] });
            }
            Func<string, double> read = format switch
            {
                "ascii" => Ascii(stream),
                "binary_little_endian" => type => Binary(stream, type, true),
                "binary_big_endian" => type => Binary(stream, type, false),
                _ => throw new InvalidDataException($"PLY format '{format}' is not supported."),
            };

            var mesh = new MeshData(Path.GetFileNameWithoutExtension(path));
            var corners = new List<int>();
            foreach (var el in elements)
            {
                var idx = el.Props.Select((p, i) => (p.Name, i)).ToDictionary(x => x.Name, x => x.i);
                int P(params string[] names) { foreach (var n in names) if (idx.TryGetValue(n, out int i)) return i; return -1; }
                int x = P("x"), y = P("y"), z = P("z"), nx = P("nx"), ny = P("ny"), nz = P("nz");
                int r = P("red", "r", "diffuse_red"), g = P("green", "g", "diffuse_green"), b = P("blue", "b", "diffuse_blue"), a = P("alpha", "a");
                int u = P("u", "s", "texture_u"), v = P("v", "t", "texture_v"), list = P("vertex_indices", "vertex_index");
                var row = new double[el.Props.Count];
                for (long n = 0; n < el.Count; n++)
                {
                    corners.Clear();
                    for (int i = 0; i < el.Props.Count; i++)
                    {
                        var p = el.Props[i];
                        if (!p.IsList) { row[i] = read(p.Type); continue; }
                        int count = (int)read(p.CountType);
                        for (int c = 0; c < count; c++)
                        {
                            double value = read(p.Type);
                            if (i == list && el.Name == "face") corners.Add((int)value);
                        }
                    }
                    if (el.Name == "vertex")
                    {
                        if (x < 0 || y < 0 || z < 0) throw new InvalidDataException("PLY vertices lack x, y or z.");
                        mesh.Positions.Add(new Vector3((float)row[x], (float)row[y], (float)row[z]));
                        if (nx >= 0 && ny >= 0 && nz >= 0) mesh.Normals.Add(new Vector3((float)row[nx], (float)row[ny], (float)row[nz]));
                        if (r >= 0 && g >= 0 && b >= 0)
                            mesh.Colors.Add(new Color(C(el, r, row), C(el, g, row), C(el, b, row), a >= 0 ? C(el, a, row) : 1f));
                        if (u >= 0 && v >= 0) mesh.UVs.Add(new Vector2((float)row[u], (float)row[v]));
                    }
                    else if (el.Name == "face" && corners.Count >= 3)
                    {
                        if (corners.Any(k => k < 0 || k >= mesh.Positions.Count)) throw new InvalidDataException("PLY face index out of range.");
                        mesh.AddPolygon(corners);
                    }
                }
            }
            if (mesh.Positions.Count == 0) throw new InvalidDataException($"{Path.GetFileName(path)} holds no vertices.");
            return new List<MeshData> { mesh };
        }

        // Integer colour channels are 0..255; float ones are 0..1 already.
        static float C(Element el, int i, double[] row) =>
            el.Props[i].Type is "float" or "float32" or "double" or "float64" ? (float)row[i] : (float)(row[i] / 255.0);

        static string Line(Stream s)
        {
            var sb = new StringBuilder();
            for (int c; (c = s.ReadByte()) != '\n';)
            {
                if (c < 0) return sb.Length > 0 ? sb.ToString().Trim() : null;
                sb.Append((char)c);
            }
            return sb.ToString().Trim();
        }

        static Func<string, double> Ascii(Stream s)
        {
            var tokens = new StreamReader(s, Encoding.ASCII).ReadToEnd().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int next = 0;
            return _ => next < tokens.Length ? double.Parse(tokens[next++], NumberStyles.Float, CultureInfo.InvariantCulture)
                : throw new InvalidDataException("PLY body ends early.");
        }

        static double Binary(Stream s, string type, bool little)
        {
            int size = type switch
            {
                "char" or "int8" or "uchar" or "uint8" => 1,
                "short" or "int16" or "ushort" or "uint16" => 2,
                "int" or "int32" or "uint" or "uint32" or "float" or "float32" => 4,
                "double" or "float64" => 8,
                _ => throw new InvalidDataException($"PLY property type '{type}' is not supported."),
            };
            Span<byte> b = stackalloc byte[8];
            var span = b.Slice(0, size);
            s.ReadExactly(span);
            if (size > 1 && little != BitConverter.IsLittleEndian) span.Reverse();
            return type switch
            {
                "char" or "int8" => (sbyte)span[0],
                "uchar" or "uint8" => span[0],
                "short" or "int16" => BitConverter.ToInt16(span),
                "ushort" or "uint16" => BitConverter.ToUInt16(span),
                "int" or "int32" => BitConverter.ToInt32(span),
                "uint" or "uint32" => BitConverter.ToUInt32(span),
                "float" or "float32" => BitConverter.ToSingle(span),
                _ => BitConverter.ToDouble(span),
            };
        }
    }
}
