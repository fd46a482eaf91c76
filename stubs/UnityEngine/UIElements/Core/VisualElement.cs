// Stand-in for UnityEngine.UIElements.VisualElement (Unity UI Toolkit): identity, classes, enabling, focus, inline/resolved style, geometry, scheduling; no layout engine or rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public partial class VisualElement : Focusable, IVisualElementScheduler
    {
        public static readonly string disabledUssClassName = "unity-disabled";

        string m_Name = string.Empty;
        readonly List<string> m_ClassList = new List<string>();
        bool m_EnabledSelf = true;
        InlineStyle m_InlineStyle;
        ResolvedStyle m_ResolvedStyle;
        List<ScheduledItem> m_ScheduledItems;
        List<IManipulator> m_Manipulators;
        internal Rect? m_LastSentLayout;
        internal LayoutCalculator.Box m_LayoutBox;

        public VisualElement()
        {
            focusable = false;
            pickingMode = PickingMode.Position;
            m_Children = new List<VisualElement>();
        }

        // ---- identity ----
        public string name
        {
            get => m_Name;
            set
            {
                m_Name = value ?? string.Empty;
                LayoutCalculator.InvalidateSelectors();
            }
        }

        public object userData { get; set; }
        public string tooltip { get; set; } = string.Empty;
        public string viewDataKey { get; set; }
        public PickingMode pickingMode { get; set; }

        public override string ToString() => $"{GetType().Name} {name} ({layout})";

        // ---- classes ----
        public IEnumerable<string> GetClasses() => m_ClassList.ToArray();

        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className) || m_ClassList.Contains(className)) return;
            var before = StyleBeforeClassChange();
            m_ClassList.Add(className);
            LayoutCalculator.InvalidateSelectors();
            StyleAfterClassChange(before);
        }

        public void RemoveFromClassList(string className)
        {
            if (!m_ClassList.Contains(className)) return;
            var before = StyleBeforeClassChange();
            m_ClassList.Remove(className);
            LayoutCalculator.InvalidateSelectors();
            StyleAfterClassChange(before);
        }

        public void ToggleInClassList(string className)
        {
            if (ClassListContains(className)) RemoveFromClassList(className);
            else AddToClassList(className);
        }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) => m_ClassList.Contains(cls);

        public void ClearClassList()
        {
            if (m_ClassList.Count == 0) return;
            var before = StyleBeforeClassChange();
            m_ClassList.Clear();
            LayoutCalculator.InvalidateSelectors();
            StyleAfterClassChange(before);
        }

        // ---- enabling ----
        public bool enabledSelf => m_EnabledSelf;

        public bool enabledInHierarchy
        {
            get
            {
                for (var e = this; e != null; e = e.hierarchy.parent)
                    if (!e.m_EnabledSelf) return false;
                return true;
            }
        }

        public void SetEnabled(bool value)
        {
            if (m_EnabledSelf == value) return;
            m_EnabledSelf = value;
            SyncDisabledClass();
            LayoutCalculator.Invalidate();
        }

        // Keeps the "unity-disabled" class on every element that is disabled in the hierarchy.
        internal void SyncDisabledClass()
        {
            EnableInClassList(disabledUssClassName, !enabledInHierarchy);
            foreach (var c in m_Children) c.SyncDisabledClass();
        }

        // ---- visibility ----
        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // ---- focus ----
        public override FocusController focusController => m_Panel?.focusController;

        public override bool canGrabFocus =>
            focusable && m_Panel != null && enabledInHierarchy && visible && resolvedStyle.display != DisplayStyle.None;

        internal override Focusable GetFocusDelegate()
        {
            if (!delegatesFocus) return this;
            var d = FindFirstFocusableDescendant(this);
            return d ?? this;
        }

        static VisualElement FindFirstFocusableDescendant(VisualElement ve)
        {
            foreach (var c in ve.m_Children)
            {
                if (c.canGrabFocus && c.tabIndex >= 0) return c.GetFocusDelegate() as VisualElement ?? c;
                var d = FindFirstFocusableDescendant(c);
                if (d != null) return d;
            }
            return null;
        }

        // ---- style ----
        public IStyle style => m_InlineStyle ??= new InlineStyle(this);
        internal InlineStyle inlineStyle => m_InlineStyle;
        public IResolvedStyle resolvedStyle => m_ResolvedStyle ??= new ResolvedStyle(this);
        public ICustomStyle customStyle => NoCustomStyle.Instance;
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        internal List<StyleSheet> m_StyleSheets;

        // ---- geometry (a minimal stand-in for layout: sizes come from inline style) ----
        public Rect layout => LayoutCalculator.Compute(this);

        public Rect contentRect
        {
            get
            {
                var l = layout;
                // Padding and border come only from the inline style, so USS padding or border
                // does not change contentRect here, while Unity uses the resolved values.
                var s = m_InlineStyle;
                float pl = LayoutCalculator.Px(s?.paddingLeft, l.width) + LayoutCalculator.PxF(s?.borderLeftWidth);
                float pr = LayoutCalculator.Px(s?.paddingRight, l.width) + LayoutCalculator.PxF(s?.borderRightWidth);
                float pt = LayoutCalculator.Px(s?.paddingTop, l.height) + LayoutCalculator.PxF(s?.borderTopWidth);
                float pb = LayoutCalculator.Px(s?.paddingBottom, l.height) + LayoutCalculator.PxF(s?.borderBottomWidth);
                return new Rect(pl, pt, Math.Max(0, l.width - pl - pr), Math.Max(0, l.height - pt - pb));
            }
        }

        public Rect paddingRect => new Rect(0, 0, layout.width, layout.height);

        public Rect localBound => layout;

        public Rect worldBound
        {
            get
            {
                var l = layout;
                var p = WorldOrigin();
                return new Rect(p.x, p.y, l.width, l.height);
            }
        }

        Vector2 WorldOrigin()
        {
            float x = 0, y = 0;
            for (var e = this; e != null; e = e.hierarchy.parent)
            {
                var l = e.layout;
                x += l.x;
                y += l.y;
                // Only each ancestor's translate moves the origin, and its x and y values are
                // added as pixels whatever their unit. Rotate and scale are ignored, unlike
                // Unity's world transform.
                var t = e.m_InlineStyle?.translate;
                if (t.HasValue && t.Value.keyword == StyleKeyword.Undefined)
                {
                    x += t.Value.value.x.value;
                    y += t.Value.value.y.value;
                }
            }
            return new Vector2(x, y);
        }

        public Vector2 WorldToLocal(Vector2 p)
        {
            var o = WorldOrigin();
            return new Vector2(p.x - o.x, p.y - o.y);
        }

        public Vector2 LocalToWorld(Vector2 p)
        {
            var o = WorldOrigin();
            return new Vector2(p.x + o.x, p.y + o.y);
        }

        public Rect WorldToLocal(Rect r)
        {
            var p = WorldToLocal(r.position);
            return new Rect(p.x, p.y, r.width, r.height);
        }

        public Rect LocalToWorld(Rect r)
        {
            var p = LocalToWorld(r.position);
            return new Rect(p.x, p.y, r.width, r.height);
        }

        public Vector2 ChangeCoordinatesTo(VisualElement dest, Vector2 point) => dest.WorldToLocal(LocalToWorld(point));

        public virtual bool ContainsPoint(Vector2 localPoint)
        {
            var l = layout;
            return localPoint.x >= 0 && localPoint.y >= 0 && localPoint.x <= l.width && localPoint.y <= l.height;
        }

        public virtual bool Overlaps(Rect rectangle) => new Rect(0, 0, layout.width, layout.height).Overlaps(rectangle);

        // ---- drawing (nothing is drawn) ----
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        /// <summary>
        /// This does nothing here, and generateVisualContent is never called. In Unity it marks the
        /// element for repaint.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // ---- manipulators ----
        public void AddManipulator(IManipulator manipulator)
        {
            if (manipulator == null) return;
            manipulator.target = this;
            (m_Manipulators ??= new List<IManipulator>()).Add(manipulator);
        }

        public void RemoveManipulator(IManipulator manipulator)
        {
            if (manipulator == null) return;
            manipulator.target = null;
            m_Manipulators?.Remove(manipulator);
        }

        internal bool HasClickable => m_Manipulators != null && m_Manipulators.Exists(m => m is Clickable);

        // ---- scheduling ----
        public IVisualElementScheduler schedule => this;

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action<TimerState> timerUpdateEvent) => new ScheduledItem(this, timerUpdateEvent);

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action updateEvent) => new ScheduledItem(this, _ => updateEvent());

        internal void AddScheduledItem(ScheduledItem item) => (m_ScheduledItems ??= new List<ScheduledItem>()).Add(item);

        internal void RemoveScheduledItem(ScheduledItem item) => m_ScheduledItems?.Remove(item);

        internal void RunScheduledItems(long now)
        {
            if (m_ScheduledItems == null || m_ScheduledItems.Count == 0) return;
            foreach (var item in m_ScheduledItems.ToArray())
            {
                if (m_Panel == null) return;
                item.Update(now);
            }
        }

        // ---- events ----
        public override void SendEvent(EventBase e)
        {
            if (e == null) return;
            if (e.target == null) e.target = this;
            if (m_Panel == null) return;
            EventDispatcher.Dispatch(e);
        }
    }
}
