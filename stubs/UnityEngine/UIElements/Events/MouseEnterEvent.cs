// Stand-in for UnityEngine.UIElements.MouseEnterEvent (Unity UI Toolkit): sent to each element the mouse enters; does not bubble.
namespace UnityEngine.UIElements
{
    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        public MouseEnterEvent() { bubbles = false; }
    }
}
