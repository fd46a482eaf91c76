// Stand-in for UnityEngine.UIElements.TransitionEndEvent (Unity UI Toolkit): sent when a style transition ends; bubbles.
namespace UnityEngine.UIElements
{
    public class TransitionEndEvent : TransitionEventBase<TransitionEndEvent>
    {
    }
}
