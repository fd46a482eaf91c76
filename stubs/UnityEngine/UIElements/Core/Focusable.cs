// Stand-in for UnityEngine.UIElements.Focusable (Unity UI Toolkit): focus state of an element, switched through its panel's FocusController.
namespace UnityEngine.UIElements
{
    public abstract class Focusable : CallbackEventHandler
    {
        protected Focusable()
        {
            focusable = true;
            tabIndex = 0;
        }

        public abstract FocusController focusController { get; }

        public virtual bool focusable { get; set; }

        public int tabIndex { get; set; }

        public bool delegatesFocus { get; set; }

        public virtual bool canGrabFocus => focusable;

        // The element that really takes focus when this one is asked to (itself, or its first focusable descendant when delegating).
        internal virtual Focusable GetFocusDelegate() => this;

        public virtual void Focus()
        {
            var fc = focusController;
            if (fc == null) return;
            if (canGrabFocus)
                fc.SwitchFocus(GetFocusDelegate() ?? this);
            else if (delegatesFocus && GetFocusDelegate() is Focusable d && d != this && d.canGrabFocus)
                fc.SwitchFocus(d);
        }

        public virtual void Blur()
        {
            var fc = focusController;
            if (fc != null && fc.focusedElement == this)
                fc.SwitchFocus(null);
        }
    }
}
