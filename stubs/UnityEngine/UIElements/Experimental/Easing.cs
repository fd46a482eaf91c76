// Stand-in for UnityEngine.UIElements.Experimental.Easing (Unity UI Toolkit): no curves, as the app calls none (it imports the namespace).
namespace UnityEngine.UIElements.Experimental
{
    public static class Easing
    {
    }
}
