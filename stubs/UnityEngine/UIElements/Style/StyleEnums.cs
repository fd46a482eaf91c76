// Stand-in for the UnityEngine.UIElements style enums (Unity UI Toolkit): DisplayStyle, Visibility, Position, Overflow, FlexDirection, Wrap, Align, Justify, WhiteSpace, TextOverflow.
namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex = 0, None = 1 }

    public enum Visibility { Visible = 0, Hidden = 1 }

    public enum Position { Relative = 0, Absolute = 1 }

    public enum Overflow { Visible = 0, Hidden = 1 }

    public enum FlexDirection { Column = 0, ColumnReverse = 1, Row = 2, RowReverse = 3 }

    public enum Wrap { NoWrap = 0, Wrap = 1, WrapReverse = 2 }

    public enum Align { Auto = 0, FlexStart = 1, Center = 2, FlexEnd = 3, Stretch = 4 }

    public enum Justify { FlexStart = 0, Center = 1, FlexEnd = 2, SpaceBetween = 3, SpaceAround = 4, SpaceEvenly = 5 }

    public enum WhiteSpace { Normal = 0, NoWrap = 1, Pre = 2, PreWrap = 3 }

    public enum TextOverflow { Clip = 0, Ellipsis = 1 }
}
