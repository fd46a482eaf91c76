// Stand-in for UnityEngine.UIElements.IPointerEvent and IMouseEvent (Unity UI Toolkit): what pointer and mouse events carry.
namespace UnityEngine.UIElements
{
    public interface IPointerEvent
    {
        int pointerId { get; }
        string pointerType { get; }
        bool isPrimary { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
        float deltaTime { get; }
        int clickCount { get; }
        float pressure { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public interface IMouseEvent
    {
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        Vector2 mouseDelta { get; }
        int clickCount { get; }
        int button { get; }
        int pressedButtons { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    // Lets the dispatcher keep local positions relative to the element currently handling the event.
    internal interface IMouseEventInternal
    {
        void UpdateLocalPosition(VisualElement currentTarget);
        void Set(Vector2 position, int button, int pressedButtons, int clickCount, bool shift, bool ctrl, bool alt, bool command);
    }

    public static class PointerType
    {
        public static readonly string mouse = "mouse";
        public static readonly string touch = "touch";
        public static readonly string pen = "pen";
        public static readonly string unknown = "";
    }

    /// <summary>
    /// This stub holds only these three ids, while Unity's PointerId also gives bases and counts
    /// for touch and pen pointer ids.
    /// </summary>
    public static class PointerId
    {
        public static readonly int maxPointers = 32;
        public static readonly int invalidPointerId = -1;
        public static readonly int mousePointerId = 0;
    }
}
