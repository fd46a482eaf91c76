// Stand-in for UnityEngine.UIElements.ScrollView (Unity UI Toolkit): a viewport and a content container named "unity-content-container" (where Add puts children), with scrollers and a scroll offset.
using System;

namespace UnityEngine.UIElements
{
    public class ScrollView : VisualElement
    {
        public static readonly string ussClassName = "unity-scroll-view";
        public static readonly string viewportUssClassName = ussClassName + "__content-viewport";
        public static readonly string contentAndVerticalScrollUssClassName = ussClassName + "__content-and-vertical-scroll-container";
        public static readonly string contentUssClassName = ussClassName + "__content-container";
        public static readonly string hScrollerUssClassName = ussClassName + "__horizontal-scroller";
        public static readonly string vScrollerUssClassName = ussClassName + "__vertical-scroller";
        public static readonly string horizontalVariantUssClassName = ussClassName + "--horizontal";
        public static readonly string verticalVariantUssClassName = ussClassName + "--vertical";
        public static readonly string verticalHorizontalVariantUssClassName = ussClassName + "--vertical-horizontal";
        public static readonly string scrollVariantUssClassName = ussClassName + "--scroll";

        readonly VisualElement m_ContentContainer;
        ScrollViewMode m_Mode;
        ScrollerVisibility m_H = ScrollerVisibility.Auto;
        ScrollerVisibility m_V = ScrollerVisibility.Auto;
        Vector2 m_Offset;
        bool m_Syncing;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList(ussClassName);
            AddToClassList(scrollVariantUssClassName);

            var contentAndVertical = new VisualElement { name = "unity-content-and-vertical-scroll-container" };
            contentAndVertical.AddToClassList(contentAndVerticalScrollUssClassName);
            hierarchy.Add(contentAndVertical);

            contentViewport = new VisualElement { name = "unity-content-viewport" };
            contentViewport.AddToClassList(viewportUssClassName);
            contentAndVertical.hierarchy.Add(contentViewport);

            m_ContentContainer = new VisualElement { name = "unity-content-container" };
            m_ContentContainer.AddToClassList(contentUssClassName);
            contentViewport.hierarchy.Add(m_ContentContainer);

            verticalScroller = new Scroller(0, 0, v => SetOffsetFromScroller(new Vector2(m_Offset.x, v)), SliderDirection.Vertical);
            verticalScroller.AddToClassList(vScrollerUssClassName);
            verticalScroller.style.width = 13;
            contentAndVertical.hierarchy.Add(verticalScroller);

            horizontalScroller = new Scroller(0, 0, v => SetOffsetFromScroller(new Vector2(v, m_Offset.y)), SliderDirection.Horizontal);
            horizontalScroller.AddToClassList(hScrollerUssClassName);
            horizontalScroller.style.height = 13;
            hierarchy.Add(horizontalScroller);

            mode = scrollViewMode;
        }

        public override VisualElement contentContainer => m_ContentContainer;

        public VisualElement contentViewport { get; }
        public Scroller horizontalScroller { get; }
        public Scroller verticalScroller { get; }

        public ScrollViewMode mode
        {
            get => m_Mode;
            set
            {
                m_Mode = value;
                EnableInClassList(verticalVariantUssClassName, value == ScrollViewMode.Vertical);
                EnableInClassList(horizontalVariantUssClassName, value == ScrollViewMode.Horizontal);
                EnableInClassList(verticalHorizontalVariantUssClassName, value == ScrollViewMode.VerticalAndHorizontal);
                m_ContentContainer.style.flexDirection = value == ScrollViewMode.Horizontal ? FlexDirection.Row : StyleKeyword.Null;
                UpdateScrollers();
            }
        }

        public ScrollerVisibility horizontalScrollerVisibility
        {
            get => m_H;
            set
            {
                m_H = value;
                UpdateScrollers();
            }
        }

        public ScrollerVisibility verticalScrollerVisibility
        {
            get => m_V;
            set
            {
                m_V = value;
                UpdateScrollers();
            }
        }

        [Obsolete("showHorizontal is obsolete. Use horizontalScrollerVisibility instead")]
        public bool showHorizontal
        {
            get => m_H == ScrollerVisibility.AlwaysVisible;
            set => horizontalScrollerVisibility = value ? ScrollerVisibility.AlwaysVisible : ScrollerVisibility.Auto;
        }

