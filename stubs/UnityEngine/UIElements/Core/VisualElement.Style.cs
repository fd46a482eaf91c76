// Stand-in for UnityEngine.UIElements.VisualElement's style resolution (Unity UI Toolkit): USS rules of attached style sheets, overridden by the inline style.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public partial class VisualElement
    {
        InlineStyle m_SheetStyle;
        int m_SheetVersion = -1;
        InlineStyle m_Computed;
        int m_ComputedVersion = -1;

        static readonly InlineStyle s_Empty = new InlineStyle(null);

        // The style that applies: USS declarations matched from style sheets on this element and its ancestors, then the inline style on top.
        internal InlineStyle computedStyle
        {
            get
            {
                if (m_ComputedVersion == LayoutCalculator.version && m_Computed != null) return m_Computed;
                var sheet = SheetStyle();
                // This merge takes nothing from the parent's computed style, while Unity's
                // computed style carries inherited properties such as color down from the parent.
                if (sheet == null) m_Computed = m_InlineStyle ?? s_Empty;
                else if (m_InlineStyle == null) m_Computed = sheet;
                else
                {
                    var merged = new InlineStyle(this);
                    merged.CopySetFrom(sheet);
                    merged.CopySetFrom(m_InlineStyle);
                    m_Computed = merged;
                }
                m_ComputedVersion = LayoutCalculator.version;
                return m_Computed;
            }
        }

        InlineStyle SheetStyle()
        {
            if (m_SheetVersion == LayoutCalculator.selectorVersion) return m_SheetStyle;
            m_SheetVersion = LayoutCalculator.selectorVersion;
            m_SheetStyle = null;

            List<StyleSheet> sheets = null;
            for (var e = this; e != null; e = e.m_HierarchyParent)
                if (e.m_StyleSheets != null && e.m_StyleSheets.Count > 0)
                    (sheets ??= new List<StyleSheet>()).InsertRange(0, e.m_StyleSheets);
            if (sheets == null) return null;

            var matched = new List<(int specificity, int sheet, int order, StyleSheet.Rule rule)>();
            for (int s = 0; s < sheets.Count; s++)
            {
                if (sheets[s] == null) continue;
                foreach (var rule in sheets[s].rules)
                {
                    int best = -1;
                    foreach (var sel in rule.selectors)
                        if (sel.specificity > best && StyleSheet.Matches(this, sel)) best = sel.specificity;
                    if (best >= 0) matched.Add((best, s, rule.order, rule));
                }
            }
            if (matched.Count == 0) return null;
            matched.Sort((a, b) => a.specificity != b.specificity ? a.specificity.CompareTo(b.specificity)
                : a.sheet != b.sheet ? a.sheet.CompareTo(b.sheet) : a.order.CompareTo(b.order));
            var style = new InlineStyle(null);
            foreach (var m in matched)
                foreach (var d in m.rule.declarations)
                    StyleParser.Apply(style, d.Key, d.Value);
            m_SheetStyle = style;
            return style;
        }
    }
}
