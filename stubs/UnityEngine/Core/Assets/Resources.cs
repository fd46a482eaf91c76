// Stand-in for UnityEngine.Resources (Unity engine): loads files under <app base>/Resources by path without extension;
// loaders per type and extension (textures, text; other modules register theirs) and named built-in assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<(Type type, string[] exts, Func<string, Object> load)> s_Loaders = new List<(Type, string[], Func<string, Object>)>();
        static readonly Dictionary<string, Func<Object>> s_Builtins = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static Resources()
        {
            string[] images = { ".png", ".jpg", ".jpeg" };
            RegisterLoader(typeof(Texture2D), images, LoadTexture);
            RegisterLoader(typeof(Sprite), images, f => { var t = LoadTexture(f); return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)); });
            RegisterLoader(typeof(TextAsset), new[] { ".txt", ".csv", ".json", ".bytes", ".xml", ".html", ".htm", ".yaml", ".md" }, f => new TextAsset(File.ReadAllBytes(f)));
        }

        static Texture2D LoadTexture(string file)
        {
            var t = new Texture2D(2, 2);
            t.LoadImage(File.ReadAllBytes(file));
            return t;
        }

        /// <summary>Adds a loader for files with these extensions (e.g. ".uxml") producing objects of the given type.</summary>
        public static void RegisterLoader(Type type, string[] extensions, Func<string, Object> load)
        {
            // Unity's Resources has no way to register loaders. This stub reads files from disk,
            // so each extension needs a loader here, and because each new one is inserted at the
            // front, a later registration for the same extension is tried before the built-in
            // ones.
            lock (s_Loaders) s_Loaders.Insert(0, (type, extensions.Select(e => e.StartsWith(".") ? e.ToLowerInvariant() : "." + e.ToLowerInvariant()).ToArray(), load));
        }

        /// <summary>Registers an engine asset (e.g. a Material or a prefab GameObject) under a Resources path.</summary>
        public static void RegisterBuiltin(string path, Func<Object> factory) { lock (s_Builtins) s_Builtins[Normalize(path)] = factory; }

        internal static void Reset() { lock (s_Cache) s_Cache.Clear(); }

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim().Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            var type = systemTypeInstance ?? typeof(Object);
            lock (s_Cache)
                if (s_Cache.TryGetValue((path.ToLowerInvariant(), type), out var hit) && Object.IsAlive(hit)) return hit;
            var obj = LoadUncached(path, type);
            if (obj != null) lock (s_Cache) s_Cache[(path.ToLowerInvariant(), type)] = obj;
            return obj;
        }

        static Object LoadUncached(string path, Type type)
        {
            Func<Object> factory;
            lock (s_Builtins) s_Builtins.TryGetValue(path, out factory);
            if (factory != null)
            {
                var b = factory();
                if (b != null && type.IsInstanceOfType(b)) return b;
            }
            foreach (var file in Candidates(path))
            {
                var obj = FromFile(file, type);
                if (obj != null) return obj;
            }
            return null;
        }

        static IEnumerable<string> Candidates(string path)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? ""), name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta"))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1);
        }

        static Object FromFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            List<(Type type, string[] exts, Func<string, Object> load)> loaders;
            lock (s_Loaders) loaders = s_Loaders.ToList();
            foreach (var l in loaders.Where(l => l.exts.Contains(ext) && type.IsAssignableFrom(l.type)).OrderBy(l => type == typeof(Object) && l.type == typeof(Sprite) ? 1 : 0))
            {
                try
                {
                    var obj = l.load(file);
                    if (obj == null) continue;
                    obj.name = Path.GetFileNameWithoutExtension(file);
                    return obj;
                }
                catch (Exception e) { Debug.LogError($"Resources: could not load '{file}': {e.Message}"); }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) { var one = Load(path, systemTypeInstance); return one != null ? new[] { one } : Array.Empty<Object>(); }
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load((path.Length > 0 ? path + "/" : "") + Path.GetFileNameWithoutExtension(f), systemTypeInstance))
                .Where(o => o != null).Distinct().ToArray();
        }

        /// <summary>
        /// Unity unloads the asset from memory. This stub only drops the cache entries that hold
        /// the object and leaves the object itself as it was, so a later Load of that path loads it
        /// again.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { lock (s_Cache) foreach (var k in s_Cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) s_Cache.Remove(k); }
        /// <summary>
        /// Unity unloads assets that nothing references any more. This stub unloads nothing and
        /// returns at once.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.SetDone(); return op; }
    }
}
