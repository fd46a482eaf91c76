// Stand-in for UnityEngine.Material (Unity engine): a shader plus property values and keywords held in dictionaries.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            m_Props = new Dictionary<string, object>(source.m_Props);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : shader?.renderQueue ?? 2000; set => m_RenderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new HashSet<string>(value ?? new string[0]); }

        static string N(int id) => Shader.NameOf(id);
        T Get<T>(string n, T def) => m_Props.TryGetValue(n, out var v) && v is T t ? t : def;

        /// <summary>
        /// This is true for any name ever set, plus _Color and _MainTex, whatever the shader is.
        /// Unity answers from the shader's declared properties, so setting a property the shader
        /// lacks does not make it true.
        /// </summary>
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public bool HasProperty(int nameID) => HasProperty(N(nameID));
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(N(nameID), value);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out var v) ? v is int i ? i : v is float f ? f : 0f : 0f;
        public float GetFloat(int nameID) => GetFloat(N(nameID));
        public void SetInt(string name, int value) => m_Props[name] = value;
        public void SetInt(int nameID, int value) => SetInt(N(nameID), value);
        public int GetInt(string name) => m_Props.TryGetValue(name, out var v) ? v is int i ? i : v is float f ? (int)f : 0 : 0;
        public int GetInt(int nameID) => GetInt(N(nameID));
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(N(nameID), value);
        public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : default : name == "_Color" ? Color.white : default;
        public Color GetColor(int nameID) => GetColor(N(nameID));
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(N(nameID), value);
        public Vector4 GetVector(string name) => m_Props.TryGetValue(name, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public Vector4 GetVector(int nameID) => GetVector(N(nameID));
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => SetMatrix(N(nameID), value);
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public Matrix4x4 GetMatrix(int nameID) => GetMatrix(N(nameID));
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(N(nameID), value);
        public Texture GetTexture(string name) => m_Props.TryGetValue(name, out var v) ? v as Texture : null;
        public Texture GetTexture(int nameID) => GetTexture(N(nameID));
        /// <summary>
        /// Offset and scale are kept under separate keys, so GetVector(name + "_ST") does not see
        /// them. In Unity, both live in that one vector: scale in xy and offset in zw.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST.offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST.scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        internal override Object CloneAsset() => new Material(this);
    }
}
