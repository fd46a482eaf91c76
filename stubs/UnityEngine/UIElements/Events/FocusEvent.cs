// Stand-in for UnityEngine.UIElements.FocusEvent (Unity UI Toolkit): sent to an element after it gained focus; does not bubble.
namespace UnityEngine.UIElements
{
    public class FocusEvent : FocusEventBase<FocusEvent>
    {
    }
}
