using System.Linq;
using System.Collections.Generic;
using System.IO;
using Dravinor.Data;
using Dravinor.Models;
using RTG;
using TriLibCore;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;
using UnityVolumeRendering;

namespace Dravinor.ViewModels
{
    /// <summary>
    /// ViewModel class for Volumetric asset in the Dravinor application.
    /// </summary>
    public class VolumetricAssetViewModel : AssetViewModel
    {
        private const string ASSET_PARENT_TAG = "AssetParent";
        private const string USE_1D_TRANSFER_FUNCTION = "use_1d_transfer_function";
        private const string LOAD_IN_RAS_COORDINATE_SYSTEM = "load_in_ras_cooridnate_system";

        public override AssetType Type => AssetType.Volumetric;

        #region Public Properties
        public SplitscreenViewModel ParentSplitscreenViewModel { get; set; }
        public Outline OutlineComponent { get; private set; }


        // Transfer function materials used to render the histogram and palette textures
       public readonly Material tfGUIMat;
       public readonly Material tfPaletteGUIMat;

        private Renderer renderer;

        //RenderTextures
        public RenderTexture xyRenderTexture;
        public RenderTexture xzRenderTexture;
        public RenderTexture yzRenderTexture;
        public RenderTexture customOrthoRenderTexture;


        //cameras and slicing planes
        public Camera xyCamera { get; private set; }
        public SlicingPlane xyPlane { get; private set; }
        public Camera xzCamera { get; private set; }
        public SlicingPlane xzPlane { get; private set; }
        public Camera yzCamera { get; private set; }
        public SlicingPlane yzPlane { get; private set; }
        public Camera customOrthoCamera { get; private set; }
        public SlicingPlane customPlane { get; private set; }
        public VolumeRenderedObject VolObj { get; private set; }

        private CutoutBox cutoutbox;

        private Vector3 volOffset;
        private bool use1dTransferFunction;
        public bool Use1dTransferFunction
        {
            get => use1dTransferFunction;
            set
            {
                if (use1dTransferFunction != value)
                {
                    use1dTransferFunction = value;
                    AssetModel.SetMetadataValue(USE_1D_TRANSFER_FUNCTION, value.ToString());
                    RegisterChange();
                }
            }   
        }

