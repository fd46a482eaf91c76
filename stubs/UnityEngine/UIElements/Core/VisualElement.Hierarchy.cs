// Stand-in for UnityEngine.UIElements.VisualElement's tree (Unity UI Toolkit): the physical hierarchy, contentContainer redirection and panel attachment.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public partial class VisualElement
    {
        readonly List<VisualElement> m_Children;
        VisualElement m_HierarchyParent;
        VisualElement m_LogicalParent;
        internal Panel m_Panel;

        public IPanel panel => m_Panel;

        // The logical parent: the element Add was called on, even when the child sits in its contentContainer.
        public VisualElement parent => m_LogicalParent;

        public virtual VisualElement contentContainer => this;

        public Hierarchy hierarchy => new Hierarchy(this);

        public struct Hierarchy
        {
            readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement owner)
            {
                m_Owner = owner;
            }

            public VisualElement parent => m_Owner.m_HierarchyParent;

            public int childCount => m_Owner.m_Children.Count;

            public VisualElement this[int key] => m_Owner.m_Children[key];

            public void Add(VisualElement child) => Insert(childCount, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child == m_Owner) throw new ArgumentException("Cannot insert element as its own child");
                var owner = m_Owner;
                if (child.m_HierarchyParent == owner)
                {
                    int old = owner.m_Children.IndexOf(child);
                    owner.m_Children.RemoveAt(old);
                    if (old < index) index--;
                    index = Math.Clamp(index, 0, owner.m_Children.Count);
                    owner.m_Children.Insert(index, child);
                    child.m_LogicalParent = owner;
                    LayoutCalculator.InvalidateSelectors();
                    return;
                }
                child.RemoveFromHierarchy();
                index = Math.Clamp(index, 0, owner.m_Children.Count);
                owner.m_Children.Insert(index, child);
                child.m_HierarchyParent = owner;
                child.m_LogicalParent = owner;
                child.SyncDisabledClass();
                LayoutCalculator.InvalidateSelectors();
                if (owner.m_Panel != null) child.SetPanel(owner.m_Panel);
                owner.childAdded?.Invoke(child);
            }

            public void Remove(VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child.m_HierarchyParent != m_Owner) throw new ArgumentException("This VisualElement is not my child");
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                var child = m_Owner.m_Children[index];
                m_Owner.m_Children.RemoveAt(index);
                child.m_HierarchyParent = null;
                child.m_LogicalParent = null;
                LayoutCalculator.InvalidateSelectors();
                if (child.m_Panel != null) child.SetPanel(null);
                child.SyncDisabledClass();
                m_Owner.childRemoved?.Invoke(child);
            }

            public void Clear()
            {
                while (m_Owner.m_Children.Count > 0) RemoveAt(m_Owner.m_Children.Count - 1);
            }

            public VisualElement ElementAt(int index) => m_Owner.m_Children[index];

            public int IndexOf(VisualElement element) => m_Owner.m_Children.IndexOf(element);

            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToArray();

            public void Sort(Comparison<VisualElement> comp) => m_Owner.m_Children.Sort(comp);
        }

        // ---- logical tree (through contentContainer) ----
        public void Add(VisualElement child)
        {
            if (child == null) return;
            var cc = contentContainer;
            // When contentContainer is null, the child is not added anywhere and only its logical
            // parent is set, while Unity throws InvalidOperationException in that case.
            if (cc == this) hierarchy.Add(child);
            else cc?.Add(child);
            child.m_LogicalParent = this;
        }

        public void Insert(int index, VisualElement element)
        {
            if (element == null) return;
            var cc = contentContainer;
            if (cc == this) hierarchy.Insert(index, element);
            else cc?.Insert(index, element);
            element.m_LogicalParent = this;
        }

        public void Remove(VisualElement element)
        {
            var cc = contentContainer;
            if (cc == this) hierarchy.Remove(element);
            else cc?.Remove(element);
        }

        public void RemoveAt(int index)
        {
            var cc = contentContainer;
            if (cc == this) hierarchy.RemoveAt(index);
            else cc?.RemoveAt(index);
        }

        public void Clear()
        {
            var cc = contentContainer;
            if (cc == this) hierarchy.Clear();
            else cc?.Clear();
        }

        public VisualElement ElementAt(int index) => this[index];

        public VisualElement this[int key]
        {
            get
            {
                var cc = contentContainer;
                if (cc == this) return hierarchy[key];
                return cc?[key];
            }
        }

        public int childCount
        {
            get
            {
                var cc = contentContainer;
                if (cc == this) return hierarchy.childCount;
                return cc?.childCount ?? 0;
            }
        }

        public int IndexOf(VisualElement element)
        {
            var cc = contentContainer;
            if (cc == this) return hierarchy.IndexOf(element);
            return cc?.IndexOf(element) ?? -1;
        }

        public IEnumerable<VisualElement> Children()
        {
            var cc = contentContainer;
            if (cc == this) return hierarchy.Children();
            return cc?.Children() ?? Array.Empty<VisualElement>();
        }

        public void Sort(Comparison<VisualElement> comp)
        {
            var cc = contentContainer;
            if (cc == this) hierarchy.Sort(comp);
            else cc?.Sort(comp);
        }

        // True when child is a descendant (not the element itself).
        public bool Contains(VisualElement child)
        {
            while (child != null)
            {
                if (child.m_HierarchyParent == this) return true;
                child = child.m_HierarchyParent;
            }
            return false;
        }

        public VisualElement FindCommonAncestor(VisualElement other)
        {
            for (var a = this; a != null; a = a.m_HierarchyParent)
                if (a == other || a.Contains(other)) return a;
            return null;
        }

        public void RemoveFromHierarchy()
        {
            m_HierarchyParent?.hierarchy.Remove(this);
        }

        public void BringToFront()
        {
            var p = m_HierarchyParent;
            if (p == null) return;
            p.m_Children.Remove(this);
            p.m_Children.Add(this);
            LayoutCalculator.Invalidate();
        }

        public void SendToBack()
        {
            var p = m_HierarchyParent;
            if (p == null) return;
            p.m_Children.Remove(this);
            p.m_Children.Insert(0, this);
            LayoutCalculator.Invalidate();
        }

        public void PlaceBehind(VisualElement sibling)
        {
            var p = m_HierarchyParent;
            // When sibling is null or has another parent, this returns without a change, while
            // Unity throws (ArgumentNullException or ArgumentException).
            if (p == null || sibling?.m_HierarchyParent != p) return;
            p.m_Children.Remove(this);
            p.m_Children.Insert(p.m_Children.IndexOf(sibling), this);
        }

        public void PlaceInFront(VisualElement sibling)
        {
            var p = m_HierarchyParent;
            // Like PlaceBehind, this returns silently where Unity throws for a null sibling or one
            // with a different parent.
            if (p == null || sibling?.m_HierarchyParent != p) return;
            p.m_Children.Remove(this);
            p.m_Children.Insert(p.m_Children.IndexOf(sibling) + 1, this);
        }

        // Attaches or detaches this subtree, sending DetachFromPanelEvent before leaving and AttachToPanelEvent after joining.
        internal void SetPanel(Panel newPanel)
        {
            var old = m_Panel;
            if (old == newPanel) return;
            var all = new List<VisualElement>();
            Collect(this, all);
            if (old != null)
            {
                old.focusController.OnElementDetached(this);
                foreach (var e in all)
                {
                    if (e.m_Panel != old) continue;
                    using var evt = DetachFromPanelEvent.GetPooled(old, newPanel);
                    evt.target = e;
                    EventDispatcher.Dispatch(evt);
                }
            }
            foreach (var e in all)
            {
                e.m_Panel = newPanel;
                e.m_LastSentLayout = null;
            }
            if (newPanel != null)
            {
                foreach (var e in all)
                {
                    if (e.m_Panel != newPanel) continue;
                    using var evt = AttachToPanelEvent.GetPooled(old, newPanel);
                    evt.target = e;
                    EventDispatcher.Dispatch(evt);
                }
            }
        }

        // Drops this subtree's children and panel without any event (used when the engine restarts).
        internal void ResetSilently()
        {
            var all = new List<VisualElement>();
            Collect(this, all);
            foreach (var e in all) e.m_Panel = null;
            foreach (var c in m_Children)
            {
                c.m_HierarchyParent = null;
                c.m_LogicalParent = null;
            }
            m_Children.Clear();
            LayoutCalculator.InvalidateSelectors();
        }

        internal static void Collect(VisualElement root, List<VisualElement> into)
        {
            into.Add(root);
            foreach (var c in root.m_Children) Collect(c, into);
        }

        internal List<VisualElement> childrenInternal => m_Children;

        // Hooks for built-in controls that track what is put into their containers (TabView, ToggleButtonGroup...).
        internal Action<VisualElement> childAdded;
        internal Action<VisualElement> childRemoved;
    }
}
