// Stand-in for UnityEngine.UIElements.MouseOverEvent (Unity UI Toolkit): sent when the mouse enters an element; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseOverEvent : MouseEventBase<MouseOverEvent>
    {
    }
}
