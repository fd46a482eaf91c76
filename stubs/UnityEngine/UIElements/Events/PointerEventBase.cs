// Stand-in for UnityEngine.UIElements.PointerEventBase<T> (Unity UI Toolkit): common data of pointer events.
namespace UnityEngine.UIElements
{
    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent, IMouseEventInternal where T : PointerEventBase<T>, new()
    {
        protected PointerEventBase()
        {
            bubbles = true;
            tricklesDown = true;
            pointerType = PointerType.mouse;
            isPrimary = true;
        }

        internal override bool skipDisabledElements => true;

        public int pointerId { get; protected set; }
        public string pointerType { get; protected set; }
        public bool isPrimary { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public Vector3 position { get; protected set; }
        public Vector3 localPosition { get; protected set; }
        public Vector3 deltaPosition { get; protected set; }
        public float deltaTime { get; protected set; }
        public int clickCount { get; protected set; }
        public float pressure { get; protected set; }
        public bool shiftKey { get; protected set; }
        public bool ctrlKey { get; protected set; }
        public bool commandKey { get; protected set; }
        public bool altKey { get; protected set; }
        public EventModifiers modifiers =>
            (shiftKey ? EventModifiers.Shift : 0) | (ctrlKey ? EventModifiers.Control : 0) | (altKey ? EventModifiers.Alt : 0) | (commandKey ? EventModifiers.Command : 0);
        public bool actionKey => System.OperatingSystem.IsMacOS() ? commandKey : ctrlKey;

        void IMouseEventInternal.UpdateLocalPosition(VisualElement currentTarget)
        {
            var l = currentTarget.WorldToLocal(new Vector2(position.x, position.y));
            localPosition = new Vector3(l.x, l.y, 0);
        }

        void IMouseEventInternal.Set(Vector2 pos, int btn, int pressed, int clicks, bool shift, bool ctrl, bool alt, bool command)
        {
            position = new Vector3(pos.x, pos.y, 0);
            localPosition = position;
            button = btn;
            pressedButtons = pressed;
            clickCount = clicks;
            pressure = pressed != 0 ? 0.5f : 0f;
            shiftKey = shift;
            ctrlKey = ctrl;
            altKey = alt;
            commandKey = command;
        }

        /// <summary>
        /// This stub allocates a new event on every call, always as the primary mouse pointer with
        /// id 0 and a zero delta and deltaTime. pressedButtons holds only the given button's bit,
        /// so button 2 gives 4. Unity's pointer events come from a pool instead.
        /// </summary>
        public static T GetPooled(Vector2 position, int button = 0, int clickCount = 1)
        {
            var e = new T();
            ((IMouseEventInternal)e).Set(position, button, button >= 0 ? 1 << button : 0, clickCount, false, false, false, false);
            return e;
        }
    }
}
