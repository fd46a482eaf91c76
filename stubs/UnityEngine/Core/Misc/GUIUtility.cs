// Stand-in for UnityEngine.GUIUtility (Unity engine): the system clipboard is held in memory so the player can show it.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
