// Stand-in for UnityEngine.UIElements.TwoPaneSplitView (Unity UI Toolkit): two panes in a content container named "unity-content-container"; the fixed pane gets the initial dimension.
using System;

namespace UnityEngine.UIElements
{
    public class TwoPaneSplitView : VisualElement
    {
        public static readonly string ussClassName = "unity-two-pane-split-view";
        public static readonly string contentContainerClassName = ussClassName + "__content-container";
        public static readonly string handleDragLineClassName = ussClassName + "__dragline";
        public static readonly string handleDragLineVerticalClassName = handleDragLineClassName + "--vertical";
        public static readonly string handleDragLineHorizontalClassName = handleDragLineClassName + "--horizontal";
        public static readonly string handleDragLineAnchorClassName = ussClassName + "__dragline-anchor";
        public static readonly string handleDragLineAnchorVerticalClassName = handleDragLineAnchorClassName + "--vertical";
        public static readonly string handleDragLineAnchorHorizontalClassName = handleDragLineAnchorClassName + "--horizontal";
        public static readonly string verticalClassName = ussClassName + "--vertical";
        public static readonly string horizontalClassName = ussClassName + "--horizontal";

        readonly VisualElement m_Content;
        readonly VisualElement m_DragLineAnchor;
        int m_FixedPaneIndex;
        float m_FixedPaneDimension = 100;
        TwoPaneSplitViewOrientation m_Orientation;
        int m_CollapsedIndex = -1;

        public TwoPaneSplitView() : this(0, 100, TwoPaneSplitViewOrientation.Horizontal) { }

        public TwoPaneSplitView(int fixedPaneIndex, float fixedPaneStartDimension, TwoPaneSplitViewOrientation orientation)
        {
            AddToClassList(ussClassName);
            m_Content = new VisualElement { name = "unity-content-container" };
            m_Content.AddToClassList(contentContainerClassName);
            hierarchy.Add(m_Content);
            m_DragLineAnchor = new VisualElement { name = "unity-dragline-anchor" };
            m_DragLineAnchor.AddToClassList(handleDragLineAnchorClassName);
            var dragLine = new VisualElement { name = "unity-dragline" };
            dragLine.AddToClassList(handleDragLineClassName);
            m_DragLineAnchor.hierarchy.Add(dragLine);
            hierarchy.Add(m_DragLineAnchor);
            m_Content.childAdded = _ => ApplyPanes();
            m_Content.childRemoved = _ => ApplyPanes();
            m_FixedPaneIndex = fixedPaneIndex;
            m_FixedPaneDimension = fixedPaneStartDimension;
            this.orientation = orientation;
        }

        public override VisualElement contentContainer => m_Content;

        public VisualElement fixedPane => m_Content.childCount > m_FixedPaneIndex ? m_Content.hierarchy[m_FixedPaneIndex] : null;

        public VisualElement flexedPane
        {
            get
            {
                int i = m_FixedPaneIndex == 0 ? 1 : 0;
                return m_Content.childCount > i ? m_Content.hierarchy[i] : null;
            }
        }

        public int fixedPaneIndex
        {
            get => m_FixedPaneIndex;
            set
            {
                if (value == m_FixedPaneIndex) return;
                m_FixedPaneIndex = Math.Clamp(value, 0, 1);
                ApplyPanes();
            }
        }

        public float fixedPaneInitialDimension
        {
            get => m_FixedPaneDimension;
            set
            {
                m_FixedPaneDimension = value;
                ApplyPanes();
            }
        }

        public TwoPaneSplitViewOrientation orientation
        {
            get => m_Orientation;
            set
            {
                m_Orientation = value;
                bool horizontal = value == TwoPaneSplitViewOrientation.Horizontal;
                EnableInClassList(horizontalClassName, horizontal);
                EnableInClassList(verticalClassName, !horizontal);
                m_Content.style.flexDirection = horizontal ? FlexDirection.Row : FlexDirection.Column;
                ApplyPanes();
            }
        }

        // Sizes the fixed pane on the split axis and lets the other pane fill the rest.
        void ApplyPanes()
        {
            var fixedP = fixedPane;
            var flexed = flexedPane;
            bool horizontal = m_Orientation == TwoPaneSplitViewOrientation.Horizontal;
            if (fixedP != null)
            {
                fixedP.style.flexGrow = 0;
                fixedP.style.flexShrink = 0;
                if (horizontal)
                {
                    fixedP.style.width = m_FixedPaneDimension;
                    fixedP.style.height = StyleKeyword.Null;
                }
                else
                {
                    fixedP.style.height = m_FixedPaneDimension;
                    fixedP.style.width = StyleKeyword.Null;
                }
            }
            if (flexed != null)
            {
                flexed.style.flexGrow = 1;
                flexed.style.flexShrink = 0;
                flexed.style.width = StyleKeyword.Null;
                flexed.style.height = StyleKeyword.Null;
            }
        }

        public void CollapseChild(int index)
        {
            if (m_Content.childCount < 2 || index < 0 || index > 1) return;
            m_CollapsedIndex = index;
            m_Content.hierarchy[index].style.display = DisplayStyle.None;
            m_Content.hierarchy[1 - index].style.display = DisplayStyle.Flex;
            m_DragLineAnchor.style.display = DisplayStyle.None;
        }

        public void UnCollapse()
        {
            if (m_CollapsedIndex < 0) return;
            m_CollapsedIndex = -1;
            foreach (var c in m_Content.childrenInternal) c.style.display = DisplayStyle.Flex;
            m_DragLineAnchor.style.display = DisplayStyle.Flex;
        }
    }
}
