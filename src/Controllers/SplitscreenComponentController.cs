using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor;
using Dravinor.Base;
using Dravinor.Controllers;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class SplitscreenComponentController : Controller<SplitscreenComponentView>
    {
        public event Action EvtOnSplitscreenLoaded = () => { };
        public event Action<string> EvtOnLabelDoubleClicked = (string _) => { };
        public event Action EvtSplitscreenViewModelChanged = () => { };

        public SplitscreenViewModel SplitscreenViewModel { get; private set; }

        private const string SURFACE_ASSET_UI_DOCUMENT_NAME = "SurfaceAssetUIDocument-container";
        private const string MULTIMEDIA_ASSET_UI_DOCUMENT_NAME = "VideoPlayerUIDocument-container";
        private const int THUMBNAIL_DOWNSCALE_FACTOR = 2;
        private const float THIN_LINE_WIDTH = 0.003f;

        private bool isFirstTimeUpdated;

        private int loadedAssetCount;
        private int totalAssetCount;

        private SplitscreenPanelController splitscreenPanelController;
        private int layerMask = 0;

        private UIDocument surfaceAssetUIDocument;
        private UIDocument multimediaAssetUIDocument;

        private IEnumerator captureAssetCouroutine;

        private GameObject currentlyHoveredLabelGameObject;

        // Green dots for custom cross-section planes
        private List<GameObject> _greenDots = new List<GameObject>();
        private Dictionary<GameObject, Vector3> _greenDotDragStartPositions = new Dictionary<GameObject, Vector3>();
        private Dictionary<GameObject, Vector2> _greenDotDragStartMousePositions = new Dictionary<GameObject, Vector2>();
        private Vector2? _currentMousePosition = null;

        private GameObject _customCrossSectionPlane = null;
        private float _customPlaneCurrentOffset = 0f;

        private int _ellipseIndexCounter = 0;

        // Labels created from line and ring drawings, keyed by their line renderer
        private readonly Dictionary<LineRenderer, LabelModel> _regionRingLabelMap = new Dictionary<LineRenderer, LabelModel>();

        #region UIElements Bindings

        public GameObject CurrentlyHoveredLabelGameObject
        {
            get => currentlyHoveredLabelGameObject;

            private set
            {
                // The previous label's material is restored before the new label is highlighted,
                // so at most one label shows the hover style.
                if (currentlyHoveredLabelGameObject != value)
                {
                    if (currentlyHoveredLabelGameObject)
                    {
                        LabelViewModel.ResetMaterialForLabel(currentlyHoveredLabelGameObject);
                    }

                    currentlyHoveredLabelGameObject = value;

                    if (currentlyHoveredLabelGameObject)
                    {
                        LabelViewModel.SetHoverMaterialForLabel(currentlyHoveredLabelGameObject);
                    }
                }

            }
        }

        #endregion

        /// <summary>
        /// Provides read-only access to the placed green dot GameObjects.
        /// </summary>
        public IReadOnlyList<GameObject> GetGreenDots() => _greenDots.AsReadOnly();

        protected override void Init()
        {
            SplitscreenViewModel = GetSubscribed<SplitscreenViewModel>();

            TryGetUIDocumentByName(SURFACE_ASSET_UI_DOCUMENT_NAME, out surfaceAssetUIDocument);
            TryGetUIDocumentByName(MULTIMEDIA_ASSET_UI_DOCUMENT_NAME, out multimediaAssetUIDocument);

            SplitscreenViewModel.Load();

            if (SplitscreenViewModel.Contains3dAsset())
            {
                SplitscreenViewModel.GameObject.transform.parent = transform;
            }

            totalAssetCount = SplitscreenViewModel.EditedSplitscreen.AssetIds.Count;

            splitscreenPanelController = ParentController as SplitscreenPanelController;

            CreateSubcontrollers();
        }

        /// <summary>
        /// Adds asset controllers depending on whether they are 3d, 2d, or volumetric and do not have one.
        /// </summary>
        private void CreateSubcontrollers()
        {
            foreach (var assetId in SplitscreenViewModel.EditedSplitscreen.AssetIds)
            {
                AssetModel assetModel = AppSession.CurrentProject.AssetList.Find(assetModel => assetModel.Id == assetId);

                if (assetModel == null)
                {
                    Logger.LogWarning($"Could not find asset of id {assetId} to load");
                    continue;
                }

                var assetViewModel = assetModel.GetViewModel();

                switch (assetViewModel.Type)
                {
                    case AssetType.None:
                        continue;
                    case AssetType.Surface:
                        Create<SurfaceAssetController>(this, surfaceAssetUIDocument, assetViewModel as SurfaceAssetViewModel);
                        break;
                    case AssetType.Multimedia:
                        Create<MultimediaAssetController>(this, multimediaAssetUIDocument, assetViewModel as MultimediaAssetViewModel);
                        break;
                    case AssetType.Volumetric:
                        Create<VolumetricAssetController>(this, surfaceAssetUIDocument, assetViewModel as VolumetricAssetViewModel);
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void RegisterSubControllerEvents(Controller controller)
        {
            if (controller is IAssetController assetController)
            {
                assetController.EvtOnAssetLoaded += OnAssetLoaded;
                assetController.EvtOnAssetLoadingProgress += (float progress) => View.SetProgress(progress);
            }
        }

        private void OnAssetLoaded(AssetViewModel assetViewModel)
        {
            // Only loaded surface assets pass false here.
            View.HideProgress(assetViewModel.Type != AssetType.Surface);

            loadedAssetCount += 1;

            if (assetViewModel.GameObject != null)
            {
                // Each loaded asset's layer is ORed into the mask that is used for culling and for
                // every raycast in this viewport.
                layerMask |= 1 << assetViewModel.GameObject.layer;

                if (assetViewModel is MultimediaAssetViewModel multimediaAssetViewModel)
                {
                    multimediaAssetViewModel.SetTargetRenderTextureOfSplitscreen(SplitscreenViewModel);
                }

                // The loaded event fires only when the count equals the total taken at Init.
                // Skipped or missing assets, or a GameObject-less load, can keep that from
                // happening.
                if (loadedAssetCount == totalAssetCount)
                {
                    EvtOnSplitscreenLoaded.Invoke();
                }

                SplitscreenViewModel.SetCullingLayermask(layerMask);

                var assetSetting = assetViewModel.ActiveAssetSettingViewModel.EditedAssetSetting;
                if (assetSetting != null)
                {
                    assetViewModel.SetPropertiesWithAssetSetting(assetSetting);
                }

                if (assetViewModel is VolumetricAssetViewModel volumetricAssetViewModel)
                {
                    volumetricAssetViewModel.ParentSplitscreenViewModel = SplitscreenViewModel;
                }
            }
        }

        protected override void RegisterModels()
        {

        }

        protected override SplitscreenComponentView InstantiateView()
        {
            return new SplitscreenComponentView(primaryUIDocument.visualTreeAsset.Instantiate(), SplitscreenViewModel.Id)
            {
                SplitscreenSetting = SplitscreenViewModel
            };
        }

        protected override void RegisterViewEvents()
        {
            View.EvtMouseDown += (SplitscreenViewModel _) =>
            {
                ProjectViewModel projectViewModel = AppSession.CurrentProject.GetViewModel();
                projectViewModel.ActiveSplitscreenViewModel = SplitscreenViewModel;
                projectViewModel.ActiveAssetViewModel = SplitscreenViewModel.FindFirstAssetViewModel();
            };

            View.EvtRightMouseButtonClicked += RightClickHandler;
            View.EvtMouseMove += MouseMoveHandler;
            View.EvtLeftMouseButtonDoubleClicked += DoubleClickingHandler;
            View.EvtLeftMouseButtonClicked += LeftClickHandler;
            View.EvtRightMouseButtonDrag += RightDragHandler;
            View.EvtToggledAdditionalAssetDisplay += OnToggledAdditionalAssetDisplay;
            View.EvtDragButtonUp += CenterRotationPoint;
            View.EvtCloseOrthoPreview += OnCloseOrthoPreview;
            View.EvtClearAllDrawingsClicked += OnClearDrawingsClicked;
            View.EvtAddLinesClicked += OnAddLinesClicked;
            View.EvtGreenDotDrag += HandleGreenDotDrag;
            View.EvtGreenDotScroll += HandleGreenDotScroll;
        }

        private void OnToggledAdditionalAssetDisplay(string assetId, bool isToggled)
        {
            if (isToggled)
            {
                // The subcontrollers are rebuilt from scratch so the asset list and the
                // controllers stay in step.
                if (SplitscreenViewModel.TryAddAsset(assetId))
                {
                    DestroySubcontrollers();
                    CreateSubcontrollers();
                }
            }
            else
            {
                if (SplitscreenViewModel.TryRemoveAsset(assetId))
                {
                    AssetModel matchedAsset = AppSession.CurrentProject.AssetList.Find(asset => asset.Id == assetId);

                    DestroySubcontrollers();
                    CreateSubcontrollers();

                    // The removed asset's layer is cleared from the mask. Other assets sharing
                    // that layer are masked out too.
                    layerMask &= ~(1 << matchedAsset.GetViewModel().GameObject.layer);

                    SplitscreenViewModel.SetCullingLayermask(layerMask);
                }
            }
        }

        private void MouseMoveHandler(Vector2 mousePosition, VisualElement contentContainer)
        {
            if (SplitscreenViewModel.IsRecording)
            {
                SetCameraCursorPosition(mousePosition, contentContainer);
            }

            CheckAndApplyLabelHoveringStyling(mousePosition, contentContainer);
        }

        private void SetCameraCursorPosition(Vector2 mousePosition, VisualElement contentContainer)
        {
            Vector2 localMousePosition = contentContainer.contentContainer.WorldToLocal(mousePosition);

            // Maps panel coordinates to view-camera pixels, re-centres them, then rescales by the
            // capture-to-view height ratio. Using the height for both axes keeps the aspect ratio,
            // with the capture frame centred.
            float scaleX = (float)SplitscreenViewModel.ViewCameraComponent.pixelWidth / contentContainer.contentRect.width;
            float scaleY = (float)SplitscreenViewModel.ViewCameraComponent.pixelHeight / contentContainer.contentRect.height;

            Vector2 resizedLocalMousePosition = new Vector2(localMousePosition.x * scaleX, localMousePosition.y * scaleY);

            Vector2 calibratedLocalMousePosition = new Vector2(resizedLocalMousePosition.x - SplitscreenViewModel.ViewCameraComponent.pixelWidth / 2f, resizedLocalMousePosition.y - SplitscreenViewModel.ViewCameraComponent.pixelHeight / 2f);

            float cameraSizeFactor = (float)SplitscreenViewModel.CaptureCameraComponent.pixelHeight / (float)SplitscreenViewModel.ViewCameraComponent.pixelHeight;

            Vector2 captureCalibratedMousePosition = new Vector2(
                calibratedLocalMousePosition.x * cameraSizeFactor + SplitscreenViewModel.CaptureCameraComponent.pixelWidth / 2f,
                calibratedLocalMousePosition.y * cameraSizeFactor + SplitscreenViewModel.CaptureCameraComponent.pixelHeight / 2f
            );

            // The cursor texture is loaded on every mouse move while recording.
            int sizeFromOriginalTexture = Resources.Load<Texture2D>(UiManager.MouseCursorTexturePath).width;

            // Integer division: a cursor texture wider than 100 pixels gives a multiplier of 0,
            // which removes the offset, and a 32-pixel texture gives 3, not 3.125.
            int sizeMultiplierByCanvasSize = 100 / sizeFromOriginalTexture;
            Vector2 cursorOffset = new Vector2(UiManager.MouseCursorOffsetX, UiManager.MouseCursorOffsetY) * sizeMultiplierByCanvasSize * UiManager.MouseCursorTextureScale;

            Vector2 finalPosition = captureCalibratedMousePosition - cursorOffset;

            SplitscreenViewModel.SetCursorAnchoredPosition(finalPosition);
        }

        private void CheckAndApplyLabelHoveringStyling(Vector2 mousePosition, VisualElement contentContainer)
        {
            if (!SplitscreenViewModel.Contains3dAsset()) return;

            if (!TryGetHitResultFromMousePosition(out RaycastHit hit, mousePosition, contentContainer, SplitscreenViewModel.ViewCameraComponent, layerMask))
            {
                CurrentlyHoveredLabelGameObject = null;
                return;
            }

            // The collider names "Quad" and "pinQuad" identify label quads, and their parent is
            // the label root.
            if (hit.collider.name == "Quad" || hit.collider.name == "pinQuad")
            {
                CurrentlyHoveredLabelGameObject = hit.collider.transform.parent.gameObject;
                return;
            }

            CurrentlyHoveredLabelGameObject = null;
        }

        protected override void UpdateOnChange()
        {
            // The first update is the pane's own start, so only the changes after it raise the
            // event.
            if (isFirstTimeUpdated)
            {
                EvtSplitscreenViewModelChanged.Invoke();
            }
            else
            {
                isFirstTimeUpdated = true;
            }
        }

        private void LeftClickHandler(Vector2 mousePosition, VisualElement contentContainer)
        {
            if (!SplitscreenViewModel.IsLoaded || !SplitscreenViewModel.Contains3dAsset()) return;

            Camera cameraComponent = SplitscreenViewModel.ViewCameraComponent;

            ProjectViewModel projectViewModel = AppSession.CurrentProject.GetViewModel();

            if (!TryGetHitResultFromMousePosition(out RaycastHit hit, mousePosition, contentContainer, cameraComponent, layerMask)) return;

            if (!projectViewModel.TrySetActiveAssetViewModelById(hit.collider.gameObject.name))
            {
                // Node label GameObjects have a structure of (_3DLabel_GameObject/Quad) and the thing you're clicking is the inner Quad and lowercased "pinQuad" are in PinLabel prefab.
                if (hit.collider.name == "Quad" || hit.collider.name == "pinQuad")
                {
                    GameObject topObject = hit.collider.transform.parent.gameObject;

                    projectViewModel.TrySetActiveAssetViewModelByLayer(topObject.layer);

                    LabelViewModel.ToggleLabel(topObject, LabelViewModel.PIN_LABEL_EVENT.CLICK);
                }
            }
        }

        private void RightDragHandler(Vector2 dragDelta, VisualElement contentContainer)
        {
            if (!SplitscreenViewModel.IsLoaded || !SplitscreenViewModel.Contains3dAsset()) return;

            if (SplitscreenViewModel.ContainsVolumetricAsset())
            {
                // The y axis is flipped so dragging upward raises the window. Both bounds shift by
                // y × 0.001, and x × 0.001 widens the window symmetrically. Example: dx 100 widens
                // it by 0.1, taking 0.05 off the minimum and adding 0.05 to the maximum.
                dragDelta.y *= -1;
                var activeVolumetricSetting = AppSession.CurrentProject.GetViewModel().ActiveAssetViewModel?.ActiveAssetSettingViewModel?.EditedAssetSetting as VolumetricAssetSettingModel;
                if (activeVolumetricSetting == null) return;
                float previousMinSplitscreenVal = activeVolumetricSetting.MinVal;
                float previousMaxSplitscreenVal = activeVolumetricSetting.MaxVal;

                float dragDeltaY = dragDelta.y * 0.001f;
                float previousWindowWidth = (dragDelta.x * 0.001f);

                float newMinSplitscreenVal = previousMinSplitscreenVal + dragDeltaY - previousWindowWidth / 2;
                float newMaxSplitscreenVal = previousMaxSplitscreenVal + dragDeltaY + previousWindowWidth / 2;

                // Keeps the minimum below the maximum before clamping both to the range [0, 1].
                if (newMinSplitscreenVal >= newMaxSplitscreenVal)
                    newMinSplitscreenVal = newMaxSplitscreenVal - 0.1f;
                if (newMinSplitscreenVal < 0f)
                    newMinSplitscreenVal = 0f;
                if (newMaxSplitscreenVal > 1f)
                    newMaxSplitscreenVal = 1f;

                Vector2 rawInput = new Vector2(newMinSplitscreenVal, newMaxSplitscreenVal);
                splitscreenPanelController.OnEvtVolumetricVisibilityWindowDragged(rawInput);
            }
        }

        private void RightClickHandler(Vector2 mousePosition, VisualElement contentContainer)
        {
            if (SplitscreenViewModel == null || !SplitscreenViewModel.Contains3dAsset()) return;

            Camera cameraComponent = SplitscreenViewModel.ViewCameraComponent;

            ProjectViewModel projectViewModel = AppSession.CurrentProject.GetViewModel();

            if (!TryGetHitResultFromMousePosition(out RaycastHit hit, mousePosition, contentContainer, cameraComponent, layerMask)) return;

            // Find raycast line renderer
            LineRenderer targetLineRenderer = null;

            targetLineRenderer = hit.collider.gameObject.GetComponent<LineRenderer>();
            if (targetLineRenderer == null && hit.collider.transform.parent != null)
            {
                targetLineRenderer = hit.collider.transform.parent.GetComponent<LineRenderer>();
            }
            if (targetLineRenderer == null)
            {
                // Fallback: check if the hit collider has any LineRenderer in its hierarchy
                targetLineRenderer = hit.collider.GetComponentInParent<LineRenderer>();
            }

            if (targetLineRenderer != null)
            {
                bool belongsToDrawnLines = false;
                // Only geometry under a "DrawnLines" ancestor may be deleted by right-click. Other
                // line renderers are ignored, and the click then falls through to no label
                // creation either.
                for (Transform t = targetLineRenderer.transform; t != null && !belongsToDrawnLines; t = t.parent)
                {
                    if (t.name.StartsWith("DrawnLines")) belongsToDrawnLines = true;
                }
                if (!belongsToDrawnLines) return;

                DeleteLineRenderer(targetLineRenderer);
                return;
            }

            // A failed label creation covers every non-mesh hit, including label quads, which
            // select their asset by layer instead.
            if (!TryCreateLabelFromRaycastHit(ref hit, cameraComponent, out LabelModel newLabelModel))
            {
                // Node label GameObjects have a structure of (_3DLabel_GameObject/Quad) and the thing you're clicking is the inner Quad and "pinQuad" are in PinLabel prefab.
                if (hit.collider.name == "Quad" || hit.collider.name == "pinQuad")
                {
                    projectViewModel.TrySetActiveAssetViewModelByLayer(hit.collider.transform.parent.gameObject.layer);
                }
            }
            else
            {
                projectViewModel.TrySetActiveAssetViewModelById(hit.collider.gameObject.name);
                // The inspector event fires on the next frame, after the label added by
                // OnEvtAddLabel has been registered.
                DelayedFireDoubleClickEvent(newLabelModel.Id).StartAsCoroutine();
            }
        }

        private IEnumerator DelayedFireDoubleClickEvent(string evtData)
        {
            // Waits one frame before raising the event.
            yield return null;
            EvtOnLabelDoubleClicked.Invoke(evtData);
        }

        private bool TryCreateLabelFromRaycastHit(ref RaycastHit hit, Camera cameraComponent, out LabelModel newLabelModel)
        {
            // Check if hit is a MeshCollider (needed to access triangleIndex)
            if (!(hit.collider is MeshCollider meshCollider) || meshCollider.sharedMesh == null)
            {
                newLabelModel = null;
                return false;
            }

            
            Mesh mesh = meshCollider.sharedMesh;


            // Get vertices and triangles of the hit mesh
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            // Get the vertex of the hit triangle in the local space
            Vector3 v = vertices[triangles[hit.triangleIndex * 3]];

            // Get the vertex in WORLD space, which is v times the transform matrix of the collider game object
            v = hit.collider.transform.TransformPoint(v);

            // The label tip sits one fifth of the way from the surface vertex towards the camera,
            // so its length scales with the camera distance. Example: at 10 units away the tip is
            // 2 units out.
            Vector3 cameraFacingTip = v + ((cameraComponent.transform.position - v) / 5);

            newLabelModel = new LabelModel("Label", v, cameraFacingTip, true)
            {
                AssetId = hit.collider.gameObject.name
            };

            if (splitscreenPanelController)
            {
                // Set IsActiveLabeling before creating the label so the inspector shows the correct state when the label is added
                var volumetricAssetViewModel = SplitscreenViewModel.GetAssociatedVolumetricAssetViewModel();
                if (volumetricAssetViewModel != null)
                {
                    volumetricAssetViewModel.IsActiveLabeling = true;
                }

                splitscreenPanelController.OnEvtAddLabel(newLabelModel);
            }

            return true;
        }

        private void DoubleClickingHandler(Vector2 mousePosition, VisualElement contentContainer)
        {
            if (SplitscreenViewModel == null || !SplitscreenViewModel.Contains3dAsset()) 
            {
                Debug.Log($"[DoubleClick] Early return - SplitscreenViewModel is null: {SplitscreenViewModel == null}, DoesContain3DAsset: {SplitscreenViewModel?.Contains3dAsset()}");
                return;
            }

            Camera cameraComponent = SplitscreenViewModel.ViewCameraComponent;

            ProjectViewModel projectViewModel = AppSession.CurrentProject.GetViewModel();
            
            // For volumes, check if the surface was hit first before setting the rotation point
            if (TryUpdateRotationPointForVolume(mousePosition, contentContainer, cameraComponent))
            {
                // Volume surface was hit and rotation point was set
                return;
            }
            
            if (!TryGetHitResultFromMousePosition(out RaycastHit hit, mousePosition, contentContainer, cameraComponent, layerMask)) 
            {
                SplitscreenViewModel.HideRotationPoint();
                return;
            };

            // Also handle label/quad logic
            if (!TryUpdateRotationPoint(hit))
            {
                // Check if volume rotation logic also failed, then handle Label logic
                // for Node labels, the GameObject structure is _3DLabel_GameObject/Quad, the thing you're clicking is the inner Quad.
                if (!TryUpdateRotationPointForVolume(mousePosition, contentContainer, cameraComponent) && (hit.collider.name == "Quad" || hit.collider.name == "pinQuad"))
                {
                    GameObject topObject = hit.collider.transform.parent.gameObject;

                    projectViewModel.TrySetActiveAssetViewModelByLayer(topObject.layer);

                    // Open the inspector on the next frame
                    DelayedFireDoubleClickEvent(topObject.name).StartAsCoroutine();
                    
                    // Show label text on double-click (make visible)
                    LabelViewModel.ShowLabelText(topObject);
                }
            }
            else
            {
                // A rotation point (e.g. surface mesh) was hit; select the asset rather than the label
                projectViewModel.TrySetActiveAssetViewModelById(hit.collider.gameObject.name);
            }   

        }

        // Updates the rotation point for surface mesh
        private bool TryUpdateRotationPoint(RaycastHit hit)
        {
            // Check if hit is a MeshCollider (needed to access triangleIndex)
            if (!(hit.collider is MeshCollider meshCollider) || meshCollider.sharedMesh == null)
            {
                return false;
            }

            Mesh mesh = meshCollider.sharedMesh;

            // Get vertices and triangles of the hit mesh
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            // Get the vertex of the hit triangle in the local space
            Vector3 v = vertices[triangles[hit.triangleIndex * 3]];

            // Get the vertex in WORLD space, which is v times the transform matrix of the collider game object
            v = hit.collider.transform.TransformPoint(v);

            SplitscreenViewModel.UpdateRotationPoint(v, hit.collider.transform.gameObject.layer);

            return true;
        }

        private void CenterRotationPoint(Vector2 mousePosition, VisualElement contentContainer)
        {
            if (SplitscreenViewModel == null || !SplitscreenViewModel.Contains3dAsset()) return;
            
            Camera cameraComponent = SplitscreenViewModel.ViewCameraComponent;

            // The ray is cast from the viewport centre. The volume fallback still uses the mouse
            // position rather than the centre.
            if (!TryGetHitResultFromCenter(out RaycastHit hit, contentContainer, cameraComponent, layerMask))
            {
                TryUpdateRotationPointForVolume(mousePosition, contentContainer, cameraComponent);
                return;
            }

            if (!(hit.collider is MeshCollider meshCollider) || meshCollider.sharedMesh == null)
            {
                TryUpdateRotationPointForVolume(mousePosition, contentContainer, cameraComponent);
                return;
            }

            Mesh mesh = meshCollider.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            Vector3 v = vertices[triangles[hit.triangleIndex * 3]];

            v = hit.collider.transform.TransformPoint(v);

            SplitscreenViewModel.UpdateRotationPoint(v, hit.collider.transform.gameObject.layer);
        }

        #region Static 

        public static bool TryGetHitResultFromMousePosition(out RaycastHit hitResult, Vector2 mousePosition, VisualElement containerVisualElement, Camera camera, LayerMask layerMask, float maxDistance = 200)
        {
            Vector2 localMousePosition = containerVisualElement.contentContainer.WorldToLocal(mousePosition);
            // The y value is flipped because UI Toolkit's y axis grows downward while viewport y
            // grows upward.
            Vector2 normalizedLocalMousePosition = Rect.PointToNormalized(containerVisualElement.contentRect, localMousePosition);
            Vector2 inversedNormalizedLocalMousePosition = new Vector2(normalizedLocalMousePosition.x, 1f - normalizedLocalMousePosition.y);

            if (Physics.Raycast(camera.ViewportPointToRay(inversedNormalizedLocalMousePosition), out hitResult, maxDistance, layerMask))
            {
                return true;
            }
            
            return false;
        }

        public static bool TryGetHitResultFromMousePosition(out RaycastHit hitResult, Vector2 mousePosition, VisualElement containerVisualElement, Camera camera)
        {
            return TryGetHitResultFromMousePosition(out hitResult, mousePosition, containerVisualElement, camera, LayerMask.GetMask("Default"));
        }

        public static bool TryGetHitResultFromCenter(out RaycastHit hitResult, VisualElement containerVisualElement, Camera camera, LayerMask layerMask, float maxDistance = 200)
        {
            // Uses the layout size but normalises against contentRect, so padding or borders shift
            // the computed centre.
            Vector2 centerPosition = new Vector2(containerVisualElement.layout.width * 0.5f, containerVisualElement.layout.height * 0.5f);
            Vector2 normalizedCenterPosition = Rect.PointToNormalized(containerVisualElement.contentRect, centerPosition);
            Vector2 inversedNormalizedCenterPosition = new Vector2(normalizedCenterPosition.x, 1f - normalizedCenterPosition.y);

            if (Physics.Raycast(camera.ViewportPointToRay(inversedNormalizedCenterPosition), out hitResult, maxDistance, layerMask))
            {
                return true;
            }

            return false;
        }

        public static bool TryGetHitResultFromCenter(out RaycastHit hitResult, VisualElement containerVisualElement, Camera camera)
        {
            return TryGetHitResultFromCenter(out hitResult, containerVisualElement, camera, LayerMask.GetMask("Default"));
        }

        #endregion

        /// <summary>
        /// Captures a thumbnail image of this splitscreen instance and saves it to disk.
        /// </summary>
        /// <param name="hasThumbnailModel">The model to associate the thumbnail with.</param>
        public IEnumerator CaptureThumbnail(IHasThumbnail hasThumbnailModel)
        {
            return CaptureThumbnail(hasThumbnailModel, SplitscreenViewModel);
        }

        /// <summary>
        /// Captures a thumbnail image from a splitscreen view model and saves it to disk.
        /// </summary>
        /// <param name="hasThumbnailModel">The model to associate the thumbnail with.</param>
        /// <param name="splitscreenViewModel">The splitscreen view model to capture from.</param>
        public static IEnumerator CaptureThumbnail(IHasThumbnail hasThumbnailModel, SplitscreenViewModel splitscreenViewModel)
        {
            // A downscale factor of 2 is passed alongside the 1280×720 request. The texture's actual
            // size is read back below, not assumed.
            int thumbnailWidth = SplitscreenViewModel.DEFAULT_THUMBNAIL_WIDTH;
            int thumbnailHeight = SplitscreenViewModel.DEFAULT_THUMBNAIL_HEIGHT;   // 16:9 aspect ratio

            // Capture with the thumbnail downscale factor of 2
            RenderTexture renderTexture = splitscreenViewModel.CaptureThumbnail(thumbnailWidth, thumbnailHeight, THUMBNAIL_DOWNSCALE_FACTOR);

            if (renderTexture != null)
            {

                int width = renderTexture.width;
                int height = renderTexture.height;

                // The active render texture is restored after ReadPixels so other rendering is not
                // redirected.
                RenderTexture previousActive = RenderTexture.active;
                RenderTexture.active = renderTexture;
                Texture2D destTex = new Texture2D(width, height, TextureFormat.RGB24, false);
                destTex.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
                destTex.Apply();
                RenderTexture.active = previousActive;

                // Encoded as a JPEG at quality 20 to keep thumbnail files small.
                hasThumbnailModel.ThumbnailFile.WriteData(destTex.EncodeToJPG(SplitscreenPanelController.THUMBNAIL_ENCODING_QUALITY));

                Logger.LogDebug($"SplitscreenComponent screenshot saved to {hasThumbnailModel.ThumbnailFile.LocalPath}");

                // Destroying the texture is deferred one frame after the write.
                yield return null;

                UnityEngine.Object.Destroy(destTex);
            }
        }

        /// <summary>
        /// Handles closing the full-screen orthogonal view.
        /// </summary>
        /// <param name="splitscreenViewModel">The splitscreen view model.</param>
        private void OnCloseOrthoPreview(SplitscreenViewModel splitscreenViewModel)
        {
            // Only handle if this is the correct splitscreen
            if (splitscreenViewModel != null && splitscreenViewModel.IsShowingOrthoPreview)
            {
                Logger.LogDebug($"[SplitscreenComponentController] Close button clicked for orthographic preview");
                splitscreenViewModel.ExitOrthoPreview();
                // Also hide the full-screen container
                View.HideFullScreenOrtho();
            }
        }

        /// <summary>
        /// Handles clear drawings button clicked.
        /// </summary>
        private void OnClearDrawingsClicked()
        {
            Logger.LogDebug("[SplitscreenComponentController] Clear drawings clicked");
            View.ClearDrawings();
        }

        /// <summary>
        /// Handles add lines button clicked.
        /// </summary>
        private void OnAddLinesClicked()
        {
            Logger.LogDebug("[SplitscreenComponentController] Add lines clicked");
            
            // Get the drawn lines from the screen
            var lines = View.GetDrawnLinesWorld();
            var paths = View.GetDrawnPathsWorld();
            
            if (lines.Count == 0 && paths.Count == 0)
            {
                Logger.LogWarning("[SplitscreenComponentController] No lines to add to 3D");
                return;
            }

            // Create lines in 3D space
            CreateLinesIn3D(lines, paths);
            
            // Mark the drawings of the orthographic preview as added to 3D
            View.MarkLinesAsAddedTo3D();
        }

        /// <summary>
        /// Creates line renderers in 3D space from the drawn lines on screen.
        /// </summary>
        private void CreateLinesIn3D(List<Vector3[]> lines, List<List<Vector3>> paths)
        {
            var volumetricAssetViewModel = SplitscreenViewModel?.GetAssociatedVolumetricAssetViewModel();
            if (volumetricAssetViewModel == null)
            {
                Logger.LogWarning("[SplitscreenComponentController] No volumetric asset found to add lines to");
                return;
            }
            var volumetricAssetModel = volumetricAssetViewModel.AssetModel as VolumetricAssetModel;

            // Fudge factor per plane from the physical dimensions in the metadata
            float physW = volumetricAssetModel.imageWidth * volumetricAssetModel.voxelSizeX;
            float physH = volumetricAssetModel.imageHeight * volumetricAssetModel.voxelSizeY;
            float physD = volumetricAssetModel.numSlices * volumetricAssetModel.voxelSizeZ;
            // The offset scales with the physical depth along the viewing axis and is negative, so
            // it pushes lines along the reversed plane normal. Example: 100 slices at 2 mm give
            // physD 200 and an offset of -0.1 world units on the xy plane.
            float scaleX = -0.0005f;
            float fudgeFactor_X = physD * scaleX;
            float fudgeFactor_Y = physH * scaleX;
            float fudgeFactor_Z = physW * scaleX;

            // Custom slice uses a fixed offset
            float fudgeFactor_Custom = -0.1f;

            // Determine which slice view is currently active (for full-screen ortho preview)
            string activePlane = View.isFullScreenOrtho ? View.currentFullScreenPlane : "xy";

            // Store plane normal for later use
            Vector3 planeNormal = Vector3.forward; // Default
            
            // Get the appropriate slicing plane based on current view
            var slicingPlane = activePlane switch
            {
                "xy" => volumetricAssetViewModel.xyPlane,
                "xz" => volumetricAssetViewModel.xzPlane,
                "yz" => volumetricAssetViewModel.yzPlane,
                "custom" => volumetricAssetViewModel.customPlane,
                _ => null
            };

            if (slicingPlane != null)
            {
                // Get the camera for the active view
                Camera activeCamera = activePlane switch
                {
                    "xy" => volumetricAssetViewModel.xyCamera,
                    "xz" => volumetricAssetViewModel.xzCamera,
                    "yz" => volumetricAssetViewModel.yzCamera,
                    "custom" => volumetricAssetViewModel.customOrthoCamera,
                    _ => null
                };
                
                if (activeCamera != null)
                {
                    // The normal points from the slice towards its ortho camera, so a negative
                    // offset moves the drawings away from that camera.
                    planeNormal = (activeCamera.transform.position - slicingPlane.transform.position).normalized;
                    Logger.LogDebug($"[SplitscreenComponentController] Plane {activePlane}:");
                    Logger.LogDebug($"  Slicing plane position: {slicingPlane.transform.position}");
                    Logger.LogDebug($"  Camera position: {activeCamera.transform.position}");
                    Logger.LogDebug($"  Plane normal (camera direction): {planeNormal}");
                }
                else
                {
                    // Fallback to plane's up vector
                    planeNormal = slicingPlane.transform.up;
                    Logger.LogWarning($"[SplitscreenComponentController] Could not find camera for {activePlane}, using plane up vector as normal");
                }
            }
            else
            {
                Logger.LogWarning($"[SplitscreenComponentController] Could not find slicing plane for {activePlane}, using default normal");
            }
            
            // Ensure Asset10 layer exists
            int asset10Layer = LayerMask.NameToLayer("Asset10");
            if (asset10Layer == -1)
            {
                Logger.LogWarning("[SplitscreenComponentController] Asset10 layer not found, using default layer");
                asset10Layer = 0;
            }
            
            // Create a combined parent object for all shapes
            GameObject combinedLines = new GameObject("DrawnLines");
            combinedLines.transform.SetParent(volumetricAssetViewModel.GameObject.transform);
            combinedLines.layer = asset10Layer;
            
            // Add each line as a separate child object for proper selection detection
            int lineIndex = 0;
            foreach (Vector3[] line in lines)
            {
                // Entries that do not have exactly two points are skipped and do not advance
                // lineIndex.
                if (line.Length == 2) // Ensure we have start and end points
                {
                    GameObject lineObj = new GameObject($"Line_{lineIndex}");
                    lineObj.transform.SetParent(combinedLines.transform);
                    lineObj.layer = asset10Layer;
                    
                    // Apply the fudge factor along the plane normal
                    Vector3[] adjustedLine = new Vector3[2];
                    for (int i = 0; i < 2; i++)
                    {
                        adjustedLine[i] = line[i];
                        // Get the fudge factor (distance from slice to render target) in world units
                        float fudgeFactor = 0f;
                        switch (activePlane)
                        {
                            case "xy":
                                fudgeFactor = fudgeFactor_X;
                                break;
                            case "xz":
                                fudgeFactor = fudgeFactor_Y;
                                break;
                            case "yz":
                                fudgeFactor = fudgeFactor_Z;
                                break;
                            case "custom":
                                fudgeFactor = fudgeFactor_Custom;
                                break;
                        }
                
                        // Offset in world space
                        adjustedLine[i] += planeNormal * fudgeFactor;
                    }
                    
                    LineRenderer lr = lineObj.AddComponent<LineRenderer>();
                    lr.positionCount = 2;
                    lr.SetPositions(adjustedLine);
                    lr.startWidth = THIN_LINE_WIDTH;
                    lr.endWidth = THIN_LINE_WIDTH;
                    lr.startColor = Color.green;
                    lr.endColor = Color.green;
                    
                    // Create an unlit material that doesn't respond to lighting or write to depth buffer
                    Material unlitMaterial = new Material(Shader.Find("Unlit/Color"));
                    if (unlitMaterial != null)
                    {
                        // Queue 2050 draws just after the default opaque queue, with depth writes
                        // off, so the thin lines do not occlude one another.
                        unlitMaterial.renderQueue = 2050;
                        unlitMaterial.SetInt("_ZWrite", 0); // Disable depth writing
                        unlitMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual); // Standard depth test
                        lr.material = unlitMaterial;
                    }
                    else
                    {
                        Debug.LogError("Failed to create material for line with Sprites/Default shader.");
                    }
                    
                    // A collider is needed so that a right-click raycast can find the line and
                    // delete it.
                    AddMeshCollider(lr);

                    // Standalone lines get a length label; segments of a drawn path are labelled with the path
                    if (!IsSegmentOfAnyPath(line[0], line[1]))
                    {
                        try
                        {
                            // Length is measured on the raw endpoints. The plane-normal offset
                            // moves both points equally and leaves the distance unchanged.
                            float lengthWorld = Vector3.Distance(line[0], line[1]);
                            float lineMillimetresPerWorld = EstimateMillimetresPerWorldUnit(volumetricAssetViewModel);
                            float lengthMm = lengthWorld * lineMillimetresPerWorld;

                            Vector3 midpoint = (adjustedLine[0] + adjustedLine[1]) * 0.5f;
                            float labelOffset = 0.05f;
                            Vector3 lineLabelTip = midpoint + planeNormal.normalized * labelOffset;
                            var lineLabelModel = new LabelModel($"L: {lengthMm:F2} mm", midpoint, lineLabelTip, true)
                            {
                                AssetId = volumetricAssetViewModel.Id
                            };

                            volumetricAssetViewModel.IsActiveLabeling = true;
                            splitscreenPanelController?.OnEvtAddLabel(lineLabelModel);

                            // The map links each renderer to its label so that deleting either one
                            // can remove the other.
                            _regionRingLabelMap[lr] = lineLabelModel;
                        }
                        catch (System.Exception ex)
                        {
                            Logger.LogWarning($"[SplitscreenComponentController] Failed to create line label: {ex.Message}");
                        }
                    }
                    lineIndex++;
                }
            }
            
            // Add each path as a separate LineRenderer
            int pathIndex = 0;
            foreach (var path in paths)
            {
                // Paths with fewer than two points cannot form a ring and take no index.
                if (path.Count < 2) continue;
                GameObject pathObj = new GameObject($"Path_{pathIndex}");
                pathObj.transform.SetParent(combinedLines.transform);
                pathObj.layer = asset10Layer;

                var adjustedPoints = new List<Vector3>();
                foreach (var p in path)
                {
                    Vector3 p2 = p;
                    float fudgeFactor = 0f;
                    switch (activePlane)
                    {
                        case "xy":
                            fudgeFactor = fudgeFactor_X;
                            break;
                        case "xz":
                            fudgeFactor = fudgeFactor_Y;
                            break;
                        case "yz":
                            fudgeFactor = fudgeFactor_Z;
                            break;
                        case "custom":
                            fudgeFactor = fudgeFactor_Custom;
                            break;
                    }
                    p2 += planeNormal * fudgeFactor;
                    adjustedPoints.Add(p2);
                }

                LineRenderer clr = pathObj.AddComponent<LineRenderer>();
                clr.positionCount = adjustedPoints.Count;
                clr.SetPositions(adjustedPoints.ToArray());
                clr.startWidth = THIN_LINE_WIDTH;
                clr.endWidth = THIN_LINE_WIDTH;
                clr.startColor = Color.green;
                clr.endColor = Color.green;
                // Loop closes the ring visually. The perimeter and area below also treat the path
                // as closed.
                clr.loop = true;
                // Reduce corner artifacts by using round output
                clr.numCornerVertices = 20;
                clr.numCapVertices = 20;
                clr.alignment = LineAlignment.TransformZ;

                Material lrm = new Material(Shader.Find("Unlit/Color"));
                if (lrm != null)
                {
                    lrm.renderQueue = 2050;
                    lrm.SetInt("_ZWrite", 0);
                    lrm.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
                    clr.material = lrm;
                }
                else
                {
                    Debug.LogError("Failed to create material for path with Sprites/Default shader.");
                }

                AddMeshCollider(clr);

                // Create a region label for ring drawings (polylines/paths)
                try
                {
                    // 1) Compute total perimeter in world/model units from the path
                    float perimeterWorld = 0f;
                    // The modulo adds the closing edge from the last point back to the first,
                    // which matches clr.loop being true. Example: a square of side 1 gives a
                    // perimeter of 4, not 3.
                    for (int i = 0; i < path.Count; i++)
                    {
                        var a = path[i];
                        var b2 = path[(i + 1) % path.Count];
                        perimeterWorld += Vector3.Distance(a, b2);
                    }

                    // 2) Convert using the metadata-derived conversion (world -> mm)
                    float millimetresPerWorld = EstimateMillimetresPerWorldUnit(volumetricAssetViewModel);
                    float perimeterMm = perimeterWorld * millimetresPerWorld;

                    // 3) Compute a light-weight area proxy in world-plane space, then convert
                    // Centroid in WORLD space
                    Vector3 centroidWorld = Vector3.zero;
                    for (int i = 0; i < path.Count; i++) centroidWorld += path[i];
                    centroidWorld /= path.Count;

                    // Sums the signed cross products of the fan triangles spanned from the
                    // centroid, so the parts outside a non-convex ring cancel. Example: a unit
                    // square centred on the origin gives four cross products of 0.5 each, so
                    // area2World is 2 and the area is 1.
                    Vector3 area2World = Vector3.zero; // accumulated 2x signed area vector
                    for (int i = 0; i < path.Count; i++)
                    {
                        var a = path[i] - centroidWorld;
                        var b2 = path[(i + 1) % path.Count] - centroidWorld;
                        area2World += Vector3.Cross(a, b2);
                    }
                    // Area scales with the square of the length factor. Example: at 128 mm per
                    // world unit, 0.01 world² becomes 163.84 mm².
                    float areaWorld = area2World.magnitude * 0.5f; // world^2 since both components are in world units
                    float areaMmSq = areaWorld * millimetresPerWorld * millimetresPerWorld; // world^2 -> mm^2

                    // 4) Place the label at the ring point furthest along the slice plane normal
                    Vector3 labelLocus = adjustedPoints.OrderByDescending(point => Vector3.Dot(planeNormal, point)).First();
                    Vector3 labelDirection = planeNormal.normalized;
                    // On the custom plane the label direction is flipped relative to the fixed
                    // planes.
                    if (activePlane == "custom")
                    {
                        labelDirection = -labelDirection;
                    }
                    var labelTip = labelLocus + labelDirection * 0.05f;
                    var labelModel = new LabelModel($"C: {perimeterMm:F2} mm\nA: {areaMmSq:F2} mm²", labelLocus, labelTip, true)
                    {
                        AssetId = volumetricAssetViewModel.Id
                    };

                    // 5) Register in global label system for the active asset via inspector flow
                    if (volumetricAssetViewModel != null)
                    {
                        volumetricAssetViewModel.IsActiveLabeling = true;
                    }
                    splitscreenPanelController?.OnEvtAddLabel(labelModel);

                    // Keyed by this path's renderer. DeleteLineRenderer and
                    // RemoveRegionLinesForLabel use this key to find the ring.
                    _regionRingLabelMap[clr] = labelModel;
                }
                catch (System.Exception ex)
                {
                    Logger.LogWarning($"[SplitscreenComponentController] Failed to create region label: {ex.Message}");
                }

                pathIndex++;
            }
            
            Logger.LogDebug($"[SplitscreenComponentController] Created {lineIndex} lines and {pathIndex} paths in 3D with fudge factors");

            // Whether the segment p-q is an edge of any drawn path
            bool IsSegmentOfAnyPath(Vector3 p, Vector3 q)
            {
                foreach (var segmentPath in paths)
                {
                    if (segmentPath == null || segmentPath.Count < 2) continue;

                    for (int segmentIndex = 0; segmentIndex < segmentPath.Count; segmentIndex++)
                    {
                        Vector3 segmentStart = segmentPath[segmentIndex];
                        Vector3 segmentEnd = segmentPath[(segmentIndex + 1) % segmentPath.Count];
                        // An edge matches in either orientation, since a path may be traced
                        // clockwise or counter-clockwise.
                        if ((Coincide(p, segmentStart) && Coincide(q, segmentEnd)) || (Coincide(p, segmentEnd) && Coincide(q, segmentStart)))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Shows full-screen orthographic preview with region growing for a specific plane.
        /// </summary>
        /// <param name="planeName">The plane to show ("xy", "xz", or "yz").</param>
        public void ShowOrthoPreviewWithRegionGrowing(string planeName)
        {
            if (SplitscreenViewModel == null) return;
            
            var volVM = SplitscreenViewModel.GetAssociatedVolumetricAssetViewModel();
            if (volVM == null)
            {
                Logger.LogWarning("[SplitscreenComponentController] No volumetric asset found for ortho preview");
                return;
            }

            // Display in full screen using the same mechanism as orthographic preview
            SplitscreenViewModel.DisplaySlicingPlaneFullScreen(volVM, planeName);
            
            // Show drawing canvas with region growing enabled
            View.ShowFullScreenOrthoWithRegionGrowing(planeName);
            
            Logger.LogDebug($"[SplitscreenComponentController] Showing ortho preview with region growing for {planeName}");
        }

        /// <summary>
        /// Updates the rotation point for volumetric assets using volumetric raycasting.
        /// </summary>
        /// <param name="mousePosition">The mouse position.</param>
        /// <param name="contentContainer">The container visual element.</param>
        /// <param name="camera">The camera to use for raycasting.</param>
        /// <returns>True if the rotation point was updated successfully.</returns>
        private bool TryUpdateRotationPointForVolume(Vector2 mousePosition, VisualElement contentContainer, Camera camera)
        {
            // Get ray from mouse position
            Vector2 localMousePosition = contentContainer.contentContainer.WorldToLocal(mousePosition);
            Vector2 normalizedLocalMousePosition = Rect.PointToNormalized(contentContainer.contentRect, localMousePosition);
            Vector2 inversedNormalizedLocalMousePosition = new Vector2(normalizedLocalMousePosition.x, 1f - normalizedLocalMousePosition.y);
            
            Ray cameraRay = camera.ViewportPointToRay(inversedNormalizedLocalMousePosition);

            Debug.Log($"[Volume] Attempting surface-aware volumetric raycast from mouse position: {mousePosition}");
            Debug.Log($"[Volume] Camera ray: Origin={cameraRay.origin}, Direction={cameraRay.direction}");
            
            // Get camera clipping settings from current volumetric asset setting
            bool useCameraClipping = true;
            float cameraClippingDistance = 1.0f;
            
            var projectViewModel = AppSession.CurrentProject?.GetViewModel();
            if (projectViewModel != null)
            {
                var volumetricAssetViewModel = projectViewModel.ActiveAssetViewModel as VolumetricAssetViewModel;
                if (volumetricAssetViewModel != null)
                {
                    var volumetricSettingModel = volumetricAssetViewModel.ActiveAssetSettingViewModel?.EditedAssetSetting as VolumetricAssetSettingModel;
                    if (volumetricSettingModel != null)
                    {
                        useCameraClipping = volumetricSettingModel.CameraClipping;
                        cameraClippingDistance = volumetricSettingModel.CameraClippingDistance;
                        Debug.Log($"[Volume] Using camera clipping settings: enabled={useCameraClipping}, distance={cameraClippingDistance}");
                    }
                }
            }
            
            // Any exception from the volume raycaster is logged and treated as no hit.
            try
            {
                // Find a surface hit with fallback strategies
                var volumeHitDetector = new UnityVolumeRendering.VolumeRaycaster();
                
                // Depth bias toward the camera to select the front surface
                float depthBias = 0f; // Default: no bias
                
                // If shift or ctrl held, use alternative depth settings
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightShift))
                {
                    depthBias = 0.02f; // Slightly deeper for shift key
                    Debug.Log("[Volume] Shift held - using deeper depth bias");
                }
                else if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightControl))
                {
                    depthBias = 0.005f; // Slightly closer for ctrl key
                    Debug.Log("[Volume] Ctrl held - using slight depth bias");
                }

                // The strategies run in order: the chosen bias first, then the fallback biases,
                // then any visible voxel. The first hit wins and also makes that volume the active
                // asset.
                if (volumeHitDetector.RaycastScene(cameraRay, out UnityVolumeRendering.RaycastHit volHit, true, depthBias) && volHit.volumeObject != null)
                {
                    Vector3 surfaceHit = volHit.point;
                    Debug.Log($"[Volume] Successfully hit volumetric surface at: {surfaceHit} (depth bias: {depthBias})");
                    SplitscreenViewModel.UpdateRotationPoint(surfaceHit, volHit.volumeObject.gameObject.layer);
                    
                    // Activate volume asset for slicing
                    AppSession.CurrentProject.GetViewModel().TrySetActiveAssetViewModelById(volHit.volumeObject.gameObject.name);
                    
                    return true;
                }
                
                // Fallback: try other depth biases if the first attempt failed
                foreach (float fallbackBias in new[] { 0.01f, 0.03f, 0.005f })
                {
                    // Skips a fallback bias equal to the bias already tried. With Ctrl held, that
                    // is 0.005.
                    if (fallbackBias != depthBias) // Don't retry the same value
                    {
                        if (volumeHitDetector.RaycastScene(cameraRay, out UnityVolumeRendering.RaycastHit fallbackHit, true, fallbackBias) && fallbackHit.volumeObject != null)
                        {
                            Vector3 fallbackPoint = fallbackHit.point;
                            Debug.Log($"[Volume] Fallback hit volumetric surface at: {fallbackPoint} (fallback depth bias: {fallbackBias})");
                            SplitscreenViewModel.UpdateRotationPoint(fallbackPoint, fallbackHit.volumeObject.gameObject.layer);
                            AppSession.CurrentProject.GetViewModel().TrySetActiveAssetViewModelById(fallbackHit.volumeObject.gameObject.name);
                            return true;
                        }
                    }
                }
                
                // Final fallback: any hit (first visible voxel, not necessarily isosurface)
                if (volumeHitDetector.RaycastScene(cameraRay, out UnityVolumeRendering.RaycastHit anyHit, false) && anyHit.volumeObject != null)
                {
                    Vector3 anyPoint = anyHit.point;
                    Debug.Log($"[Volume] Final fallback hit first visible voxel at: {anyPoint}");
                    SplitscreenViewModel.UpdateRotationPoint(anyPoint, anyHit.volumeObject.gameObject.layer);
                    AppSession.CurrentProject.GetViewModel().TrySetActiveAssetViewModelById(anyHit.volumeObject.gameObject.name);
                    return true;
                }
                
                Debug.Log("[Volume] Volumetric raycast returned no hits");
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[Volume] Enhanced raycast failed: {ex.Message}");
            }
            
            Debug.Log("[Volume] No volumetric intersection found");
            return false;
        }

        /// <summary>
        /// Places a green dot at the current rotation center position in 3D space.
        /// </summary>
        public void PlaceGreenDot()
        {
            if (SplitscreenViewModel?.RotationPoint == null)
            {
                Logger.LogWarning("Cannot place green dot: No rotation center has been set. Double-click to set a rotation center first.");
                return;
            }

            // Use the same world position as the rotation center
            Vector3 rotationCenterPosition = SplitscreenViewModel.RotationPoint.transform.position;
            
            // Check if we have a valid rotation center position
            if (SplitscreenViewModel.RotationPoint.transform.localScale == Vector3.zero)
            {
                Logger.LogWarning("Cannot place green dot: Rotation center is not visible. Double-click to set a rotation center first.");
                return;
            }

            // Create a green dot (sphere) at the rotation center position
            GameObject greenDot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            greenDot.name = "GreenDot";
            greenDot.transform.position = rotationCenterPosition;
            
            // Set the green dot to the same layer as the rotation point for proper raycasting
            int rotationCenterLayer = SplitscreenViewModel.RotationPoint.layer;
            greenDot.layer = rotationCenterLayer;
            
            // Make it small and green
            greenDot.transform.localScale = Vector3.one * 0.02f;
            // Enlarge collider to improve drag hit reliability
            var col = greenDot.GetComponent<SphereCollider>();
            if (col != null)
            {
                // The radius is in local space. At scale 0.02 this gives an effective world radius
                // of 0.06, three times the sphere's visible radius.
                col.radius = 3.0f; // local space radius
            }
            
            // Add a green material
            var renderer = greenDot.GetComponent<Renderer>();
            if (renderer != null)
            {
                var material = new Material(Shader.Find("Unlit/Color"));
                material.color = Color.green;
                // Queue 3500 draws after transparent geometry, so the dot renders over the volume.
                material.renderQueue = 3500;
                renderer.material = material;
            }
            
            // Make it clickable and draggable
            var dragHandler = greenDot.AddComponent<GreenDotDragHandler>();
            dragHandler.Initialize(SplitscreenViewModel.ViewCameraComponent, this);
            
            // Store reference
            _greenDots.Add(greenDot);
            
            Logger.LogInfo($"Placed green dot at rotation center position: {rotationCenterPosition}");
        }

        /// <summary>
        /// Clears all drawings from both 2D view and 3D space.
        /// </summary>
        public void ClearDrawings()
        {
            // Clear 2D canvas drawings
            View?.ClearDrawings();
            
            // Clear 3D drawings (DrawnLines GameObjects)
            var volumeAssetViewModel = SplitscreenViewModel?.GetAssociatedVolumetricAssetViewModel();
            if (volumeAssetViewModel != null)
            {
                var drawnLinesObjects = new List<GameObject>();
                
                // Search the asset's children for DrawnLines objects
                var allObjects = volumeAssetViewModel.GameObject.transform;
                foreach (Transform child in allObjects)
                {
                    if (child.name.StartsWith("DrawnLines"))
                    {
                        drawnLinesObjects.Add(child.gameObject);
                    }
                }
                
                // Destroy all DrawnLines GameObjects
                foreach (var drawnLinesObj in drawnLinesObjects)
                {
                    UnityEngine.Object.Destroy(drawnLinesObj);
                }
                
                if (drawnLinesObjects.Count > 0)
                {
                    Logger.LogInfo($"Cleared {drawnLinesObjects.Count} DrawnLines GameObjects from 3D scene.");
                }
            }
            
            // Clear green dots
            foreach (var dot in _greenDots)
            {
                if (dot != null)
                {
                    UnityEngine.Object.Destroy(dot);
                }
            }
            _greenDots.Clear();
            // Any drag in progress is cleared along with the dots so that no stale keys remain.
            _greenDotDragStartPositions.Clear();
            _greenDotDragStartMousePositions.Clear();
            
            // Clear custom cross-section plane
            ClearCustomCrossSectionPlane();
            
            Logger.LogInfo("Cleared all drawings, green dots, and custom cross-section plane.");
        }

        /// <summary>
        /// Deletes a specific green dot and updates the cross-section plane.
        /// </summary>
        /// <param name="greenDot">The green dot GameObject to delete.</param>
        public void DeleteGreenDot(GameObject greenDot)
        {
            if (greenDot == null || !_greenDots.Contains(greenDot))
            {
                Logger.LogWarning("Attempted to delete a green dot that doesn't exist or isn't tracked");
                return;
            }

            // Remove from tracked dots
            _greenDots.Remove(greenDot);
            
            // Clear drag tracking for this dot
            ClearDragPlaneForGreenDot(greenDot);
            
            // Destroy the green dot GameObject
            UnityEngine.Object.Destroy(greenDot);
            
            Logger.LogInfo($"Deleted green dot. Remaining dots: {_greenDots.Count}");

            // Update cross-section plane if needed
            if (_customCrossSectionPlane != null && _greenDots.Count < 3)
            {
                Logger.LogInfo("Less than 3 green dots remaining - clearing custom cross-section plane");
                ClearCustomCrossSectionPlane();
            }
            else if (_customCrossSectionPlane != null && _greenDots.Count >= 3)
            {
                Logger.LogInfo("Recreating cross-section plane with remaining green dots");

                // Store current offset before recreating
                float currentOffset = _customPlaneCurrentOffset;

                ClearCustomCrossSectionPlane();
                CreatePlaneFromGreenDots();

                // Restore the offset if plane was recreated
                if (_customCrossSectionPlane != null)
                {
                    MoveCrossSectionPlaneAlongNormal(currentOffset);
                }
            }
        }

        /// <summary>
        /// Clears drag tracking for a specific green dot.
        /// </summary>
        public void ClearDragPlaneForGreenDot(GameObject greenDot)
        {
            if (_greenDotDragStartPositions.ContainsKey(greenDot))
            {
                _greenDotDragStartPositions.Remove(greenDot);
            }
            if (_greenDotDragStartMousePositions.ContainsKey(greenDot))
            {
                _greenDotDragStartMousePositions.Remove(greenDot);
            }
        }

        #region Cross-Section Plane Methods

        /// <summary>
        /// Clears the custom cross-section plane.
        /// </summary>
        private void ClearCustomCrossSectionPlane()
        {
            if (_customCrossSectionPlane != null)
            {
                UnityEngine.Object.Destroy(_customCrossSectionPlane);
                _customCrossSectionPlane = null;
                _customPlaneCurrentOffset = 0f;
            }
        }

        /// <summary>
        /// Creates a cross-section plane from the placed green dots.
        /// </summary>
        private void CreatePlaneFromGreenDots()
        {
            if (_greenDots.Count < 3)
            {
                Logger.LogWarning("Need at least 3 green dots to create a cross-section plane");
                return;
            }

            Logger.LogInfo($"Creating cross-section plane from {_greenDots.Count} green dots");
        }

        /// <summary>
        /// Moves the cross-section plane along its original normal direction.
        /// </summary>
        /// <param name="offset">The offset to apply along the plane's normal.</param>
        private void MoveCrossSectionPlaneAlongNormal(float offset)
        {
            _customPlaneCurrentOffset = offset;
            Logger.LogInfo($"Moving cross-section plane with offset: {offset}");
        }

        /// <summary>
        /// Called when a green dot is moved to update the plane.
        /// </summary>
        private void OnGreenDotMoved()
        {
            if (_customCrossSectionPlane != null && _greenDots.Count >= 3)
            {
                Logger.LogInfo("Green dot moved - updating cross-section plane if needed");
            }
        }

        #endregion

        #region Green Dot Drag Methods

        /// <summary>
        /// Handles dragging of a green dot.
        /// </summary>
        /// <param name="greenDot">The green dot being dragged.</param>
        /// <param name="currentMousePos">The current mouse position.</param>
        /// <param name="contentContainer">The container visual element.</param>
        public void HandleGreenDotDrag(GameObject greenDot, Vector2 currentMousePos, VisualElement contentContainer)
        {
            // Check if this is a valid green dot owned by this splitscreen
            if (greenDot == null || !_greenDots.Contains(greenDot)) return;

            // Use the splitscreen's CURRENT camera to avoid using a stale/destroyed view camera
            Camera camera = SplitscreenViewModel.ViewCameraComponent;
            if (camera == null) return;

            // Store current mouse position for scroll wheel updates
            _currentMousePosition = currentMousePos;

            // Initialize drag state on first frame of the drag
            if (!_greenDotDragStartPositions.ContainsKey(greenDot))
            {
                _greenDotDragStartPositions[greenDot] = greenDot.transform.position;
                _greenDotDragStartMousePositions[greenDot] = currentMousePos;
                Logger.LogInfo($"Started dragging green dot at world position: {greenDot.transform.position}, mouse: {currentMousePos}");
                return;
            }

            // Get the starting reference points for this specific green dot
            Vector3 startDotWorldPos = _greenDotDragStartPositions[greenDot];
            Vector2 startMousePos = _greenDotDragStartMousePositions[greenDot];

            // Calculate mouse delta from drag start
            Vector2 mouseDelta = currentMousePos - startMousePos;

            // 1. Project the green dot's start position to screen space
            Vector3 dotScreenPos = camera.WorldToScreenPoint(startDotWorldPos);
            
            // 2. Add the raw mouse delta directly
            Vector3 newScreenPos = new Vector3(
                dotScreenPos.x + mouseDelta.x,
                dotScreenPos.y - mouseDelta.y, // Negate because screen Y increases upward
                dotScreenPos.z
            );
            
            // 3. Convert back to world space
            Vector3 newWorldPos = camera.ScreenToWorldPoint(newScreenPos);
            
            // Apply the new world position
            greenDot.transform.position = newWorldPos;
            
            if (Vector3.Distance(startDotWorldPos, newWorldPos) > 0.001f) // Only log significant movements
            {
                Logger.LogInfo($"Moved green dot from {startDotWorldPos} to {newWorldPos}, mouse delta: {mouseDelta}");
            }

            // Update plane if it exists
            OnGreenDotMoved();
        }

        /// <summary>
        /// Handles scroll wheel input for moving a green dot closer/farther from camera.
        /// </summary>
        /// <param name="greenDot">The green dot to move.</param>
        /// <param name="scrollDelta">The scroll wheel delta (positive = farther, negative = closer).</param>
        /// <param name="contentContainer">The container visual element.</param>
        public void HandleGreenDotScroll(GameObject greenDot, float scrollDelta, VisualElement contentContainer)
        {
            Debug.Log($"[HandleGreenDotScroll] Called with scrollDelta: {scrollDelta}");
            
            // Check if this is a valid green dot owned by this splitscreen
            if (greenDot == null || !_greenDots.Contains(greenDot)) 
            {
                Debug.LogWarning("[HandleGreenDotScroll] Invalid green dot or not in list");
                return;
            }

            // Use the splitscreen's CURRENT camera
            Camera camera = SplitscreenViewModel.ViewCameraComponent;
            if (camera == null) 
            {
                Debug.LogWarning("[HandleGreenDotScroll] Camera is null");
                return;
            }

            Vector3 cameraDirection = camera.transform.forward;
            
            // Calculate movement based on scroll delta and drag sensitivity
            float dragSensitivity = 0.01f;
            // Inverted: scroll up moves away, scroll down moves closer
            float distanceChange = scrollDelta * -dragSensitivity;
            
            // Move the green dot directly along camera direction
            Vector3 oldPosition = greenDot.transform.position;
            Vector3 newPosition = greenDot.transform.position + (cameraDirection * distanceChange);
            greenDot.transform.position = newPosition;
            
            Debug.Log($"[HandleGreenDotScroll] Moved dot from {oldPosition} to {newPosition}, distance: {distanceChange}");
            
            // Update reference positions to prevent bouncing when scroll and mouse are used together
            if (_greenDotDragStartPositions.ContainsKey(greenDot) && _currentMousePosition.HasValue)
            {
                _greenDotDragStartPositions[greenDot] = newPosition;
                _greenDotDragStartMousePositions[greenDot] = _currentMousePosition.Value;
                Debug.Log($"[HandleGreenDotScroll] Updated reference positions to prevent bouncing");
            }
            
            // Update plane if it exists
            OnGreenDotMoved();
        }

        /// <summary>
        /// Handles the end of a green dot drag to finalize plane transformations.
        /// </summary>
        public void OnGreenDotDragEnded()
        {
            // Clear the drag state for all green dots
            _greenDotDragStartPositions.Clear();
            _greenDotDragStartMousePositions.Clear();
            _currentMousePosition = null;

            if (_customCrossSectionPlane != null && _greenDots.Count >= 3)
            {
                Logger.LogInfo("Green dot drag ended - recreating cross-section plane with new positions");

                // Store the current offset before recreating
                float currentOffset = _customPlaneCurrentOffset;

                // Recreate the plane with the new green dot positions
                ClearCustomCrossSectionPlane();
                CreatePlaneFromGreenDots();

                // Restore the offset if the plane was recreated
                if (_customCrossSectionPlane != null)
                {
                    MoveCrossSectionPlaneAlongNormal(currentOffset);
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds a MeshCollider to the LineRenderer for clickability.
        /// </summary>
        private void AddMeshCollider(LineRenderer lr)
        {
            if (lr == null) return;
            try
            {
                var mesh = new Mesh();
                // Baking uses the camera to build the billboarded strip, so the collider matches
                // the shape only from the viewpoint at bake time.
                lr.BakeMesh(mesh, true);

                var collider = lr.gameObject.GetComponent<MeshCollider>();
                if (collider == null)
                {
                    collider = lr.gameObject.AddComponent<MeshCollider>();
                }
                collider.sharedMesh = mesh;
                // A non-convex collider keeps the thin strip's shape. A convex hull would fill the
                // inside of a ring.
                collider.convex = false;
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"[SplitscreenComponentController] Failed to bake collider for line: {ex.Message}");
            }
        }

        /// <summary>
        /// Fits an axis-aligned ellipse to a drawn line and adds it as a new line renderer.
        /// </summary>
        private void CreateEllipseFromLineRenderer(LineRenderer sourceLR)
        {
            if (sourceLR == null || sourceLR.positionCount < 3)
                return;

            int posCount = sourceLR.positionCount;
            Vector3[] positions = new Vector3[posCount];
            sourceLR.GetPositions(positions);

            // Step 1: Find the center of the ellipse
            float cx = 0f, cy = 0f, cz = 0f;
            foreach (var p in positions)
            {
                cx += p.x;
                cy += p.y;
                cz += p.z;
            }
            cx /= posCount;
            cy /= posCount;
            cz /= posCount;

            // Step 2: Find the plane normal by finding the axis with least variance
            float varX = 0f, varY = 0f, varZ = 0f;
            foreach (var p in positions)
            {
                varX += Mathf.Pow(p.x - cx, 2);
                varY += Mathf.Pow(p.y - cy, 2);
                varZ += Mathf.Pow(p.z - cz, 2);
            }
            varX /= posCount;
            varY /= posCount;
            varZ /= posCount;

            // The axis with the least spread is taken as the normal, so only rings roughly aligned
            // with X, Y or Z are fitted well. Ties go to X, then Y.
            int normalAxis;
            if (varX <= varY && varX <= varZ)
                normalAxis = 0; // X is the normal axis
            else if (varY <= varX && varY <= varZ)
                normalAxis = 1; // Y is the normal axis
            else
                normalAxis = 2; // Z is the normal axis

            // Step 3: Determine the two axes that span the plane
            int axisU, axisV;
            if (normalAxis == 0)
            {
                axisU = 1; // Y for YZ plane
                axisV = 2; // Z for YZ plane
            }
            else if (normalAxis == 1)
            {
                axisU = 0; // X for XZ plane
                axisV = 2; // Z for XZ plane
            }
            else
            {
                axisU = 0; // X for XY plane
                axisV = 1; // Y for XY plane
            }

            // Make sure these axes are valid (different from normalAxis)
            if (axisU == normalAxis) axisU = (normalAxis + 1) % 3;
            if (axisV == normalAxis || axisV == axisU) axisV = (normalAxis + 2) % 3;
            if (axisU == axisV) axisV = (axisU + 1) % 3;

            // Step 4: Calculate the bounding box of the ellipse in the plane
            Vector3 centroid = new Vector3(cx, cy, cz);

            float minU = float.PositiveInfinity, maxU = float.NegativeInfinity;
            float minV = float.PositiveInfinity, maxV = float.NegativeInfinity;
            foreach (var p in positions)
            {
                float u = (axisU == 0 ? p.x : (axisU == 1 ? p.y : p.z));
                float v = (axisV == 0 ? p.x : (axisV == 1 ? p.y : p.z));
                if (u < minU) minU = u;
                if (u > maxU) maxU = u;
                if (v < minV) minV = v;
                if (v > maxV) maxV = v;
            }

            // Step 5: Calculate the semi-axes from the bounding box
            float semiMajor = (maxU - minU) * 0.5f;
            float semiMinor = (maxV - minV) * 0.5f;

            // Don't create an ellipse if it's too small
            if (semiMajor <= 0f || semiMinor <= 0f)
                return;

            // Step 6: Generate perfect ellipse points
            // Store the fixed coordinate of the plane
            float constantN = (normalAxis == 0 ? centroid.x : (normalAxis == 1 ? centroid.y : centroid.z));

            // Helper function to assemble a 3D position from 2D plane coordinates
            Vector3 Assemble(float u, float v)
            {
                Vector3 pos = centroid;
                
                // Set the U coordinate
                if (axisU == 0) pos.x = u;
                else if (axisU == 1) pos.y = u;
                else if (axisU == 2) pos.z = u;
                
                // Set the V coordinate
                if (axisV == 0) pos.x = v;
                else if (axisV == 1) pos.y = v;
                else if (axisV == 2) pos.z = v;
                
                // Set the constant normal coordinate
                if (normalAxis == 0) pos.x = constantN;
                else if (normalAxis == 1) pos.y = constantN;
                else if (normalAxis == 2) pos.z = constantN;
                
                return pos;
            }

            const int segments = 128;
            // 129 points are stored, with the last repeating the first. Loop is also set, so the
            // closing edge has zero length.
            Vector3[] ellipsePoints = new Vector3[128 + 1]; // +1 to close the loop
            
            for (int i = 0; i <= segments; i++)
            {
                float theta = 2f * Mathf.PI * i / segments;
                float u = centroid[axisU] + semiMajor * Mathf.Cos(theta);
                float v = centroid[axisV] + semiMinor * Mathf.Sin(theta);
                ellipsePoints[i] = Assemble(u, v);
            }

            // Step 7: Create the ellipse LineRenderer
            var slicingPlane = SplitscreenViewModel?.GetAssociatedVolumetricAssetViewModel();
            if (slicingPlane == null) return;
            
            // Ensure we're using a valid layer
            int ellipseLayer = LayerMask.NameToLayer("Asset10");
            if (ellipseLayer == -1) ellipseLayer = 0; // Fallback to default layer
            
            // The counter only grows, so ellipse names stay unique for the controller's lifetime.
            GameObject ellipseObj = new GameObject($"Ellipse_{_ellipseIndexCounter++}");
            ellipseObj.transform.SetParent(slicingPlane.GameObject.transform);
            ellipseObj.layer = ellipseLayer;
            
            var ellipseLR = ellipseObj.AddComponent<LineRenderer>();
            ellipseLR.positionCount = ellipsePoints.Length;
            ellipseLR.loop = true;
            ellipseLR.SetPositions(ellipsePoints);
            
            // Line appearance
            ellipseLR.startWidth = THIN_LINE_WIDTH;
            ellipseLR.endWidth = THIN_LINE_WIDTH;
            ellipseLR.startColor = ellipseLR.endColor = Color.yellow; // Highlight ellipse as yellow
            
            // Add smooth corners for round appearance
            ellipseLR.numCornerVertices = 20;
            ellipseLR.numCapVertices = 20;
            ellipseLR.alignment = LineAlignment.TransformZ;
            
            // Setup material
            var mat = new Material(Shader.Find("Unlit/Color"));
            if (mat != null)
            {
                mat.renderQueue = 2050;
                mat.SetInt("_ZWrite", 0);
                mat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
                ellipseLR.material = mat;
            }
            
            // Add mesh collider for ellipse
            AddMeshCollider(ellipseLR);

            Logger.LogDebug($"[SplitscreenComponentController] Created ellipse/oval (variance method) with {ellipsePoints.Length} segments");
        }

        /// <summary>
        /// Deletes a LineRenderer (and its mesh collider) from the scene, handling two cases:
        /// - If the LineRenderer belongs to a "DrawnLines" group, destroys the entire group.
        /// - If it's a standalone LineRenderer, destroys just that GameObject.
        /// </summary>
        private void DeleteLineRenderer(LineRenderer lineRenderer)
        {
            if (lineRenderer == null) return;

            // When the line sits in a DrawnLines group, the whole group goes, including sibling
            // lines and paths. Only the label of the matched renderer is removed here.
            Transform parent = lineRenderer.transform.parent;

            // If the LineRenderer belongs to a DrawnLines group, destroy the entire group
            if (parent != null && parent.name.StartsWith("DrawnLines"))
            {
                UnityEngine.Object.Destroy(parent.gameObject);
                Logger.LogInfo("Deleted DrawnLines group (and all child lines).");
            }
            else
            {
                // Standalone line: destroy the whole GameObject (LineRenderer + collider are on it)
                UnityEngine.Object.Destroy(lineRenderer.gameObject);
                Logger.LogInfo("Deleted single line renderer.");
            }

            // If this rendered as a region ring, remove the associated label too
            LabelModel associatedLabel;
            if (!_regionRingLabelMap.TryGetValue(lineRenderer, out associatedLabel))
            {
                // Try matching by parent in case the LR argument was the parent instance
                foreach (var kvp in _regionRingLabelMap)
                {
                    if (kvp.Key == null) continue;
                    // The fallback matches any mapped renderer that shares a parent, so with a
                    // group only the first such entry found is removed.
                    if (kvp.Key.transform.parent == lineRenderer.transform.parent)
                    {
                        associatedLabel = kvp.Value;
                        lineRenderer = kvp.Key; // ensure removal key matches
                        break;
                    }
                }
            }

            if (associatedLabel != null)
            {
                var labelVM = associatedLabel.GetViewModel();
                if (labelVM != null && labelVM.IsLoaded)
                {
                    labelVM.Unload();
                }

                var globalController = UnityEngine.Object.FindObjectOfType<GlobalLabelSystemController>();
                if (globalController != null)
                {
                    globalController.RemoveLabel(associatedLabel);
                }

                _regionRingLabelMap.Remove(lineRenderer);
            }

            // Cleanup any stale map entries where the key was destroyed
            foreach (var key in _regionRingLabelMap.Keys.Where(k => k == null).ToList())
            {
                _regionRingLabelMap.Remove(key);
            }

            if (View != null)
            {
                // Clears the 2D canvas as well, so the overlay does not show a ring that no longer
                // exists in 3D.
                View.ClearDrawings();
            }
        }

        /// <summary>
        /// Checks whether two points coincide within the given tolerance.
        /// </summary>
        internal static bool Coincide(Vector3 p, Vector3 q, float eps = 1e-4f) => Vector3.SqrMagnitude(p - q) < eps * eps;

        /// <summary>
        /// Estimates mm->world conversion by measuring bounds ratio consistency across X, Y, Z
        /// using volumetric metadata (imageWidth/Height/numSlices * voxelSizes in mm).
        /// </summary>
        private float EstimateMillimetresPerWorldUnit(VolumetricAssetViewModel volVM)
        {
            if (volVM == null) return 1f;

            var model = volVM.AssetModel as VolumetricAssetModel;
            if (model == null) return 1f;

            Vector3 objSize = volVM.GetVolObjBounds().size;
            if (objSize == Vector3.zero) return 1f;

            // Physical dimensions in millimetres
            float physW = model.imageWidth * model.voxelSizeX;
            float physH = model.imageHeight * model.voxelSizeY;
            float physD = model.numSlices * model.voxelSizeZ;

            // d_world per axis: convert bounds size -> dimensions per axis
            float dimX_world = (objSize.x > 1e-6f) ? (physW / objSize.x) : 0f; // mm_X per world
            float dimY_world = (objSize.y > 1e-6f) ? (physH / objSize.y) : 0f; // mm_Y per world
            float dimZ_world = (objSize.z > 1e-6f) ? (physD / objSize.z) : 0f; // mm_Z per world

            // Mean of the available axes
            float accum = 0f;
            int count = 0;
            if (dimX_world > 0f) { accum += dimX_world; count++; }
            if (dimY_world > 0f) { accum += dimY_world; count++; }
            if (dimZ_world > 0f) { accum += dimZ_world; count++; }

            // A count of zero means every bounds axis was at or below 1e-6 or the physical size
            // was not positive, so no axis can be averaged.
            if (count <= 0) return 1f;

            return accum / count;
        }

        /// <summary>
        /// Deletes the ring and line drawings tied to a label.
        /// </summary>
        public void RemoveRegionLinesForLabel(LabelModel labelModel)
        {
            if (labelModel == null) return;

            // Find all line renderers tied to this label
            var lrKeysToRemove = new List<LineRenderer>();
            foreach (var kvp in _regionRingLabelMap)
            {
                if (kvp.Value == labelModel)
                {
                    lrKeysToRemove.Add(kvp.Key);
                }
            }

            foreach (var lr in lrKeysToRemove)
            {
                if (lr == null)
                {
                    _regionRingLabelMap.Remove(lr);
                    continue;
                }

                // If the line renderer is a child of DrawnLines, delete that parent group
                Transform lrParent = lr.transform.parent;
                // Deleting through a label removes the whole DrawnLines group, including drawings
                // tied to other labels. Their map entries stay until the null prune runs.
                if (lrParent != null && lrParent.name.StartsWith("DrawnLines"))
                {
                    UnityEngine.Object.Destroy(lrParent.gameObject);
                }
                else
                {
                    UnityEngine.Object.Destroy(lr.gameObject);
                }

                _regionRingLabelMap.Remove(lr);
            }
        }

        #region GreenDotDragHandler Class

        /// <summary>
        /// Drag handler component attached to green dots.
        /// </summary>
        private class GreenDotDragHandler : MonoBehaviour
        {
            private SplitscreenComponentController _controller;

            /// <summary>
            /// Only the controller is kept. The camera argument is not stored.
            /// </summary>
            public void Initialize(Camera camera, SplitscreenComponentController controller)
            {
                _controller = controller;
            }

            private void Start()
            {
                if (GetComponent<Collider>() == null)
                {
                    Logger.LogError("No collider found on green dot!");
                }
            }
        }

        #endregion
    }
}
