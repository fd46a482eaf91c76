// Stand-in for UnityEngine.UIElements.FocusEventBase<T> (Unity UI Toolkit): focus events carry the element focus comes from or goes to.
namespace UnityEngine.UIElements
{
    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        protected FocusEventBase()
        {
            tricklesDown = true;
        }

        public Focusable relatedTarget { get; protected set; }

        public FocusController focusController { get; protected set; }

        public static T GetPooled(IEventHandler target, Focusable relatedTarget)
        {
            var e = new T();
            e.target = target;
            e.relatedTarget = relatedTarget;
            e.focusController = (target as Focusable)?.focusController;
            return e;
        }
    }
}
