// Stand-in for UnityEngine.UIElements.WheelEvent (Unity UI Toolkit): sent when the mouse wheel moves; bubbles.
namespace UnityEngine.UIElements
{
    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; internal set; }

        public static WheelEvent GetPooled(Vector3 delta, Vector2 mousePosition)
        {
            var e = GetPooled(mousePosition, -1, 0);
            e.delta = delta;
            return e;
        }
    }
}
