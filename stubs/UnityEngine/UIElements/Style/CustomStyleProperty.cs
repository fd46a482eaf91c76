// Stand-in for UnityEngine.UIElements.CustomStyleProperty<T> (Unity UI Toolkit): the name of a USS custom property such as "--track-color".
using System;

namespace UnityEngine.UIElements
{
    public struct CustomStyleProperty<T> : IEquatable<CustomStyleProperty<T>>
    {
        public CustomStyleProperty(string propertyName)
        {
            // This stub accepts any name, unlike Unity, which throws when a non-empty name lacks
            // the "--" prefix.
            name = propertyName;
        }

        public string name { get; private set; }

        public bool Equals(CustomStyleProperty<T> other) => name == other.name;
        public override bool Equals(object obj) => obj is CustomStyleProperty<T> p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(CustomStyleProperty<T> a, CustomStyleProperty<T> b) => a.Equals(b);
        public static bool operator !=(CustomStyleProperty<T> a, CustomStyleProperty<T> b) => !a.Equals(b);
    }
}
