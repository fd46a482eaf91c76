// Stand-in for UnityEngine.UIElements.IResolvedStyle (Unity UI Toolkit): the final style values after USS and inline style, and sizes from layout.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// This stub has fewer members than Unity's IResolvedStyle: border colors and corner radii,
    /// letter spacing and the font asset, among others, are absent.
    /// </summary>
    public interface IResolvedStyle
    {
        Align alignContent { get; }
        Align alignItems { get; }
        Align alignSelf { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        float borderBottomWidth { get; }
        float borderLeftWidth { get; }
        float borderRightWidth { get; }
        float borderTopWidth { get; }
        float bottom { get; }
        float left { get; }
        float right { get; }
        float top { get; }
        Color color { get; }
        DisplayStyle display { get; }
        StyleFloat flexBasis { get; }
        FlexDirection flexDirection { get; }
        float flexGrow { get; }
        float flexShrink { get; }
        Wrap flexWrap { get; }
        float fontSize { get; }
        float height { get; }
        float width { get; }
        Justify justifyContent { get; }
        float marginBottom { get; }
        float marginLeft { get; }
        float marginRight { get; }
        float marginTop { get; }
        StyleFloat maxHeight { get; }
        StyleFloat maxWidth { get; }
        StyleFloat minHeight { get; }
        StyleFloat minWidth { get; }
        float opacity { get; }
        float paddingBottom { get; }
        float paddingLeft { get; }
        float paddingRight { get; }
        float paddingTop { get; }
        Position position { get; }
        Color unityBackgroundImageTintColor { get; }
        FontStyle unityFontStyleAndWeight { get; }
        TextAnchor unityTextAlign { get; }
        Visibility visibility { get; }
        WhiteSpace whiteSpace { get; }
        Vector3 translate { get; }
    }
}
