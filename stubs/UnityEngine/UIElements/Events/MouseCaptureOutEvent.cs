// Stand-in for UnityEngine.UIElements.MouseCaptureOutEvent (Unity UI Toolkit): sent to an element that loses the mouse capture; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseCaptureOutEvent : MouseCaptureEventBase<MouseCaptureOutEvent>
    {
    }
}
