// Stand-in for UnityEngine.GUIStyle and GUIStyleState (Unity engine, immediate-mode GUI): style values only.
namespace UnityEngine
{
    public sealed class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only normal, fontSize, fontStyle and alignment; Unity copies every style setting.
        /// </summary>
        public GUIStyle(GUIStyle other) { normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background }; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }
}
