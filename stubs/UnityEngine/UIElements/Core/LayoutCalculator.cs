// Stand-in for Unity UI Toolkit's layout engine (Yoga), much simplified: sizes and positions from the resolved style, a stacked flex flow and text estimates.
using System;

namespace UnityEngine.UIElements
{
    internal static class LayoutCalculator
    {
        // Bumped on any change that can move or resize elements; selectorVersion also on changes that can change which USS rules match.
        internal static int version;
        internal static int selectorVersion;

        internal static void Invalidate() => version++;

        internal static void InvalidateSelectors()
        {
            selectorVersion++;
            version++;
        }

        internal const float DefaultFontSize = 12f;

        /// <summary>
        /// The root size is the screen size, or 1920 by 1080 when the screen reports none.
        /// PanelSettings scale and scale mode are never applied here, unlike Unity, where they
        /// convert screen pixels into the panel's own units.
        /// </summary>
        static float ScreenWidth => Screen.width > 0 ? Screen.width : 1920;
        static float ScreenHeight => Screen.height > 0 ? Screen.height : 1080;

        internal sealed class Box
        {
            public int version = -1;
            public float? width, height, definiteHeight, intrinsicWidth, intrinsicHeight, x, y;
            public bool definiteHeightDone;
        }

        static Box BoxOf(VisualElement ve)
        {
            var b = ve.m_LayoutBox ??= new Box();
            if (b.version != version)
            {
                b.version = version;
                b.width = b.height = b.definiteHeight = b.intrinsicWidth = b.intrinsicHeight = b.x = b.y = null;
                b.definiteHeightDone = false;
            }
            return b;
        }

        internal static bool IsSet(StyleLength l) => l.keyword == StyleKeyword.Undefined && !l.value.IsAuto() && !l.value.IsNone();

        internal static float Px(StyleLength? l, float basis)
        {
            if (l == null || !IsSet(l.Value)) return 0;
            var v = l.Value.value;
            return v.unit == LengthUnit.Percent ? basis * v.value / 100f : v.value;
        }

        internal static float PxF(StyleFloat? f) => f.HasValue && f.Value.keyword == StyleKeyword.Undefined ? f.Value.value : 0;

        static InlineStyle S(VisualElement ve) => ve.computedStyle;

        internal static bool IsDisplayed(VisualElement ve) =>
            !(S(ve).display.keyword == StyleKeyword.Undefined && S(ve).display.value == DisplayStyle.None);

        static bool IsAbsolute(VisualElement ve) => S(ve).position.keyword == StyleKeyword.Undefined && S(ve).position.value == Position.Absolute;

        static bool IsRow(VisualElement ve)
        {
            var d = S(ve).flexDirection;
            return d.keyword == StyleKeyword.Undefined && (d.value == FlexDirection.Row || d.value == FlexDirection.RowReverse);
        }

        static bool InFlow(VisualElement c) => IsDisplayed(c) && !IsAbsolute(c);

        static bool Stretches(VisualElement ve, VisualElement parent)
        {
            var self = S(ve).alignSelf;
            if (self.keyword == StyleKeyword.Undefined && self.value != Align.Auto) return self.value == Align.Stretch;
            var items = S(parent).alignItems;
            return !(items.keyword == StyleKeyword.Undefined && items.value != Align.Stretch && items.value != Align.Auto);
        }

        static float PadH(VisualElement ve, float w) => Px(S(ve).paddingLeft, w) + Px(S(ve).paddingRight, w) + PxF(S(ve).borderLeftWidth) + PxF(S(ve).borderRightWidth);
        static float PadV(VisualElement ve, float w) => Px(S(ve).paddingTop, w) + Px(S(ve).paddingBottom, w) + PxF(S(ve).borderTopWidth) + PxF(S(ve).borderBottomWidth);
        static float MarginH(VisualElement ve, float pw) => Px(S(ve).marginLeft, pw) + Px(S(ve).marginRight, pw);
        static float MarginV(VisualElement ve, float pw) => Px(S(ve).marginTop, pw) + Px(S(ve).marginBottom, pw);

