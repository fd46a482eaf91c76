// Stand-in for UnityEngine.UIElements.StyleInt (Unity UI Toolkit): an int, or a keyword.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct StyleInt : IStyleValue<int>, IEquatable<StyleInt>
    {
        int m_Value;
        StyleKeyword m_Keyword;

        public StyleInt(int v) : this(v, StyleKeyword.Undefined) { }

        public StyleInt(StyleKeyword keyword) : this(default(int), keyword) { }

        internal StyleInt(int v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        public int value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default(int);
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

        public static implicit operator StyleInt(StyleKeyword keyword) => new StyleInt(keyword);
        public static implicit operator StyleInt(int v) => new StyleInt(v);

        public static bool operator ==(StyleInt lhs, StyleInt rhs) => lhs.Equals(rhs);
        public static bool operator !=(StyleInt lhs, StyleInt rhs) => !lhs.Equals(rhs);

        public bool Equals(StyleInt other) => m_Keyword == other.m_Keyword && EqualityComparer<int>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleInt o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }
}
