// Stand-in for UnityEngine.UIElements.FocusController (Unity UI Toolkit): one per panel; switches focus with FocusOut/FocusIn/Blur/Focus events.
namespace UnityEngine.UIElements
{
    public class FocusController
    {
        readonly IPanel m_Panel;

        public FocusController(IPanel panel)
        {
            m_Panel = panel;
        }

        public Focusable focusedElement { get; private set; }

        internal void SwitchFocus(Focusable newFocus)
        {
            var old = focusedElement;
            if (old == newFocus) return;

            if (old is VisualElement oldVe)
            {
                using var e = FocusOutEvent.GetPooled(oldVe, newFocus);
                oldVe.SendEvent(e);
            }
            if (newFocus is VisualElement newVe)
            {
                using var e = FocusInEvent.GetPooled(newVe, old);
                newVe.SendEvent(e);
            }
            // A handler above may already have moved focus elsewhere.
            if (focusedElement != old) return;
            focusedElement = newFocus;
            if (old is VisualElement oldVe2)
            {
                using var e = BlurEvent.GetPooled(oldVe2, newFocus);
                oldVe2.SendEvent(e);
            }
            if (newFocus is VisualElement newVe2 && focusedElement == newFocus)
            {
                using var e = FocusEvent.GetPooled(newVe2, old);
                newVe2.SendEvent(e);
            }
        }

        // Drops focus silently when the focused element leaves the panel.
        internal void OnElementDetached(VisualElement ve)
        {
            if (focusedElement is VisualElement f && (f == ve || ve.Contains(f)))
                focusedElement = null;
        }
    }
}
