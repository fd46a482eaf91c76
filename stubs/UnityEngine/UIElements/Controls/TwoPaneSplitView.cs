// Stand-in for UnityEngine.UIElements.TwoPaneSplitView (Unity UI Toolkit): two panes in a content container named "unity-content-container"; the fixed pane gets the initial dimension,
// and a drag of the drag line between them (its anchor "unity-dragline-anchor") resizes the fixed pane, the other pane taking the rest.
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
        readonly VisualElement m_DragLine;
        int m_FixedPaneIndex;
        float m_FixedPaneInitialDimension = 100;
        // The fixed pane's size now: the initial dimension until the drag line moves it.
        float m_FixedPaneDimension = 100;
        float m_DragStart = float.NaN;
        float m_DragStartDimension;
        TwoPaneSplitViewOrientation m_Orientation;
        int m_CollapsedIndex = -1;

        public TwoPaneSplitView() : this(0, 100, TwoPaneSplitViewOrientation.Horizontal) { }

        public TwoPaneSplitView(int fixedPaneIndex, float fixedPaneStartDimension, TwoPaneSplitViewOrientation orientation)
        {
            AddToClassList(ussClassName);
            // The view fills its parent and its panes fill the view, as Unity's default style has it.
            style.flexGrow = 1;
            m_Content = new VisualElement { name = "unity-content-container" };
            m_Content.AddToClassList(contentContainerClassName);
            m_Content.style.flexGrow = 1;
            hierarchy.Add(m_Content);
            m_DragLineAnchor = new VisualElement { name = "unity-dragline-anchor" };
            m_DragLineAnchor.AddToClassList(handleDragLineAnchorClassName);
            m_DragLineAnchor.style.position = Position.Absolute;
            m_DragLine = new VisualElement { name = "unity-dragline" };
            m_DragLine.AddToClassList(handleDragLineClassName);
            m_DragLine.style.position = Position.Absolute;
            m_DragLineAnchor.hierarchy.Add(m_DragLine);
            hierarchy.Add(m_DragLineAnchor);
            m_DragLineAnchor.RegisterCallback<PointerDownEvent>(OnDragLineDown);
            m_DragLineAnchor.RegisterCallback<PointerMoveEvent>(OnDragLineMove);
            m_DragLineAnchor.RegisterCallback<PointerUpEvent>(OnDragLineUp);
            m_Content.childAdded = _ => ApplyPanes();
            m_Content.childRemoved = _ => ApplyPanes();
            m_FixedPaneIndex = fixedPaneIndex;
            m_FixedPaneInitialDimension = m_FixedPaneDimension = fixedPaneStartDimension;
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
            get => m_FixedPaneInitialDimension;
            set
            {
                // As in Unity, only a new value resizes the pane (a dragged pane keeps its size).
                if (value == m_FixedPaneInitialDimension) return;
                m_FixedPaneInitialDimension = m_FixedPaneDimension = value;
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
            PlaceDragLine();
        }

        // The anchor is a line of no thickness on the border between the panes, across the whole view; the drag line a 10px band centred on it.
        void PlaceDragLine()
        {
            bool horizontal = m_Orientation == TwoPaneSplitViewOrientation.Horizontal;
            var anchor = m_DragLineAnchor.style;
            anchor.left = anchor.right = anchor.top = anchor.bottom = StyleKeyword.Null;
            anchor.width = horizontal ? 0 : Length.Percent(100);
            anchor.height = horizontal ? Length.Percent(100) : 0;
            if (horizontal) { if (m_FixedPaneIndex == 0) anchor.left = m_FixedPaneDimension; else anchor.right = m_FixedPaneDimension; anchor.top = 0; }
            else { if (m_FixedPaneIndex == 0) anchor.top = m_FixedPaneDimension; else anchor.bottom = m_FixedPaneDimension; anchor.left = 0; }
            var line = m_DragLine.style;
            line.width = horizontal ? 10 : Length.Percent(100);
            line.height = horizontal ? Length.Percent(100) : 10;
            line.left = horizontal ? -5 : 0;
            line.top = horizontal ? 0 : -5;
        }

        float Along(Vector3 position) => m_Orientation == TwoPaneSplitViewOrientation.Horizontal ? position.x : position.y;

        void OnDragLineDown(PointerDownEvent evt)
        {
            if (evt.button != 0 || fixedPane == null || flexedPane == null) return;
            m_DragStart = Along(evt.position);
            m_DragStartDimension = m_FixedPaneDimension;
            m_DragLineAnchor.CaptureMouse();
            evt.StopPropagation();
        }

        void OnDragLineMove(PointerMoveEvent evt)
        {
            if (float.IsNaN(m_DragStart)) return;
            DragTo(Along(evt.position));
            evt.StopPropagation();
        }

        // Moving the line towards the flexed pane grows the fixed one; the size stays within the view.
        void DragTo(float along)
        {
            float delta = along - m_DragStart;
            float size = m_Orientation == TwoPaneSplitViewOrientation.Horizontal ? m_Content.layout.width : m_Content.layout.height;
            m_FixedPaneDimension = Math.Clamp(m_DragStartDimension + (m_FixedPaneIndex == 0 ? delta : -delta), 0, Math.Max(0, size));
            ApplyPanes();
        }

        void OnDragLineUp(PointerUpEvent evt)
        {
            if (float.IsNaN(m_DragStart)) return;
            DragTo(Along(evt.position));
            m_DragStart = float.NaN;
            m_DragLineAnchor.ReleaseMouse();
            evt.StopPropagation();
        }

        /// <summary>
        /// The pane left showing keeps its style here, so a visible fixed pane stays at its fixed
        /// size. Unity instead makes the remaining pane fill the view.
        /// </summary>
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
