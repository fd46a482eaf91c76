// Stand-in for UnityVolumeRendering VolumeRenderedObject (the app's fork): a rendered volume - dataset, transfer functions, and the container child whose MeshRenderer's material carries every render setting (textures, floats, keywords) the shaders would read.
using UnityEngine;

namespace UnityVolumeRendering
{
    public class VolumeRenderedObject : MonoBehaviour
    {
        public TransferFunction transferFunction;
        public TransferFunction2D transferFunction2D;
        public VolumeDataset dataset;
        public GameObject volumeContainerObject;
        public MeshRenderer meshRenderer;

        RenderMode renderMode = RenderMode.Direct;
        TFRenderMode tfRenderMode = TFRenderMode.TF1D;
        bool lightingEnabled;
        Vector2 visibilityWindow = new Vector2(0f, 1f);
        internal CutoutBox cutoutBox;

        internal RenderMode GetRenderMode() => renderMode;
        internal TFRenderMode GetTransferFunctionMode() => tfRenderMode;
        internal Vector2 GetVisibilityWindow() => visibilityWindow;

        public void SetRenderMode(RenderMode mode) { renderMode = mode; UpdateMaterialProperties(); }
        public void SetTransferFunctionMode(TFRenderMode mode) { tfRenderMode = mode; UpdateMaterialProperties(); }
        public void SetLightingEnabled(bool enable) { lightingEnabled = enable; UpdateMaterialProperties(); }

        /// <summary>Shows only normalised data values in [minVal, maxVal].</summary>
        public void SetVisibilityWindow(float minVal, float maxVal) { visibilityWindow = new Vector2(minVal, maxVal); UpdateMaterialProperties(); }

        public void SetAlpha(float alpha) => Material?.SetFloat("_Alpha", alpha);
        public void SetGain(float gain) => Material?.SetFloat("_Gain", gain);
        public void SetContrast(float contrast) => Material?.SetFloat("_Contrast", contrast);

        /// <summary>A unit plane (child of the volume container, spanning it) showing the slice of the data it cuts.</summary>
        public SlicingPlane CreateSlicingPlane()
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Plane);   // 10x10 plane
            go.name = "SlicingPlane";
            // A flat box over the plane instead of its one-sided MeshCollider: the slice cameras look at it from either side.
            Object.DestroyImmediate(go.GetComponent<MeshCollider>());
            go.AddComponent<BoxCollider>().size = go.GetComponent<MeshFilter>().sharedMesh.bounds.size;
            go.transform.SetParent(volumeContainerObject.transform, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one * 0.1f;
            var renderer = go.GetComponent<MeshRenderer>();
            var mat = new Material(Shader.Find("VolumeRendering/SliceRenderingShader"));
            mat.SetTexture("_DataTex", dataset?.GetDataTexture());
            mat.SetTexture("_TFTex", transferFunction?.GetTexture());
            mat.SetFloat("_MinVal", visibilityWindow.x);
            mat.SetFloat("_MaxVal", visibilityWindow.y);
            renderer.sharedMaterial = mat;
            var plane = go.AddComponent<SlicingPlane>();
            plane.targetObject = this;
            return plane;
        }

        /// <summary>A box (child of the volume container, unit size = the whole volume) outside which the volume is cut away.</summary>
        public CutoutBox CreateCutoutBox()
        {
            var go = new GameObject("CutoutBox");
            go.transform.SetParent(volumeContainerObject.transform, false);
            cutoutBox = go.AddComponent<CutoutBox>();
            cutoutBox.targetObject = this;
            return cutoutBox;
        }

        Material Material => meshRenderer != null ? meshRenderer.sharedMaterial : null;

        internal void UpdateMaterialProperties()
        {
            var mat = Material;
            if (mat == null) return;
            mat.SetTexture("_DataTex", dataset?.GetDataTexture());
            bool tf2D = tfRenderMode == TFRenderMode.TF2D && transferFunction2D != null;
            mat.SetTexture("_TFTex", tf2D ? transferFunction2D.GetTexture() : transferFunction?.GetTexture());
            if (tf2D || lightingEnabled) mat.SetTexture("_GradientTex", dataset?.GetGradientTexture());
            SetKeyword(mat, "TF2D_ON", tf2D);
            SetKeyword(mat, "LIGHTING_ON", lightingEnabled);
            SetKeyword(mat, "MODE_DVR", renderMode == RenderMode.Direct);
            SetKeyword(mat, "MODE_MIP", renderMode == RenderMode.MIP);
            SetKeyword(mat, "MODE_SURF", renderMode == RenderMode.Isosurface);
            mat.SetFloat("_MinVal", visibilityWindow.x);
            mat.SetFloat("_MaxVal", visibilityWindow.y);
        }

        internal static void SetKeyword(Material mat, string keyword, bool on)
        {
            if (on) mat.EnableKeyword(keyword); else mat.DisableKeyword(keyword);
        }
    }
}
