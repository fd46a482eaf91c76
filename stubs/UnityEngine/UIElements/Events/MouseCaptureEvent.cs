// Stand-in for UnityEngine.UIElements.MouseCaptureEvent (Unity UI Toolkit): sent to an element that takes the mouse capture; bubbles.
namespace UnityEngine.UIElements
{
    public class MouseCaptureEvent : MouseCaptureEventBase<MouseCaptureEvent>
    {
    }
}
