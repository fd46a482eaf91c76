// Stand-in for UnityVolumeRendering VolumeObjectFactory: builds a VolumeRenderedObject (outer object plus a unit-cube container scaled and rotated by the dataset) with default transfer functions, and spawns cross-section planes.
using UnityEngine;

namespace UnityVolumeRendering
{
    public static class VolumeObjectFactory
    {
        public static VolumeRenderedObject CreateObject(VolumeDataset dataset)
        {
            var outer = new GameObject("VolumeRenderedObject_" + dataset.datasetName);
            var volume = outer.AddComponent<VolumeRenderedObject>();

            // The library instantiates a "VolumeContainer" prefab loaded from Resources. This stub
            // builds the container from a cube primitive, drops its collider, and sets the
            // material and its float properties in code.
            var container = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Object.DestroyImmediate(container.GetComponent<Collider>());
            container.name = "VolumeContainer";
            container.transform.SetParent(outer.transform, false);
            container.transform.localScale = dataset.scale;
            container.transform.localRotation = dataset.rotation;

            var mat = new Material(Shader.Find("VolumeRendering/DirectVolumeRenderingShader"));
            mat.SetFloat("_Alpha", 0f);
            mat.SetFloat("_Gain", 0f);
            mat.SetFloat("_Contrast", 1f);
            mat.SetFloat("_SamplingRateMultiplier", 1f);
            mat.SetFloat("_MinGradient", 0.01f);
            mat.SetFloat("_LightingGradientThresholdStart", 0.02f);
            mat.SetFloat("_LightingGradientThresholdEnd", 0.15f);
            mat.SetFloat("_CameraClipping", 0f);
            mat.SetFloat("_CameraClippingDistance", 1f);
            var renderer = container.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;

            volume.dataset = dataset;
            volume.volumeContainerObject = container;
            volume.meshRenderer = renderer;
            volume.transferFunction = DefaultTransferFunction();
            volume.transferFunction2D = ScriptableObject.CreateInstance<TransferFunction2D>();
            volume.transferFunction2D.AddBox(0.05f, 0.1f, 0.8f, 0.7f, Color.white, 0.4f);
            volume.UpdateMaterialProperties();
            return volume;
        }

        /// <summary>A cross-section plane (a quad) cutting the given volume, placed at its centre.</summary>
        public static void SpawnCrossSectionPlane(VolumeRenderedObject volobj)
        {
            // The library instantiates a "CrossSectionPlane" prefab loaded from Resources. This
            // stub builds the plane from a quad primitive, creates its material from the shader,
            // and adds the CrossSectionPlane component itself.
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.name = "CrossSectionPlane";
            go.transform.position = volobj.transform.position;
            go.transform.rotation = volobj.transform.rotation;
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("VolumeRendering/CrossSectionPlaneShader"));
            go.AddComponent<CrossSectionPlane>().targetObject = volobj;
        }

        // Soft tissue to bone: transparent at low values, rising opacity, from dark red through beige to white.
        static TransferFunction DefaultTransferFunction()
        {
            var tf = ScriptableObject.CreateInstance<TransferFunction>();
            tf.colourControlPoints.Add(new TFColourControlPoint(0.0f, new Color(0.10f, 0.05f, 0.05f)));
            tf.colourControlPoints.Add(new TFColourControlPoint(0.3f, new Color(0.70f, 0.35f, 0.25f)));
            tf.colourControlPoints.Add(new TFColourControlPoint(0.6f, new Color(0.95f, 0.85f, 0.70f)));
            tf.colourControlPoints.Add(new TFColourControlPoint(1.0f, Color.white));
            tf.alphaControlPoints.Add(new TFAlphaControlPoint(0.0f, 0.0f));
            tf.alphaControlPoints.Add(new TFAlphaControlPoint(0.15f, 0.0f));
            tf.alphaControlPoints.Add(new TFAlphaControlPoint(0.4f, 0.25f));
            tf.alphaControlPoints.Add(new TFAlphaControlPoint(1.0f, 0.8f));
            tf.GenerateTexture();
            return tf;
        }
    }
}
