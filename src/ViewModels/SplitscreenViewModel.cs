/*
 * Manages one splitscreen panel. It keeps the panel's settings model as passed in, plus an edited
 * version that all overrides write to. On Load, a panel holding a 3D asset builds its own scene
 * view: a render texture, a view camera, an orbit controller copied from the main camera, a
 * rotation marker, a child light and a disabled capture camera for recording and thumbnails. Any
 * other panel hands itself to its multimedia asset instead. Load, selection, edit and recording
 * state report changes through RegisterChange. Ortho preview swaps the displayed texture to a
 * volumetric slice texture and keeps the camera's own texture aside so it can be restored; camera,
 * light and culling calls do nothing until Load has run.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Dravinor.Models;
using Dravinor.Data;
using System.IO;
using SimpleFileBrowser;
using System.Linq;
using Dravinor;
using UnityEngine.UI;

namespace Dravinor.ViewModels
{
    public class SplitscreenViewModel : ViewModel, ILoadableViewModel, IOverridableViewModel, ISelectableViewModel
    {
        ////////////////////////////////////////////////////////////////////////////////////////// Constants
        private const int INITIAL_RENDER_TEXTURE_WIDTH = 512;
        private const int INITIAL_RENDER_TEXTURE_HEIGHT = 512;
        /// <summary>
        /// Base edge length of the recording cursor image, multiplied by the UI cursor scale in
        /// EnableCursor.
        /// </summary>
        public const int CANVAS_DEFAULT_WIDTH = 100;
        ////////////////////////////////////////////////////////////////////////////////////////// Private constants
        private const int TARGET_RENDER_TEXTURE_DEPTH = 24;
        private const int DEFAULT_LIGHT_INTENSITY = 1;
        private const LightType DEFAULT_LIGHT_TYPE = LightType.Directional;
        /// <summary>
        /// Tag used to find the single recording cursor object in the scene, both when showing and
        /// hiding it.
        /// </summary>
        private const string RECORDING_CURSOR_TAG = "RecordingCursor";
        ////////////////////////////////////////////////////////////////////////////////////////// Backing variables
        private GameObject gameObject;
        public GameObject GameObject => gameObject;
        
        // Add a dedicated GameObject for the camera
        public GameObject CameraGameObject { get; private set; }
        public Camera ViewCameraComponent { get; private set; }
        public GameObject LightGameObject { get; private set; }
        public Light LightComponent { get; private set; }

        // Orthographic preview properties
        private bool isShowingOrthoPreview = false;
        public bool IsShowingOrthoPreview
        {
            get => isShowingOrthoPreview;
            private set
            {
                if (isShowingOrthoPreview != value)
                {
                    isShowingOrthoPreview = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Lower-case plane key ("xy", "xz", "yz" or "custom") while an ortho preview is shown,
        /// otherwise null.
        /// </summary>
        private string currentOrthoPlane = null;
        public string CurrentOrthoPlane => currentOrthoPlane;

        /// <summary>
        /// Holds the view camera's own texture while TargetRenderTexture points at a volumetric
        /// slice texture. The camera keeps rendering into it, and ExitOrthoPreview shows it again.
        /// </summary>
        private RenderTexture originalRenderTexture;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when no one subscribes.
        /// </summary>
        public event Action<string> EvtUnloadAssetViewModel = (a) => { return; };
        public event Action<SplitscreenViewModel> EvtViewModelChanged = (a) => { return; };

        /// <summary>
        /// Width and height of the view texture. UpdateRenderTargetSize keeps each at 16 or more,
        /// and UpdateCameraAspect derives the camera aspect from them.
        /// </summary>
        public int TargetWidth { get; private set; } = INITIAL_RENDER_TEXTURE_WIDTH;
        public int TargetHeight { get; private set; } = INITIAL_RENDER_TEXTURE_HEIGHT;
        public CameraMovement CameraMovementComponent { get; private set; }
        public GameObject RotationPoint { get; private set; }

        /// <summary>
        /// Set by EnableCursor and read by SetCursorAnchoredPosition; it stays null until recording
        /// has shown the cursor once.
        /// </summary>
        private RectTransform cursorImageTransform;
        private RenderTexture targetRenderTexture;
        public RenderTexture TargetRenderTexture
        {
            get => targetRenderTexture;
            set
            {
                if (targetRenderTexture != value)
                {
                    targetRenderTexture = value;
                    RegisterChange();
                }
            }
        }

        public GameObject CaptureCameraGameObject { get; private set; }
        public Camera CaptureCameraComponent { get; private set; }
        /// <summary>
        /// Kept between CaptureThumbnail calls and recreated only when the requested size changes;
        /// Unload releases it.
        /// </summary>
        private RenderTexture thumbnailRenderTexture;

        public const int DEFAULT_THUMBNAIL_WIDTH = 1280;
        public const int DEFAULT_THUMBNAIL_HEIGHT = 720;
        /// <summary>
        /// Thumbnails default to half size: 1280x720 divided by 2 gives 640x360.
        /// </summary>
        public const int THUMBNAIL_DOWNSCALE_FACTOR = 2; // 2x downscale by default

        private LoadStatus assetLoadStatus;
        private bool isSelected;
        private bool isEdited;
        private bool isRecording;
        ////////////////////////////////////////////////////////////////////////////////////////// Backing properties        
        public LoadStatus AssetLoadStatus
        {
            get => assetLoadStatus;
            private set
            {
                if (assetLoadStatus != value)
                {
                    assetLoadStatus = value;
                    RegisterChange();
                }
            }
        }
        /// <summary>
        /// Loaded from cache or from the server both count as loaded, so Load and Unload treat them
        /// alike.
        /// </summary>
        public bool IsLoaded => AssetLoadStatus == LoadStatus.LoadedFromCache ||
                                AssetLoadStatus == LoadStatus.LoadedFromServer;
        public bool IsLoading => AssetLoadStatus == LoadStatus.Loading;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RegisterChange();
                }
            }
        }

        public SplitscreenSettingModel OriginalSplitscreen { get; private set; }
        public SplitscreenSettingModel EditedSplitscreen { get; private set; }

        public bool IsEdited
        {
            get => isEdited;
            private set
            {
                if (isEdited != value)
                {
                    isEdited = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Switching recording on copies the view camera's culling mask to the capture camera
        /// before enabling it, so the recording draws the same layers. The cursor is shown or
        /// hidden only when the UI asks for the mouse cursor to be captured. Setting the same value
        /// again returns early without any notification. CaptureCameraComponent exists only after
        /// Load has built a 3D view.
        /// </summary>
        public bool IsRecording
        {
            get => isRecording;
            set
            {
                if (isRecording == value) return;

                isRecording = value;

                if (isRecording)
                {
                    SyncCaptureCameraWithViewCamera();
                    CaptureCameraComponent.enabled = true;
                    
                    if (UiManager.CaptureMouseCursor)
                        EnableCursor();
                }
                else
                {
                    CaptureCameraComponent.enabled = false;
                    
                    if (UiManager.CaptureMouseCursor)
                        DisableCursor();
                }

                RegisterChange();
            }
        }

        /// <summary>
        /// Reads and writes the edited model directly; a change notifies listeners but does not set
        /// IsEdited.
        /// </summary>
        public bool Visibility
        {
            get => EditedSplitscreen.Visibility;
            set
            {
                if (EditedSplitscreen.Visibility != value)
                {
                    EditedSplitscreen.Visibility = value;
                    RegisterChange();
                }
            }
        }
        ////////////////////////////////////////////////////////////////////////////////////////// Public functions
        public SplitscreenViewModel(SplitscreenSettingModel splitscreenModel) : base()
        {
            // The view model's Id comes from the panel id, and that same Id is what Unload passes
            // to EvtUnloadAssetViewModel.
            Id = splitscreenModel.PanelId;

            OriginalSplitscreen = splitscreenModel;
            // OriginalSplitscreen is the model passed in, and EditedSplitscreen is what
            // ShallowCopy returns; every Override and TryAdd/TryRemove call writes only to
            // EditedSplitscreen.
            EditedSplitscreen = splitscreenModel.ShallowCopy();
        }

        /// <summary>
        /// Checks if the current splitscreen contains a 3D asset.
        /// </summary>
        /// <returns>True if the splitscreen contains a 3D asset; otherwise, false.</returns>
        public bool Contains3dAsset() => EditedSplitscreen?.Contains3dAsset() ?? false;
        
        public bool ContainsVolumetricAsset() => EditedSplitscreen?.ContainsVolumetricAsset() ?? false;

        /// <summary>
        /// Only the first asset id is looked up. An empty list, or an id missing from the current
        /// project's asset list, gives AssetType.None.
        /// </summary>
        public AssetType FindFirstAssetType() =>
            EditedSplitscreen.AssetIds.Count == 0 ? AssetType.None :
            AppSession.CurrentProject.AssetList
                .Find(assetModel => assetModel.Id == EditedSplitscreen.AssetIds[0])?.Type
                ?? AssetType.None;

        /// <summary>
        /// Same first-asset lookup, returning that asset's view model, or null when there are no
        /// ids or no match.
        /// </summary>
        public AssetViewModel FindFirstAssetViewModel() =>
            EditedSplitscreen.AssetIds.Count == 0 ? null :
            AppSession.CurrentProject.AssetList
                .Find(assetModel => assetModel.Id == EditedSplitscreen.AssetIds[0])?.GetViewModel();

        internal void DisableCameraMovement()
        {
            if (CameraMovementComponent && Contains3dAsset())
                CameraMovementComponent.SetCanHandleInput(false);
        }
        /// <summary>
        /// The rotation point is reassigned before input is turned back on, so orbiting centres on
        /// this panel's marker.
        /// </summary>
        internal void EnableCameraMovement()
        {
            if (CameraMovementComponent && Contains3dAsset())
            {
                CameraMovementComponent.rotationPointGO = RotationPoint;
                CameraMovementComponent.SetCanHandleInput(true);
            }
        }
        
        public TransformData GetCameraTransform()
        {
            return new TransformData(CameraGameObject.transform);
        }
        
        /// <summary>
        /// The marker is hidden by scaling it to zero rather than deactivating it;
        /// UpdateRotationPoint sets the scale back to one.
        /// </summary>
        public void HideRotationPoint()
        {
            Logger.LogWarning("hiding rotation point");
            if (!RotationPoint) return;

            RotationPoint.transform.localScale = new Vector3(0, 0, 0);
        }

        private void SetCameraTransform(TransformData transformData)
        {
            if (CameraGameObject) transformData.WriteToUnityTransform(CameraGameObject.transform);
        }

        internal void UpdateRotationPoint(Vector3 position, int parentObjectLayer)
        {
            if (!RotationPoint) return;
            
            RotationPoint.transform.localScale = new Vector3(1, 1, 1);
            RotationPoint.transform.position = position;
            // The marker and its cube child take the asset's layer, so a camera that culls to that
            // layer draws the marker.
            RotationPoint.RecurseAssignLayer(parentObjectLayer);
        }

        /// <summary>
        /// Requires both camera and light, which exist only after Load on a 3D panel; otherwise the
        /// call does nothing.
        /// </summary>
        internal void SetCullingLayermask(int layerMask)
        {
            if (!ViewCameraComponent || !LightComponent) return;

            ViewCameraComponent.cullingMask = layerMask;
            LightComponent.cullingMask = layerMask;
        }

        internal void AddCullingLayer(int layer)
        {
            if (!ViewCameraComponent || !LightComponent) return;

            // Sets the bit for the layer in both masks; for layer 8 that ORs in 1 << 8 = 256.
            // RemoveCullingLayer clears the same bit with AND NOT.
            ViewCameraComponent.cullingMask |= 1 << layer;
            LightComponent.cullingMask |= 1 << layer;
        }

        internal void RemoveCullingLayer(int layer)
        {
            if (!ViewCameraComponent || !LightComponent) return;

            ViewCameraComponent.cullingMask &= ~(1 << layer);
            LightComponent.cullingMask &= ~(1 << layer);
        }

        /// <summary>
        /// Does nothing unless the panel is loaded. For a 3D panel it releases the thumbnail
        /// texture and destroys the root object, which takes the child cameras, light and rotation
        /// marker with it.
        /// </summary>
        public void Unload()
        {
            if (!IsLoaded) return;

            if (Contains3dAsset())
            {
                if (thumbnailRenderTexture != null)
                {
                    thumbnailRenderTexture.Release();
                    thumbnailRenderTexture = null;
                }
                
                GameObject.Destroy(GameObject);
                
                // In ortho preview the displayed texture belongs to the volumetric asset, so only
                // the camera's own texture, kept in originalRenderTexture, is released here.
                if (IsShowingOrthoPreview)
                {
                    if (originalRenderTexture != null)
                    {
                        originalRenderTexture.Release();
                    }
                    originalRenderTexture = null;
                    IsShowingOrthoPreview = false;
                    currentOrthoPlane = null;
                }
                else
                {
                    TargetRenderTexture.Release();
                }
                TargetRenderTexture = null;
            }

            // Raised for every panel type, 3D or not, before the selection and load state are
            // reset.
            EvtUnloadAssetViewModel(Id);

            IsSelected = false;
            AssetLoadStatus = LoadStatus.NotLoaded;
        }
        /// <summary>
        /// Returns early while loading or once loaded, so repeated calls build nothing twice. The
        /// status passes through Loading and always ends as LoadedFromCache.
        /// </summary>
        public void Load()
        {
            if (IsLoaded || IsLoading)
                return;

            AssetLoadStatus = LoadStatus.Loading;

            if (Contains3dAsset())
            {
                // Written to the field rather than the property, so no change notification fires
                // here; the final status change reports the load.
                targetRenderTexture = new RenderTexture(TargetWidth, TargetHeight, TARGET_RENDER_TEXTURE_DEPTH);
                targetRenderTexture.useDynamicScale = Camera.main.allowDynamicResolution;
                targetRenderTexture.dimension = TextureDimension.Tex2D;
                targetRenderTexture.Create();

                string splitscreenId = EditedSplitscreen.Id;

                gameObject = new GameObject($"Splitscreen#{splitscreenId}");
                
                CameraGameObject = new GameObject($"Splitscreen#{splitscreenId}_Camera");
                CameraGameObject.transform.SetParent(GameObject.transform);
                EditedSplitscreen.CameraEye.WriteToUnityTransform(CameraGameObject.transform);
                ViewCameraComponent = CameraGameObject.AddComponent<Camera>();

                ViewCameraComponent.nearClipPlane = 0.001f;
                ViewCameraComponent.clearFlags = Camera.main.clearFlags;
                ViewCameraComponent.backgroundColor = Camera.main.backgroundColor;

                // The camera draws into the panel's own texture and never to the screen; its full
                // viewport rect fills that texture.
                ViewCameraComponent.targetTexture = TargetRenderTexture;
                ViewCameraComponent.allowDynamicResolution = Camera.main.allowDynamicResolution;
                
                ViewCameraComponent.rect = new Rect(0, 0, 1, 1);
                
                ViewCameraComponent.cullingMask = 1 << LayerMask.NameToLayer("Nothing");
                ViewCameraComponent.cullingMask = Camera.main.cullingMask;
                
                // The three slicing-plane layers are cleared from the copied main mask, so planes
                // stay hidden until ShowSlicingPlaneLayer adds one back.
                ViewCameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("SlicingPlaneXY"));
                ViewCameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("SlicingPlaneXZ"));
                ViewCameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("SlicingPlaneYZ"));

                UpdateCameraAspect();

                // The rotation marker is a red cube 0.01 units wide under an empty parent.
                // UpdateRotationPoint moves and rescales that parent.
                RotationPoint = new GameObject($"{splitscreenId}_RotationPoint");
                var redCubePoint = GameObject.CreatePrimitive(PrimitiveType.Cube);
                redCubePoint.GetComponent<Renderer>().material.color = Color.red;
                redCubePoint.transform.parent = RotationPoint.transform;
                redCubePoint.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                RotationPoint.transform.parent = GameObject.transform;

                // This panel's controller copies the main camera's hotkeys, zoom, pan and orbit
                // settings and the user's sensitivity preferences, so it behaves like the main
                // view.
                var mainCameraMovement = Camera.main.GetComponent<CameraMovement>();

                CameraMovementComponent = CameraGameObject.AddComponent<CameraMovement>();
                CameraMovementComponent.InitializedCropPlaneGOArray = true;
                CameraMovementComponent.SetTargetCamera(ViewCameraComponent);
                CameraMovementComponent.SetTargetTransform(CameraGameObject.transform);
                // Camera moves made by the controller are stored in the edited model. Passing
                // false skips writing the transform back onto the camera that has just moved.
                CameraMovementComponent.EvtTargetTransformValuesChanged += (TransformData newTransformData) =>
                {
                    OverrideEye(newTransformData, false);
                };

                // Copy common settings
                CameraMovementComponent.SetHotkeys(mainCameraMovement.Hotkeys);
                CameraMovementComponent.SetZoomSettings(mainCameraMovement.ZoomSettings);
                CameraMovementComponent.SetPanSettings(mainCameraMovement.PanSettings);
                CameraMovementComponent.SetOrbitSettings(mainCameraMovement.OrbitSettings);

                // Copy preferences
                CameraMovementComponent.SetOrbitSensitivity(AppPreferences.UI.Camera.OrbitSensitivity.Get());
                CameraMovementComponent.SetPanSensitivity(AppPreferences.UI.Camera.PanSensitivity.Get());
                CameraMovementComponent.SetZoomSensitivity(AppPreferences.UI.Camera.ZoomSensitivity.Get());

                CameraMovementComponent.rotationPointGO = RotationPoint;

                // Add dedicated thumbnail camera for recording
                InitializeThumbnailCamera();

                LightGameObject = new GameObject($"Splitscreen#{splitscreenId}_Light");
                // The light is a child of the camera with identity local rotation, so the
                // directional light points wherever the camera looks.
                LightGameObject.transform.SetParent(CameraGameObject.transform);
                LightComponent = LightGameObject.AddComponent<Light>();
                LightComponent.intensity = DEFAULT_LIGHT_INTENSITY;
                LightComponent.type = DEFAULT_LIGHT_TYPE;
                LightGameObject.transform.localRotation = Quaternion.identity;

                LightComponent.cullingMask = 1 << LayerMask.NameToLayer("Nothing");
            }
            else
            {
                // A non-3D panel has no camera of its own; its first asset, if it is a multimedia
                // asset, is given this view model so it can set the target texture.
                var multimediaAsset = FindFirstAssetViewModel() as MultimediaAssetViewModel;
                multimediaAsset?.SetTargetRenderTextureOfSplitscreen(this);
            }

            AssetLoadStatus = LoadStatus.LoadedFromCache;
        }

        /// <summary>
        /// Needs the root object built by Load. The capture camera follows the view camera as its
        /// child and starts disabled; IsRecording and CaptureThumbnail turn it on.
        /// </summary>
        private void InitializeThumbnailCamera()
        {
            if (!Contains3dAsset() || !GameObject)
                return;

            string splitscreenId = EditedSplitscreen.Id;
            CaptureCameraGameObject = new GameObject($"Splitscreen#{splitscreenId}_ThumbnailCamera");
            CaptureCameraGameObject.transform.SetParent(ViewCameraComponent.transform);
            
            // Match position and rotation of main camera initially
            if (CameraGameObject != null) {
                CaptureCameraGameObject.transform.position = CameraGameObject.transform.position;
                CaptureCameraGameObject.transform.rotation = CameraGameObject.transform.rotation;
            }
            
            CaptureCameraComponent = CaptureCameraGameObject.AddComponent<Camera>();
            
            // Configure capture camera to match main camera settings
            if (ViewCameraComponent != null)
            {
                CaptureCameraComponent.nearClipPlane = ViewCameraComponent.nearClipPlane;
                CaptureCameraComponent.farClipPlane = ViewCameraComponent.farClipPlane;
                CaptureCameraComponent.clearFlags = ViewCameraComponent.clearFlags;
                CaptureCameraComponent.backgroundColor = ViewCameraComponent.backgroundColor;
                CaptureCameraComponent.cullingMask = ViewCameraComponent.cullingMask;
                CaptureCameraComponent.fieldOfView = ViewCameraComponent.fieldOfView;
            }
            else
            {
                // Fallback defaults if main camera isn't available
                CaptureCameraComponent.nearClipPlane = 0.001f;
                CaptureCameraComponent.clearFlags = CameraClearFlags.SolidColor;
                CaptureCameraComponent.backgroundColor = Color.black;
                CaptureCameraComponent.cullingMask = 1 << LayerMask.NameToLayer("Nothing");
            }
            
            // Subject to change. Aspect ratio for the capture camera (we use 16:9 for thumbnails)
            CaptureCameraComponent.aspect = 16f/9f;
            
            // Important - disable the camera initially
            CaptureCameraComponent.enabled = false;
        }

        /// <summary>
        /// With the starting 512x512 size the aspect is 1.0; after a resize to 800x450 it becomes
        /// about 1.78.
        /// </summary>
        private void UpdateCameraAspect() 
        {
            // Update the aspect ratio of the camera to match the target size input
            if (ViewCameraComponent != null && TargetHeight > 0)
            {
                ViewCameraComponent.aspect = (float)TargetWidth / TargetHeight;
            }
            else if (ViewCameraComponent != null)
            {
                // Fallback to screen aspect if target size is invalid
                ViewCameraComponent.aspect = (float)Screen.width / Screen.height;
                Logger.LogWarning("TargetRenderTexture height is zero or camera is null, falling back to screen aspect ratio.");
            }
        }

        // Update render target size dynamically when splitscreen is active
        public void UpdateRenderTargetSize(Vector2 newSize)
        {
            // Only 3D panels own a view texture. The size is truncated and clamped: (10.7, 300)
            // gives 16x300.
            if(!Contains3dAsset()) return;

            int newWidth = Mathf.Max(16, (int)newSize.x);
            int newHeight = Mathf.Max(16, (int)newSize.y);

            // Skip if size hasn't changed
            if (newWidth == TargetWidth && newHeight == TargetHeight) return;

            TargetWidth = newWidth;
            TargetHeight = newHeight;

            // If we're in orthographic preview mode, update the original render texture instead
            if (IsShowingOrthoPreview && originalRenderTexture != null)
            {
                // Keep the current ortho texture active
                RenderTexture tempTexture = targetRenderTexture;
                
                // Release the old original texture
                if (originalRenderTexture != null)
                {
                    originalRenderTexture.Release();
                }
                
                // Create a new original render texture with the new size
                originalRenderTexture = new RenderTexture(TargetWidth, TargetHeight, TARGET_RENDER_TEXTURE_DEPTH);
                originalRenderTexture.useDynamicScale = Camera.main.allowDynamicResolution;
                originalRenderTexture.dimension = TextureDimension.Tex2D;
                originalRenderTexture.Create();

                if (ViewCameraComponent != null) ViewCameraComponent.targetTexture = originalRenderTexture;
                
                // Restore the ortho texture as active
                targetRenderTexture = tempTexture;
                
                Logger.LogDebug($"Updated originalRenderTexture size to {newWidth}x{newHeight} while in ortho mode");
            }
            else
            {
                // Normal case - update the main render texture
                if (targetRenderTexture != null) {
                    if(ViewCameraComponent != null) ViewCameraComponent.targetTexture = null; 
                    targetRenderTexture.Release();
                    targetRenderTexture = null;
                }

                targetRenderTexture = new RenderTexture(TargetWidth, TargetHeight, TARGET_RENDER_TEXTURE_DEPTH);
                targetRenderTexture.useDynamicScale = Camera.main.allowDynamicResolution;
                targetRenderTexture.dimension = TextureDimension.Tex2D;
                targetRenderTexture.Create();

                if (ViewCameraComponent != null) {
                    ViewCameraComponent.targetTexture = targetRenderTexture;
                    UpdateCameraAspect(); // Update aspect only when not in ortho mode
                }
            }
             // Notifies listeners in both branches, because the texture they may be showing has
             // been replaced.
             RegisterChange(); // Notify UI of potential changes
             Logger.LogDebug($"Resized RT to {newWidth}x{newHeight}, Aspect: {ViewCameraComponent?.aspect}");
        }
        /////////////////////////////////////////////////////////////////////// Override functions
        public void ResetEditedValues()
        {
            if (!IsEdited) return;

            OriginalSplitscreen.ShallowCopy(EditedSplitscreen);
            SetCameraTransform(EditedSplitscreen.CameraEye);
            IsEdited = false;
        }
        /// <summary>
        /// Also works only while IsEdited is set, and clears the flag once the two models have been
        /// passed through ShallowCopy.
        /// </summary>
        public void ApplyEditedValues()
        {
            if (!IsEdited) return;

            EditedSplitscreen.ShallowCopy(OriginalSplitscreen);
            IsEdited = false;
        }
        internal void OverrideDimension(Vector2 newDimension)
        {
            if (EditedSplitscreen.Dimension == newDimension)
                return;

            EditedSplitscreen.Dimension = newDimension;
            IsEdited = true;
        }
        /// <summary>
        /// An equal transform leaves IsEdited untouched. When doesSetCameraTransform is true,
        /// CameraGameObject must exist, so this must run after Load on a 3D panel.
        /// </summary>
        internal void OverrideEye(TransformData transformData, bool doesSetCameraTransform = true)
        {
            if (EditedSplitscreen.CameraEye == transformData) return;

            EditedSplitscreen.CameraEye = transformData;

            if (doesSetCameraTransform) transformData.WriteToUnityTransform(CameraGameObject.transform);

            IsEdited = true;
        }
        /// <summary>
        /// Adding an id already present returns false and leaves the model and the edit flag alone;
        /// removing an absent id does the same.
        /// </summary>
        internal bool TryAddAsset(string assetId)
        {
            if (EditedSplitscreen.AssetIds.Contains(assetId)) return false;

            EditedSplitscreen.AssetIds.Add(assetId);
            IsEdited = true;
            return true;
        }
        internal bool TryRemoveAsset(string assetId)
        {
            if (!EditedSplitscreen.AssetIds.Contains(assetId)) return false;

            EditedSplitscreen.AssetIds.Remove(assetId);
            IsEdited = true;
            return true;
        }

        /// <summary>
        /// Both light calls need the light that Load creates for 3D panels.
        /// </summary>
        internal void SetLightIntensity(float value)
        {
            LightComponent.intensity = value;
        }

        internal void OverrideLightAngle(float value)
        {
            // Yaws the light around the camera's up axis; 90 points it toward the camera's right,
            // since the light's rest rotation matches the camera.
            LightGameObject.transform.localRotation = Quaternion.Euler(0, value, 0);
        }

        // Method to enable the cursor
        private void EnableCursor() 
        {
            if (!Contains3dAsset()) {
                Logger.LogWarning("Cannot enable cursor when no 3D asset is present.");
                return; // Exit if there's no 3D asset
            }
            // The cursor takes the pooled layer of the first asset. If the pool gives no layer,
            // the cursor stays as it is.
            if (!AppSession.TryGetLayerFromPool(EditedSplitscreen.AssetIds[0], out int layer))
                return;

            var cursor = GameObject.FindGameObjectWithTag(RECORDING_CURSOR_TAG);
            cursor.layer = layer;

            Canvas cursorCanvas = cursor.GetComponent<Canvas>();

            cursorCanvas.enabled = true;
            cursorCanvas.worldCamera = CaptureCameraComponent;
            // The canvas is placed 0.1 units past the capture camera's near plane, so the cursor
            // draws just in front of the scene.
            cursorCanvas.planeDistance = CaptureCameraComponent.nearClipPlane + 0.1f;

            Image cursorImage = cursor.GetComponentInChildren<Image>();
            cursorImage.sprite = Resources.Load<Sprite>(UiManager.MouseCursorTexturePath);

            cursorImageTransform = cursorImage.rectTransform;
            // The cursor image is square: with a texture scale of 0.5 it becomes 50 by 50.
            cursorImageTransform.sizeDelta = new Vector2(
                CANVAS_DEFAULT_WIDTH * UiManager.MouseCursorTextureScale, 
                CANVAS_DEFAULT_WIDTH * UiManager.MouseCursorTextureScale
            );
        }
        // Method to disable the cursor
        private void DisableCursor() 
        {
            if (!Contains3dAsset()) {
                Logger.LogWarning("Cannot disable cursor when no 3D asset is present.");
            }
            var cursor = GameObject.FindGameObjectWithTag(RECORDING_CURSOR_TAG);
            Canvas cursorCanvas = cursor.GetComponent<Canvas>();
            cursorCanvas.enabled = false;
        }

        internal void SetCursorAnchoredPosition(Vector2 position)
        {
            if (!Contains3dAsset() || !cursorImageTransform) return;

            // The y is negated, so a position 30 down from the origin gives an anchored y of -30.
            cursorImageTransform.anchoredPosition = new Vector2(position.x, -position.y);
        }
        
        // Method to capture a high-quality thumbnail
        public RenderTexture CaptureThumbnail(int width = DEFAULT_THUMBNAIL_WIDTH, int height = DEFAULT_THUMBNAIL_HEIGHT, int downscaleFactor = THUMBNAIL_DOWNSCALE_FACTOR)
        {
            if (!Contains3dAsset() || !IsLoaded || CaptureCameraComponent == null)
            {
                Logger.LogWarning("Cannot capture thumbnail: either the splitscreen doesn't contain a 3D asset, is not loaded, or the thumbnail camera is not initialized.");
                return targetRenderTexture; // Fallback to the regular render texture
            }
            
            // Calculate effective dimensions after downscaling
            int downscaledWidth = width / downscaleFactor;
            int downscaledHeight = height / downscaleFactor;
            
            // Ensure the aspect ratio is maintained (16:9)
            if (!Mathf.Approximately((float)downscaledWidth / downscaledHeight, 16f/9f))
            {
                downscaledHeight = Mathf.RoundToInt(downscaledWidth * 9f/16f);
                Logger.LogDebug($"Adjusted thumbnail dimensions to maintain 16:9 aspect ratio: {downscaledWidth}x{downscaledHeight}");
            }
            
            // Create or recreate the thumbnail render texture if needed
            if (thumbnailRenderTexture == null || 
                thumbnailRenderTexture.width != downscaledWidth || 
                thumbnailRenderTexture.height != downscaledHeight)
            {
                if (thumbnailRenderTexture != null) {
                    thumbnailRenderTexture.Release();
                    thumbnailRenderTexture = null;
                }
                
                // Create a render texture with the downscaled dimensions
                thumbnailRenderTexture = new RenderTexture(downscaledWidth, downscaledHeight, TARGET_RENDER_TEXTURE_DEPTH);
                thumbnailRenderTexture.dimension = TextureDimension.Tex2D;
                thumbnailRenderTexture.Create();
            }
            
            // Render draws one frame into the texture straight away. The camera is then detached
            // and put back to enabled only if recording is active.
            SyncCaptureCameraWithViewCamera();
            
            // Apply thumbnail specific settings
            CaptureCameraComponent.targetTexture = thumbnailRenderTexture;
            CaptureCameraComponent.enabled = true;
            
            // Capture the thumbnail
            CaptureCameraComponent.Render();
            
            CaptureCameraComponent.targetTexture = null;
            CaptureCameraComponent.enabled = IsRecording;
            
            return thumbnailRenderTexture;
        }

        private void SyncCaptureCameraWithViewCamera()
        {
            if (ViewCameraComponent)
            {
                CaptureCameraComponent.cullingMask = ViewCameraComponent.cullingMask;
            }
        }

        /// <summary>
        /// planeIdentifier is matched without regard to case, so "XY" and "xy" select the same
        /// texture; it must not be null.
        /// </summary>
        public void DisplaySlicingPlaneFullScreen(VolumetricAssetViewModel volumetricAsset, string planeIdentifier)
        {
            if (volumetricAsset == null)
            {
                Logger.LogWarning("[SplitscreenViewModel] VolumetricAssetViewModel is null. Cannot display slicing plane full screen.");
                return;
            }

            string lowerCasePlaneIdentifier = planeIdentifier.ToLower();
            RenderTexture texture = null;

            switch (lowerCasePlaneIdentifier)
            {
                case "xy":
                    texture = volumetricAsset.xyRenderTexture;
                    break;
                case "xz":
                    texture = volumetricAsset.xzRenderTexture;
                    break;
                case "yz":
                    texture = volumetricAsset.yzRenderTexture;
                    break;
                case "custom":
                    texture = volumetricAsset.customOrthoRenderTexture;
                    break;
                default:
                    Logger.LogWarning("[SplitscreenViewModel] Unknown plane identifier for full screen display: " + planeIdentifier);
                    return;
            }

            if (texture != null)
            {
                // Store the original render texture before switching to ortho view
                if (!IsShowingOrthoPreview)
                {
                    originalRenderTexture = TargetRenderTexture;
                }

                TargetRenderTexture = texture;
                
                // Set orthographic preview state
                currentOrthoPlane = lowerCasePlaneIdentifier;
                IsShowingOrthoPreview = true;
                
                Logger.LogDebug("[SplitscreenViewModel] Set TargetRenderTexture to " + lowerCasePlaneIdentifier + "RenderTexture for full screen view.");

                if (ViewCameraComponent != null)
                {
                    ViewCameraComponent.orthographic = true;
                }
            }
            else
            {
                Logger.LogWarning("[SplitscreenViewModel] " + lowerCasePlaneIdentifier + "RenderTexture is null on VolumetricAssetViewModel.");
            }

            // Raised even when the slice texture was null and nothing changed.
            EvtViewModelChanged(this);
        }

        /// <summary>
        /// For the XY layer with a volumetric asset, the view swaps to the xy slice texture and
        /// returns without touching the culling mask or raising the event. Any other layer is added
        /// to the camera mask instead. The camera turns orthographic in every case past the null
        /// check.
        /// </summary>
        internal void ShowSlicingPlaneLayer(int layerToShow)
        {
            Logger.LogDebug($"[SplitscreenViewModel] ShowSlicingPlaneLayer called for layer: {layerToShow}");

            if (ViewCameraComponent == null)
            {
                Logger.LogWarning("[SplitscreenViewModel] CameraComponent is null. Cannot set culling mask.");
                return;
            }

            Logger.LogDebug($"[SplitscreenViewModel] Current culling mask: {ViewCameraComponent.cullingMask}");
            ViewCameraComponent.orthographic = true;
            
            VolumetricAssetViewModel volumetricAsset = GetAssociatedVolumetricAssetViewModel(); 
            if (volumetricAsset != null)
            {
                if (layerToShow == LayerMask.NameToLayer("SlicingPlaneXY"))
                {
                    if (volumetricAsset.xyRenderTexture != null)
                    {
                        if (!IsShowingOrthoPreview)
                        {
                            originalRenderTexture = TargetRenderTexture;
                        }
                        TargetRenderTexture = volumetricAsset.xyRenderTexture;
                        currentOrthoPlane = "xy";
                        IsShowingOrthoPreview = true;
                        Logger.LogDebug("[SplitscreenViewModel] Set TargetRenderTexture to xyRenderTexture for full XY view.");
                    }
                    else
                    {
                        Logger.LogWarning("[SplitscreenViewModel] xyRenderTexture is null.");
                    }
                    return;
                }
            }
            else
            {
                 Logger.LogWarning("[SplitscreenViewModel] VolumetricAssetViewModel not found. Cannot orient camera for slicing plane.");
            }

            ViewCameraComponent.cullingMask |= (1 << layerToShow);
            Logger.LogDebug($"[SplitscreenViewModel] Updated culling mask: {ViewCameraComponent.cullingMask}");

            EvtViewModelChanged(this);
        }

        /// <summary>
        /// Walks the edited asset ids in order and returns the first one whose view model is
        /// volumetric; ids missing from the project are skipped.
        /// </summary>
        public VolumetricAssetViewModel GetAssociatedVolumetricAssetViewModel()
        {
            if (AppSession.CurrentProject == null || AppSession.CurrentProject.AssetList == null)
            {
                Logger.LogWarning("[SplitscreenViewModel] AppSession.CurrentProject or AssetList is null.");
                return null;
            }

            foreach (string assetId in EditedSplitscreen.AssetIds)
            {
                AssetModel assetModel = AppSession.CurrentProject.AssetList.Find(am => am.Id == assetId);
                if (assetModel != null)
                {
                    VolumetricAssetViewModel volumetricAssetViewModel = assetModel.GetViewModel() as VolumetricAssetViewModel;
                    if (volumetricAssetViewModel != null)
                    {
                        return volumetricAssetViewModel; // Return the first one found
                    }
                }
            }

            Logger.LogWarning("[SplitscreenViewModel] Could not find an associated VolumetricAssetViewModel.");
            return null;
        }

        /// <summary>
        /// Unlike RemoveCullingLayer, only the camera is required here; the light's mask is cleared
        /// only when a light exists.
        /// </summary>
        internal void HideSlicingPlaneLayer(int layer)
        {
            if (ViewCameraComponent == null)
            {
                return;
            }
            ViewCameraComponent.cullingMask &= ~(1 << layer);
            if (LightComponent != null)
            {
                LightComponent.cullingMask &= ~(1 << layer);
            }
        }

        public void ExitOrthoPreview()
        {
            if (!IsShowingOrthoPreview) return;

            Logger.LogDebug($"[SplitscreenViewModel] Exiting {currentOrthoPlane} orthographic preview mode");

            // Restore the original render texture
            if (originalRenderTexture != null && originalRenderTexture.IsCreated())
            {
                TargetRenderTexture = originalRenderTexture;
                Logger.LogDebug("[SplitscreenViewModel] Restored original render texture");
            }
            else
            {
                Logger.LogWarning("[SplitscreenViewModel] Original render texture was invalid, creating new one");
                
                // Create a new render texture as fallback
                if (Contains3dAsset())
                {
                    var newTexture = new RenderTexture(TargetWidth, TargetHeight, TARGET_RENDER_TEXTURE_DEPTH);
                    newTexture.useDynamicScale = Camera.main.allowDynamicResolution;
                    newTexture.dimension = TextureDimension.Tex2D;
                    newTexture.Create();
                    
                    TargetRenderTexture = newTexture;
                    
                    if (ViewCameraComponent != null)
                    {
                        ViewCameraComponent.targetTexture = newTexture;
                        UpdateCameraAspect();
                    }
                }
            }

            // Cleared on both paths, so the next ortho preview saves whatever texture is displayed
            // at that point.
            originalRenderTexture = null;

            // Reset orthographic mode
            if (ViewCameraComponent != null)
            {
                ViewCameraComponent.orthographic = false;
            }

            IsShowingOrthoPreview = false;
            currentOrthoPlane = null;

            EvtViewModelChanged(this);
            Logger.LogDebug("[SplitscreenViewModel] Exited orthographic preview mode");
        }
    }
}