        static float Clamp(float v, StyleLength min, StyleLength max, float basis)
        {
            if (IsSet(max)) v = Math.Min(v, Px(max, basis));
            if (IsSet(min)) v = Math.Max(v, Px(min, basis));
            return Math.Max(0, v);
        }

        static float ContentWidth(VisualElement ve) => Math.Max(0, Width(ve) - PadH(ve, Width(ve)));

        /// <summary>
        /// No flex-shrink or flex-basis is read, so a row child never drops below its content width
        /// however far the row overflows. Unity's default flex-shrink of 1 would shrink it to fit.
        /// </summary>
        internal static float Width(VisualElement ve)
        {
            var b = BoxOf(ve);
            if (b.width.HasValue) return b.width.Value;
            float w;
            var s = S(ve);
            var parent = ve.hierarchy.parent;
            float pw = parent == null ? ScreenWidth : ContentWidth(parent);
            if (!IsDisplayed(ve)) w = 0;
            else if (IsSet(s.width)) w = Px(s.width, pw);
            else if (parent == null) w = ScreenWidth;
            else if (IsAbsolute(ve))
                w = IsSet(s.left) && IsSet(s.right) ? pw - Px(s.left, pw) - Px(s.right, pw) : Math.Min(pw, IntrinsicWidth(ve));
            else if (IsRow(parent))
            {
                w = IntrinsicWidth(ve);
                if (PxF(s.flexGrow) > 0)
                {
                    float used = 0, grow = 0;
                    foreach (var c in parent.childrenInternal)
                    {
                        if (!InFlow(c)) continue;
                        float g = PxF(S(c).flexGrow);
                        if (g > 0) grow += g;
                        else used += (IsSet(S(c).width) ? Px(S(c).width, pw) : IntrinsicWidth(c)) + MarginH(c, pw);
                    }
                    // Growing items split the space left by the other items as if their own basis
                    // were zero, then keep at least their content width. Yoga, with the default
                    // auto basis, adds each share on top of the item's content size. Example: in a
                    // 300 wide row with one fixed 100 child and two grow-1 children of content 20
                    // and 60, both get 100 here instead of 80 and 120.
                    w = Math.Max(w, (pw - used) * PxF(s.flexGrow) / Math.Max(grow, 1e-6f) - MarginH(ve, pw));
                }
            }
            else w = Stretches(ve, parent) ? pw - MarginH(ve, pw) : Math.Min(pw, IntrinsicWidth(ve));
            w = Clamp(w, s.minWidth, s.maxWidth, pw);
            b.width = w;
            return w;
        }

        static float IntrinsicWidth(VisualElement ve)
        {
            var b = BoxOf(ve);
            if (b.intrinsicWidth.HasValue) return b.intrinsicWidth.Value;
            float w = 0;
            if (IsDisplayed(ve))
            {
                bool row = IsRow(ve);
                foreach (var c in ve.childrenInternal)
                {
                    if (!InFlow(c)) continue;
                    var cs = S(c);
                    float cw = (IsSet(cs.width) && cs.width.value.unit == LengthUnit.Pixel ? cs.width.value.value : IntrinsicWidth(c)) + MarginH(c, 0);
                    w = row ? w + cw : Math.Max(w, cw);
                }
                if (ve is TextElement te && !string.IsNullOrEmpty(te.text))
                {
                    float fs = FontSize(ve);
                    int longest = 0;
                    foreach (var line in te.text.Split('\n')) longest = Math.Max(longest, line.Length);
                    // Text width is guessed as 0.55 times the font size per character of the
                    // longest line, and only newlines break lines. Unity instead measures glyphs
                    // with the font and wraps text under the default white-space: normal.
                    w = row ? w + longest * fs * 0.55f : Math.Max(w, longest * fs * 0.55f);
                }
                w += PadH(ve, 0);
            }
            b.intrinsicWidth = w;
            return w;
        }