        /// <summary>
        /// Determines whether to load the volumetric data in RAS (Right-Anterior-Superior) coordinate system.
        /// If true, the data will be rotated to align with the RAS coordinate system during loading.
        /// If false, it is rotated by 90 degrees on the X axis.
        /// </summary>
        /// <remarks>
        /// Setting this property updates the metadata and registers the change.
        /// </remarks>
        private bool loadInRASCoordinateSystem;
        public bool LoadInRASCoordinateSystem
        {
            get => loadInRASCoordinateSystem;
            set
            {
                if (loadInRASCoordinateSystem != value)
                {
                    loadInRASCoordinateSystem = value;
                    AssetModel.SetMetadataValue(LOAD_IN_RAS_COORDINATE_SYSTEM, value.ToString());
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Custom orthographic zoom factor set by the user. Multiplies the base orthographic size.
        /// Values less than 1.0 zoom out (show more), greater than 1.0 zoom in (show less).
        /// </summary>
        private float customOrthoUserZoom = 1.0f;

        /// <summary>
        /// Gets or sets the render texture containing the rendered histogram data.
        /// This texture stores the output of the histogram visualization rendering pipeline.
        /// </summary>
        /// <value>
        /// A RenderTexture containing the histogram visualization, or null if no histogram has been rendered.
        /// </value>
        public RenderTexture HistogramTexture { get; private set; }

        /// <summary>
        /// Gets or sets the render texture containing the rendered palette data.
        /// This texture stores the output of the palette visualization rendering pipeline,
        /// which displays the color gradient or transfer function colors used for volume rendering.
        /// </summary>
        /// <value>
        /// A RenderTexture containing the palette visualization, or null if no palette has been rendered.
        /// </value>
        public RenderTexture PaletteTexture { get; private set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the VolumetricAssetViewModel class.
        /// </summary>
        /// <param name="assetModel">The AssetModel associated with this ViewModel.</param>
        public VolumetricAssetViewModel(AssetModel assetModel) : base(assetModel) 
        { 
            // A missing metadata entry means the 1D transfer function is on by default, while a
            // missing RAS entry means RAS is off by default. bool.Parse throws on any stored value
            // other than "True" or "False", ignoring case.
            use1dTransferFunction = AssetModel.GetMetadataValue(USE_1D_TRANSFER_FUNCTION) == null ||
                bool.Parse(AssetModel.GetMetadataValue(USE_1D_TRANSFER_FUNCTION));
            loadInRASCoordinateSystem = AssetModel.GetMetadataValue(LOAD_IN_RAS_COORDINATE_SYSTEM) != null &&
                                      bool.Parse(AssetModel.GetMetadataValue(LOAD_IN_RAS_COORDINATE_SYSTEM));

            tfGUIMat = Resources.Load<Material>("TransferFunctionGUIMat");
            tfPaletteGUIMat = Resources.Load<Material>("TransferFunctionPaletteGUIMat");
        }

        /// <summary>
        /// Steps run in this order: the volume object, the parent, the histogram textures, the base
        /// Load, then the slicing planes. CreateSlicingPlanes reads GameObject and volOffset, so it
        /// has to run after LoadVRO.
        /// </summary>
        public override void Load()
        {
            // Early return if asset is already loaded or loading
            if (IsLoaded || IsLoading) return;

            var previousLoadStatus = AssetLoadStatus;
            AssetLoadStatus = LoadStatus.Loading;

            GameObject = LoadVRO(LoadInRASCoordinateSystem);
            if (GameObject == null)
            {
                AssetLoadStatus = previousLoadStatus;
                return;
            }
            GameObject.name = Id;
            // This needs an active object tagged "AssetParent" in the scene. If none exists,
            // assetParent is null and the SetParent call throws.
            var assetParent = GameObject.FindGameObjectWithTag(ASSET_PARENT_TAG);
            GameObject.transform.SetParent(assetParent.transform);
            SetupHistogramTextures();

            // Call base Load method to update load status and UI elements
            base.Load();

            // Create the render textures for the slicing planes.
            CreateSlicingPlanes();
        }

        private void SetupHistogramTextures()
        {
            // Initialize HistogramTexture render texture
            HistogramTexture = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGB32)
            {
                name = "HistogramTexture"
            };
            HistogramTexture.Create();
            Graphics.Blit(null, HistogramTexture, tfGUIMat);

            // Initialize PaletteTexture render texture
            PaletteTexture = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGB32)
            {
                name = "PalleteTexture"
            };
            PaletteTexture.Create();
            Graphics.Blit(null, PaletteTexture, tfPaletteGUIMat);
        }

        /// <summary>
        /// The custom camera and the render textures are released in OnDestroyCleanup. The cameras
        /// made by CreateRenderTexture are children of the slicing planes, so they are not handled
        /// here.
        /// </summary>
        public override void Unload()
        {
            // Early return if asset is not loaded
            if (!IsLoaded) return;

            // Destroy the game object if it's not null
            if (GameObject != null)
            {
                GameObject.Destroy(GameObject);
            } 
            OnDestroyCleanup();
            // Call base Unload method to update load status and UI elements
            base.Unload();
        }

        /// <summary>
        /// Loads a volumetric rendered object (VRO) for the asset.
        /// Resolves the file reference, configures the dataset with appropriate scaling and rotation,
        /// and creates a volume rendered object that can be displayed in the scene.
        /// </summary>
        /// <param name="inRASCordinateSytem">
        /// When true, rotates the volume by -90 degrees on the X-axis and 180 degrees on the Z-axis to align with RAS (Right-Anterior-Superior) coordinate system.
        /// When false, rotates the volume by 90 degrees on the X-axis. Defaults to false.
        /// </param>
        private GameObject LoadVRO(bool inRASCordinateSytem = false)
        {
            Logger.LogInfo("Loading volumetric asset, id: " + this.Id, this);

            // Load the VRO object.
            VolumetricAssetModel model = (VolumetricAssetModel)AssetModel;
            if (model == null)
            {
                Logger.LogError("Can't load volumetric asset. VolumetricAssetModel is null");
                return default;
            }
            Texture3D texture = model.DeserializeTexture3D();
            if (texture == null)
            {
                return default;
            }
            VolumeDataset dataset = model.CreateVolumeDataset(texture);

            // Ensure voxel sizes are valid (use default if needed)
            if (model.voxelSizeX == 0 || model.voxelSizeY == 0 || model.voxelSizeZ == 0)
            {
                Logger.LogError("Invalid voxel sizes");
                model.voxelSizeX = model.voxelSizeY = model.voxelSizeZ = 1f; // Default to 1
            }
            
            // Scale is the scan's physical extent divided by 100, so the units of voxelSize *
            // count shrink a hundredfold. Example: 512 px wide at 0.5 voxel size gives 2.56. X and
            // Z are negated, which mirrors the volume on those axes. Width pairs with voxelSizeX,
            // slices with voxelSizeZ and height with voxelSizeY.
            dataset.scale = new Vector3(
                -model.imageWidth * model.voxelSizeX / 100f,
                model.numSlices * model.voxelSizeZ / 100f,
                -model.imageHeight * model.voxelSizeY / 100f
            );
            
            // RAS loading turns the volume by -90 degrees on X and 180 degrees on Z. Otherwise
            // only +90 degrees on X is applied.
            dataset.rotation = Quaternion.Euler(inRASCordinateSytem ? -90f : 90f, 0f, inRASCordinateSytem ? 180f : 0f);
            // This check runs only after dataset has been used on the lines above, so it cannot
            // stop those lines from touching the dataset.
            if (dataset == null)
            {
                Logger.LogError("Failed to create volume dataset. ", this);
                return default;
            }
            this.VolObj = VolumeObjectFactory.CreateObject(dataset);
            var scale = this.VolObj.volumeContainerObject.transform.localScale;
            // The offset takes half of the container's scale with Y and Z swapped and Z negated.
            // This matches the 90 degree X rotation applied to the dataset. Example: a container
            // scale of (2, 4, 6) gives an offset of (1, -3, 2). CreateSlicingPlanes reads this
            // field later, so it must be set before Load reaches that call.
            volOffset = new Vector3(scale.x / 2, -scale.z / 2, scale.y / 2);
            this.VolObj.volumeContainerObject.transform.position = volOffset;
            // With the 2D transfer function, all existing boxes are replaced by a single fixed red
            // box, and lighting is turned on. The 1D path keeps the library defaults.
            if (!use1dTransferFunction)
            {
                this.VolObj.transferFunction2D.boxes = new List<TransferFunction2D.TF2DBox>();
                VolObj.transferFunction2D.AddBox(0.16f, -0.2f, 1.0f, 1.0f, Color.red, 1.0f);
                VolObj.SetLightingEnabled(true);
                VolObj.SetTransferFunctionMode(TFRenderMode.TF2D);
            }
            // Get the game object from the volume rendered object.

            var newGameObject = VolObj?.gameObject;
            if (newGameObject == null)
            {
                Logger.LogError("Cannot create game object from volume dataset. ", this);
                return default;
            }
            
            // After the container has been offset, the root is reset to unit scale at the origin,
            // so only the container carries the half-size offset.
            newGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            newGameObject.transform.position = new Vector3(0f, 0f, 0f);
            Logger.LogInfo("VolumeRenderedObject scaled and positioned.", this);

            // Ensure renderer is configured for proper visibility
            if (newGameObject.GetComponent<Renderer>() == null)
            {
                newGameObject.AddComponent<MeshRenderer>();
                Logger.LogWarning("Renderer not found on VolumeRenderedObject. MeshRenderer added.", this);
            }
            else
            {
                 Logger.LogInfo("Renderer configured for VolumeRenderedObject.", this);
            }

            // Add a collider to the VRO so that it can be highlighted when a ribbon is passed over it
            newGameObject
                .GetComponent<VolumeRenderedObject>()
                .meshRenderer
                .AddComponent<MeshCollider>();

            // Rename all children of the VRO so that we can successfully run raycasts
            // and register their name as this id.
            newGameObject.GetAllChildrenAndSelf().ForEach(gameObject =>
            {
                gameObject.name = Id;
            });
            
            return newGameObject;
        }

        /// <summary>
        /// Loads a volumetric rendered object (VRO) for the asset.
        /// Resolves the file reference, configures the dataset with appropriate scaling and rotation,
        /// and creates a volume rendered object that can be displayed in the scene.
        /// </summary>
        /// <param name="path">The path to the volumetric asset</param>
        public GameObject LoadVRO(string path)
        {
            VolumetricAssetModel model = new VolumetricAssetModel(null, null, null, path, null, null, null, 0, 0,
                0, null);
            Texture3D texture = model.DeserializeTexture3D();
            if (texture == null)
            {
                return default;
            }

            VolumeDataset dataset = model.CreateVolumeDataset(texture);
            dataset.rotation = Quaternion.Euler(90f, 0f, 0f);
            if (dataset == null)
            {
                Logger.LogError("Failed to create volume dataset. ", this);
                return default;
            }
            this.VolObj = VolumeObjectFactory.CreateObject(dataset);
            var scale = this.VolObj.volumeContainerObject.transform.localScale;
            volOffset = new Vector3(scale.x / 2, -scale.z / 2, scale.y / 2);
            this.VolObj.volumeContainerObject.transform.position = volOffset;
            if (!use1dTransferFunction)
            {
                this.VolObj.transferFunction2D.boxes = new List<TransferFunction2D.TF2DBox>();
                VolObj.transferFunction2D.AddBox(0.16f, -0.2f, 1.0f, 1.0f, Color.red, 1.0f);
                VolObj.SetLightingEnabled(true);
                VolObj.SetTransferFunctionMode(TFRenderMode.TF2D);
            }

            // Get the game object from the volume rendered object.
            var newGameObject = VolObj?.gameObject;
            if (newGameObject == null)
            {
                Logger.LogError("Cannot create game object from volume dataset. ", this);
                return default;
            }
            
            newGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            newGameObject.transform.position = new Vector3(0f, 0f, 0f);
            Logger.LogInfo("VolumeRenderedObject scaled and positioned.", this);

            // Ensure renderer is configured for proper visibility
            if (newGameObject.GetComponent<Renderer>() == null)
            {
                newGameObject.AddComponent<MeshRenderer>();
                Logger.LogWarning("Renderer not found on VolumeRenderedObject. MeshRenderer added.", this);
            }
            else
            {
                Logger.LogInfo("Renderer configured for VolumeRenderedObject.", this);
            }

            // Add a collider to the VRO so that it can be highlighted when a ribbon is passed over it
            newGameObject
                .GetComponent<VolumeRenderedObject>()
                .meshRenderer
                .AddComponent<MeshCollider>();

            // Rename all children of the VRO so that we can successfully run raycasts
            // and register their name as this id.
            newGameObject.GetAllChildrenAndSelf().ForEach(gameObject =>
            {
                gameObject.name = Id;
            });
            
            return newGameObject;
        }

        /// <summary>
        /// Creates slicing planes and render textures for the virtual object.
        ///
        /// This method initializes the automatic slicing planes (XY, XZ, YZ) and
        /// creates corresponding render textures to display cross-sections of the volumetric data.
        /// </summary>
        private void CreateSlicingPlanes()
        {
            var volumeObjectComponent = GameObject.GetComponent<VolumeRenderedObject>();

            xyPlane = volumeObjectComponent.CreateSlicingPlane();
            xyPlane.gameObject.layer = LayerMask.NameToLayer("SlicingPlaneXY");
            // The XY plane starts at minus a quarter of the offset's Z. Example: volOffset.z = 2
            // puts it at local Y = -1.
            xyPlane.gameObject.transform.localPosition = new Vector3(0, -volOffset.z / 2, 0);
            var xyOutline = xyPlane.gameObject.AddComponent<Outline>();
            xyOutline.OutlineColor = Color.red;
            xyOutline.OutlineWidth = 2f;
            xyOutline.OutlineMode = Outline.Mode.OutlineAll;
            CreateRenderTexture(xyPlane, "xy");

            xzPlane = volumeObjectComponent.CreateSlicingPlane();
            xzPlane.gameObject.layer = LayerMask.NameToLayer("SlicingPlaneXZ");
            xzPlane.gameObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
            xzPlane.gameObject.transform.localPosition = new Vector3(0, 0, 0);
            var xzOutline = xzPlane.gameObject.AddComponent<Outline>();
            xzOutline.OutlineColor = Color.green;
            xzOutline.OutlineWidth = 2f;
            xzOutline.OutlineMode = Outline.Mode.OutlineAll;
            CreateRenderTexture(xzPlane, "xz");

            yzPlane = volumeObjectComponent.CreateSlicingPlane();
            yzPlane.gameObject.layer = LayerMask.NameToLayer("SlicingPlaneYZ");
            yzPlane.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 90);
            yzPlane.gameObject.transform.localPosition = new Vector3(0, 0, 0);
            var yzOutline = yzPlane.gameObject.AddComponent<Outline>();
            yzOutline.OutlineColor = Color.blue;
            yzOutline.OutlineWidth = 2f;
            yzOutline.OutlineMode = Outline.Mode.OutlineAll;
            CreateRenderTexture(yzPlane, "yz");
        }

        /// <summary>
        /// Creates an off-screen camera to view a virtual object and renders the slicing plane to a texture.
        /// </summary>
        /// <param name="plane">The cross section plane to render ("xy", "xz" or "yz")</param>
        private void CreateRenderTexture(SlicingPlane slicingPlane, string plane)
        {
            // Create a new camera
            var camera = new GameObject($"{plane}Camera").AddComponent<Camera>();

            // Parent this camera to the SlicingPlane so it moves with it.
            camera.transform.SetParent(slicingPlane.gameObject.transform);

            // Get the bounds of the VolumeRenderingObject
            var volumeObjectComponent = slicingPlane.gameObject.GetComponent<Renderer>();
            var bounds = volumeObjectComponent.bounds;

            // Calculate the required distance to fit the entire bounding box within the camera's field of view
            var size = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            // distance is the range at which a perspective camera would fit the largest bound. It
            // is used only to place the camera, because orthographic framing itself does not
            // depend on distance.
            var distance = size / (2 * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad));

            // Set the camera to be orthographic so that no depth is visible from the new perspective
            camera.orthographic = true;

            // Adjust the orthographic size to ensure the entire cross-section is visible
            var initialOrthoSize = size * 0.55f; // Add some padding
            camera.orthographicSize = initialOrthoSize;

            // Configure the camera settings and render to texture
            var renderTexture = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 24);
            camera.targetTexture = renderTexture;
            camera.clearFlags = CameraClearFlags.SolidColor; // Opaque plane with black background.
            camera.backgroundColor = Color.black;
            camera.nearClipPlane = 0.01f;
            // This render happens before the culling mask and pose below are set, so it uses the
            // default mask and the camera's position at the plane.
            camera.Render();
            
