// Stand-in for UnityEngine.UIElements.StyleTranslate (Unity UI Toolkit): a translation, or a keyword.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct StyleTranslate : IStyleValue<Translate>, IEquatable<StyleTranslate>
    {
        Translate m_Value;
        StyleKeyword m_Keyword;

        public StyleTranslate(Translate v) : this(v, StyleKeyword.Undefined) { }

        public StyleTranslate(StyleKeyword keyword) : this(default(Translate), keyword) { }

        internal StyleTranslate(Translate v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        public Translate value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default(Translate);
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

        public static implicit operator StyleTranslate(StyleKeyword keyword) => new StyleTranslate(keyword);
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);

        public static bool operator ==(StyleTranslate lhs, StyleTranslate rhs) => lhs.Equals(rhs);
        public static bool operator !=(StyleTranslate lhs, StyleTranslate rhs) => !lhs.Equals(rhs);

        public bool Equals(StyleTranslate other) => m_Keyword == other.m_Keyword && EqualityComparer<Translate>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleTranslate o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }
}
