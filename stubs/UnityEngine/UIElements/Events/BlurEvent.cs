// Stand-in for UnityEngine.UIElements.BlurEvent (Unity UI Toolkit): sent to an element after it lost focus; does not bubble.
namespace UnityEngine.UIElements
{
    public class BlurEvent : FocusEventBase<BlurEvent>
    {
    }
}
