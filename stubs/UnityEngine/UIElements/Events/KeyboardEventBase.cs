// Stand-in for UnityEngine.UIElements.KeyboardEventBase<T> (Unity UI Toolkit): key code, character and modifier keys of key events.
namespace UnityEngine.UIElements
{
    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        protected KeyboardEventBase()
        {
            bubbles = true;
            tricklesDown = true;
        }

        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }
        public bool shiftKey { get; protected set; }
        public bool ctrlKey { get; protected set; }
        public bool commandKey { get; protected set; }
        public bool altKey { get; protected set; }
        public EventModifiers modifiers =>
            (shiftKey ? EventModifiers.Shift : 0) | (ctrlKey ? EventModifiers.Control : 0) | (altKey ? EventModifiers.Alt : 0) | (commandKey ? EventModifiers.Command : 0);
        public bool actionKey => System.OperatingSystem.IsMacOS() ? commandKey : ctrlKey;

        /// <summary>
        /// This stub takes the modifier keys as separate bools and builds a new event on every
        /// call, while Unity's overload takes an EventModifiers value and draws the event from a
        /// pool.
        /// </summary>
        public static T GetPooled(char c, KeyCode keyCode, bool shift = false, bool ctrl = false, bool alt = false, bool command = false)
        {
            var e = new T();
            e.character = c;
            e.keyCode = keyCode;
            e.shiftKey = shift;
            e.ctrlKey = ctrl;
            e.altKey = alt;
            e.commandKey = command;
            return e;
        }
    }
}
