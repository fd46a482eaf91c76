// Stand-in for UnityVolumeRendering SlicingPlane: keeps its plane material pointed at the target volume - data and transfer-function textures, the volume container's inverse matrix and the plane's matrix - so the slice shader can sample the cut; the slice shader's stand-in program colours the cut by the transfer function where a camera draws it.
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityVolumeRendering
{
    public class SlicingPlane : MonoBehaviour
    {
        public VolumeRenderedObject targetObject;
        private MeshRenderer meshRenderer;

        static SlicingPlane()
        {
            ShaderPrograms.Register("VolumeRendering/SliceRenderingShader", Slice);
        }

        /// <summary>
        /// The slice shader at a world point: the data value there (inside the volume container's unit box, filtered as the data
        /// texture says) in the transfer function's colour, opaque; nothing outside the box.
        /// </summary>
        static Color? Slice(Material material, Vector3 world)
        {
            if (!(material.GetTexture("_DataTex") is Texture3D data)) return null;
            var p = material.GetMatrix("_parentInverseMat").MultiplyPoint(world) + new Vector3(0.5f, 0.5f, 0.5f);
            if (p.x < 0f || p.y < 0f || p.z < 0f || p.x > 1f || p.y > 1f || p.z > 1f) return null;
            float value = Sample(data, p);
            var colour = material.GetTexture("_TFTex") is Texture2D tf ? tf.GetPixelBilinear(value, 0f) : new Color(value, value, value);
            colour.a = 1f;
            return colour;
        }

        static float Sample(Texture3D data, Vector3 p)
        {
            float x = p.x * data.width - 0.5f, y = p.y * data.height - 0.5f, z = p.z * data.depth - 0.5f;
            if (data.filterMode == FilterMode.Point) return data.GetPixel(Mathf.RoundToInt(x), Mathf.RoundToInt(y), Mathf.RoundToInt(z)).r;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y), z0 = Mathf.FloorToInt(z);
            float fx = x - x0, fy = y - y0, fz = z - z0, value = 0f;
            for (int i = 0; i < 8; i++)
            {
                int dx = i & 1, dy = (i >> 1) & 1, dz = i >> 2;
                value += data.GetPixel(x0 + dx, y0 + dy, z0 + dz).r * (dx == 1 ? fx : 1 - fx) * (dy == 1 ? fy : 1 - fy) * (dz == 1 ? fz : 1 - fz);
            }
            return value;
        }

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
