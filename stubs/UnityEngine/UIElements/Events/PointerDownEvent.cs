// Stand-in for UnityEngine.UIElements.PointerDownEvent (Unity UI Toolkit): sent when a pointer button is pressed; bubbles.
namespace UnityEngine.UIElements
{
    public class PointerDownEvent : PointerEventBase<PointerDownEvent>
    {
    }
}
