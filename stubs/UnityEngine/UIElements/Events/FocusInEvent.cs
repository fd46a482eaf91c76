// Stand-in for UnityEngine.UIElements.FocusInEvent (Unity UI Toolkit): sent to an element about to gain focus; bubbles.
namespace UnityEngine.UIElements
{
    public class FocusInEvent : FocusEventBase<FocusInEvent>
    {
        public FocusInEvent() { bubbles = true; }
    }
}
