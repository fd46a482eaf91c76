// Stand-in for UnityEngine.UIElements.PropagationPhase and TrickleDown (Unity UI Toolkit): where an event is in its dispatch.
namespace UnityEngine.UIElements
{
    public enum PropagationPhase
    {
        None = 0,
        TrickleDown = 1,
        AtTarget = 2,
        BubbleUp = 3,
    }

    public enum TrickleDown
    {
        NoTrickleDown = 0,
        TrickleDown = 1,
    }
}
