// Stand-in for the Unity player's DravinorTheater scene: its UIDocuments and TheaterController with the serialized
// document fields, the objects the app finds by tag or name (asset and label parents, the label prefab, the recording
// cursor, the main camera, the camera control mode, the volume parent, the singletons) and the engine assets the app
// loads through Resources (transfer-function GUI materials, the slicing-plane prefab). No app logic here.
using Dravinor.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityVolumeRendering;

namespace Dravinor.StandIn.Player
{
    public static class TheaterScene
    {
        /// <summary>
        /// TheaterController's [SerializeField] documents: field name, then the GameObject (and UXML) name whose root,
        /// "NAME-container", is the name the theater's controllers look the document up by.
        /// </summary>
        private static readonly (string field, string gameObject)[] Documents =
        {
            ("projectSettingsPanelUIDocument", "ProjectSettingsPanelUIDocument"),
            ("videoStudioPanelUIDocument", "VideoStudioPanelUIDocument"),
            ("theaterProjectInfoPanelUIDocument", "TheaterProjectInfoPanelUIDocument"),
            ("theaterSettingsPanelUIDocument", "TheaterSettingsPanelUIDocument"),
            ("accountInfoPanelUIDocument", "AccountInfoPanelUIDocument"),
            ("surfaceAssetSubSidebarComponentUIDocument", "SurfaceAssetSubSidebarComponentUIDocument"),
            ("volumetricAssetSubSidebarComponentUIDocument", "VolumetricAssetSubSidebarComponentUIDocument"),
            ("videoAssetSubSidebarComponentUIDocument", "VideoAssetSubSidebarComponentUIDocument"),
            ("imageAssetSubSidebarComponentUIDocument", "ImageAssetSubSidebarComponentUIDocument"),
            // The details panel looks the environment (light) panel up as "EnvironmentSettingUIDocument-container".
            ("splitscreenSettingUIDocument", "EnvironmentSettingUIDocument"),
            ("labelSettingUIDocument", "LabelSettingUIDocument"),
            ("assetSettingUIDocument", "AssetSettingUIDocument"),
            ("assetInfoUIDocument", "AssetInfoUIDocument"),
            ("surfaceAssetSettingUIDocument", "SurfaceAssetSettingUIDocument"),
            ("surfaceSubAssetSettingUIDocument", "SurfaceSubAssetSettingUIDocument"),
            ("volumetricAssetSettingUIDocument", "VolumetricAssetSettingUIDocument"),
            ("volumetricCutoutBoxUIDocument", "VolumetricCutoutBoxUIDocument"),
            ("volumetricOrthographicUIDocument", "VolumetricOrthographicUIDocument"),
            ("projectSettingButtonUIDocument", "ProjectSettingButtonUIDocument"),
            ("splitscreenUIDocument", "SplitscreenUIDocument"),
            ("videoPlayerUIDocument", "VideoPlayerUIDocument"),
            ("surfaceAssetUIDocument", "SurfaceAssetUIDocument"),
            ("labelComponentUIDocument", "LabelComponentUIDocument"),
            ("assetSettingButtonUIDocument", "AssetSettingButtonUIDocument"),
            ("projectRecordingComponentUIDocument", "ProjectRecordingComponentUIDocument"),
        };

