// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh a renderer would draw; mesh gives this filter its own copy.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Owned;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Owned = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Owned) { var name = m_Mesh.name; m_Mesh = (Mesh)m_Mesh.CloneAsset(); m_Mesh.name = name + " Instance"; m_Owned = true; }
                else if (m_Mesh == null) { m_Mesh = new Mesh(); m_Owned = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
    }
}
