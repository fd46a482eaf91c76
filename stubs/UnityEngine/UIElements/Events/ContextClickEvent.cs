// Stand-in for UnityEngine.UIElements.ContextClickEvent (Unity UI Toolkit): sent on a context (right) click; bubbles.
namespace UnityEngine.UIElements
{
    public class ContextClickEvent : MouseEventBase<ContextClickEvent>
    {
    }
}
