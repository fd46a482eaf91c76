// Stand-in for UnityEngine.UIElements.MouseUpEvent (Unity UI Toolkit): sent when a mouse button is released; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseUpEvent : MouseEventBase<MouseUpEvent>
    {
    }
}
