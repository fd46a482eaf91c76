// Stand-in for UnityEngine.UIElements.InputEvent (Unity UI Toolkit): sent when text input changes data; bubbles.
namespace UnityEngine.UIElements
{
    public class InputEvent : EventBase<InputEvent>
    {
        public InputEvent()
        {
            bubbles = true;
            tricklesDown = true;
        }

        public string previousData { get; protected set; }

        public string newData { get; protected set; }

        public static InputEvent GetPooled(string previousData, string newData)
        {
            var e = new InputEvent();
            e.previousData = previousData;
            e.newData = newData;
            return e;
        }
    }
}
