// Stand-in for UnityVolumeRendering CrossSectionPlane: while active, cuts away the part of the target volume on the plane's front side (local +z); its matrix and keyword are kept on the volume's material, and the volume raycaster honours it.
using UnityEngine;

namespace UnityVolumeRendering
{
    public class CrossSectionPlane : MonoBehaviour
    {
        public VolumeRenderedObject targetObject;

        void OnEnable() => Apply(true);
        void OnDisable() => Apply(false);
        void Update() => Apply(true);

        /// <summary>True when the world point lies in the cut-away half-space.</summary>
        internal bool CutsAway(Vector3 worldPoint) => transform.InverseTransformPoint(worldPoint).z > 0f;

        void Apply(bool on)
        {
            if (targetObject == null || targetObject.meshRenderer == null || targetObject.meshRenderer.sharedMaterial == null) return;
            var mat = targetObject.meshRenderer.sharedMaterial;
            VolumeRenderedObject.SetKeyword(mat, "CUTOUT_PLANE", on);
            if (on && targetObject.volumeContainerObject != null)
                mat.SetMatrix("_CrossSectionMatrix", transform.worldToLocalMatrix * targetObject.volumeContainerObject.transform.localToWorldMatrix);
        }
    }
}
