// Stand-in for Unity UI Toolkit's resolved style of an element: reads the computed style (USS + inline) with Unity's defaults, and sizes from layout.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// In Unity, VisualElement implements IResolvedStyle itself. This stub instead wraps the
    /// element and recomputes each value on every read, from the computed style and the parent's
    /// layout size.
    /// </summary>
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement m_Ve;

        public ResolvedStyle(VisualElement ve)
        {
            m_Ve = ve;
        }

        InlineStyle S => m_Ve.computedStyle;

        static T E<T>(StyleEnum<T> v, T def) where T : struct, System.IConvertible => v.keyword == StyleKeyword.Undefined ? v.value : def;
        static float F(StyleFloat v, float def) => v.keyword == StyleKeyword.Undefined ? v.value : def;
        static Color C(StyleColor v, Color def) => v.keyword == StyleKeyword.Undefined ? v.value : def;
        float L(StyleLength v, float basis) => LayoutCalculator.Px(v, basis);
        float PW => m_Ve.hierarchy.parent == null ? 0 : m_Ve.hierarchy.parent.layout.width;
        float PH => m_Ve.hierarchy.parent == null ? 0 : m_Ve.hierarchy.parent.layout.height;
        static StyleFloat Limit(StyleLength v, float basis) =>
            LayoutCalculator.IsSet(v) ? new StyleFloat(LayoutCalculator.Px(v, basis)) : new StyleFloat(StyleKeyword.None);

        public Align alignContent => E(S.alignContent, Align.FlexStart);
        public Align alignItems => E(S.alignItems, Align.Stretch);
        public Align alignSelf => E(S.alignSelf, Align.Auto);
        public Color backgroundColor => C(S.backgroundColor, new Color(0, 0, 0, 0));
        public Background backgroundImage => S.backgroundImage.keyword == StyleKeyword.Undefined ? S.backgroundImage.value : default;
        public float borderBottomWidth => F(S.borderBottomWidth, 0);
        public float borderLeftWidth => F(S.borderLeftWidth, 0);
        public float borderRightWidth => F(S.borderRightWidth, 0);
        public float borderTopWidth => F(S.borderTopWidth, 0);
        public float bottom => L(S.bottom, PH);
        public float left => L(S.left, PW);
        public float right => L(S.right, PW);
        public float top => L(S.top, PH);
        public Color color
        {
            get
            {
                for (var e = m_Ve; e != null; e = e.hierarchy.parent)
                    if (e.computedStyle.color.keyword == StyleKeyword.Undefined) return e.computedStyle.color.value;
                return new Color(0, 0, 0, 1);
            }
        }
        public DisplayStyle display => E(S.display, DisplayStyle.Flex);
        public StyleFloat flexBasis => LayoutCalculator.IsSet(S.flexBasis) ? new StyleFloat(L(S.flexBasis, PW)) : new StyleFloat(StyleKeyword.Auto);
        public FlexDirection flexDirection => E(S.flexDirection, FlexDirection.Column);
        public float flexGrow => F(S.flexGrow, 0);
        public float flexShrink => F(S.flexShrink, 1);
        public Wrap flexWrap => E(S.flexWrap, Wrap.NoWrap);
        public float fontSize => LayoutCalculator.FontSize(m_Ve);
        public float height => m_Ve.layout.height;
        public float width => m_Ve.layout.width;
        public Justify justifyContent => E(S.justifyContent, Justify.FlexStart);
        public float marginBottom => L(S.marginBottom, PW);
        public float marginLeft => L(S.marginLeft, PW);
        public float marginRight => L(S.marginRight, PW);
        public float marginTop => L(S.marginTop, PW);
        public StyleFloat maxHeight => Limit(S.maxHeight, PH);
        public StyleFloat maxWidth => Limit(S.maxWidth, PW);
        public StyleFloat minHeight => LayoutCalculator.IsSet(S.minHeight) ? new StyleFloat(L(S.minHeight, PH)) : new StyleFloat(StyleKeyword.Auto);
        public StyleFloat minWidth => LayoutCalculator.IsSet(S.minWidth) ? new StyleFloat(L(S.minWidth, PW)) : new StyleFloat(StyleKeyword.Auto);
        public float opacity => System.Math.Clamp(F(S.opacity, 1), 0, 1);
        public float paddingBottom => L(S.paddingBottom, PW);
        public float paddingLeft => L(S.paddingLeft, PW);
        public float paddingRight => L(S.paddingRight, PW);
        public float paddingTop => L(S.paddingTop, PW);
        public Position position => E(S.position, Position.Relative);
        public Color unityBackgroundImageTintColor => C(S.unityBackgroundImageTintColor, new Color(1, 1, 1, 1));
        public FontStyle unityFontStyleAndWeight => E(S.unityFontStyleAndWeight, FontStyle.Normal);
        public TextAnchor unityTextAlign => E(S.unityTextAlign, TextAnchor.UpperLeft);
        public Visibility visibility
        {
            get
            {
                // visibility is inherited in USS.
                for (var e = m_Ve; e != null; e = e.hierarchy.parent)
                    if (e.computedStyle.visibility.keyword == StyleKeyword.Undefined) return e.computedStyle.visibility.value;
                return Visibility.Visible;
            }
        }
        public WhiteSpace whiteSpace => E(S.whiteSpace, WhiteSpace.Normal);
        public Vector3 translate
        {
            get
            {
                var t = S.translate;
                if (t.keyword != StyleKeyword.Undefined) return new Vector3(0, 0, 0);
                var v = t.value;
                float x = v.x.unit == LengthUnit.Percent ? m_Ve.layout.width * v.x.value / 100f : v.x.value;
                float y = v.y.unit == LengthUnit.Percent ? m_Ve.layout.height * v.y.value / 100f : v.y.value;
                return new Vector3(x, y, v.z);
            }
        }
    }
}
