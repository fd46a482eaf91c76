// Stand-in for UnityEngine.UIElements.PointerMoveEvent (Unity UI Toolkit): sent when a pointer moves; bubbles.
namespace UnityEngine.UIElements
{
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent>
    {
    }
}
