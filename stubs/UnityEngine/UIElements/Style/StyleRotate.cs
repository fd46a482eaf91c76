// Stand-in for UnityEngine.UIElements.StyleRotate (Unity UI Toolkit): a rotation, or a keyword.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct StyleRotate : IStyleValue<Rotate>, IEquatable<StyleRotate>
    {
        Rotate m_Value;
        StyleKeyword m_Keyword;

        public StyleRotate(Rotate v) : this(v, StyleKeyword.Undefined) { }

        public StyleRotate(StyleKeyword keyword) : this(default(Rotate), keyword) { }

        internal StyleRotate(Rotate v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        public Rotate value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default(Rotate);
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

        public static implicit operator StyleRotate(StyleKeyword keyword) => new StyleRotate(keyword);
        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);

        public static bool operator ==(StyleRotate lhs, StyleRotate rhs) => lhs.Equals(rhs);
        public static bool operator !=(StyleRotate lhs, StyleRotate rhs) => !lhs.Equals(rhs);

        public bool Equals(StyleRotate other) => m_Keyword == other.m_Keyword && EqualityComparer<Rotate>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleRotate o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }
}