            if (plane == "xy")
            {
                var layerMask = LayerMask.GetMask("SlicingPlaneXY");
                camera.cullingMask = layerMask;
                xyCamera = camera;
                xyRenderTexture = renderTexture;
                camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
                // The camera sits on the side of the plane it looks from.
                camera.transform.localPosition = new Vector3(0, distance, 0);
            }

            if (plane == "xz")
            {
                var layerMask = LayerMask.GetMask("SlicingPlaneXZ");
                camera.cullingMask = layerMask;
                xzCamera = camera;
                xzRenderTexture = renderTexture;
                camera.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                camera.transform.localPosition = new Vector3(0, distance, 0);
            }

            if (plane == "yz")
            {
                var layerMask = LayerMask.GetMask("SlicingPlaneYZ");
                camera.cullingMask = layerMask;
                yzCamera = camera;
                yzRenderTexture = renderTexture;
                camera.transform.localRotation = Quaternion.Euler(90, 0, -90);
                camera.transform.localPosition = new Vector3(0, -distance, 0);
            }
            // distance is in world units, but the placements above are in the plane's space, which
            // the volume's scale shrinks (for a thin volume, to within the camera's near clip
            // plane): the camera is set that far in world units.
            camera.transform.position = slicingPlane.transform.position + (camera.transform.position - slicingPlane.transform.position).normalized * distance;
        }

