// Stand-in for UnityEngine.UIElements.StyleList<T> (Unity UI Toolkit): a list style value (transition durations, properties), or a keyword.
// It also takes a collection initializer, which the app uses as `style.transitionDuration = new() { new TimeValue(0) }`.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct StyleList<T> : IStyleValue<List<T>>, IEquatable<StyleList<T>>, IEnumerable<T>
    {
        List<T> m_Value;
        StyleKeyword m_Keyword;

        public StyleList(List<T> v)
        {
            m_Value = v;
            m_Keyword = StyleKeyword.Undefined;
        }

        public StyleList(StyleKeyword keyword)
        {
            m_Value = null;
            m_Keyword = keyword;
        }

        public List<T> value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : null;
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

        /// <summary>
        /// Unity's StyleList&lt;T&gt; has no Add and cannot be enumerated. This Add appends to the
        /// held list, creating it if it is null, and resets the keyword to Undefined. A value built
        /// from a keyword therefore becomes a one-item list.
        /// </summary>
        public void Add(T item)
        {
            m_Value ??= new List<T>();
            m_Value.Add(item);
            m_Keyword = StyleKeyword.Undefined;
        }

        public IEnumerator<T> GetEnumerator() => (value ?? new List<T>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator StyleList<T>(StyleKeyword keyword) => new StyleList<T>(keyword);
        public static implicit operator StyleList<T>(List<T> v) => new StyleList<T>(v);

        public static bool operator ==(StyleList<T> lhs, StyleList<T> rhs) => lhs.Equals(rhs);
        public static bool operator !=(StyleList<T> lhs, StyleList<T> rhs) => !lhs.Equals(rhs);

        public bool Equals(StyleList<T> other)
        {
            if (m_Keyword != other.m_Keyword) return false;
            if (ReferenceEquals(m_Value, other.m_Value)) return true;
            if (m_Value == null || other.m_Value == null || m_Value.Count != other.m_Value.Count) return false;
            for (int i = 0; i < m_Value.Count; i++)
                if (!EqualityComparer<T>.Default.Equals(m_Value[i], other.m_Value[i])) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is StyleList<T> o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public override string ToString() => m_Keyword == StyleKeyword.Undefined ? string.Join(", ", m_Value ?? new List<T>()) : m_Keyword.ToString();
    }
}
