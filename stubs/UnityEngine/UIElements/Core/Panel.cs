// Stand-in for Unity UI Toolkit's runtime panel: the root of the visual tree of one scene's UIDocuments, its focus controller, and its per-frame update (scheduler, then layout and GeometryChangedEvent).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    internal sealed class Panel : IPanel
    {
        static readonly List<Panel> s_Panels = new List<Panel>();

        int m_LastLayoutVersion = -1;
        internal int lastTickFrame = -1;
        internal readonly int sceneHandle;
        internal readonly List<UIDocument> documents = new List<UIDocument>();

        Panel(int sceneHandle)
        {
            this.sceneHandle = sceneHandle;
            focusController = new FocusController(this);
            visualTree = new VisualElement { name = "PanelRoot", pickingMode = PickingMode.Ignore };
            visualTree.AddToClassList("unity-panel");
            visualTree.m_Panel = this;
        }

        internal static IReadOnlyList<Panel> all
        {
            get
            {
                lock (s_Panels) return s_Panels.ToArray();
            }
        }

        // The panel of a scene: shared by its documents, dropped when its last document leaves.
        internal static Panel ForScene(int sceneHandle)
        {
            lock (s_Panels)
            {
                foreach (var p in s_Panels)
                    if (p.sceneHandle == sceneHandle) return p;
                var panel = new Panel(sceneHandle);
                s_Panels.Add(panel);
                return panel;
            }
        }

        // Called when the engine boots again (a new test run): panels of the previous run are dropped.
        internal static void ResetAll()
        {
            Panel[] old;
            lock (s_Panels)
            {
                old = s_Panels.ToArray();
                s_Panels.Clear();
            }
            DropdownField.CloseOpenMenu();
            MouseCaptureController.ReleaseMouse();
            foreach (var p in old)
            {
                p.documents.Clear();
                p.visualTree.ResetSilently();
                p.visualTree.m_Panel = p;
            }
        }

        // Ticks every panel not yet updated in this frame (after the engine's Update phase).
        internal static void TickAllForFrame()
        {
            int frame = Time.frameCount;
            foreach (var p in all)
            {
                if (p.lastTickFrame == frame) continue;
                p.lastTickFrame = frame;
                p.Tick();
            }
        }

        // Milliseconds on the engine's unscaled clock (simulated frames), which schedule items run against.
        internal static long NowMs() => (long)Math.Round(Time.unscaledTime * 1000.0);

        public VisualElement visualTree { get; }
        public ContextType contextType => ContextType.Player;
        public FocusController focusController { get; }

        internal void AddDocument(UIDocument doc, VisualElement root)
        {
            if (!documents.Contains(doc)) documents.Add(doc);
            documents.Sort((a, b) => a.sortingOrder.CompareTo(b.sortingOrder));
            int index = 0;
            foreach (var d in documents)
            {
                if (d == doc) break;
                var r = d.rootIfBuilt;
                if (r != null && r.hierarchy.parent == visualTree) index = visualTree.hierarchy.IndexOf(r) + 1;
            }
            visualTree.hierarchy.Insert(index, root);
        }

        internal void RemoveDocument(UIDocument doc, VisualElement root)
        {
            documents.Remove(doc);
            if (root != null && root.hierarchy.parent == visualTree) visualTree.hierarchy.Remove(root);
            if (documents.Count == 0) Dispose();
        }

        // One update: scheduled items, then layout with GeometryChangedEvent for elements whose rect changed.
        internal void Tick()
        {
            var all = new List<VisualElement>();
            VisualElement.Collect(visualTree, all);
            long now = NowMs();
            foreach (var e in all)
                if (e.m_Panel == this) e.RunScheduledItems(now);
            foreach (var e in all)
                if (e.m_Panel == this) e.RunTransitions(now);

            int version = LayoutCalculator.version;
            if (version == m_LastLayoutVersion) return;
            all.Clear();
            VisualElement.Collect(visualTree, all);
            foreach (var e in all)
                if (e is ScrollView sv && e.m_Panel == this) sv.RefreshScrollers();
            version = LayoutCalculator.version;
            foreach (var e in all)
            {
                if (e.m_Panel != this) continue;
                var r = e.layout;
                var old = e.m_LastSentLayout;
                if (old.HasValue && old.Value == r) continue;
                e.m_LastSentLayout = r;
                using var evt = GeometryChangedEvent.GetPooled(old ?? new Rect(0, 0, 0, 0), r);
                evt.target = e;
                EventDispatcher.Dispatch(evt);
            }
            m_LastLayoutVersion = version;
        }

        public VisualElement Pick(Vector2 point) => PickIn(visualTree, point, null);

        public VisualElement PickAll(Vector2 point, List<VisualElement> picked) => PickIn(visualTree, point, picked);

        static VisualElement PickIn(VisualElement ve, Vector2 point, List<VisualElement> picked)
        {
            if (!LayoutCalculator.IsDisplayed(ve)) return null;
            VisualElement top = null;
            var children = ve.childrenInternal;
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var hit = PickIn(children[i], point, picked);
                if (hit != null && top == null)
                {
                    top = hit;
                    if (picked == null) return top;
                }
            }
            if (top != null) return top;
            // Any point inside worldBound counts as a hit here. Unity asks ContainsPoint instead,
            // which a custom element can override to change its pickable shape.
            if (ve.pickingMode == PickingMode.Position && ve.visible && ve.worldBound.Contains(point))
            {
                picked?.Add(ve);
                return ve;
            }
            return null;
        }

        public void Dispose()
        {
            lock (s_Panels) s_Panels.Remove(this);
        }
    }
}
