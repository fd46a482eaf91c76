// Stand-in for UnityEngine.UIElements.KeyUpEvent (Unity UI Toolkit): sent when a key is released; bubbles.
namespace UnityEngine.UIElements
{
    public class KeyUpEvent : KeyboardEventBase<KeyUpEvent>
    {
    }
}
