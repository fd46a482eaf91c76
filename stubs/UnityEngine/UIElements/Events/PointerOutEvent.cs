// Stand-in for UnityEngine.UIElements.PointerOutEvent (Unity UI Toolkit): sent when a pointer leaves an element; bubbles.
namespace UnityEngine.UIElements
{
    public class PointerOutEvent : PointerEventBase<PointerOutEvent>
    {
    }
}
