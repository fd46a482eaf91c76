// Stand-in for UnityEngine.UIElements.MouseDownEvent (Unity UI Toolkit): sent when a mouse button is pressed; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseDownEvent : MouseEventBase<MouseDownEvent>
    {
    }
}
