// Stand-in for UnityEngine.Touch (Unity engine): a finger on a touch screen; the player has none.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }
}
