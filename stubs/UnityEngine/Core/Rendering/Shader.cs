// Stand-in for UnityEngine.Shader (Unity engine): a named shader; Find always succeeds; property ids are stable per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        internal Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var s) || !IsAlive(s)) s_Shaders[name] = s = new Shader(name);
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) { id = s_Ids.Count + 1; s_Ids[name] = id; s_Names[id] = name; }
                return id;
            }
        }
        internal static string NameOf(int id) { lock (s_Ids) return s_Names.TryGetValue(id, out var n) ? n : "#" + id; }

        /// <summary>
        /// Every shader here reports 2000, whereas Unity returns the queue that the shader itself
        /// declares.
        /// </summary>
        public int renderQueue => 2000;
    }
}
