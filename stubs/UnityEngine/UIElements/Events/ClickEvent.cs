// Stand-in for UnityEngine.UIElements.ClickEvent (Unity UI Toolkit): sent after a pointer down and up on the same element; bubbles.
namespace UnityEngine.UIElements
{
    public class ClickEvent : PointerEventBase<ClickEvent>
    {
    }
}
