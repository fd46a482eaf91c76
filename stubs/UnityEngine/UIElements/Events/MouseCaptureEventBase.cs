// Stand-in for UnityEngine.UIElements.MouseCaptureEventBase<T> (Unity UI Toolkit): mouse capture changes.
namespace UnityEngine.UIElements
{
    public abstract class MouseCaptureEventBase<T> : EventBase<T> where T : MouseCaptureEventBase<T>, new()
    {
        protected MouseCaptureEventBase()
        {
            bubbles = true;
            tricklesDown = true;
        }

        public IEventHandler relatedTarget { get; protected set; }

        /// <summary>
        /// This stub allocates a new event on every call instead of taking one from Unity's pool.
        /// </summary>
        public static T GetPooled(IEventHandler target, IEventHandler relatedTarget)
        {
            var e = new T();
            e.target = target;
            e.relatedTarget = relatedTarget;
            return e;
        }
    }
}
