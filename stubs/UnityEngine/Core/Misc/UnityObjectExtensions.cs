// Stand-in for Unity.VisualScripting's UnityObjectUtility.IsDestroyed (Visual Scripting package): the C# object lives but the engine object is destroyed.
namespace Unity.VisualScripting
{
    public static class UnityObjectUtility
    {
        public static bool IsDestroyed(this UnityEngine.Object target) => !ReferenceEquals(target, null) && target == null;
    }
}