        internal static float FontSize(VisualElement ve)
        {
            for (var e = ve; e != null; e = e.hierarchy.parent)
            {
                var fs = S(e).fontSize;
                if (IsSet(fs) && fs.value.unit == LengthUnit.Pixel) return fs.value.value;
            }
            return DefaultFontSize;
        }

        // A height known without looking at the content, or null.
        static float? DefiniteHeight(VisualElement ve)
        {
            var b = BoxOf(ve);
            if (b.definiteHeightDone) return b.definiteHeight;
            b.definiteHeightDone = true;
            float? h = null;
            var s = S(ve);
            var parent = ve.hierarchy.parent;
            float? ph = parent == null ? ScreenHeight : DefiniteContentHeight(parent);
            float pw = parent == null ? ScreenWidth : ContentWidth(parent);
            // An absolute element is placed after its parent is sized (as Yoga does), so top and bottom, or a percent height, span the parent's own height.
            if (!ph.HasValue && parent != null && IsAbsolute(ve) && (IsSet(s.top) && IsSet(s.bottom) || IsSet(s.height) && s.height.value.unit == LengthUnit.Percent))
                ph = Math.Max(0, Height(parent) - PadV(parent, Width(parent)));
            if (!IsDisplayed(ve)) h = 0;
            else if (IsSet(s.height))
            {
                if (s.height.value.unit == LengthUnit.Pixel) h = s.height.value.value;
                else if (ph.HasValue) h = ph.Value * s.height.value.value / 100f;
            }
            else if (parent == null || (parent.panel != null && parent.panel.visualTree == parent)) h = ph;
            else if (ph.HasValue)
            {
                if (IsAbsolute(ve))
                {
                    if (IsSet(s.top) && IsSet(s.bottom)) h = ph.Value - Px(s.top, ph.Value) - Px(s.bottom, ph.Value);
                }
                else if (IsRow(parent))
                {
                    if (Stretches(ve, parent)) h = ph.Value - MarginV(ve, pw);
                }
                else if (PxF(s.flexGrow) > 0)
                {
                    float used = 0, grow = 0;
                    foreach (var c in parent.childrenInternal)
                    {
                        if (!InFlow(c)) continue;
                        float g = PxF(S(c).flexGrow);
                        if (g > 0) grow += g;
                        else used += Height(c) + MarginV(c, pw);
                    }
                    h = Math.Max(IntrinsicHeight(ve), (ph.Value - used) * PxF(s.flexGrow) / Math.Max(grow, 1e-6f) - MarginV(ve, pw));
                }
            }
            if (h.HasValue) h = Clamp(h.Value, s.minHeight, s.maxHeight, ph ?? 0);
            b.definiteHeight = h;
            return h;
        }

        static float? DefiniteContentHeight(VisualElement ve)
        {
            var h = DefiniteHeight(ve);
            return h.HasValue ? Math.Max(0, h.Value - PadV(ve, Width(ve))) : (float?)null;
        }

        internal static float Height(VisualElement ve)
        {
            var b = BoxOf(ve);
            if (b.height.HasValue) return b.height.Value;
            var s = S(ve);
            var parent = ve.hierarchy.parent;
            float ph = parent == null ? ScreenHeight : DefiniteContentHeight(parent) ?? 0;
            float h = DefiniteHeight(ve) ?? Clamp(IntrinsicHeight(ve), s.minHeight, s.maxHeight, ph);
            b.height = h;
            return h;
        }

