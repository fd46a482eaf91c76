// Stand-in for UnityVolumeRendering CutoutBox: while enabled, the target volume shows only what lies inside this box; its matrix (volume-container space to box space) and keyword are kept on the volume's material, and the volume raycaster honours it.
using UnityEngine;

namespace UnityVolumeRendering
{
    public class CutoutBox : MonoBehaviour
    {
        public VolumeRenderedObject targetObject;

        void OnEnable() => Apply(true);
        void OnDisable() => Apply(false);
        void Update() => Apply(true);

        /// <summary>True when the world point is inside the box (measured in its parent's space, so a zero-sized box holds nothing).</summary>
        internal bool Contains(Vector3 worldPoint)
        {
            Vector3 p = transform.parent != null ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;
            Vector3 q = Quaternion.Inverse(transform.localRotation) * (p - transform.localPosition), half = transform.localScale * 0.5f;
            return Mathf.Abs(q.x) <= Mathf.Abs(half.x) && Mathf.Abs(q.y) <= Mathf.Abs(half.y) && Mathf.Abs(q.z) <= Mathf.Abs(half.z);
        }

        void Apply(bool on)
        {
            if (targetObject == null || targetObject.meshRenderer == null || targetObject.meshRenderer.sharedMaterial == null) return;
            var mat = targetObject.meshRenderer.sharedMaterial;
            VolumeRenderedObject.SetKeyword(mat, "CUTOUT_BOX_INCL", on);
            if (on && targetObject.volumeContainerObject != null)
                mat.SetMatrix("_CrossSectionMatrix", transform.worldToLocalMatrix * targetObject.volumeContainerObject.transform.localToWorldMatrix);
        }
    }
}
