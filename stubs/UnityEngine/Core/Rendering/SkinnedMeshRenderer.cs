// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): a renderer whose bounds come from its shared mesh.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds() => sharedMesh?.bounds ?? default;
    }
}
