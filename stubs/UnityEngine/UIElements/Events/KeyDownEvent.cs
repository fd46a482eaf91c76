// Stand-in for UnityEngine.UIElements.KeyDownEvent (Unity UI Toolkit): sent when a key is pressed; bubbles.
namespace UnityEngine.UIElements
{
    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent>
    {
    }
}
