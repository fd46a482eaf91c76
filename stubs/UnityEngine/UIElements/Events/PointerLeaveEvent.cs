// Stand-in for UnityEngine.UIElements.PointerLeaveEvent (Unity UI Toolkit): sent to each element a pointer leaves; does not bubble.
namespace UnityEngine.UIElements
{
    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        public PointerLeaveEvent() { bubbles = false; }
    }
}
