// Stand-in for UnityEngine.UIElements.NavigationSubmitEvent (Unity UI Toolkit): sent when the submit action is triggered on the focused element; bubbles.
namespace UnityEngine.UIElements
{
    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent>
    {
        public NavigationSubmitEvent() { bubbles = true; tricklesDown = true; }
    }
}
