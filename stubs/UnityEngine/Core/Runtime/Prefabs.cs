// Stand-in for Unity's prefab assets: a GameObject outside every scene; its components stay asleep (no Awake, Update or Find)
// until Object.Instantiate makes a live copy. Parent children to it before adding their components.
namespace UnityEngine.StandIn
{
    public static class Prefabs
    {
        public static GameObject Create(string name)
        {
            var go = new GameObject(name, true) { m_IsPrefab = true };
            go.AttachTransform(new Transform());
            return go;
        }
    }
}
