// Stand-in for UnityEngine.UIElements.VisualElementStyleSheetSet (Unity UI Toolkit): the style sheets attached to an element.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct VisualElementStyleSheetSet : IEquatable<VisualElementStyleSheetSet>
    {
        readonly VisualElement m_Element;

        internal VisualElementStyleSheetSet(VisualElement element)
        {
            m_Element = element;
        }

        List<StyleSheet> List => m_Element.m_StyleSheets ??= new List<StyleSheet>();

        public int count => m_Element.m_StyleSheets?.Count ?? 0;

        public StyleSheet this[int index] => List[index];

        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (List.Contains(styleSheet)) return;
            List.Add(styleSheet);
            LayoutCalculator.InvalidateSelectors();
        }

        public bool Remove(StyleSheet styleSheet)
        {
            bool removed = m_Element.m_StyleSheets?.Remove(styleSheet) ?? false;
            if (removed) LayoutCalculator.InvalidateSelectors();
            return removed;
        }

        public void Clear()
        {
            m_Element.m_StyleSheets?.Clear();
            LayoutCalculator.InvalidateSelectors();
        }

        public bool Contains(StyleSheet styleSheet) => m_Element.m_StyleSheets?.Contains(styleSheet) ?? false;

        public bool Equals(VisualElementStyleSheetSet other) => m_Element == other.m_Element;
        public override bool Equals(object obj) => obj is VisualElementStyleSheetSet s && Equals(s);
        public override int GetHashCode() => m_Element?.GetHashCode() ?? 0;
        public static bool operator ==(VisualElementStyleSheetSet a, VisualElementStyleSheetSet b) => a.Equals(b);
        public static bool operator !=(VisualElementStyleSheetSet a, VisualElementStyleSheetSet b) => !a.Equals(b);
    }
}
