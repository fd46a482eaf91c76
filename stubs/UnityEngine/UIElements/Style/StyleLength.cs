// Stand-in for UnityEngine.UIElements.StyleLength (Unity UI Toolkit): a length, or a keyword.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct StyleLength : IStyleValue<Length>, IEquatable<StyleLength>
    {
        Length m_Value;
        StyleKeyword m_Keyword;

        public StyleLength(Length v) : this(v, StyleKeyword.Undefined) { }

        public StyleLength(StyleKeyword keyword) : this(default(Length), keyword) { }

        internal StyleLength(Length v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        public Length value
        {
            // A keyword value reads back here as default(Length). Unity instead returns
            // Length.Auto() for the Auto keyword and Length.None() for None.
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default(Length);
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

        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public StyleLength(float v) : this(new Length(v), StyleKeyword.Undefined) { }
        public static implicit operator StyleLength(float v) => new StyleLength(new Length(v));

        public static bool operator ==(StyleLength lhs, StyleLength rhs) => lhs.Equals(rhs);
        public static bool operator !=(StyleLength lhs, StyleLength rhs) => !lhs.Equals(rhs);

        public bool Equals(StyleLength other) => m_Keyword == other.m_Keyword && EqualityComparer<Length>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleLength o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString();
    }
}
