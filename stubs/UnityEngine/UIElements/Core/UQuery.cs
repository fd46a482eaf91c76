// Stand-in for UnityEngine.UIElements.UQueryExtensions and UQueryBuilder<T> (Unity UI Toolkit): Q/Query by name, classes and type; depth-first, the element itself included, through the physical hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement =>
            e.Query<T>(name, classes).First();

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            e.Query<T>(name, className).First();

        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => e.Q<VisualElement>(name, classes);

        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Q<VisualElement>(name, className);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e) => new UQueryBuilder<VisualElement>(e);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            var q = new UQueryBuilder<VisualElement>(e).OfType<T>(name, classes);
            return q;
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            new UQueryBuilder<VisualElement>(e).OfType<T>(name, className);
    }

    public struct UQueryBuilder<T> : IEquatable<UQueryBuilder<T>> where T : VisualElement
    {
        readonly VisualElement m_Root;
        readonly List<Func<VisualElement, bool>> m_Filters;

        public UQueryBuilder(VisualElement visualElement)
        {
            m_Root = visualElement;
            m_Filters = new List<Func<VisualElement, bool>>();
        }

        UQueryBuilder(VisualElement root, List<Func<VisualElement, bool>> filters)
        {
            m_Root = root;
            m_Filters = filters;
        }

        UQueryBuilder<T2> With<T2>(Func<VisualElement, bool> filter) where T2 : VisualElement
        {
            var list = new List<Func<VisualElement, bool>>(m_Filters ?? new List<Func<VisualElement, bool>>());
            if (filter != null) list.Add(filter);
            return new UQueryBuilder<T2>(m_Root, list);
        }

        public UQueryBuilder<T> Class(string classname) => With<T>(e => e.ClassListContains(classname));

        public UQueryBuilder<T> Name(string id) => With<T>(e => e.name == id);

        public UQueryBuilder<T2> OfType<T2>(string name = null, params string[] classes) where T2 : VisualElement
        {
            var q = With<T2>(e => e is T2);
            if (!string.IsNullOrEmpty(name)) q = q.Name(name);
            if (classes != null)
                foreach (var c in classes)
                    if (!string.IsNullOrEmpty(c)) q = q.Class(c);
            return q;
        }

        public UQueryBuilder<T2> OfType<T2>(string name = null, string className = null) where T2 : VisualElement
        {
            var q = With<T2>(e => e is T2);
            if (!string.IsNullOrEmpty(name)) q = q.Name(name);
            if (!string.IsNullOrEmpty(className)) q = q.Class(className);
            return q;
        }

        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate) => With<T>(e => e is T t && selectorPredicate(t));

        /// <summary>
        /// Active here only tests for the class "unity-active", while Unity's Active tests the
        /// element's active pseudo-state, which is not a class.
        /// </summary>
        public UQueryBuilder<T> Active() => With<T>(e => e.ClassListContains("unity-active"));
        public UQueryBuilder<T> Enabled() => With<T>(e => e.enabledInHierarchy);
        public UQueryBuilder<T> Visible() => With<T>(e => e.visible);
        public UQueryBuilder<T> Focused() => With<T>(e => e.focusController?.focusedElement == e);

        bool Matches(VisualElement e)
        {
            if (e is not T) return false;
            if (m_Filters != null)
                foreach (var f in m_Filters)
                    if (!f(e)) return false;
            return true;
        }

        IEnumerable<T> Enumerate()
        {
            if (m_Root == null) yield break;
            var stack = new Stack<VisualElement>();
            stack.Push(m_Root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (Matches(e)) yield return (T)e;
                var children = e.childrenInternal;
                for (int i = children.Count - 1; i >= 0; i--) stack.Push(children[i]);
            }
        }

        public T First()
        {
            foreach (var e in Enumerate()) return e;
            return null;
        }

        public T Last()
        {
            T last = null;
            foreach (var e in Enumerate()) last = e;
            return last;
        }

        public T AtIndex(int index)
        {
            if (index < 0) return null;
            int i = 0;
            foreach (var e in Enumerate())
                if (i++ == index) return e;
            return null;
        }

        public List<T> ToList() => new List<T>(Enumerate());

        public void ToList(List<T> results) => results.AddRange(Enumerate());

        public void ForEach(Action<T> funcCall)
        {
            foreach (var e in ToList()) funcCall(e);
        }

        public List<T2> ForEach<T2>(Func<T, T2> funcCall)
        {
            var result = new List<T2>();
            foreach (var e in ToList()) result.Add(funcCall(e));
            return result;
        }

        public void ForEach<T2>(List<T2> result, Func<T, T2> funcCall)
        {
            foreach (var e in ToList()) result.Add(funcCall(e));
        }

        /// <summary>
        /// Build here returns the same builder, while Unity's Build returns a UQueryState&lt;T&gt;.
        /// </summary>
        public UQueryBuilder<T> Build() => this;

        public static implicit operator T(UQueryBuilder<T> s) => s.First();

        public bool Equals(UQueryBuilder<T> other) => m_Root == other.m_Root && ReferenceEquals(m_Filters, other.m_Filters);
        public override bool Equals(object obj) => obj is UQueryBuilder<T> q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(m_Root, m_Filters);
        public static bool operator ==(UQueryBuilder<T> a, UQueryBuilder<T> b) => a.Equals(b);
        public static bool operator !=(UQueryBuilder<T> a, UQueryBuilder<T> b) => !a.Equals(b);
    }
}
