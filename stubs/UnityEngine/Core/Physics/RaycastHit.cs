// Stand-in for UnityEngine.RaycastHit (Unity engine): what Physics.Raycast reports.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// Always the collider's transform here; Unity gives an attached rigidbody's transform
        /// instead.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
        public int triangleIndex { get; internal set; }
        public Vector3 barycentricCoordinate { get; set; }
        public Vector2 textureCoord { get; internal set; }
    }
}
