// Stand-in for UnityEngine.UIElements.MouseMoveEvent (Unity UI Toolkit): sent when the mouse moves; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent>
    {
    }
}
