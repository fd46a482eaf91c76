// Stand-in for UnityEngine.UIElements.GeometryChangedEvent (Unity UI Toolkit): sent after an element's layout rect changes; does not propagate.
namespace UnityEngine.UIElements
{
    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }

        public Rect newRect { get; private set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var e = new GeometryChangedEvent();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }
}