        public static void Build()
        {
            new GameObject("UiManager").AddComponent<UiManager>();
            new GameObject("AudioSourceSingleton").AddComponent<AudioSourceSingleton>();

            SceneBuilder.MainCamera();
            new GameObject("VolrenderParent0");
            new GameObject("AssetParent") { tag = "AssetParent" };

            var labelParent = new GameObject("LabelParent") { tag = "LabelParent" };
            var labels = labelParent.AddComponent<LabelParent>();
            SceneBuilder.SetField(labels, "labelPrefab", LabelPrefab());
            SceneBuilder.SetField(labels, "buttonHoverMaterial", new Material(Shader.Find("Unlit/Color")) { name = "LabelButtonHover", color = new Color(1f, 0.6f, 0.6f) });
            SceneBuilder.SetField(labels, "backgroundMaterial", new Material(Shader.Find("Unlit/Color")) { name = "LabelBackground", color = Color.white });
            SceneBuilder.SetField(labels, "pinBackgroundMaterial", new Material(Shader.Find("Unlit/Color")) { name = "LabelPinBackground", color = new Color(0.8f, 0.05f, 0f) });
            SceneBuilder.SetField(labels, "pinBackgroundActiveMaterial", new Material(Shader.Find("Unlit/Color")) { name = "LabelPinBackgroundActive", color = Color.red });

            // The cursor drawn into pane recordings: a world-space canvas, off until a recording shows it.
            var cursor = new GameObject("RecordingCursor") { tag = "RecordingCursor" };
            cursor.AddComponent<Canvas>().enabled = false;
            var cursorImage = new GameObject("CursorImage");
            cursorImage.transform.SetParent(cursor.transform, false);
            cursorImage.AddComponent<Image>();

            var primary = SceneBuilder.Document("TheaterUIDocument");
            var controllerObject = new GameObject("TheaterController") { tag = "SceneController" };
            controllerObject.SetActive(false);
            var controller = controllerObject.AddComponent<TheaterController>();
            SceneBuilder.SetField(controller, "primaryUIDocument", primary);
            foreach (var (field, name) in Documents)
                SceneBuilder.SetField(controller, field, SceneBuilder.Document(name));
            controllerObject.SetActive(true);
        }

        /// <summary>
        /// The label prefab LabelViewModel instantiates: text and pin text (TextMeshPro), their background quads (with
        /// colliders, so a click on a pin hits it) and the leader line.
        /// </summary>
        private static GameObject LabelPrefab()
        {
            var quad = QuadMesh();
            var prefab = Prefabs.Create("Label");
            Child(prefab, "textMesh").AddComponent<TextMeshPro>();
            Child(prefab, "pinMesh").AddComponent<TextMeshPro>();
            foreach (var name in new[] { "Quad", "pinQuad" })
            {
                var background = Child(prefab, name);
                background.AddComponent<MeshFilter>().sharedMesh = quad;
                background.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
                // A box fitted to the quad, as Unity fits one: not a mesh, so a click on a pin is not taken for the model's surface.
                background.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
            }
            var line = Child(prefab, "LineRenderer").AddComponent<LineRenderer>();
            line.positionCount = 2;
            line.material = new Material(Shader.Find("Unlit/Color"));
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = Prefabs.Create(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>A unit quad in the XY plane, as Unity's built-in Quad mesh.</summary>
        private static Mesh QuadMesh()
        {
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
                uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
                triangles = new[] { 0, 3, 1, 3, 0, 2 },
                name = "Quad",
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Materials and prefabs that a Unity project keeps in its Resources folders as engine assets (there from the start,
        /// as the gallery already builds the volume's view model that loads them).
        /// </summary>
        internal static void RegisterEngineAssets()
        {
            Resources.RegisterBuiltin("TransferFunctionGUIMat", () => new Material(Shader.Find("VolumeRendering/TransferFunctionShader")) { name = "TransferFunctionGUIMat" });
            Resources.RegisterBuiltin("TransferFunctionPaletteGUIMat", () => new Material(Shader.Find("VolumeRendering/TransferFunctionPaletteShader")) { name = "TransferFunctionPaletteGUIMat" });
            Resources.RegisterBuiltin("SlicingPlane", SlicingPlanePrefab);
        }

        /// <summary>The SlicingPlane prefab: a plane mesh with a flat box collider, the slice material and a SlicingPlane.</summary>
        private static Object SlicingPlanePrefab()
        {
            var source = GameObject.CreatePrimitive(PrimitiveType.Plane);
            var mesh = source.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(source);
            var prefab = Prefabs.Create("SlicingPlane");
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("VolumeRendering/SliceRenderingShader"));
            prefab.AddComponent<BoxCollider>().size = mesh.bounds.size;   // flat, so a ray hits the plane from either side
            prefab.AddComponent<SlicingPlane>();
            return prefab;
        }
    }
}
