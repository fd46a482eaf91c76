// Stand-in for UnityEngine.Renderer and Rendering.ShadowCastingMode (Unity engine): materials, flags and world bounds; draws nothing.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Shared = new Material[0];
        bool[] m_Owned = new bool[0];
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity makes isVisible true only when some camera sees the renderer; this stub only
        /// checks that it is enabled and its object is active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial { get => m_Shared.Length > 0 ? m_Shared[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Shared.Clone(); set { m_Shared = (Material[])(value ?? new Material[0]).Clone(); m_Owned = new bool[m_Shared.Length]; } }
        public Material material
        {
            get { if (m_Shared.Length == 0) return null; Own(0); return m_Shared[0]; }
            set { if (m_Shared.Length == 0) { m_Shared = new Material[1]; m_Owned = new bool[1]; } m_Shared[0] = value; m_Owned[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Shared.Length; i++) Own(i); return (Material[])m_Shared.Clone(); }
            set { m_Shared = (Material[])(value ?? new Material[0]).Clone(); m_Owned = Enumerable.Repeat(true, m_Shared.Length).ToArray(); }
        }
        // Unity gives each renderer its own copy of a shared material on first access through material(s).
        void Own(int i)
        {
            if (m_Owned[i] || m_Shared[i] == null) return;
            var src = m_Shared[i];
            m_Shared[i] = new Material(src) { name = src.name + " (Instance)" };
            m_Owned[i] = true;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (m_Block != null) foreach (var kv in m_Block.m_Props) properties.m_Props[kv.Key] = kv.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = properties == null ? null : new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.m_Props) m_Block.m_Props[kv.Key] = kv.Value;
        }

        internal virtual Bounds LocalBounds() => default;
        public Bounds localBounds => LocalBounds();
        public Bounds bounds => TransformBounds(LocalBounds(), transform.localToWorldMatrix);

        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            var ext = new Vector3(
                System.Math.Abs(m.m00) * e.x + System.Math.Abs(m.m01) * e.y + System.Math.Abs(m.m02) * e.z,
                System.Math.Abs(m.m10) * e.x + System.Math.Abs(m.m11) * e.y + System.Math.Abs(m.m12) * e.z,
                System.Math.Abs(m.m20) * e.x + System.Math.Abs(m.m21) * e.y + System.Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
