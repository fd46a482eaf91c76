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
        /// <summary>
        /// Every setter works this way: when the owner is null the value is only stored; otherwise
        /// LayoutCalculator.Invalidate runs on every assignment, even when the value equals the
        /// stored one, and OnInlineStyleChanged runs only when Equals reports a change. Unity, by
        /// contrast, leaves the element untouched when the assigned value equals the stored inline
        /// value.
        /// </summary>
        public StyleEnum<Align> alignContent { get => m_alignContent; set { var changed = !m_alignContent.Equals(value); m_alignContent = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("alignContent"); } } }
        StyleEnum<Align> m_alignItems = StyleKeyword.Null;
        public StyleEnum<Align> alignItems { get => m_alignItems; set { var changed = !m_alignItems.Equals(value); m_alignItems = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("alignItems"); } } }
        StyleEnum<Align> m_alignSelf = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get => m_alignSelf; set { var changed = !m_alignSelf.Equals(value); m_alignSelf = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("alignSelf"); } } }
        StyleColor m_backgroundColor = StyleKeyword.Null;
        public StyleColor backgroundColor { get => m_backgroundColor; set { var changed = !m_backgroundColor.Equals(value); m_backgroundColor = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("backgroundColor"); } } }
        StyleBackground m_backgroundImage = StyleKeyword.Null;
        public StyleBackground backgroundImage { get => m_backgroundImage; set { var changed = !m_backgroundImage.Equals(value); m_backgroundImage = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("backgroundImage"); } } }
        StyleColor m_borderBottomColor = StyleKeyword.Null;
        public StyleColor borderBottomColor { get => m_borderBottomColor; set { var changed = !m_borderBottomColor.Equals(value); m_borderBottomColor = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderBottomColor"); } } }
        StyleColor m_borderLeftColor = StyleKeyword.Null;
        public StyleColor borderLeftColor { get => m_borderLeftColor; set { var changed = !m_borderLeftColor.Equals(value); m_borderLeftColor = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderLeftColor"); } } }
        StyleColor m_borderRightColor = StyleKeyword.Null;
        public StyleColor borderRightColor { get => m_borderRightColor; set { var changed = !m_borderRightColor.Equals(value); m_borderRightColor = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderRightColor"); } } }
        StyleColor m_borderTopColor = StyleKeyword.Null;
        public StyleColor borderTopColor { get => m_borderTopColor; set { var changed = !m_borderTopColor.Equals(value); m_borderTopColor = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderTopColor"); } } }
        StyleLength m_borderBottomLeftRadius = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get => m_borderBottomLeftRadius; set { var changed = !m_borderBottomLeftRadius.Equals(value); m_borderBottomLeftRadius = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderBottomLeftRadius"); } } }
        StyleLength m_borderBottomRightRadius = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get => m_borderBottomRightRadius; set { var changed = !m_borderBottomRightRadius.Equals(value); m_borderBottomRightRadius = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderBottomRightRadius"); } } }
        StyleLength m_borderTopLeftRadius = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get => m_borderTopLeftRadius; set { var changed = !m_borderTopLeftRadius.Equals(value); m_borderTopLeftRadius = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderTopLeftRadius"); } } }
        StyleLength m_borderTopRightRadius = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get => m_borderTopRightRadius; set { var changed = !m_borderTopRightRadius.Equals(value); m_borderTopRightRadius = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderTopRightRadius"); } } }
        StyleFloat m_borderBottomWidth = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get => m_borderBottomWidth; set { var changed = !m_borderBottomWidth.Equals(value); m_borderBottomWidth = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderBottomWidth"); } } }
        StyleFloat m_borderLeftWidth = StyleKeyword.Null;
        public StyleFloat borderLeftWidth { get => m_borderLeftWidth; set { var changed = !m_borderLeftWidth.Equals(value); m_borderLeftWidth = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderLeftWidth"); } } }
        StyleFloat m_borderRightWidth = StyleKeyword.Null;
        public StyleFloat borderRightWidth { get => m_borderRightWidth; set { var changed = !m_borderRightWidth.Equals(value); m_borderRightWidth = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderRightWidth"); } } }
        StyleFloat m_borderTopWidth = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get => m_borderTopWidth; set { var changed = !m_borderTopWidth.Equals(value); m_borderTopWidth = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("borderTopWidth"); } } }
        StyleLength m_bottom = StyleKeyword.Null;
        public StyleLength bottom { get => m_bottom; set { var changed = !m_bottom.Equals(value); m_bottom = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("bottom"); } } }
        StyleLength m_left = StyleKeyword.Null;
        public StyleLength left { get => m_left; set { var changed = !m_left.Equals(value); m_left = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("left"); } } }
        StyleLength m_right = StyleKeyword.Null;
        public StyleLength right { get => m_right; set { var changed = !m_right.Equals(value); m_right = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("right"); } } }
        StyleLength m_top = StyleKeyword.Null;
        public StyleLength top { get => m_top; set { var changed = !m_top.Equals(value); m_top = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("top"); } } }
        StyleColor m_color = StyleKeyword.Null;
        public StyleColor color { get => m_color; set { var changed = !m_color.Equals(value); m_color = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("color"); } } }
        StyleEnum<DisplayStyle> m_display = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get => m_display; set { var changed = !m_display.Equals(value); m_display = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("display"); } } }
        StyleLength m_flexBasis = StyleKeyword.Null;
        public StyleLength flexBasis { get => m_flexBasis; set { var changed = !m_flexBasis.Equals(value); m_flexBasis = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("flexBasis"); } } }
        StyleEnum<FlexDirection> m_flexDirection = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get => m_flexDirection; set { var changed = !m_flexDirection.Equals(value); m_flexDirection = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("flexDirection"); } } }
        StyleFloat m_flexGrow = StyleKeyword.Null;
        public StyleFloat flexGrow { get => m_flexGrow; set { var changed = !m_flexGrow.Equals(value); m_flexGrow = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("flexGrow"); } } }
        StyleFloat m_flexShrink = StyleKeyword.Null;
        public StyleFloat flexShrink { get => m_flexShrink; set { var changed = !m_flexShrink.Equals(value); m_flexShrink = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("flexShrink"); } } }
        StyleEnum<Wrap> m_flexWrap = StyleKeyword.Null;
        public StyleEnum<Wrap> flexWrap { get => m_flexWrap; set { var changed = !m_flexWrap.Equals(value); m_flexWrap = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("flexWrap"); } } }
        StyleLength m_fontSize = StyleKeyword.Null;
        public StyleLength fontSize { get => m_fontSize; set { var changed = !m_fontSize.Equals(value); m_fontSize = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("fontSize"); } } }
        StyleLength m_height = StyleKeyword.Null;
        public StyleLength height { get => m_height; set { var changed = !m_height.Equals(value); m_height = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("height"); } } }
        StyleLength m_width = StyleKeyword.Null;
        public StyleLength width { get => m_width; set { var changed = !m_width.Equals(value); m_width = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("width"); } } }
        StyleEnum<Justify> m_justifyContent = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get => m_justifyContent; set { var changed = !m_justifyContent.Equals(value); m_justifyContent = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("justifyContent"); } } }
        StyleLength m_marginBottom = StyleKeyword.Null;
        public StyleLength marginBottom { get => m_marginBottom; set { var changed = !m_marginBottom.Equals(value); m_marginBottom = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("marginBottom"); } } }
        StyleLength m_marginLeft = StyleKeyword.Null;
        public StyleLength marginLeft { get => m_marginLeft; set { var changed = !m_marginLeft.Equals(value); m_marginLeft = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("marginLeft"); } } }
        StyleLength m_marginRight = StyleKeyword.Null;
        public StyleLength marginRight { get => m_marginRight; set { var changed = !m_marginRight.Equals(value); m_marginRight = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("marginRight"); } } }
        StyleLength m_marginTop = StyleKeyword.Null;
        public StyleLength marginTop { get => m_marginTop; set { var changed = !m_marginTop.Equals(value); m_marginTop = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("marginTop"); } } }
        StyleLength m_maxHeight = StyleKeyword.Null;
        public StyleLength maxHeight { get => m_maxHeight; set { var changed = !m_maxHeight.Equals(value); m_maxHeight = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("maxHeight"); } } }
        StyleLength m_maxWidth = StyleKeyword.Null;
        public StyleLength maxWidth { get => m_maxWidth; set { var changed = !m_maxWidth.Equals(value); m_maxWidth = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("maxWidth"); } } }
        StyleLength m_minHeight = StyleKeyword.Null;
        public StyleLength minHeight { get => m_minHeight; set { var changed = !m_minHeight.Equals(value); m_minHeight = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("minHeight"); } } }
        StyleLength m_minWidth = StyleKeyword.Null;
        public StyleLength minWidth { get => m_minWidth; set { var changed = !m_minWidth.Equals(value); m_minWidth = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("minWidth"); } } }
        StyleFloat m_opacity = StyleKeyword.Null;
        public StyleFloat opacity { get => m_opacity; set { var changed = !m_opacity.Equals(value); m_opacity = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("opacity"); } } }
        StyleEnum<Overflow> m_overflow = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get => m_overflow; set { var changed = !m_overflow.Equals(value); m_overflow = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("overflow"); } } }
        StyleLength m_paddingBottom = StyleKeyword.Null;
        public StyleLength paddingBottom { get => m_paddingBottom; set { var changed = !m_paddingBottom.Equals(value); m_paddingBottom = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("paddingBottom"); } } }
        StyleLength m_paddingLeft = StyleKeyword.Null;
        public StyleLength paddingLeft { get => m_paddingLeft; set { var changed = !m_paddingLeft.Equals(value); m_paddingLeft = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("paddingLeft"); } } }
        StyleLength m_paddingRight = StyleKeyword.Null;
        public StyleLength paddingRight { get => m_paddingRight; set { var changed = !m_paddingRight.Equals(value); m_paddingRight = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("paddingRight"); } } }
        StyleLength m_paddingTop = StyleKeyword.Null;
        public StyleLength paddingTop { get => m_paddingTop; set { var changed = !m_paddingTop.Equals(value); m_paddingTop = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("paddingTop"); } } }
        StyleEnum<Position> m_position = StyleKeyword.Null;
        public StyleEnum<Position> position { get => m_position; set { var changed = !m_position.Equals(value); m_position = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("position"); } } }
        StyleRotate m_rotate = StyleKeyword.Null;
        public StyleRotate rotate { get => m_rotate; set { var changed = !m_rotate.Equals(value); m_rotate = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("rotate"); } } }
        StyleScale m_scale = StyleKeyword.Null;
        public StyleScale scale { get => m_scale; set { var changed = !m_scale.Equals(value); m_scale = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("scale"); } } }
        StyleTranslate m_translate = StyleKeyword.Null;
        public StyleTranslate translate { get => m_translate; set { var changed = !m_translate.Equals(value); m_translate = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("translate"); } } }
        StyleEnum<TextOverflow> m_textOverflow = StyleKeyword.Null;
        public StyleEnum<TextOverflow> textOverflow { get => m_textOverflow; set { var changed = !m_textOverflow.Equals(value); m_textOverflow = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("textOverflow"); } } }
        StyleList<TimeValue> m_transitionDelay = StyleKeyword.Null;
        public StyleList<TimeValue> transitionDelay { get => m_transitionDelay; set { var changed = !m_transitionDelay.Equals(value); m_transitionDelay = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("transitionDelay"); } } }
        StyleList<TimeValue> m_transitionDuration = StyleKeyword.Null;
        public StyleList<TimeValue> transitionDuration { get => m_transitionDuration; set { var changed = !m_transitionDuration.Equals(value); m_transitionDuration = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("transitionDuration"); } } }
        StyleList<StylePropertyName> m_transitionProperty = StyleKeyword.Null;
        public StyleList<StylePropertyName> transitionProperty { get => m_transitionProperty; set { var changed = !m_transitionProperty.Equals(value); m_transitionProperty = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("transitionProperty"); } } }
        StyleColor m_unityBackgroundImageTintColor = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get => m_unityBackgroundImageTintColor; set { var changed = !m_unityBackgroundImageTintColor.Equals(value); m_unityBackgroundImageTintColor = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("unityBackgroundImageTintColor"); } } }
        StyleEnum<ScaleMode> m_unityBackgroundScaleMode = StyleKeyword.Null;
        public StyleEnum<ScaleMode> unityBackgroundScaleMode { get => m_unityBackgroundScaleMode; set { var changed = !m_unityBackgroundScaleMode.Equals(value); m_unityBackgroundScaleMode = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("unityBackgroundScaleMode"); } } }
        StyleEnum<FontStyle> m_unityFontStyleAndWeight = StyleKeyword.Null;
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => m_unityFontStyleAndWeight; set { var changed = !m_unityFontStyleAndWeight.Equals(value); m_unityFontStyleAndWeight = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("unityFontStyleAndWeight"); } } }
        StyleEnum<TextAnchor> m_unityTextAlign = StyleKeyword.Null;
        public StyleEnum<TextAnchor> unityTextAlign { get => m_unityTextAlign; set { var changed = !m_unityTextAlign.Equals(value); m_unityTextAlign = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("unityTextAlign"); } } }
        StyleEnum<Visibility> m_visibility = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get => m_visibility; set { var changed = !m_visibility.Equals(value); m_visibility = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("visibility"); } } }
        StyleEnum<WhiteSpace> m_whiteSpace = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get => m_whiteSpace; set { var changed = !m_whiteSpace.Equals(value); m_whiteSpace = value; if (m_Owner != null) { LayoutCalculator.Invalidate(); if (changed) m_Owner.OnInlineStyleChanged("whiteSpace"); } } }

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