        /// <summary>
        /// The texture and the camera are created once and then reused. Later calls only retarget
        /// the plane and reapply the settings. The camera stays disabled, so it draws only when
        /// Render is called explicitly.
        /// </summary>
        public void CreateCustomOrthoCameraAndTexture(SlicingPlane slicingPlane)
        {
            customPlane = slicingPlane;
            if (customPlane == null)
            {
                Debug.LogError("CreateCustomOrthoCameraAndTexture called with a null slicingPlane.");
                return;
            }

            // Create render texture if it doesn't exist
            if (customOrthoRenderTexture == null)
            {
                customOrthoRenderTexture = new RenderTexture(1024, 512, 24, RenderTextureFormat.ARGB32);
                customOrthoRenderTexture.name = "CustomOrthoRenderTexture";
                customOrthoRenderTexture.Create();
                Debug.Log($"[CustomOrtho] Created RenderTexture: {customOrthoRenderTexture.width}x{customOrthoRenderTexture.height}");
            }

            // Create camera if it doesn't exist
            if (customOrthoCamera == null)
            {
                var cameraGO = new GameObject("CustomOrthoCamera");
                customOrthoCamera = cameraGO.AddComponent<Camera>();
                customOrthoCamera.enabled = false;
            }

            customOrthoCamera.orthographic = true;
            // If the "CustomSlicingPlane" layer is missing, NameToLayer returns -1. A shift by -1
            // becomes a shift by 31 in C#, so the mask selects layer 31.
            customOrthoCamera.cullingMask = 1 << LayerMask.NameToLayer("CustomSlicingPlane");
            customOrthoCamera.clearFlags = CameraClearFlags.SolidColor;
            customOrthoCamera.backgroundColor = Color.black;
            customOrthoCamera.targetTexture = customOrthoRenderTexture;
            customOrthoCamera.enabled = false;
            customOrthoCamera.nearClipPlane = 0.01f;
            customOrthoCamera.farClipPlane = 100f;
            // The aspect is fixed to 1024/512 = 2 so the image is not stretched.
            customOrthoCamera.aspect = (float)customOrthoRenderTexture.width / (float)customOrthoRenderTexture.height;

            UpdateCustomOrthoCamera();
        }

