// Stand-in for UnityEngine.UIElements.StyleBackground (Unity UI Toolkit): a background image, or a keyword. Its only implicit conversion from a reference type is from Texture2D, so `= null` binds there.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct StyleBackground : IStyleValue<Background>, IEquatable<StyleBackground>
    {
        Background m_Value;
        StyleKeyword m_Keyword;

        public StyleBackground(Background v) : this(v, StyleKeyword.Undefined) { }

        public StyleBackground(StyleKeyword keyword) : this(default(Background), keyword) { }

        internal StyleBackground(Background v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        public Background value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default(Background);
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        /// <summary>
        /// Unity's StyleBackground also converts from Sprite and VectorImage; this stub takes
        /// Texture2D as its only image type.
        /// </summary>
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v), StyleKeyword.Undefined) { }
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);

        public static bool operator ==(StyleBackground lhs, StyleBackground rhs) => lhs.Equals(rhs);
        public static bool operator !=(StyleBackground lhs, StyleBackground rhs) => !lhs.Equals(rhs);

        public bool Equals(StyleBackground other) => m_Keyword == other.m_Keyword && EqualityComparer<Background>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleBackground o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }
}
