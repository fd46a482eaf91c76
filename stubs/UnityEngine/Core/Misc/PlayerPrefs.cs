// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/value store persisted as JSON in persistentDataPath/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload()
        {
            lock (s_Values)
            {
                s_Values.Clear();
                try
                {
                    if (!File.Exists(FilePath)) return;
                    using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        // stored as {"type": "int"|"float"|"string", "value": ...}
                        var t = p.Value.GetProperty("type").GetString();
                        var v = p.Value.GetProperty("value");
                        s_Values[p.Name] = t switch { "int" => v.GetInt32(), "float" => v.GetSingle(), _ => (object)v.GetString() };
                    }
                }
                catch (Exception e) { Debug.LogWarning($"PlayerPrefs could not be read: {e.Message}"); }
            }
        }

        public static void Save()
        {
            lock (s_Values)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    using var ms = new MemoryStream();
                    using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                    {
                        w.WriteStartObject();
                        foreach (var kv in s_Values)
                        {
                            w.WriteStartObject(kv.Key);
                            switch (kv.Value)
                            {
                                case int i: w.WriteString("type", "int"); w.WriteNumber("value", i); break;
                                case float f: w.WriteString("type", "float"); w.WriteNumber("value", f); break;
                                default: w.WriteString("type", "string"); w.WriteString("value", (string)kv.Value); break;
                            }
                            w.WriteEndObject();
                        }
                        w.WriteEndObject();
                    }
                    File.WriteAllBytes(FilePath, ms.ToArray());
                }
                catch (Exception e) { Debug.LogWarning($"PlayerPrefs could not be saved: {e.Message}"); }
            }
        }

        /// <summary>
        /// Each SetInt, SetFloat, SetString, DeleteKey and DeleteAll rewrites the whole file at
        /// once here, while Unity keeps changes in memory until Save is called or the application
        /// quits.
        /// </summary>
        static void Set(string key, object value) { lock (s_Values) s_Values[key] = value; Save(); }
        static object Get(string key) { lock (s_Values) return s_Values.TryGetValue(key, out var v) ? v : null; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key) is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
        public static bool HasKey(string key) { lock (s_Values) return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Values) s_Values.Remove(key); Save(); }
        public static void DeleteAll() { lock (s_Values) s_Values.Clear(); Save(); }
    }
}
