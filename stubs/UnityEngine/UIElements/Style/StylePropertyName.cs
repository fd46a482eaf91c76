// Stand-in for UnityEngine.UIElements.StylePropertyName (Unity UI Toolkit): the USS name of a style property, e.g. "opacity".
using System;

namespace UnityEngine.UIElements
{
    public struct StylePropertyName : IEquatable<StylePropertyName>
    {
        readonly string m_Name;

        public StylePropertyName(string name)
        {
            m_Name = name;
        }

        public static bool IsNullOrEmpty(StylePropertyName propertyName) => string.IsNullOrEmpty(propertyName.m_Name);

        public static implicit operator StylePropertyName(string name) => new StylePropertyName(name);

        public static bool operator ==(StylePropertyName a, StylePropertyName b) => a.Equals(b);
        public static bool operator !=(StylePropertyName a, StylePropertyName b) => !a.Equals(b);
        public bool Equals(StylePropertyName other) => string.Equals(m_Name, other.m_Name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is StylePropertyName n && Equals(n);
        public override int GetHashCode() => m_Name?.GetHashCode() ?? 0;
        public override string ToString() => m_Name;
    }
}
