// Stand-in for UnityEngine.UIElements.PointerEnterEvent (Unity UI Toolkit): sent to each element a pointer enters; does not bubble.
namespace UnityEngine.UIElements
{
    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        public PointerEnterEvent() { bubbles = false; }
    }
}
