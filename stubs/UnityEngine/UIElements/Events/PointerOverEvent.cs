// Stand-in for UnityEngine.UIElements.PointerOverEvent (Unity UI Toolkit): sent when a pointer enters an element; bubbles.
namespace UnityEngine.UIElements
{
    public class PointerOverEvent : PointerEventBase<PointerOverEvent>
    {
    }
}
