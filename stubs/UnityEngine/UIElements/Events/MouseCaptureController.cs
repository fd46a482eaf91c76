// Stand-in for UnityEngine.UIElements.MouseCaptureController (Unity UI Toolkit): which element holds the mouse capture, with MouseCapture/MouseCaptureOut events.
namespace UnityEngine.UIElements
{
    public static class MouseCaptureController
    {
        static IEventHandler s_Captured;

        internal static IEventHandler capturedElement
        {
            get
            {
                // A capture held by an element that left its panel is void.
                if (s_Captured is VisualElement ve && ve.panel == null) s_Captured = null;
                return s_Captured;
            }
        }

        public static bool IsMouseCaptured() => capturedElement != null;

        public static bool HasMouseCapture(this IEventHandler handler) => handler != null && capturedElement == handler;

        /// <summary>
        /// Unity captures through the element's panel and also sends the pointer capture events.
        /// This stub keeps one slot for all panels and sends only the mouse capture events.
        /// </summary>
        public static void CaptureMouse(this IEventHandler handler)
        {
            if (handler == null || capturedElement == handler) return;
            var old = capturedElement;
            s_Captured = handler;
            if (old != null)
            {
                using var outEvt = MouseCaptureOutEvent.GetPooled(old, handler);
                old.SendEvent(outEvt);
            }
            using var evt = MouseCaptureEvent.GetPooled(handler, old);
            handler.SendEvent(evt);
        }

        public static void ReleaseMouse(this IEventHandler handler)
        {
            if (handler == null || capturedElement != handler) return;
            s_Captured = null;
            using var evt = MouseCaptureOutEvent.GetPooled(handler, null);
            handler.SendEvent(evt);
        }

        public static void ReleaseMouse()
        {
            var old = capturedElement;
            if (old != null) old.ReleaseMouse();
        }
    }
}
