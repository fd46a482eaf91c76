// Stand-in for UnityEngine.UIElements.ScrollViewMode, ScrollerVisibility, SliderDirection and TwoPaneSplitViewOrientation (Unity UI Toolkit).
namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical = 0, Horizontal = 1, VerticalAndHorizontal = 2 }

    public enum ScrollerVisibility { Auto = 0, AlwaysVisible = 1, Hidden = 2 }

    public enum SliderDirection { Horizontal = 0, Vertical = 1 }

    public enum TwoPaneSplitViewOrientation { Horizontal = 0, Vertical = 1 }
}
