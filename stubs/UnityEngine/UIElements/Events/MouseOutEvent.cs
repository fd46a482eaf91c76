// Stand-in for UnityEngine.UIElements.MouseOutEvent (Unity UI Toolkit): sent when the mouse leaves an element; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseOutEvent : MouseEventBase<MouseOutEvent>
    {
    }
}
