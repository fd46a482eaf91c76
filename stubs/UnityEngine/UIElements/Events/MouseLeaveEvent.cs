// Stand-in for UnityEngine.UIElements.MouseLeaveEvent (Unity UI Toolkit): sent to each element the mouse leaves; does not bubble.
namespace UnityEngine.UIElements
{
    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        public MouseLeaveEvent() { bubbles = false; }
    }
}