        /// <summary>
        /// This returns quietly when the plane or its renderer is inactive. The later checks either
        /// repair state (re-enabling the renderer, reactivating the object) or log and return.
        /// </summary>
        public void UpdateCustomOrthoCamera()
        {
            if (customOrthoCamera == null || customPlane == null)
                return;
                
            // Check if the custom plane is active and visible
            if (!customPlane.gameObject.activeInHierarchy || !customPlane.enabled)
                return;
            
            // Check if mesh renderer is enabled
            var customRenderer = customPlane.GetComponent<Renderer>();
            if (customRenderer == null || !customRenderer.enabled)
                return;

            // Ensure the custom plane is on the Custom layer
            var customLayer = LayerMask.NameToLayer("CustomSlicingPlane");
            if (customLayer != -1 && customPlane.gameObject.layer != customLayer)
            {
                Debug.LogWarning($"SlicingPlane object '{customPlane.name}' is not on the 'CustomSlicingPlane' layer during update. It should be layer {LayerMask.LayerToName(customLayer)} but is {LayerMask.LayerToName(customPlane.gameObject.layer)}. Re-assigning.");
                customPlane.gameObject.layer = customLayer;
            }
            // Update culling mask in case it changed
            customOrthoCamera.cullingMask = 1 << customLayer;

            // Check material and mesh
            var meshRenderer = customPlane.GetComponent<MeshRenderer>();
            if (meshRenderer == null || !meshRenderer.enabled)
            {
                Debug.LogError("[CustomOrtho] SlicingPlane MeshRenderer is null or disabled!");
                if (meshRenderer != null) 
                {
                    meshRenderer.enabled = true;
                    Debug.Log("[CustomOrtho] Enabled MeshRenderer");
                }
                return;
            }
            
            if (meshRenderer.sharedMaterial == null)
            {
                Debug.LogError("[CustomOrtho] SlicingPlane material is null!");
                return;
            }
            
            // Check if the GameObject is active
            if (!customPlane.gameObject.activeInHierarchy)
            {
                Debug.LogError("[CustomOrtho] SlicingPlane GameObject is not active!");
                customPlane.gameObject.SetActive(true);
            }
            
            // Check mesh
            var meshFilter = customPlane.GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.mesh == null)
            {
                Debug.LogError("[CustomOrtho] SlicingPlane has no mesh!");
                return;
            }
            Debug.Log($"[CustomOrtho] Mesh: {meshFilter.mesh.name}, Vertex count: {meshFilter.mesh.vertexCount}");

            // Get the correct bounds in world space
            var bounds = meshRenderer.bounds;
            Debug.Log($"[CustomOrtho] Renderer bounds: center={bounds.center}, size={bounds.size}, extents={bounds.extents}");
            Debug.Log($"[CustomOrtho] Plane transform: pos={customPlane.transform.position}, rot={customPlane.transform.rotation.eulerAngles}, scale={customPlane.transform.localScale}");
            var maxExtent = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            Debug.Log($"[CustomOrtho] Bounds size: {bounds.size}, Max: {maxExtent}");

            // Camera: position should be perpendicular to the plane surface (using the plane's negative up as normal)
            var normal = -customPlane.transform.up;
            float distance = maxExtent * 2;
            customOrthoCamera.transform.position = bounds.center + normal * distance;
            customOrthoCamera.transform.LookAt(bounds.center, Vector3.up);

            // Set orthographic size to fit the plane with a small margin
            float width = maxExtent;
            float height = maxExtent;
            // Fit the render texture aspect
            if (height / width > customOrthoCamera.aspect)
            {
                customOrthoCamera.orthographicSize = (height / customOrthoCamera.aspect) * 0.6f;
            }
            else
            {
                customOrthoCamera.orthographicSize = width * 0.6f;
            }
            
            // Apply user zoom factor
            customOrthoCamera.orthographicSize *= customOrthoUserZoom;
            Debug.Log($"[CustomOrtho] Camera positioned at {customOrthoCamera.transform.position}, looking at {bounds.center}, base ortho size: {customOrthoCamera.orthographicSize / customOrthoUserZoom}, final size: {customOrthoCamera.orthographicSize}");
            Debug.Log($"[CustomOrtho] About to render - Plane active: {customPlane.gameObject.activeInHierarchy}, " +
                     $"Layer: {customPlane.gameObject.layer} ({LayerMask.LayerToName(customPlane.gameObject.layer)}), " +
                     $"Cam pos: {customOrthoCamera.transform.position}, Plane pos: {customPlane.transform.position}");
            customOrthoCamera.nearClipPlane = 0.01f;
            customOrthoCamera.farClipPlane = distance * 2;

