// Stand-in for UnityEngine.UIElements.NavigationCancelEvent (Unity UI Toolkit): sent when the cancel action is triggered on the focused element; bubbles.
namespace UnityEngine.UIElements
{
    public class NavigationCancelEvent : EventBase<NavigationCancelEvent>
    {
        public NavigationCancelEvent() { bubbles = true; tricklesDown = true; }
    }
}
