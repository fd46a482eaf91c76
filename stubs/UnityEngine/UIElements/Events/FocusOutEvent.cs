// Stand-in for UnityEngine.UIElements.FocusOutEvent (Unity UI Toolkit): sent to an element about to lose focus; bubbles.
namespace UnityEngine.UIElements
{
    public class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
        public FocusOutEvent() { bubbles = true; }
    }
}