        [Obsolete("showVertical is obsolete. Use verticalScrollerVisibility instead")]
        public bool showVertical
        {
            get => m_V == ScrollerVisibility.AlwaysVisible;
            set => verticalScrollerVisibility = value ? ScrollerVisibility.AlwaysVisible : ScrollerVisibility.Auto;
        }

        /// <summary>
        /// These five settings are only stored in this stub: no wheel handler, paging or elastic
        /// motion reads them, so the mouse wheel does not scroll the view, unlike Unity.
        /// </summary>
        public float mouseWheelScrollSize { get; set; } = 18f;
        public float horizontalPageSize { get; set; } = -1f;
        public float verticalPageSize { get; set; } = -1f;
        public float scrollDecelerationRate { get; set; } = 0.135f;
        public float elasticity { get; set; } = 0.1f;

        // Scroll range: how far the content reaches past the viewport.
        Vector2 MaxOffset()
        {
            var c = m_ContentContainer.layout;
            var v = contentViewport.layout;
            return new Vector2(Math.Max(0, c.width - v.width), Math.Max(0, c.height - v.height));
        }

        // Auto shows a scroller only when the content overflows on its axis.
        void UpdateScrollers()
        {
            // Visibility is recomputed only when the mode or a visibility setting changes, or when
            // RefreshScrollers is called; nothing listens for layout changes, so Auto scrollers do
            // not appear or hide as the content grows or shrinks, unlike Unity, which updates them
            // on geometry changes.
            var max = MaxOffset();
            bool showV = m_Mode != ScrollViewMode.Horizontal && (m_V == ScrollerVisibility.AlwaysVisible || (m_V == ScrollerVisibility.Auto && max.y > 0));
            bool showH = m_Mode != ScrollViewMode.Vertical && (m_H == ScrollerVisibility.AlwaysVisible || (m_H == ScrollerVisibility.Auto && max.x > 0));
            var dv = showV ? DisplayStyle.Flex : DisplayStyle.None;
            var dh = showH ? DisplayStyle.Flex : DisplayStyle.None;
            if (verticalScroller.style.display != dv) verticalScroller.style.display = dv;
            if (horizontalScroller.style.display != dh) horizontalScroller.style.display = dh;
        }

        internal void RefreshScrollers() => UpdateScrollers();

        public Vector2 scrollOffset
        {
            get => m_Offset;
            set
            {
                // Only negative offsets are clamped: the stand-in's layout is too rough to bound the far end.
                var max = MaxOffset();
                var v = new Vector2(Math.Max(0, value.x), Math.Max(0, value.y));
                if (v.x == m_Offset.x && v.y == m_Offset.y) return;
                m_Offset = v;
                m_Syncing = true;
                try
                {
                    verticalScroller.highValue = Math.Max(max.y, v.y);
                    horizontalScroller.highValue = Math.Max(max.x, v.x);
                    verticalScroller.slider.SetValueWithoutNotify(v.y);
                    horizontalScroller.slider.SetValueWithoutNotify(v.x);
                }
                finally
                {
                    m_Syncing = false;
                }
                m_ContentContainer.style.translate = new Translate(-v.x, -v.y);
            }
        }

        void SetOffsetFromScroller(Vector2 v)
        {
            if (!m_Syncing) scrollOffset = v;
        }

        public void ScrollTo(VisualElement child)
        {
            // A null child, or one outside the content container, is silently ignored in this
            // stub, while Unity's ScrollView throws an exception for both.
            if (child == null || !m_ContentContainer.Contains(child)) return;
            var c = m_ContentContainer.worldBound;
            var e = child.worldBound;
            var v = contentViewport.layout;
            float top = e.y - c.y, left = e.x - c.x;
            var o = m_Offset;
            if (m_Mode != ScrollViewMode.Horizontal)
            {
                if (top < o.y) o.y = top;
                else if (top + e.height > o.y + v.height) o.y = top + e.height - v.height;
            }
            if (m_Mode != ScrollViewMode.Vertical)
            {
                if (left < o.x) o.x = left;
                else if (left + e.width > o.x + v.width) o.x = left + e.width - v.width;
            }
            scrollOffset = o;
        }
    }
}
