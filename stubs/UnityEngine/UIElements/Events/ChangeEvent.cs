// Stand-in for UnityEngine.UIElements.ChangeEvent<T> (Unity UI Toolkit): sent by a field when its value changes; bubbles.
namespace UnityEngine.UIElements
{
    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>, IChangeEvent
    {
        public ChangeEvent()
        {
            bubbles = true;
            tricklesDown = true;
        }

        public T previousValue { get; protected set; }

        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = new ChangeEvent<T>();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public interface IChangeEvent { }
}
