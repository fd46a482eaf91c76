// Stand-in for UnityEngine.UIElements.MouseEventBase<T> (Unity UI Toolkit): common data of mouse events.
namespace UnityEngine.UIElements
{
    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent, IMouseEventInternal where T : MouseEventBase<T>, new()
    {
        protected MouseEventBase()
        {
            bubbles = true;
            tricklesDown = true;
        }

        internal override bool skipDisabledElements => true;

        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition { get; internal set; }
        public Vector2 mouseDelta { get; protected set; }
        public int clickCount { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public bool shiftKey { get; protected set; }
        public bool ctrlKey { get; protected set; }
        public bool commandKey { get; protected set; }
        public bool altKey { get; protected set; }
        public EventModifiers modifiers =>
            (shiftKey ? EventModifiers.Shift : 0) | (ctrlKey ? EventModifiers.Control : 0) | (altKey ? EventModifiers.Alt : 0) | (commandKey ? EventModifiers.Command : 0);
        public bool actionKey => System.OperatingSystem.IsMacOS() ? commandKey : ctrlKey;

        void IMouseEventInternal.UpdateLocalPosition(VisualElement currentTarget)
        {
            localMousePosition = currentTarget.WorldToLocal(mousePosition);
        }

        void IMouseEventInternal.Set(Vector2 pos, int btn, int pressed, int clicks, bool shift, bool ctrl, bool alt, bool command)
        {
            mousePosition = pos;
            localMousePosition = pos;
            button = btn;
            pressedButtons = pressed;
            clickCount = clicks;
            shiftKey = shift;
            ctrlKey = ctrl;
            altKey = alt;
            commandKey = command;
        }

        /// <summary>
        /// This stub allocates a new event on every call, with no modifiers and a zero mouseDelta.
        /// pressedButtons holds only the bit of the given button, so button 1 gives 1 &lt;&lt; 1 =
        /// 2 and a negative button gives 0. Unity draws its events from a pool instead.
        /// </summary>
        public static T GetPooled(Vector2 mousePosition, int button = 0, int clickCount = 1)
        {
            var e = new T();
            ((IMouseEventInternal)e).Set(mousePosition, button, button >= 0 ? 1 << button : 0, clickCount, false, false, false, false);
            return e;
        }
    }
}
