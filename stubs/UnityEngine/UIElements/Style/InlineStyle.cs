// Stand-in for Unity UI Toolkit's inline style storage behind VisualElement.style: each property holds what was set, StyleKeyword.Null when unset.
using System;

namespace UnityEngine.UIElements
{
    internal sealed class InlineStyle : IStyle
    {
        readonly VisualElement m_Owner;

        public InlineStyle(VisualElement owner)
        {
            m_Owner = owner;
        }

        StyleEnum<Align> m_alignContent = StyleKeyword.Null;
        public StyleEnum<Align> alignContent { get => m_alignContent; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_alignContent = value; } }
        StyleEnum<Align> m_alignItems = StyleKeyword.Null;
        public StyleEnum<Align> alignItems { get => m_alignItems; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_alignItems = value; } }
        StyleEnum<Align> m_alignSelf = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get => m_alignSelf; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_alignSelf = value; } }
        StyleColor m_backgroundColor = StyleKeyword.Null;
        public StyleColor backgroundColor { get => m_backgroundColor; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_backgroundColor = value; } }
        StyleBackground m_backgroundImage = StyleKeyword.Null;
        public StyleBackground backgroundImage { get => m_backgroundImage; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_backgroundImage = value; } }
        StyleColor m_borderBottomColor = StyleKeyword.Null;
        public StyleColor borderBottomColor { get => m_borderBottomColor; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderBottomColor = value; } }
        StyleColor m_borderLeftColor = StyleKeyword.Null;
        public StyleColor borderLeftColor { get => m_borderLeftColor; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderLeftColor = value; } }
        StyleColor m_borderRightColor = StyleKeyword.Null;
        public StyleColor borderRightColor { get => m_borderRightColor; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderRightColor = value; } }
        StyleColor m_borderTopColor = StyleKeyword.Null;
        public StyleColor borderTopColor { get => m_borderTopColor; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderTopColor = value; } }
        StyleLength m_borderBottomLeftRadius = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get => m_borderBottomLeftRadius; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderBottomLeftRadius = value; } }
        StyleLength m_borderBottomRightRadius = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get => m_borderBottomRightRadius; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderBottomRightRadius = value; } }
        StyleLength m_borderTopLeftRadius = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get => m_borderTopLeftRadius; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderTopLeftRadius = value; } }
        StyleLength m_borderTopRightRadius = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get => m_borderTopRightRadius; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderTopRightRadius = value; } }
        StyleFloat m_borderBottomWidth = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get => m_borderBottomWidth; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderBottomWidth = value; } }
        StyleFloat m_borderLeftWidth = StyleKeyword.Null;
        public StyleFloat borderLeftWidth { get => m_borderLeftWidth; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderLeftWidth = value; } }
        StyleFloat m_borderRightWidth = StyleKeyword.Null;
        public StyleFloat borderRightWidth { get => m_borderRightWidth; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderRightWidth = value; } }
        StyleFloat m_borderTopWidth = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get => m_borderTopWidth; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_borderTopWidth = value; } }
        StyleLength m_bottom = StyleKeyword.Null;
        public StyleLength bottom { get => m_bottom; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_bottom = value; } }
        StyleLength m_left = StyleKeyword.Null;
        public StyleLength left { get => m_left; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_left = value; } }
        StyleLength m_right = StyleKeyword.Null;
        public StyleLength right { get => m_right; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_right = value; } }
        StyleLength m_top = StyleKeyword.Null;
        public StyleLength top { get => m_top; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_top = value; } }
        StyleColor m_color = StyleKeyword.Null;
        public StyleColor color { get => m_color; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_color = value; } }
        StyleEnum<DisplayStyle> m_display = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get => m_display; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_display = value; } }
        StyleLength m_flexBasis = StyleKeyword.Null;
        public StyleLength flexBasis { get => m_flexBasis; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_flexBasis = value; } }
        StyleEnum<FlexDirection> m_flexDirection = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get => m_flexDirection; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_flexDirection = value; } }
        StyleFloat m_flexGrow = StyleKeyword.Null;
        public StyleFloat flexGrow { get => m_flexGrow; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_flexGrow = value; } }
        StyleFloat m_flexShrink = StyleKeyword.Null;
        public StyleFloat flexShrink { get => m_flexShrink; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_flexShrink = value; } }
        StyleEnum<Wrap> m_flexWrap = StyleKeyword.Null;
        public StyleEnum<Wrap> flexWrap { get => m_flexWrap; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_flexWrap = value; } }
        StyleLength m_fontSize = StyleKeyword.Null;
        public StyleLength fontSize { get => m_fontSize; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_fontSize = value; } }
        StyleLength m_height = StyleKeyword.Null;
        public StyleLength height { get => m_height; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_height = value; } }
        StyleLength m_width = StyleKeyword.Null;
        public StyleLength width { get => m_width; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_width = value; } }
        StyleEnum<Justify> m_justifyContent = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get => m_justifyContent; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_justifyContent = value; } }
        StyleLength m_marginBottom = StyleKeyword.Null;
        public StyleLength marginBottom { get => m_marginBottom; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_marginBottom = value; } }
        StyleLength m_marginLeft = StyleKeyword.Null;
        public StyleLength marginLeft { get => m_marginLeft; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_marginLeft = value; } }
        StyleLength m_marginRight = StyleKeyword.Null;
        public StyleLength marginRight { get => m_marginRight; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_marginRight = value; } }
        StyleLength m_marginTop = StyleKeyword.Null;
        public StyleLength marginTop { get => m_marginTop; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_marginTop = value; } }
        StyleLength m_maxHeight = StyleKeyword.Null;
        public StyleLength maxHeight { get => m_maxHeight; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_maxHeight = value; } }
        StyleLength m_maxWidth = StyleKeyword.Null;
        public StyleLength maxWidth { get => m_maxWidth; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_maxWidth = value; } }
        StyleLength m_minHeight = StyleKeyword.Null;
        public StyleLength minHeight { get => m_minHeight; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_minHeight = value; } }
        StyleLength m_minWidth = StyleKeyword.Null;
        public StyleLength minWidth { get => m_minWidth; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_minWidth = value; } }
        StyleFloat m_opacity = StyleKeyword.Null;
        public StyleFloat opacity { get => m_opacity; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_opacity = value; } }
        StyleEnum<Overflow> m_overflow = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get => m_overflow; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_overflow = value; } }
        StyleLength m_paddingBottom = StyleKeyword.Null;
        public StyleLength paddingBottom { get => m_paddingBottom; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_paddingBottom = value; } }
        StyleLength m_paddingLeft = StyleKeyword.Null;
        public StyleLength paddingLeft { get => m_paddingLeft; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_paddingLeft = value; } }
        StyleLength m_paddingRight = StyleKeyword.Null;
        public StyleLength paddingRight { get => m_paddingRight; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_paddingRight = value; } }
        StyleLength m_paddingTop = StyleKeyword.Null;
        public StyleLength paddingTop { get => m_paddingTop; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_paddingTop = value; } }
        StyleEnum<Position> m_position = StyleKeyword.Null;
        public StyleEnum<Position> position { get => m_position; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_position = value; } }
        StyleRotate m_rotate = StyleKeyword.Null;
        public StyleRotate rotate { get => m_rotate; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_rotate = value; } }
        StyleScale m_scale = StyleKeyword.Null;
        public StyleScale scale { get => m_scale; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_scale = value; } }
        StyleTranslate m_translate = StyleKeyword.Null;
        public StyleTranslate translate { get => m_translate; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_translate = value; } }
        StyleEnum<TextOverflow> m_textOverflow = StyleKeyword.Null;
        public StyleEnum<TextOverflow> textOverflow { get => m_textOverflow; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_textOverflow = value; } }
        StyleList<TimeValue> m_transitionDelay = StyleKeyword.Null;
        public StyleList<TimeValue> transitionDelay { get => m_transitionDelay; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_transitionDelay = value; } }
        StyleList<TimeValue> m_transitionDuration = StyleKeyword.Null;
        public StyleList<TimeValue> transitionDuration { get => m_transitionDuration; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_transitionDuration = value; } }
        StyleList<StylePropertyName> m_transitionProperty = StyleKeyword.Null;
        public StyleList<StylePropertyName> transitionProperty { get => m_transitionProperty; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_transitionProperty = value; } }
        StyleColor m_unityBackgroundImageTintColor = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get => m_unityBackgroundImageTintColor; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_unityBackgroundImageTintColor = value; } }
        StyleEnum<ScaleMode> m_unityBackgroundScaleMode = StyleKeyword.Null;
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get => m_unityBackgroundScaleMode; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_unityBackgroundScaleMode = value; } }
        StyleEnum<FontStyle> m_unityFontStyleAndWeight = StyleKeyword.Null;
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => m_unityFontStyleAndWeight; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_unityFontStyleAndWeight = value; } }
        StyleEnum<TextAnchor> m_unityTextAlign = StyleKeyword.Null;
        public StyleEnum<TextAnchor> unityTextAlign { get => m_unityTextAlign; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_unityTextAlign = value; } }
        StyleEnum<Visibility> m_visibility = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get => m_visibility; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_visibility = value; } }
        StyleEnum<WhiteSpace> m_whiteSpace = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get => m_whiteSpace; set { if (m_Owner != null) LayoutCalculator.Invalidate(); m_whiteSpace = value; } }

        // Sets a property from its USS name and text value (UXML inline style); false if the name or value is not understood.
        internal bool SetFromUss(string ussName, string text) => StyleParser.Apply(this, ussName, text);

        // Copies every property that is set (keyword other than Null) from another style over this one.
        internal void CopySetFrom(InlineStyle other)
        {
            if (other.m_alignContent.keyword != StyleKeyword.Null) m_alignContent = other.m_alignContent;
            if (other.m_alignItems.keyword != StyleKeyword.Null) m_alignItems = other.m_alignItems;
            if (other.m_alignSelf.keyword != StyleKeyword.Null) m_alignSelf = other.m_alignSelf;
            if (other.m_backgroundColor.keyword != StyleKeyword.Null) m_backgroundColor = other.m_backgroundColor;
            if (other.m_backgroundImage.keyword != StyleKeyword.Null) m_backgroundImage = other.m_backgroundImage;
            if (other.m_borderBottomColor.keyword != StyleKeyword.Null) m_borderBottomColor = other.m_borderBottomColor;
            if (other.m_borderLeftColor.keyword != StyleKeyword.Null) m_borderLeftColor = other.m_borderLeftColor;
            if (other.m_borderRightColor.keyword != StyleKeyword.Null) m_borderRightColor = other.m_borderRightColor;
            if (other.m_borderTopColor.keyword != StyleKeyword.Null) m_borderTopColor = other.m_borderTopColor;
            if (other.m_borderBottomLeftRadius.keyword != StyleKeyword.Null) m_borderBottomLeftRadius = other.m_borderBottomLeftRadius;
            if (other.m_borderBottomRightRadius.keyword != StyleKeyword.Null) m_borderBottomRightRadius = other.m_borderBottomRightRadius;
            if (other.m_borderTopLeftRadius.keyword != StyleKeyword.Null) m_borderTopLeftRadius = other.m_borderTopLeftRadius;
            if (other.m_borderTopRightRadius.keyword != StyleKeyword.Null) m_borderTopRightRadius = other.m_borderTopRightRadius;
            if (other.m_borderBottomWidth.keyword != StyleKeyword.Null) m_borderBottomWidth = other.m_borderBottomWidth;
            if (other.m_borderLeftWidth.keyword != StyleKeyword.Null) m_borderLeftWidth = other.m_borderLeftWidth;
            if (other.m_borderRightWidth.keyword != StyleKeyword.Null) m_borderRightWidth = other.m_borderRightWidth;
            if (other.m_borderTopWidth.keyword != StyleKeyword.Null) m_borderTopWidth = other.m_borderTopWidth;
            if (other.m_bottom.keyword != StyleKeyword.Null) m_bottom = other.m_bottom;
            if (other.m_left.keyword != StyleKeyword.Null) m_left = other.m_left;
            if (other.m_right.keyword != StyleKeyword.Null) m_right = other.m_right;
            if (other.m_top.keyword != StyleKeyword.Null) m_top = other.m_top;
            if (other.m_color.keyword != StyleKeyword.Null) m_color = other.m_color;
            if (other.m_display.keyword != StyleKeyword.Null) m_display = other.m_display;
            if (other.m_flexBasis.keyword != StyleKeyword.Null) m_flexBasis = other.m_flexBasis;
            if (other.m_flexDirection.keyword != StyleKeyword.Null) m_flexDirection = other.m_flexDirection;
            if (other.m_flexGrow.keyword != StyleKeyword.Null) m_flexGrow = other.m_flexGrow;
            if (other.m_flexShrink.keyword != StyleKeyword.Null) m_flexShrink = other.m_flexShrink;
            if (other.m_flexWrap.keyword != StyleKeyword.Null) m_flexWrap = other.m_flexWrap;
            if (other.m_fontSize.keyword != StyleKeyword.Null) m_fontSize = other.m_fontSize;
            if (other.m_height.keyword != StyleKeyword.Null) m_height = other.m_height;
            if (other.m_width.keyword != StyleKeyword.Null) m_width = other.m_width;
            if (other.m_justifyContent.keyword != StyleKeyword.Null) m_justifyContent = other.m_justifyContent;
            if (other.m_marginBottom.keyword != StyleKeyword.Null) m_marginBottom = other.m_marginBottom;
            if (other.m_marginLeft.keyword != StyleKeyword.Null) m_marginLeft = other.m_marginLeft;
            if (other.m_marginRight.keyword != StyleKeyword.Null) m_marginRight = other.m_marginRight;
            if (other.m_marginTop.keyword != StyleKeyword.Null) m_marginTop = other.m_marginTop;
            if (other.m_maxHeight.keyword != StyleKeyword.Null) m_maxHeight = other.m_maxHeight;
            if (other.m_maxWidth.keyword != StyleKeyword.Null) m_maxWidth = other.m_maxWidth;
            if (other.m_minHeight.keyword != StyleKeyword.Null) m_minHeight = other.m_minHeight;
            if (other.m_minWidth.keyword != StyleKeyword.Null) m_minWidth = other.m_minWidth;
            if (other.m_opacity.keyword != StyleKeyword.Null) m_opacity = other.m_opacity;
            if (other.m_overflow.keyword != StyleKeyword.Null) m_overflow = other.m_overflow;
            if (other.m_paddingBottom.keyword != StyleKeyword.Null) m_paddingBottom = other.m_paddingBottom;
            if (other.m_paddingLeft.keyword != StyleKeyword.Null) m_paddingLeft = other.m_paddingLeft;
            if (other.m_paddingRight.keyword != StyleKeyword.Null) m_paddingRight = other.m_paddingRight;
            if (other.m_paddingTop.keyword != StyleKeyword.Null) m_paddingTop = other.m_paddingTop;
            if (other.m_position.keyword != StyleKeyword.Null) m_position = other.m_position;
            if (other.m_rotate.keyword != StyleKeyword.Null) m_rotate = other.m_rotate;
            if (other.m_scale.keyword != StyleKeyword.Null) m_scale = other.m_scale;
            if (other.m_translate.keyword != StyleKeyword.Null) m_translate = other.m_translate;
            if (other.m_textOverflow.keyword != StyleKeyword.Null) m_textOverflow = other.m_textOverflow;
            if (other.m_transitionDelay.keyword != StyleKeyword.Null) m_transitionDelay = other.m_transitionDelay;
            if (other.m_transitionDuration.keyword != StyleKeyword.Null) m_transitionDuration = other.m_transitionDuration;
            if (other.m_transitionProperty.keyword != StyleKeyword.Null) m_transitionProperty = other.m_transitionProperty;
            if (other.m_unityBackgroundImageTintColor.keyword != StyleKeyword.Null) m_unityBackgroundImageTintColor = other.m_unityBackgroundImageTintColor;
            if (other.m_unityBackgroundScaleMode.keyword != StyleKeyword.Null) m_unityBackgroundScaleMode = other.m_unityBackgroundScaleMode;
            if (other.m_unityFontStyleAndWeight.keyword != StyleKeyword.Null) m_unityFontStyleAndWeight = other.m_unityFontStyleAndWeight;
            if (other.m_unityTextAlign.keyword != StyleKeyword.Null) m_unityTextAlign = other.m_unityTextAlign;
            if (other.m_visibility.keyword != StyleKeyword.Null) m_visibility = other.m_visibility;
            if (other.m_whiteSpace.keyword != StyleKeyword.Null) m_whiteSpace = other.m_whiteSpace;
        }
    }
}