            // Ensure RenderTexture matches camera settings
            if (customOrthoRenderTexture != null && customOrthoRenderTexture.IsCreated())
            {
                // Force the custom plane to be updated with current shader values
                customPlane.SendMessage("Update", SendMessageOptions.DontRequireReceiver);
                
                // Check if material has the required properties for volume rendering
                var renderer = meshRenderer;
                if (renderer != null && renderer.sharedMaterial != null)
                {
                    Debug.Log($"[CustomOrtho] Material: {renderer.sharedMaterial.name}, Shader: {renderer.sharedMaterial.shader.name}");
                    // Check material properties (textures are in the material, not property block)
                    var dataTex = renderer.sharedMaterial.GetTexture("_DataTex");
                    var tfTex = renderer.sharedMaterial.GetTexture("_TFTex");
                    Debug.Log($"[CustomOrtho] Material _DataTex: {(dataTex != null ? dataTex.name : "null")}, _TFTex: {(tfTex != null ? tfTex.name : "null")}");
                    
                    // Also check the renderer's property block for any overrides
                    var propertyBlock = new MaterialPropertyBlock();
                    renderer.GetPropertyBlock(propertyBlock);
                    if (propertyBlock != null && !propertyBlock.isEmpty)
                    {
                        Debug.Log($"[CustomOrtho] PropertyBlock has properties: YES");
                    }
                    else
                    {
                        Debug.Log($"[CustomOrtho] PropertyBlock has properties: NO");
                    }
                }
                
                customOrthoCamera.Render();
            }
            else
            {
                Debug.LogError("CustomOrthoRenderTexture is null or not created before Render call.");
            }
        }

        /// <summary>
        /// Each texture is released before it is destroyed, and each field is nulled so that a
        /// repeated call does nothing.
        /// </summary>
        public void OnDestroyCleanup()
        {
            if (customOrthoCamera != null)
            {
                UnityEngine.Object.Destroy(customOrthoCamera.gameObject);
                customOrthoCamera = null;
            }
            if (customOrthoRenderTexture != null)
            {
                customOrthoRenderTexture.Release();
                UnityEngine.Object.Destroy(customOrthoRenderTexture);
                customOrthoRenderTexture = null;
            }
            if (HistogramTexture != null)
            {
                HistogramTexture.Release();
                UnityEngine.Object.Destroy(HistogramTexture);
                HistogramTexture = null;
            }
            if (PaletteTexture != null)
            {
                PaletteTexture.Release();
                UnityEngine.Object.Destroy(PaletteTexture);
                PaletteTexture = null;
            }
            customPlane = null;
        }

        /// <summary>
        /// Gets the bounds of the volumetric rendered object.
        /// This method retrieves the renderer bounds of the volume container, which represents the 
        /// spatial extent of the volumetric data in world space.
        /// </summary>
        /// <returns>The bounds of the volumetric rendered object in world space.</returns>
        public Bounds GetVolObjBounds()
        {
           return GameObject.GetComponent<VolumeRenderedObject>().volumeContainerObject.GetComponent<Renderer>().bounds;
        }

        /// <summary>
        /// Casts a ray from the specified viewport position onto the designated slicing plane
        /// </summary>
        /// <param name="clickPosition">The viewport position to cast the ray from. Expected to be
        /// normalized coordinates (0-1) where (0,0) is bottom-left and (1,1) is top-right.</param>
        /// <param name="plane">The plane identifier to cast the ray onto. Acceptable values are
        /// "xz" for the XZ plane, "yz" for the YZ plane, or any other value for the XY plane.</param>
        public LabelModel RayCastPlane(Vector2 clickPosition, string plane)
        {
            // Determine which camera and layer to use based on the plane
            var camera = xyCamera;
            var layer = "SlicingPlaneXY";
            if (plane == "xz")
            {
                camera = xzCamera;
                layer = "SlicingPlaneXZ";
            }
            
            if (plane == "yz")
            {
                camera = yzCamera;
                layer = "SlicingPlaneYZ";
            }

            var ray = camera.ViewportPointToRay(clickPosition);
            
            //Display the ray for debugging purposes
            Debug.DrawRay(ray.origin, ray.direction * 10, Color.red);

            // Perform the raycast with layer mask to ensure it only hits the appropriate plane
            if (Physics.Raycast(ray, out var hitInfo,200f, LayerMask.GetMask(layer)))
            {
                // The label's second point sits 0.2 units out along the surface normal from the
                // hit point.
                return new LabelModel("Label", hitInfo.point, hitInfo.point + hitInfo.normal * 0.2f, true){
                    AssetId = AssetModel.Id
                };
            }

            return null;
        }

        internal void SetAlpha(float alpha)
        {
            if (GameObject == null)
            {
                Logger.LogWarning("Cannot set alpha on null object");
                return;
            }
            var vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null)
            {
                vro.SetAlpha(alpha);
            }
            else
            {
                Logger.LogWarning("VolumeRenderedObject component not found on VRO GameObject.", this);
            }
        }

        internal void SetGain(float gain)
        {
            if (GameObject == null)
            {
                Logger.LogWarning("Cannot set alpha on null object");
                return;
            }
            VolumeRenderedObject vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null)
            {
                vro.SetGain(gain);
            }
            else
            {
                Logger.LogWarning("VolumeRenderedObject component not found on VRO GameObject.", this);
            }
        }

        internal void SetContrast(float contrast)
        {
            if (GameObject == null)
            {
                Logger.LogWarning("Cannot set alpha on null object");
                return;
            }
            var vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null)
            {
                vro.SetContrast(contrast);
            }
            else
            {
                Logger.LogWarning("VolumeRenderedObject component not found on VRO GameObject.", this);
            }
            
        }

        internal void SetVisibilityWindow(float minVal, float maxVal)
        {
            if (GameObject == null)
            {
                Logger.LogWarning("Cannot set visibility window on null object");
                return;
            }
            var vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null)
            {
               vro.SetVisibilityWindow(minVal, maxVal);
            }
            else
            {
                Logger.LogWarning("VolumeRenderedObject component not found on VRO GameObject.", this);
            }
            
        }

        internal void SetRenderMode(UnityVolumeRendering.RenderMode renderMode)
        {
            if(GameObject == null)
            {
                Logger.LogWarning("Cannot set visibility window on null object");
                return;
            }
            var vro = GameObject?.GetComponent<VolumeRenderedObject>();
            if(vro)
            {
                vro.SetRenderMode(renderMode);
            }
            else
            {
                Logger.LogWarning("VolumeRenderedObject component not found on VRO GameObject.", this);
            }
        }
        
        /// <summary>
        /// Enables or disables camera clipping in the shader material.
        /// </summary>
        /// <param name="enableClipping">True to enable camera clipping, false to disable</param>
        public void SetCameraClipping(bool enableClipping)
        {
            Logger.LogInfo($"SetCameraClipping({enableClipping}) called from " + Id, this);
            
            var vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null && vro.meshRenderer.sharedMaterial != null)
            {
                vro.meshRenderer.sharedMaterial.SetFloat("_CameraClipping", enableClipping ? 1.0f : 0.0f);
            }
        }
        
        /// <summary>
        /// Sets the camera clipping distance in the shader material.
        /// </summary>
        /// <param name="distance">The clipping distance where objects closer than this will be clipped</param>
        public void SetCameraClippingDistance(float distance)
        {
            Logger.LogInfo($"SetCameraClippingDistance({distance}) called from " + Id, this);

            var vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null && vro.meshRenderer.sharedMaterial != null)
            {
                vro.meshRenderer.sharedMaterial.SetFloat("_CameraClippingDistance", distance);
            }
        }
        
        /// <summary>
        /// Inputs are normalized 0..1 corners. The cutout box is created on first use and then
        /// reused, and it is enabled every call.
        /// </summary>
        internal void SetCutoutboxRange(Vector3 minNormalized, Vector3 maxNormalized)
        {

            if (GameObject == null)
            {
                Logger.LogWarning("Cannot set CutoutBox range on null object");
                return;
            }

            var vro = GameObject?.GetComponent<VolumeRenderedObject>();

            if (vro != null)
            {
                if(cutoutbox == null)
                {
                    cutoutbox = vro.CreateCutoutBox();
                }
                if(!cutoutbox.enabled)
                {
                    cutoutbox.enabled = true;
                }

                // Midpoint of the range in normalized space
                var midNormalized = (minNormalized + maxNormalized) * 0.5f;
                // Size of the range in normalized space
                var sizeNormalized = maxNormalized - minNormalized;
                // Center the cutout box on the midpoint. It uses a scale of 1.0 = 50% of the total width/height/depth, 
                // so multiply the values by half.
                var cutoutCenter = midNormalized * 0.5f;
                //Unity cubes have size 1x1x1, so use half scale
                var cutoutHalfSize = sizeNormalized * 0.5f;
                cutoutbox.transform.localPosition = cutoutCenter;
                cutoutbox.transform.localScale = cutoutHalfSize;
            }
            else
            {
                Logger.LogWarning("VolumeRenderedObject component not found on VRO GameObject.", this);
            }
            
        }

        /// <summary>
        /// Settings of any other type are ignored. The plane setters dereference the planes
        /// directly, so this throws if the slicing planes have not been created yet.
        /// </summary>
        public override void SetPropertiesWithAssetSetting(AssetSettingModel assetSetting)
        {
            if (assetSetting is not VolumetricAssetSettingModel settings)
            {
                return;
            }

            SetAlpha(settings.Alpha);
            SetGain(settings.Gain);
            SetContrast(settings.Contrast);
            SetVisibilityWindow(settings.MinVal, settings.MaxVal);
            SetCutoutboxRange(settings.CutoutBoxMin, settings.CutoutBoxMax);
            SetRenderMode(settings.RenderModeValue);
            SetCameraClipping(settings.CameraClipping);
            SetCameraClippingDistance(settings.CameraClippingDistance);
            SetXYPlanePosition(settings.XYPlanePosition);
            SetXZPlanePosition(settings.XZPlanePosition);
            SetYZPlanePosition(settings.YZPlanePosition);
        }
        
        /// <summary>
        /// Moves the XY cross-section plane along the Z axis.
        /// </summary>
        /// <param name="z">The Z coordinate to position the XY plane.</param>
        public void SetXYPlanePosition(float z)
        {
            var pos = xyPlane.gameObject.transform.position;
            pos.z = z;
            xyPlane.gameObject.transform.position = pos;
        }

        /// <summary>
        /// Moves the XZ cross-section plane along the Y axis.
        /// </summary>
        /// <param name="y">The Y coordinate to position the XZ plane.</param>
        public void SetXZPlanePosition(float y)
        {
            var pos = xzPlane.gameObject.transform.position;
            pos.y = y;
            xzPlane.gameObject.transform.position = pos;
        }

        /// <summary>
        /// Moves the YZ cross-section plane along the X axis.
        /// </summary>
        /// <param name="x">The X coordinate to position the YZ plane.</param>
        public void SetYZPlanePosition(float x)
        {
            var pos = yzPlane.gameObject.transform.position;
            // X is negated to match the -X dataset scale set at load time.
            pos.x = -x;
            yzPlane.gameObject.transform.position = pos;
        }


        /// <summary>
        /// Copies key shader and material settings from the main VolumeRenderedObject's material to all related plane materials.
        /// </summary>
        internal void ApplyVisualSettingsToSlicePlanes()
        {
            if (GameObject == null)
                return;
                
            var mainVRO = GameObject.GetComponent<VolumeRenderedObject>();
            
            // Floats, textures and keywords are copied only where both materials declare the
            // property. Keywords are replaced as a whole set.
            void CopyPropsTo(Material targetMat)
            {
                var mainMat = mainVRO.meshRenderer.sharedMaterial;
                if (mainMat == null || targetMat == null)
                    return;
                    
                // Copy shader properties
                string[] floatProps = new string[] { "_Alpha", "_Gain", "_Contrast", "_MinVal", "_MaxVal", 
                    "_SamplingRateMultiplier", "_MinGradient", "_LightingGradientThresholdStart", "_LightingGradientThresholdEnd" };
                foreach (string prop in floatProps)
                {
                    if (mainMat.HasProperty(prop) && targetMat.HasProperty(prop))
                    {
                        targetMat.SetFloat(prop, mainMat.GetFloat(prop));
                    }
                }
                
                // Copy textures
                foreach (string texProp in new string[] { "_TFTex", "_DataTex", "_GradientTex" })
                {
                    if (mainMat.HasProperty(texProp) && targetMat.HasProperty(texProp))
                    {
                        targetMat.SetTexture(texProp, mainMat.GetTexture(texProp));
                    }
                }
                
                // Copy shader keywords
                var keywords = mainMat.shaderKeywords;
                targetMat.shaderKeywords = keywords;
            }
            
            void CopyToPlane(SlicingPlane plane)
            {
                if (plane == null) return;
                var planeRenderer = plane.gameObject.GetComponent<MeshRenderer>();
                if (planeRenderer == null) return;
                CopyPropsTo(planeRenderer.sharedMaterial);
            }
            
            // Copy settings to all planes
            if (mainVRO == null)
                return;
            
            CopyToPlane(xyPlane);
            CopyToPlane(xzPlane);
            CopyToPlane(yzPlane);
            if (customPlane != null) 
            {
                CopyToPlane(customPlane);
                Debug.Log($"[VolumetricAssetViewModel] Applied visual settings to custom ortho slice");
            }
            
            // Re-render secondary slice textures if their cameras are active
            if (xyCamera != null) xyCamera.Render();
            if (xzCamera != null) xzCamera.Render(); 
            if (yzCamera != null) yzCamera.Render();
            // The custom view goes through UpdateCustomOrthoCamera rather than Render, so it is
            // re-framed and its checks run again.
            if (customOrthoCamera != null) 
            {
                // Also re-render the custom ortho camera to update the actual render texture
                UpdateCustomOrthoCamera();
                Debug.Log($"[VolumetricAssetViewModel] Updated and re-rendered custom ortho camera");
            }
        }

        public void AdjustCustomOrthoZoom(float zoomFactor)
        {
            // The stored factor is clamped to 0.0001..1000. The live camera is multiplied by the
            // raw factor without clamping, so the two can drift apart until the next update.
            customOrthoUserZoom *= zoomFactor;
            customOrthoUserZoom = UnityEngine.Mathf.Clamp(customOrthoUserZoom, 0.0001f, 1000f);
            
            if (customOrthoCamera != null)
            {
                // Apply the zoom factor directly to the current orthographic size
                customOrthoCamera.orthographicSize *= zoomFactor;
            }
        }
        
        /// <summary>
        /// Updates histogram and palette textures by generating new data based on the current transfer function.
        /// </summary>
        public void UpdateHistogramTextures()
        {   
            // Generate transfer function and histogram textures
            VolObj.transferFunction.GenerateTexture();
            Texture2D histoTexture = null;
            // The GPU histogram is used when compute shaders are available, with the CPU path as
            // the fallback.
            if (UnityEngine.SystemInfo.supportsComputeShaders)
                histoTexture =
                    HistogramTextureGenerator.GenerateHistogramTextureOnGPU(VolObj.dataset);
            else
                histoTexture = HistogramTextureGenerator.GenerateHistogramTexture(VolObj.dataset);
            var transferTexture = VolObj.transferFunction.GetTexture();

            // Get zoom rect from TransferFunctionEditor
            var rect = UiManager.TransferFunctionEditor.ZoomRect;

            // Set up material properties for histogram texture
            tfGUIMat.SetTexture("_TFTex", transferTexture);
            tfGUIMat.SetTexture("_HistTex", histoTexture);
            // The editor's zoom rect crops the transfer function texture through offset and scale,
            // so both images show the same zoomed range.
            tfGUIMat.SetTextureOffset("_TFTex", rect.position);
            tfGUIMat.SetTextureScale("_TFTex", rect.size);

            // Set up material properties for palette texture  
            tfPaletteGUIMat.SetTexture("_TFTex", transferTexture);
            tfPaletteGUIMat.SetTextureOffset("_TFTex", rect.position);
            tfPaletteGUIMat.SetTextureScale("_TFTex", rect.size);

            // Use command buffer for safe rendering
            var commandBuffer = new CommandBuffer();
            commandBuffer.name = "UpdateHistogramTextures";
            
            // Render histogram texture
            commandBuffer.SetRenderTarget(HistogramTexture);
            commandBuffer.ClearRenderTarget(true, true, Color.clear);
            commandBuffer.Blit(null, HistogramTexture, tfGUIMat);
            
            // Render palette texture
            commandBuffer.SetRenderTarget(PaletteTexture);
            commandBuffer.ClearRenderTarget(true, true, Color.clear);
            commandBuffer.Blit(null, PaletteTexture, tfPaletteGUIMat);
            
            Graphics.ExecuteCommandBuffer(commandBuffer);
            commandBuffer.Release();
        }
    }
}
