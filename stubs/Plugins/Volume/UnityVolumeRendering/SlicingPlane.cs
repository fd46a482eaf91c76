// Stand-in for UnityVolumeRendering SlicingPlane: keeps its plane material pointed at the target volume - data and transfer-function textures, the volume container's inverse matrix and the plane's matrix - so the slice shader can sample the cut.
using UnityEngine;

namespace UnityVolumeRendering
{
    public class SlicingPlane : MonoBehaviour
    {
        public VolumeRenderedObject targetObject;
        private MeshRenderer meshRenderer;

        void Start()
        {
            if (meshRenderer == null) meshRenderer = GetComponent<MeshRenderer>();
        }

        void Update()
        {
            if (meshRenderer == null || targetObject == null) return;
            var mat = meshRenderer.sharedMaterial;
            if (mat == null) return;
            var container = targetObject.volumeContainerObject != null ? targetObject.volumeContainerObject.transform : targetObject.transform;
            mat.SetMatrix("_parentInverseMat", container.worldToLocalMatrix);
            mat.SetMatrix("_planeMat", transform.localToWorldMatrix);
            if (targetObject.dataset != null) mat.SetTexture("_DataTex", targetObject.dataset.GetDataTexture());
            if (targetObject.transferFunction != null) mat.SetTexture("_TFTex", targetObject.transferFunction.GetTexture());
        }
    }
}