        static float IntrinsicHeight(VisualElement ve)
        {
            var b = BoxOf(ve);
            if (b.intrinsicHeight.HasValue) return b.intrinsicHeight.Value;
            float h = 0;
            if (IsDisplayed(ve))
            {
                bool row = IsRow(ve);
                float w = Width(ve);
                // Each child at its own pixel or content height, as Yoga measures a flex basis: its laid-out height can hang on ve's, and
                // asked for while ve's was being worked out it took ve's as unknown and kept that, so sizes hung on the order they were asked in.
                foreach (var c in ve.childrenInternal)
                {
                    if (!InFlow(c)) continue;
                    var cs = S(c);
                    float ch = Clamp(IsSet(cs.height) && cs.height.value.unit == LengthUnit.Pixel ? cs.height.value.value : IntrinsicHeight(c), cs.minHeight, cs.maxHeight, 0) + MarginV(c, w);
                    h = row ? Math.Max(h, ch) : h + ch;
                }
                // An editable text (a text field's input) keeps one line's height when empty, as Unity measures it.
                if (ve is TextElement te && (!string.IsNullOrEmpty(te.text) || te.focusable))
                {
                    // Text height is 1.3 times the font size per line, where Unity uses the font's
                    // own line metrics.
                    float th = (te.text ?? string.Empty).Split('\n').Length * FontSize(ve) * 1.3f;
                    h = row ? Math.Max(h, th) : h + th;
                }
                h += PadV(ve, w);
            }
            b.intrinsicHeight = h;
            return h;
        }

        static void ComputePosition(VisualElement ve)
        {
            var b = BoxOf(ve);
            if (b.x.HasValue) return;
            var s = S(ve);
            var parent = ve.hierarchy.parent;
            float x = 0, y = 0;
            if (parent != null && IsDisplayed(ve))
            {
                var ps = S(parent);
                float pW = Width(parent), pH = Height(parent);
                float padL = Px(ps.paddingLeft, pW) + PxF(ps.borderLeftWidth), padT = Px(ps.paddingTop, pW) + PxF(ps.borderTopWidth);
                float w = Width(ve), h = Height(ve);
                if (IsAbsolute(ve))
                {
                    x = IsSet(s.left) ? Px(s.left, pW) : IsSet(s.right) ? pW - Px(s.right, pW) - w : padL;
                    y = IsSet(s.top) ? Px(s.top, pH) : IsSet(s.bottom) ? pH - Px(s.bottom, pH) - h : padT;
                }
                else
                {
                    // Children are stacked in tree order even for row-reverse and column-reverse,
                    // and justify-content is never read. Yoga reverses and distributes them.
                    bool row = IsRow(parent);
                    float along = row ? padL : padT;
                    foreach (var c in parent.childrenInternal)
                    {
                        if (c == ve) break;
                        if (!InFlow(c)) continue;
                        along += row ? Width(c) + MarginH(c, pW) : Height(c) + MarginV(c, pW);
                    }
                    float cw = ContentWidth(parent);
                    var items = ps.alignItems;
                    bool center = items.keyword == StyleKeyword.Undefined && items.value == Align.Center;
                    if (row)
                    {
                        x = along + Px(s.marginLeft, pW);
                        y = padT + Px(s.marginTop, pW);
                    }
                    else
                    {
                        y = along + Px(s.marginTop, pW);
                        // Only align-items: center in a column parent moves a child here.
                        // Flex-end, align-self and any alignment in a row parent leave it at the
                        // start, unlike Yoga.
                        x = padL + Px(s.marginLeft, pW) + (center ? Math.Max(0, (cw - w) / 2) : 0);
                    }
                    x += Px(s.left, pW) - Px(s.right, pW);
                    y += Px(s.top, pH) - Px(s.bottom, pH);
                }
            }
            b.x = x;
            b.y = y;
        }

        internal static Rect Compute(VisualElement ve)
        {
            ComputePosition(ve);
            var b = BoxOf(ve);
            return new Rect(b.x ?? 0, b.y ?? 0, Width(ve), Height(ve));
        }
    }
}
