// Stand-in for UnityEngine.UIElements.AttachToPanelEvent and DetachFromPanelEvent (Unity UI Toolkit): sent to each element joining or leaving a panel.
namespace UnityEngine.UIElements
{
    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        public IPanel originPanel { get; private set; }

        public IPanel destinationPanel { get; private set; }

        public static T GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            var e = new T();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }

    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }
}
