// Stand-in for UnityEngine.UIElements.PointerUpEvent (Unity UI Toolkit): sent when a pointer button is released; bubbles.
namespace UnityEngine.UIElements
{
    public class PointerUpEvent : PointerEventBase<PointerUpEvent>
    {
    }
}
