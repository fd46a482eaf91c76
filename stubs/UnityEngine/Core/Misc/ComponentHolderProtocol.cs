// Stand-in for Unity.VisualScripting's ComponentHolderProtocol (Visual Scripting package): GameObject component calls made on a component.
namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component => component.gameObject.AddComponent<T>();
    }
}
