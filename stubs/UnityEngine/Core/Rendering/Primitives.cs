// Stand-in for the Unity engine's built-in primitives (GameObject.CreatePrimitive): meshes of Unity's sizes with matching colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();

        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = MeshOf(type);
            // Every primitive gets its own new material. In Unity, all primitives share the one
            // built-in Default-Material.
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = MeshOf(type); break;
            }
            return go;
        }

        static Mesh MeshOf(PrimitiveType type)
        {
            lock (s_Meshes)
            {
                if (s_Meshes.TryGetValue(type, out var m) && Object.IsAlive(m)) return m;
                m = type switch
                {
                    PrimitiveType.Cube => Cube(),
                    PrimitiveType.Plane => Grid(10f, 10),
                    PrimitiveType.Quad => Grid(1f, 1, true),
                    PrimitiveType.Sphere => Lathe(24, 16, a => new Vector2(0.5f * MathF.Sin(a * MathF.PI), -0.5f * MathF.Cos(a * MathF.PI))),
                    PrimitiveType.Cylinder => Lathe(24, 1, a => new Vector2(0.5f, a * 2f - 1f)),
                    _ => Lathe(24, 16, a => new Vector2(0.5f * MathF.Sin(a * MathF.PI), -0.5f * MathF.Cos(a * MathF.PI) + (a < 0.5f ? -0.5f : 0.5f)))
                };
                m.name = type.ToString();
                m.RecalculateNormals();
                return s_Meshes[type] = m;
            }
        }

        static Mesh Cube()
        {
            var v = new List<Vector3>(); var t = new List<int>();
            Vector3[] n = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var f in n)
            {
                Vector3 u = Math.Abs(f.y) > 0.5f ? Vector3.right : Vector3.up, r = Vector3.Cross(u, f);
                int b = v.Count;
                v.Add((f - r - u) * 0.5f); v.Add((f - r + u) * 0.5f); v.Add((f + r + u) * 0.5f); v.Add((f + r - u) * 0.5f);
                t.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
            }
            return new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
        }

        // A flat grid in the XZ plane facing +y (Plane), or in the XY plane facing -z (Quad).
        static Mesh Grid(float size, int cells, bool quad = false)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            for (int j = 0; j <= cells; j++)
                for (int i = 0; i <= cells; i++)
                {
                    float x = (i / (float)cells - 0.5f) * size, y = (j / (float)cells - 0.5f) * size;
                    v.Add(quad ? new Vector3(x, y, 0) : new Vector3(x, 0, y));
                    uv.Add(new Vector2(i / (float)cells, j / (float)cells));
                }
            for (int j = 0; j < cells; j++)
                for (int i = 0; i < cells; i++)
                {
                    int a = j * (cells + 1) + i, b = a + 1, c = a + cells + 1, d = c + 1;
                    t.AddRange(new[] { a, c, d, a, d, b });
                }
            return new Mesh { vertices = v.ToArray(), uv = uv.ToArray(), triangles = t.ToArray() };
        }

        // A surface of revolution about y; profile(a) gives (radius, height) for a in [0, 1].
        static Mesh Lathe(int segments, int rings, Func<float, Vector2> profile)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            for (int j = 0; j <= rings; j++)
            {
                var p = profile(j / (float)rings);
                for (int i = 0; i <= segments; i++)
                {
                    float ang = i / (float)segments * 2f * MathF.PI;
                    v.Add(new Vector3(p.x * MathF.Cos(ang), p.y, p.x * MathF.Sin(ang)));
                }
            }
            for (int j = 0; j < rings; j++)
                for (int i = 0; i < segments; i++)
                {
                    int a = j * (segments + 1) + i, b = a + 1, c = a + segments + 1, d = c + 1;
                    t.AddRange(new[] { a, c, b, b, c, d });
                }
            // Only vertices and triangles are set, so lathed meshes and the cube carry no uv,
            // while Unity's built-in meshes have texture coordinates. With rings = 1 the cylinder
            // is an open tube with no end caps, unlike Unity's capped cylinder. The sphere and
            // capsule use 24 segments, so their vertex counts differ from Unity's meshes.
            return new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
        }
    }
}
