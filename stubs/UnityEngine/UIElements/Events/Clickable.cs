// Stand-in for UnityEngine.UIElements.Clickable (Unity UI Toolkit): the manipulator behind Button.clicked; fires on a left click on its target or a non-clickable descendant, and on NavigationSubmitEvent.
using System;

namespace UnityEngine.UIElements
{
    public class Clickable : Manipulator
    {
        public event Action<EventBase> clickedWithEventInfo;
        public event Action clicked;

        public Clickable(Action handler)
        {
            if (handler != null) clicked += handler;
        }

        public Clickable(Action<EventBase> handler)
        {
            if (handler != null) clickedWithEventInfo += handler;
        }

        public Clickable(Action handler, long delay, long interval) : this(handler) { }

        public bool active { get; protected set; }

        public Vector2 lastMousePosition { get; private set; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<ClickEvent>(OnClick);
            target.RegisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<ClickEvent>(OnClick);
            target.UnregisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        // The innermost clickable element under the pointer owns the click, as pointer capture does in Unity.
        bool OwnsEvent(EventBase evt)
        {
            for (var e = evt.target as VisualElement; e != null && e != target; e = e.hierarchy.parent)
                if (e.HasClickable) return false;
            return true;
        }

        void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != 0 || !OwnsEvent(evt)) return;
            active = true;
            lastMousePosition = evt.localPosition;
            evt.StopPropagation();
        }

        void OnClick(ClickEvent evt)
        {
            active = false;
            if (evt.button != 0 || !OwnsEvent(evt)) return;
            lastMousePosition = evt.localPosition;
            Invoke(evt);
        }

        // Submit acts on the focused element itself, not on its ancestors.
        void OnSubmit(NavigationSubmitEvent evt)
        {
            if (evt.target != target) return;
            Invoke(evt);
            evt.StopPropagation();
        }

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }

        public void SimulateSingleClick(EventBase evt, int delayMs = 100) => Invoke(evt);
    }
}
