// Stand-in for UnityEngine.UIElements.IEventHandler (Unity UI Toolkit): something an event can be sent to.
namespace UnityEngine.UIElements
{
    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }
}
