/*
 * While the left mouse button is held, mouse input stays routed to the target element, even when
 * the pointer leaves it. Capture starts on mouse-down and is released on mouse-up.
 */
using UnityEngine.UIElements;

namespace Dravinor
{
    public class SplitscreenComponentManipulator : Manipulator
    {
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(_ => MouseCaptureController.CaptureMouse(target));
            target.RegisterCallback<MouseUpEvent>(_ => MouseCaptureController.ReleaseMouse(target));
        }

        protected override void UnregisterCallbacksFromTarget()
        {
        }
    }
}
