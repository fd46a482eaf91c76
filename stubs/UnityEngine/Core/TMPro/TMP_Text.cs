// Stand-in for TMPro.TMP_Text (TextMesh Pro package): text values; the preferred size is estimated.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        // No glyphs are rasterised: width is estimated from an average advance of 0.5 em per character.
        public Vector2 GetPreferredValues(string s)
        {
            s ??= "";
            var lines = s.Split('\n');
            int longest = 0;
            foreach (var l in lines) if (l.Length > longest) longest = l.Length;
            float em = fontSize * Scale;
            return new Vector2(longest * em * 0.5f, lines.Length * em * 1.2f);
        }
        internal virtual float Scale => 1f;
    }
}
