// Stand-in helper (no Unity counterpart): the few shaders whose picture the app reads back get a fragment program here,
// registered by the plug-in stand-in that owns the shader; Camera.Render draws the renderers using them.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class ShaderPrograms
    {
        static readonly Dictionary<string, Func<Material, Vector3, Color?>> s_Programs = new Dictionary<string, Func<Material, Vector3, Color?>>();

        /// <summary>The colour a material of this shader shows at a world point of its surface (null: nothing drawn there).</summary>
        public static void Register(string shaderName, Func<Material, Vector3, Color?> fragment) { lock (s_Programs) s_Programs[shaderName] = fragment; }

        internal static Func<Material, Vector3, Color?> Find(Material material)
        {
            var name = material != null && material.shader != null ? material.shader.name : null;
            if (name == null) return null;
            lock (s_Programs) return s_Programs.TryGetValue(name, out var f) ? f : null;
        }
    }
}
