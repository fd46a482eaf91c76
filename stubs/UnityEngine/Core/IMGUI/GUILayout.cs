// Stand-in for UnityEngine.GUILayout (Unity engine, immediate-mode GUI): the stand-in player draws no IMGUI, so calls do nothing.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }

    public sealed class GUILayoutOption { }
}
