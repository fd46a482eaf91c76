// Stand-in for UnityEngine.MeshRenderer (Unity engine): a renderer whose bounds come from its MeshFilter's mesh.
namespace UnityEngine
{
    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds() => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
    }
}
