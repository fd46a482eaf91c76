using System;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Controllers;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;


namespace Dravinor.Views

{
    /// <summary>
    /// A splitscreen is a UI component complex that displays a view's render texture and handles mouse interaction,
    /// asset display toggles and the fullscreen orthographic slice preview with drawing and region growing.
    /// </summary>
    public class SplitscreenComponentView : View, ISplitScreenView, ICompositeView
    {
        public event Action EvtMouseEnterView = delegate { };
        public event Action EvtMouseLeaveView = delegate { };
        public event Action<UnityEngine.Vector2, VisualElement>
            EvtRightMouseButtonClicked = delegate { };

        private readonly float doubleClickTime = 0.3f; // Time threshold for double click
        private float lastClickTime = 0f;

        public event Action<UnityEngine.Vector2, VisualElement>
            EvtLeftMouseButtonDoubleClicked = delegate { };
        public event Action<UnityEngine.Vector2, VisualElement>
            EvtLeftMouseButtonClicked = delegate { };


        public event Action<UnityEngine.Vector2, VisualElement> EvtDragButtonUp = delegate { };
        public event Action<SplitscreenViewModel> EvtMouseDown = delegate { };
        public event Action<SplitscreenViewModel> EvtMouseUp = delegate { };
        public event Action<UnityEngine.Vector2, VisualElement> EvtMouseMove = delegate { };
        public event Action<UnityEngine.Vector2, VisualElement>
            EvtRightMouseButtonDrag = delegate { };
        public event Action<string, bool> EvtToggledAdditionalAssetDisplay = delegate { };

        // Event for when a green dot is being dragged
        public event Action<GameObject, Vector2, VisualElement> EvtGreenDotDrag = delegate { };

        // Event for when scroll wheel is used while dragging a green dot
        public event Action<GameObject, float, VisualElement> EvtGreenDotScroll = delegate { };

        public event Action<SplitscreenViewModel> EvtCloseOrthoPreview = delegate { };

        private Vector2 startDragPosition;
        private bool isRightDragging = false;

        private RenderTexture backgroundRenderTexture;

        // Field to track which green dot was last right-clicked
        private float _lastRightClickTime = 0f;
        private GameObject _lastRightClickedGreenDot = null;
        private const float DOUBLE_RIGHT_CLICK_TIME = 0.3f;

        // Track the green dot being dragged
        private GameObject _draggingGreenDot = null;

        // Track if we're actively dragging a green dot with the right mouse button
        private bool _isDraggingGreenDot = false;

        // Track lines being drawn
        private List<List<Vector2>> drawnPaths = new List<List<Vector2>>(); // Keep for fullscreen view
        private List<Vector3[]> drawnLinesWorld = new List<Vector3[]>();

        // Track whether lines have been added to 3D
        private List<bool> linesAddedTo3D = new List<bool>();

        // Track freehand paths stored as sequences of 3D points
        private List<List<Vector3>> drawnPathsWorld = new List<List<Vector3>>();
        private List<bool> pathsAddedTo3D = new List<bool>();

        // Current drawing state
        private bool isDrawingLine = false;

        // Thickness and color for lines
        private const float LINE_THICKNESS = 1f;
        private static readonly Color DRAWING_LINE_COLOR = Color.red;
        private static readonly Color ADDED_TO_3D_LINE_COLOR = Color.green;

        // Clear drawings button
        private Button clearDrawingsButton = null;

        // Current path being drawn (for freehand)
        private List<Vector2> currentDrawingPath = null;

        // Drawing mode enumeration
        private enum DrawingMode
        {
            Line,      // Two-point line drawing
            Freehand,  // Multi-point freehand drawing
            Region     // Region growing mode
        }

        // Track the world position where the drawing started
        private Vector3 drawStartWorld;
        private Vector3 drawCurrentWorld;

        // Freehand drawing path in world space
        private List<Vector3> currentDrawingPathWorld = null;

        // Toggle button for switching between drawing modes
        private Button drawingModeToggleButton = null;

        // Button to commit temporary drawings to 3D
        private Button addLinesButton = null;

        // Event fired when the Add Lines button is clicked in fullscreen mode
        public event Action EvtAddLinesClicked = delegate { };

        // Event fired when the Clear Lines button is clicked in fullscreen mode
        public event Action EvtClearAllDrawingsClicked = delegate { };

        // Whether flood fill uses 8-connectivity
        private bool useEightConnectivity;

        // Default drawing mode
        private DrawingMode currentDrawingMode = DrawingMode.Freehand;

        // Region Grow mode UI and state

        private Button regionModeButton = null;           // (Optional) toggle into region mode (not used right now)
        private Button growRegionButton = null;           // “+” button
        private Button shrinkRegionButton = null;         // “−” button
        private float regionGrowTolerance = 5f;         // current flood-fill tolerance (in gray-scale units)

        // Remember where the last “seed” click happened (in local coords),
        // and which fullscreen panel that click occurred on.
        private Vector2? lastRegionSeedLocal = null;
        private VisualElement lastRegionTarget = null;

        // increments for “+ / −”:
        private const float REGION_TOLERANCE_STEP = 1f;
        private const float REGION_TOLERANCE_MIN = 0.5f;
        private const float REGION_TOLERANCE_MAX = 50f;
        private Label toleranceLabel;                  // small label showing current tolerance

        // Index of the region-growing polyline in drawnPathsWorld
        private int lastRegionPathIndex = -1;

        // World-space coordinates of the last region grow seed point
        private Vector3 lastRegionSeedWorld = Vector3.zero;

        // A full-screen overlay that each panel of a fullscreen 3-up will connect to
        private VisualElement fullScreenDrawingOverlay = null;

        // Track whether we're in zoom mode (right mouse + wheel)
        private bool isZoomEnabled = false;

        // Fullscreen Ortho Preview state
        public bool isFullScreenOrtho { get; private set; }
        public string currentFullScreenPlane { get; private set; }

        private RadialProgress radialProgress;
        private VisualElement progressbarContainer;
        private CustomButton addAssetButton;
        private Popup assetListPopup;
        private bool isDefaultAssetDisplayInitialized = false;
        private bool isAssetFreshLoad = false;

        // Measurement labels shown in fullscreen mode
        private Label regionCircumferenceLabel;
        private Label regionAreaLabel;
        private Label lineLengthLabel;

        private SplitscreenViewModel splitscreenSetting;
        public SplitscreenViewModel SplitscreenSetting
        {
            get => splitscreenSetting;
            set => splitscreenSetting = value;
        }

        private const string USS_CLASS_NAME = "splitscreen";
        private const string GRAY_BORDER_SELECTED_CLASS = "border--gray-selected";
        private const string GRAY_BORDER_CLASS = "border--gray";
        private const string BLACK_BORDER_CLASS = "border--black";
        private const string BLUE_BORDER_CLASS = "border--blue";
        private const string GREEN_BORDER_CLASS = "border--green";
        private const string YELLOW_BORDER_CLASS = "border--yellow";
        private const string PURPLE_BORDER_CLASS = "border--purple";
        private const string RED_BORDER_CLASS = "border--red";
        private const string SPLITSCREEN_PROGRESS_CONTAINER = "splitscreen-component__progress-bar-container";
        private const string RADIAL_PROGRESS = "radial-progress";
        private const string ADD_ASSET_BUTTON = "add-asset-button";
        private const string ASSET_LIST_POPUP = "asset-list-popup";

        private readonly AspectRatioPanel aspectRatioPanel = new();

        private readonly List<CustomToggle> toggleList = new();

        public SplitscreenComponentView(VisualElement rootVisualElement, string viewId = null)
            : base(rootVisualElement, viewId)
        {
        }


        protected override void Init()
        {
            RootVisualElement.AddToClassList(USS_CLASS_NAME);
            RootVisualElement.Insert(0, aspectRatioPanel);

            progressbarContainer = RootVisualElement.Q(SPLITSCREEN_PROGRESS_CONTAINER);
            radialProgress = progressbarContainer.Q<RadialProgress>(RADIAL_PROGRESS);

            addAssetButton = RootVisualElement.Q<CustomButton>(ADD_ASSET_BUTTON);
            assetListPopup = RootVisualElement.Q<Popup>(ASSET_LIST_POPUP);



            RootVisualElement.style.flexGrow = 1;
            RootVisualElement.style.width = new Length(100, LengthUnit.Percent);
            RootVisualElement.style.height = new Length(100, LengthUnit.Percent);

            // Set root padding to 0
            RootVisualElement.style.paddingLeft = 0;
            RootVisualElement.style.paddingRight = 0;
            RootVisualElement.style.paddingTop = 0;
            RootVisualElement.style.paddingBottom = 0;

            // Set root margin to 0
            RootVisualElement.style.marginLeft = 0;
            RootVisualElement.style.marginRight = 0;
            RootVisualElement.style.marginTop = 0;
            RootVisualElement.style.marginBottom = 0;

            RootVisualElement.style.backgroundColor = new StyleColor(Color.black);

            SetupAssetDisplayToggles();
            SetupAspectRatioStyling();
        }


        private void SetupAssetDisplayToggles()
        {
            foreach (AssetModel asset in AppSession.CurrentProject.AssetList)
            {
                // Multimedia assets get no toggle. Each toggle's name is the asset id, which
                // Display and AddSubView use to find it.
                if (asset.Type != AssetType.Multimedia)
                {
                    CustomToggle assetToggle = new()
                    {
                        label = asset.Name,
                        Variant = CustomToggle.Variants.Checkbox,
                        name = asset.Id
                    };

                    assetToggle.RegisterValueChangedCallback(evt =>
                        EvtToggledAdditionalAssetDisplay.Invoke(assetToggle.name, evt.newValue)
                    );

                    toggleList.Add(assetToggle);

                    assetListPopup.Add(assetToggle);
                }
            }
        }

        private void SetupAspectRatioStyling()
        {
            // Set aspect ratio panel size and margin to 0
            aspectRatioPanel.style.flexGrow = 1;
            aspectRatioPanel.style.width = new Length(100, LengthUnit.Percent);
            aspectRatioPanel.style.height = new Length(100, LengthUnit.Percent);
            aspectRatioPanel.style.marginLeft = 0;
            aspectRatioPanel.style.marginRight = 0;
            aspectRatioPanel.style.marginTop = 0;
            aspectRatioPanel.style.marginBottom = 0;

            // Set aspect ratio panel padding to 0
            aspectRatioPanel.style.paddingLeft = 0;
            aspectRatioPanel.style.paddingRight = 0;
            aspectRatioPanel.style.paddingTop = 0;
            aspectRatioPanel.style.paddingBottom = 0;

            RootVisualElement.Insert(0, aspectRatioPanel);

            CreateOrthoCloseButton();
        }

        private Button orthoCloseButton;

        private void CreateOrthoCloseButton()
        {
            orthoCloseButton = new Button();
            orthoCloseButton.text = "×";
            orthoCloseButton.style.position = Position.Absolute;
            orthoCloseButton.style.top = 5;
            orthoCloseButton.style.left = 5;
            orthoCloseButton.style.width = 24;
            orthoCloseButton.style.height = 24;
            orthoCloseButton.style.fontSize = 16;
            orthoCloseButton.style.unityFontStyleAndWeight = FontStyle.Bold;
            orthoCloseButton.style.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            orthoCloseButton.style.color = Color.white;
            orthoCloseButton.style.borderTopLeftRadius = 12;
            orthoCloseButton.style.borderTopRightRadius = 12;
            orthoCloseButton.style.borderBottomLeftRadius = 12;
            orthoCloseButton.style.borderBottomRightRadius = 12;
            orthoCloseButton.style.paddingLeft = 0;
            orthoCloseButton.style.paddingRight = 0;
            orthoCloseButton.style.paddingTop = 0;
            orthoCloseButton.style.paddingBottom = 0;
            orthoCloseButton.style.display = DisplayStyle.None; // Start hidden

            orthoCloseButton.clicked += () =>
            {
                if (SplitscreenSetting != null)
                {
                    EvtCloseOrthoPreview.Invoke(SplitscreenSetting);
                }
            };

            RootVisualElement.Add(orthoCloseButton);
        }


        protected override void RegisterCallbacks()
        {
            RootVisualElement.RegisterCallback<MouseEnterEvent>(_ => EvtMouseEnterView.Invoke());
            RootVisualElement.RegisterCallback<MouseLeaveEvent>(_ => EvtMouseLeaveView.Invoke());

            aspectRatioPanel.RegisterCallback<MouseEnterEvent>(_ =>
            {
                // The wheel handler exists only while the pointer is over the panel. TrickleDown
                // lets it run before child elements handle the wheel.
                aspectRatioPanel.RegisterCallback<WheelEvent>(EnableZoom,
                    TrickleDown.TrickleDown);
            });

            aspectRatioPanel.RegisterCallback<MouseLeaveEvent>(_ =>
            {
                aspectRatioPanel.UnregisterCallback<WheelEvent>(EnableZoom,
                    TrickleDown.TrickleDown);
            });


            aspectRatioPanel.RegisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.NoTrickleDown);
            aspectRatioPanel.RegisterCallback<MouseUpEvent>(OnMouseUp, TrickleDown.NoTrickleDown);
            aspectRatioPanel.RegisterCallback<MouseMoveEvent>(OnMouseMove, TrickleDown.NoTrickleDown);

            RootVisualElement.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged,
                TrickleDown.NoTrickleDown);

            addAssetButton.Button.clicked += () =>
            {
                assetListPopup.ShowAndFocus();
            };
        }

        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            if (SplitscreenSetting == null)
            {
                return;
            }

            // The dimension override is applied for every size, including zero. The render target
            // is resized only for positive sizes.
            SplitscreenSetting.OverrideDimension(new Vector2(evt.newRect.width, evt.newRect.height));

            // Initial setting cannot handle setting value if it is 0 or negative
            if (evt.newRect.size is { x: > 0, y: > 0 })
            {
                SplitscreenSetting.UpdateRenderTargetSize(evt.newRect.size);
            }

            // Only set background if the render texture is not null
            if (SplitscreenSetting.TargetRenderTexture != null)
            {
                SetBackground(SplitscreenSetting.TargetRenderTexture);
            }
            else
            {
                // Clear the background image so that the black background shows
                aspectRatioPanel.style.backgroundImage = null;
                aspectRatioPanel.style.backgroundColor = new StyleColor(Color.black);
            }
        }

        /// <summary>
        /// Check whether an event's target or any of its ancestor VisualElements
        /// is a Slider or SliderInt.
        /// </summary>
        private bool IsEventOverSlider(EventBase evt)
        {
            var ve = evt.target as VisualElement;
            // Walk up all parents until either we run out (`ve == null`) or find a Slider/SliderInt
            while (ve != null)
            {
                if (ve is Slider || ve is SliderInt)
                    return true;
                ve = ve.parent;
            }
            return false;
        }

        public void EnableZoom(WheelEvent evt)
        {
            // ─── If the wheel event was over any Slider or SliderInt, exit immediately ───
            if (IsEventOverSlider(evt))
            {
                return;
            }

            // Check if we're currently dragging a green dot
            if (_isDraggingGreenDot && _draggingGreenDot != null)
            {
                // If we're dragging a green dot, send the event to that dot
                EvtGreenDotScroll.Invoke(_draggingGreenDot, evt.delta.y, aspectRatioPanel.contentContainer);
                evt.StopPropagation();
                evt.PreventDefault(); // Also prevent default to ensure the event doesn't go to the camera manager
                return;
            }

            // Ortho preview: allow wheel to drive slice plane zoom
            if (isFullScreenOrtho && !string.IsNullOrEmpty(currentFullScreenPlane))
            {
                HandleOrthoPanelZoom(evt, currentFullScreenPlane);
                evt.StopPropagation();
                evt.PreventDefault();
                return;
            }

            // Otherwise, handle normal zoom behavior
            SplitscreenSetting.EnableCameraMovement();

            // This flag is cleared by the next mouse move, which turns camera movement off again,
            // so wheel zoom enables movement only briefly.
            isZoomEnabled = true;
            evt.StopPropagation();
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            SplitscreenSetting.EnableCameraMovement();
            EvtMouseDown.Invoke(SplitscreenSetting);


            if (evt.button == (int)MouseButton.RightMouse)
            {
                GameObject hitGreenDot = null;

                if (SplitscreenSetting != null && SplitscreenSetting.ViewCameraComponent != null)
                {
                    var cam = SplitscreenSetting.ViewCameraComponent;
                    // Get only the image content rect of the main image area
                    var contentContainer = aspectRatioPanel.contentContainer;
                    var localPos = contentContainer.WorldToLocal(evt.mousePosition);
                    var contentRect = aspectRatioPanel.contentRect;

                    // Convert to normalized [0,1], Y flipped for Unity viewport coordinates
                    Vector2 normalized = Rect.PointToNormalized(contentRect, localPos);
                    Vector2 viewportPoint = new Vector2(normalized.x, 1f - normalized.y);

                    Ray ray = cam.ViewportPointToRay(viewportPoint);

                    // All hits are checked, and the nearest object named "GreenDot" wins, so other
                    // colliders in front do not block dot picking.
                    var hits = Physics.RaycastAll(ray, Mathf.Infinity);
                    float minDistance = float.MaxValue;

                    foreach (var hit in hits)
                    {
                        if (hit.collider.gameObject.name == "GreenDot" && hit.distance < minDistance)
                        {
                            hitGreenDot = hit.collider.gameObject;
                            minDistance = hit.distance;
                        }
                    }
                }


                if (hitGreenDot != null)
                {
                    float currentTime = Time.time;

                    // Check for double right-click on green dot
                    if (_lastRightClickedGreenDot == hitGreenDot &&
                        currentTime - _lastRightClickTime < DOUBLE_RIGHT_CLICK_TIME)
                    {
                        Debug.Log("[SplitscreenView] Double right-click detected on green dot - deleting");

                        // Find the controller and delete the green dot
                        var controller = FindPaneController();
                        if (controller != null)
                        {
                            controller.DeleteGreenDot(hitGreenDot);
                        }

                        // Reset tracking
                        _lastRightClickedGreenDot = null;
                        _lastRightClickTime = 0f;
                    }
                    else
                    {
                        // Start dragging the green dot
                        _isDraggingGreenDot = true;
                        _draggingGreenDot = hitGreenDot;

                        // Disable camera zoom while dragging green dot and restore after drag ends
                        if (SplitscreenSetting != null)
                        {
                            // First disable all camera movement
                            SplitscreenSetting.DisableCameraMovement();

                            // Then specifically disable zoom in the camera movement settings
                            if (SplitscreenSetting.CameraMovementComponent != null &&
                                SplitscreenSetting.CameraMovementComponent.ZoomSettings != null)
                            {
                                SplitscreenSetting.CameraMovementComponent.ZoomSettings.IsZoomEnabled = false;
                            }
                        }

                        // Get the controller and notify it that a green dot is being dragged
                        var controller = FindPaneController();
                        if (controller != null)
                        {
                            // Clear any applied constraints on successive drags
                            controller.ClearDragPlaneForGreenDot(_draggingGreenDot);
                        }

                        // The dot and time are recorded only when a drag starts, so a deletion
                        // resets tracking and a third click starts fresh.
                        _lastRightClickedGreenDot = hitGreenDot;
                        _lastRightClickTime = currentTime;
                    }

                    // Immediate stopping keeps other handlers on this element from treating the
                    // press as a pan.
                    evt.StopImmediatePropagation();
                }
                else
                {
                    // Handle normal right click or panning
                    EvtRightMouseButtonClicked.Invoke(evt.mousePosition,
                    aspectRatioPanel.contentContainer);
                    // The anchor is reset on every move, so each drag event carries the delta
                    // since the previous event, not since the press.
                    startDragPosition = evt.mousePosition;
                    isRightDragging = true;
                }
            }

            if (evt.button == (int)MouseButton.LeftMouse)
            {
                // Determine if it's a double click by checking the time since the last click
                if (Time.time - lastClickTime < doubleClickTime)
                {

                    lastClickTime = 0;
                    EvtLeftMouseButtonDoubleClicked.Invoke(evt.mousePosition,
                    aspectRatioPanel.contentContainer);
                }
                else
                {
                    EvtLeftMouseButtonClicked.Invoke(evt.mousePosition,
                    aspectRatioPanel.contentContainer);
                }

                lastClickTime = Time.time;

            }
        }

        /// <summary>The pane (splitscreen component) controller of this view.</summary>
        private Dravinor.Controllers.SplitscreenComponentController FindPaneController() =>
            UnityEngine.Object.FindObjectsOfType<Dravinor.Controllers.SplitscreenComponentController>().FirstOrDefault(c => c.SplitscreenViewModel == SplitscreenSetting);

        private void OnMouseUp(MouseUpEvent evt)
        {
            // Check if we were dragging a green dot with the right mouse button
            if (_isDraggingGreenDot && evt.button == (int)MouseButton.RightMouse)
            {
                _isDraggingGreenDot = false;

                // Re-enable camera controls after dragging ends
                if (SplitscreenSetting != null)
                {
                    // First re-enable all camera movement
                    SplitscreenSetting.EnableCameraMovement();

                    // Then specifically re-enable zoom in the camera movement settings
                    if (SplitscreenSetting.CameraMovementComponent != null &&
                        SplitscreenSetting.CameraMovementComponent.ZoomSettings != null)
                    {
                        SplitscreenSetting.CameraMovementComponent.ZoomSettings.IsZoomEnabled = true;
                    }
                }

                // Notify the controller that a green dot drag operation has ended
                var controller = FindPaneController();
                if (controller != null && _draggingGreenDot != null)
                {
                    controller.OnGreenDotDragEnded();
                }

                _draggingGreenDot = null;
                evt.StopPropagation();
                return;
            }

            if (evt.button == (int)MouseButton.RightMouse ||
                evt.button == (int)MouseButton.MiddleMouse)
            {
                EvtDragButtonUp.Invoke(evt.mousePosition,
                aspectRatioPanel.contentContainer);
                isRightDragging = false;
            }

            EvtMouseUp.Invoke(SplitscreenSetting);
        }

        private void OnMouseMove(MouseMoveEvent evt)
        {
            // Check if we're actively dragging a green dot
            if (_isDraggingGreenDot && _draggingGreenDot != null)
            {
                // If we're dragging a green dot, send the position to that dot for movement along its axis
                EvtGreenDotDrag.Invoke(_draggingGreenDot, evt.mousePosition, aspectRatioPanel.contentContainer);
                evt.StopPropagation();
                // Don't continue with other behaviors while actively dragging
                return;
            }

            EvtMouseMove.Invoke(evt.mousePosition, aspectRatioPanel.contentContainer);

            if (isZoomEnabled)
            {
                SplitscreenSetting.DisableCameraMovement();
                isZoomEnabled = false;
            }

            if (isRightDragging)
            {
                Logger.LogDebug("in isRightDragging");
                var delta = evt.mousePosition - startDragPosition;
                EvtRightMouseButtonDrag.Invoke(delta, aspectRatioPanel.contentContainer);
                startDragPosition = evt.mousePosition;

                // Prevent original event from proceeding
                evt.StopPropagation();
            }
        }

        public override void Display(in object obj)
        {
            if (obj is SplitscreenViewModel splitscreenViewModel)
            {
                SetBackground(splitscreenViewModel.TargetRenderTexture);

                // Recording takes priority: red replaces both the selection colour and the black
                // border.
                if (splitscreenViewModel.IsRecording)
                {
                    RootVisualElement.parent?.EnableInClassList(RED_BORDER_CLASS, true);
                    RootVisualElement.parent?.EnableInClassList(
                        GetSelectedBorderColorClassName(splitscreenViewModel), false);
                    RootVisualElement.parent?.EnableInClassList(BLACK_BORDER_CLASS, false);
                }
                else
                {
                    RootVisualElement.parent?.EnableInClassList(RED_BORDER_CLASS, false);
                    if (AppPreferences.UI.Visuals.HighlightSplitscreenOnSelection.Get())
                    {
                        RootVisualElement.parent?.EnableInClassList(
                            GetSelectedBorderColorClassName(splitscreenViewModel),
                            splitscreenViewModel.IsSelected
                        );
                    }
                    else
                    {
                        RootVisualElement.parent?.EnableInClassList(
                            GetSelectedBorderColorClassName(splitscreenViewModel),
                            false
                        );
                    }
                    // Black shows whenever the view is not selected, whether highlighting is on or
                    // off.
                    RootVisualElement.parent?.EnableInClassList(
                        BLACK_BORDER_CLASS, !splitscreenViewModel.IsSelected);
                }

                // Update ortho close button visibility without interfering with tooltip elements
                if (orthoCloseButton != null)
                {
                    orthoCloseButton.style.display = splitscreenViewModel.IsShowingOrthoPreview
                        ? DisplayStyle.Flex
                        : DisplayStyle.None;
                }



                // Toggles are updated without notification, so reflecting the model does not fire
                // the asset display event back.
                foreach (string assetId in splitscreenViewModel.EditedSplitscreen.AssetIds)
                {
                    toggleList.Find(toggle => toggle.name == assetId)?.SetValueWithoutNotify(true);
                }

                splitscreenSetting = splitscreenViewModel;
            }
        }

        private string GetSelectedBorderColorClassName(SplitscreenViewModel splitscreenViewModel)
        {
            // The selection border colour follows the first asset's type. Unknown types fall back
            // to gray.
            return splitscreenViewModel.FindFirstAssetType() switch
            {
                AssetType.None => GRAY_BORDER_SELECTED_CLASS,
                AssetType.Volumetric => GREEN_BORDER_CLASS,
                AssetType.Surface => PURPLE_BORDER_CLASS,
                AssetType.Multimedia => BLUE_BORDER_CLASS,
                _ => GRAY_BORDER_SELECTED_CLASS
            };
        }


        public void SetBackground(RenderTexture renderTexture)
        {
            // Re-assigning the same texture is skipped, and null after null is skipped, so the
            // background is rebuilt only on an actual change.
            if (backgroundRenderTexture == renderTexture && renderTexture != null)
            {
                return;
            }
            if (renderTexture == null && backgroundRenderTexture == null)
            {
                return;
            }

            // Set background color to black
            aspectRatioPanel.style.backgroundColor = new StyleColor(Color.black);

            if (renderTexture != null)
            {
                // Set the render texture directly as background
                aspectRatioPanel.style.backgroundImage =
                    new StyleBackground(Background.FromRenderTexture(renderTexture));
                aspectRatioPanel.style.unityBackgroundScaleMode = ScaleMode.ScaleToFit;
            }
            else
            {
                // Clear the background image if there is no render texture
                aspectRatioPanel.style.backgroundImage = null;
            }
            backgroundRenderTexture = renderTexture; // Update the reference
        }

        public void AddSubView(View subView)
        {
            // Index 1 places sub-views right after the aspect panel at index 0, so they layer
            // above the rendered image.
            RootVisualElement.Insert(1, subView.RootVisualElement);

            if (subView is MultimediaAssetView multimediaView)
            {
                addAssetButton.Hide();
                EvtMouseEnterView += () => multimediaView.ToggleButtonGroupVisibility(true);
                EvtMouseLeaveView += () => multimediaView.ToggleButtonGroupVisibility(false);
            }
            else
            {
                // Only the first matching non-multimedia sub-view becomes the locked default
                // asset. Its toggle stays on and disabled.
                if (!isDefaultAssetDisplayInitialized)
                {
                    CustomToggle defaultAssetToggle =
                        toggleList.Find(toggle => toggle.name == subView.Id);

                    if (defaultAssetToggle != null)
                    {
                        // Always show the base asset toggled on
                        defaultAssetToggle.SetValueWithoutNotify(true);

                        defaultAssetToggle.EnableTooltip();
                        defaultAssetToggle.tooltip = "|Cannot toggle off default asset!";
                        defaultAssetToggle.SetEnabled(false);

                        isDefaultAssetDisplayInitialized = true;
                    }
                }

            }
        }

        public void RegisterSubviewEvents(View subView)
        {

        }

        /// <summary>
        /// Sets the progress bar value and makes it visible.
        /// </summary>
        /// <param name="progress">The progress value to set.</param>
        public void SetProgress(float progress)
        {
            isAssetFreshLoad = true;
            progressbarContainer.Show();
            radialProgress.UpdateProgress(progress, 1000);
        }

        /// <summary>
        /// Hides the progress bar, optionally setting its value to 100.
        /// </summary>
        /// <param name="isInstant">If true, hides the progress bar instantly.</param>
        public void HideProgress(bool isInstant)
        {
            // Without a fresh load since the last hide, the bar hides at once instead of animating
            // to 100.
            if (isInstant || !isAssetFreshLoad)
            {
                progressbarContainer.Hide();
                return;
            }
            radialProgress.UpdateProgress(100, 200);
            progressbarContainer.HideAfterMiliseconds(200);
        }

        /// <summary>
        /// Enable Ortho fullscreen preview for a given plane
        /// </summary>
        /// <param name="planeName">xy/xz/yz</param>
        public void ShowFullScreenOrthoWithRegionGrowing(string planeName)
        {
            // Clear drawings when entering fullscreen mode
            ClearDrawings();

            if (SplitscreenSetting == null) return;
            isFullScreenOrtho = true;
            // Plane names are lowercased because every switch and comparison below matches only
            // "xy", "xz", "yz" and "custom".
            currentFullScreenPlane = planeName.ToLower(); // lowercase plane everywhere

            // Create drawing overlay covering the full rect of the aspect panel
            CreateFullScreenDrawingOverlay();
            RegisterOrthoPanelInteractions(fullScreenDrawingOverlay, currentFullScreenPlane);

            // Add the mode toggle and tolerance controls
            AddRegionGrowUIToFullScreen();

            // ─── Add the “Clear Lines” and “Add Lines” buttons in fullscreen mode ───
            AddClearDrawingsButtonToFullScreen();
            AddAddLinesButtonToFullScreen();

            // Set drawing mode to Region by default instead of Freehand
            currentDrawingMode = DrawingMode.Region;
            UpdateDrawingModeButtonText();

            // Reset the last region path index when enabling fullscreen mode
            lastRegionPathIndex = -1;

            Logger.LogDebug(
                $"[SplitscreenComponentView] Enabled fullscreen ortho preview with region growing for {planeName}");
        }

        public void HideFullScreenOrtho()
        {
            // Exiting twice does nothing, so the overlay and buttons are torn down only once.
            if (!isFullScreenOrtho) return;

            // Remove the full screen drawing overlay if it exists
            if (fullScreenDrawingOverlay != null)
            {
                UnregisterOrthoPanelInteractions(fullScreenDrawingOverlay);
                fullScreenDrawingOverlay.RemoveFromHierarchy();
                fullScreenDrawingOverlay = null;
            }

            // Remove fullscreen-specific UI
            RemoveRegionGrowUIFromFullScreen();

            // ─── Remove “Clear Lines” and “Add Lines” buttons when exiting fullscreen ───
            if (clearDrawingsButton != null)
            {
                clearDrawingsButton.RemoveFromHierarchy();
                clearDrawingsButton = null;
            }

            if (addLinesButton != null)
            {
                addLinesButton.RemoveFromHierarchy();
                addLinesButton = null;
            }

            // Clear all drawings from the fullscreen view
            ClearDrawings();

            isFullScreenOrtho = false;
            currentFullScreenPlane = null;

            Logger.LogDebug("[SplitscreenComponentView] Disabled fullscreen ortho preview");
        }

        /// <summary>
        /// Creates a transparent overlay over the entire AspectRatioPanel in fullscreen mode,
        /// so that the drawing code can operate correctly whichever panel occupies it.
        /// </summary>
        private void CreateFullScreenDrawingOverlay()
        {
            // Re-entering fullscreen detaches the old overlay first, so two overlays never stack
            // and paint twice.
            if (fullScreenDrawingOverlay != null)
            {
                // Remove existing if we re-enter fullscreen
                fullScreenDrawingOverlay.RemoveFromHierarchy();
            }

            // The overlay catches mouse events for drawing

            // Create our fullscreen overlay
            fullScreenDrawingOverlay = new VisualElement();
            fullScreenDrawingOverlay.name = "fullscreen-drawing-overlay";
            // Make it cover entire AspectRatioPanel
            fullScreenDrawingOverlay.style.position = Position.Absolute;
            fullScreenDrawingOverlay.style.left = 0;
            fullScreenDrawingOverlay.style.top = 0;
            fullScreenDrawingOverlay.style.right = 0;
            fullScreenDrawingOverlay.style.bottom = 0;
            fullScreenDrawingOverlay.pickingMode = PickingMode.Position;

            // Fully transparent overlay - must have very small non-zero alpha to receive input
            // On some devices, completely transparent elements may not receive input events
            fullScreenDrawingOverlay.style.backgroundColor = new StyleColor(new Color(0f, 0f, 0f, 0.01f));

            // Make sure it's on top of any children
            aspectRatioPanel.Add(fullScreenDrawingOverlay);

            Logger.LogDebug("[SplitscreenComponentView] Created fullscreen drawing overlay");
        }

        /// <summary>
        /// Adds the drawing mode toggle and the “+ / −” tolerance buttons in fullscreen mode.
        /// </summary>
        private void AddRegionGrowUIToFullScreen()
        {
            if (aspectRatioPanel == null) return;
            float yOffset = 35f;

            // ─── ADD DRAWING MODE TOGGLE BUTTON ───

            // Create the drawing mode toggle button
            if (drawingModeToggleButton == null)
            {
                drawingModeToggleButton = new Button();
                drawingModeToggleButton.name = "drawing-mode-toggle-button";
            }
            drawingModeToggleButton.text = $"Mode: {currentDrawingMode.ToString()}";

            drawingModeToggleButton.style.position = Position.Absolute;
            drawingModeToggleButton.style.top = yOffset;
            drawingModeToggleButton.style.right = 4;
            drawingModeToggleButton.style.width = 100;
            drawingModeToggleButton.style.height = 20;
            drawingModeToggleButton.style.fontSize = 12;
            drawingModeToggleButton.style.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            drawingModeToggleButton.style.color = Color.white;
            drawingModeToggleButton.style.borderTopLeftRadius = 4;
            drawingModeToggleButton.style.borderTopRightRadius = 4;
            drawingModeToggleButton.style.borderBottomLeftRadius = 4;
            drawingModeToggleButton.style.borderBottomRightRadius = 4;

            // Register callback
            drawingModeToggleButton.clicked -= ToggleDrawingMode;
            drawingModeToggleButton.clicked += ToggleDrawingMode;

            RootVisualElement.Add(drawingModeToggleButton);
            drawingModeToggleButton.BringToFront();

            // Create a label to show current tolerance

            // Create the label if it doesn't exist
            if (toleranceLabel == null)
            {
                toleranceLabel = new Label();
                toleranceLabel.name = "tolerance-label";
            }
            toleranceLabel.text = $"T: {regionGrowTolerance:F1}";

            toleranceLabel.style.position = Position.Absolute;
            toleranceLabel.style.top = yOffset + 25;
            toleranceLabel.style.right = 140;
            toleranceLabel.style.width = 50;
            toleranceLabel.style.height = 20;
            toleranceLabel.style.fontSize = 11;
            toleranceLabel.style.color = Color.white;
            toleranceLabel.style.unityTextAlign = TextAnchor.MiddleCenter;

            // Add it to the root so it's in the root's coordinate space
            RootVisualElement.Add(toleranceLabel);
            toleranceLabel.BringToFront();

            // ─── ADD “Tolerance +” / “Tolerance −” BUTTONS ───

            // Create the + button if it doesn't exist
            if (growRegionButton == null)
            {
                growRegionButton = new Button();
                growRegionButton.name = "region-grow-button";
            }
            growRegionButton.text = "+";

            growRegionButton.style.position = Position.Absolute;
            growRegionButton.style.top = yOffset + 25;
            growRegionButton.style.right = 110;
            growRegionButton.style.width = 28;
            growRegionButton.style.height = 20;
            growRegionButton.style.fontSize = 14;
            growRegionButton.style.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            growRegionButton.style.color = Color.white;
            growRegionButton.style.borderTopLeftRadius = 4;
            growRegionButton.style.borderTopRightRadius = 4;
            growRegionButton.style.borderBottomLeftRadius = 4;
            growRegionButton.style.borderBottomRightRadius = 4;

            // ALWAYS unregister any previous callbacks first
            growRegionButton.clicked -= OnGrowRegionClicked;
            growRegionButton.clicked += OnGrowRegionClicked;

            // Add it to the root
            RootVisualElement.Add(growRegionButton);
            growRegionButton.BringToFront();

            // Create the − button if it doesn't exist
            if (shrinkRegionButton == null)
            {
                shrinkRegionButton = new Button();
                shrinkRegionButton.name = "region-shrink-button";
            }
            shrinkRegionButton.text = "-";

            shrinkRegionButton.style.position = Position.Absolute;
            shrinkRegionButton.style.top = yOffset + 25;
            shrinkRegionButton.style.right = 80;
            shrinkRegionButton.style.width = 28;
            shrinkRegionButton.style.height = 20;
            shrinkRegionButton.style.fontSize = 14;
            shrinkRegionButton.style.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            shrinkRegionButton.style.color = Color.white;
            shrinkRegionButton.style.borderTopLeftRadius = 4;
            shrinkRegionButton.style.borderTopRightRadius = 4;
            shrinkRegionButton.style.borderBottomLeftRadius = 4;
            shrinkRegionButton.style.borderBottomRightRadius = 4;

            // ALWAYS unregister any previous callbacks first
            shrinkRegionButton.clicked -= OnShrinkRegionClicked;
            shrinkRegionButton.clicked += OnShrinkRegionClicked;

            // Add it to the root
            RootVisualElement.Add(shrinkRegionButton);
            shrinkRegionButton.BringToFront();
        }

        /// <summary>
        /// Removes the region-grow controls and measurement labels when exiting fullscreen.
        /// </summary>
        private void RemoveRegionGrowUIFromFullScreen()
        {
            if (drawingModeToggleButton != null)
            {
                drawingModeToggleButton.RemoveFromHierarchy();
                drawingModeToggleButton = null;
            }
            if (toleranceLabel != null)
            {
                toleranceLabel.RemoveFromHierarchy();
                toleranceLabel = null;
            }
            if (growRegionButton != null)
            {
                growRegionButton.RemoveFromHierarchy();
                growRegionButton = null;
            }
            if (shrinkRegionButton != null)
            {
                shrinkRegionButton.RemoveFromHierarchy();
                shrinkRegionButton = null;
            }
            if (regionCircumferenceLabel != null)
            {
                regionCircumferenceLabel.RemoveFromHierarchy();
                regionCircumferenceLabel = null;
            }
            if (regionAreaLabel != null)
            {
                regionAreaLabel.RemoveFromHierarchy();
                regionAreaLabel = null;
            }
            if (lineLengthLabel != null)
            {
                lineLengthLabel.RemoveFromHierarchy();
                lineLengthLabel = null;
            }
        }

        /// <summary>
        /// Creates and adds a “Clear Lines” button in fullscreen mode, so users can wipe all lines.
        /// </summary>
        private void AddClearDrawingsButtonToFullScreen()
        {
            // Create the button if it doesn't exist
            if (clearDrawingsButton == null)
            {
                clearDrawingsButton = new Button();
                clearDrawingsButton.name = "clear-drawings-button";
            }
            clearDrawingsButton.text = "Clear Lines";

            // Position it near the top-left corner
            clearDrawingsButton.style.position = Position.Absolute;
            clearDrawingsButton.style.top = 35;
            clearDrawingsButton.style.left = 35;
            clearDrawingsButton.style.height = 20;
            clearDrawingsButton.style.fontSize = 12;
            clearDrawingsButton.style.backgroundColor = new StyleColor(new Color(0.2f, 0.2f, 0.2f, 0.8f));
            clearDrawingsButton.style.color = Color.white;
            clearDrawingsButton.style.borderTopLeftRadius = 4;
            clearDrawingsButton.style.borderTopRightRadius = 4;
            clearDrawingsButton.style.borderBottomLeftRadius = 4;
            clearDrawingsButton.style.borderBottomRightRadius = 4;
            clearDrawingsButton.pickingMode = PickingMode.Position;

            // Register callback
            clearDrawingsButton.clicked -= OnClearDrawingsClicked;
            clearDrawingsButton.clicked += OnClearDrawingsClicked;

            // Add it to the root so it's always visible
            RootVisualElement.Add(clearDrawingsButton);
            clearDrawingsButton.BringToFront();
        }

        /// <summary>
        /// Creates and adds an "Add Lines" button in fullscreen mode,
        /// so users can commit their temporary lines to the 3D view.
        /// </summary>
        private void AddAddLinesButtonToFullScreen()
        {
            // Create the button if it doesn't exist
            if (addLinesButton == null)
            {
                addLinesButton = new Button();
                addLinesButton.name = "add-lines-button";
            }
            addLinesButton.text = "Add Lines";

            // Position it below the clear button
            addLinesButton.style.position = Position.Absolute;
            addLinesButton.style.top = 60; // a bit below the clearDrawings button
            addLinesButton.style.left = 35;
            addLinesButton.style.height = 20;
            addLinesButton.style.fontSize = 12;
            addLinesButton.style.backgroundColor = new StyleColor(new Color(0.2f, 0.2f, 0.2f, 0.8f));
            addLinesButton.style.color = Color.white;
            addLinesButton.style.borderTopLeftRadius = 4;
            addLinesButton.style.borderTopRightRadius = 4;
            addLinesButton.style.borderBottomLeftRadius = 4;
            addLinesButton.style.borderBottomRightRadius = 4;
            addLinesButton.pickingMode = PickingMode.Position;

            // Register callback
            addLinesButton.clicked -= OnAddLinesClicked;
            addLinesButton.clicked += OnAddLinesClicked;

            // Add to root
            RootVisualElement.Add(addLinesButton);
            addLinesButton.BringToFront();
        }

        /// <summary>
        /// Toggle between drawing modes
        /// </summary>
        private void ToggleDrawingMode()
        {
            // Modes cycle in declaration order: Line, Freehand, Region, then back to Line.
            currentDrawingMode = (DrawingMode)(((int)currentDrawingMode + 1) % Enum.GetValues(typeof(DrawingMode)).Length);
            UpdateDrawingModeButtonText();
        }

        /// <summary>
        /// Update the drawing mode button text
        /// </summary>
        private void UpdateDrawingModeButtonText()
        {
            if (drawingModeToggleButton != null)
            {
                drawingModeToggleButton.text = $"Mode: {currentDrawingMode.ToString()}";
            }
        }

        /// <summary>
        /// Handler for when the "+" (Grow) button is clicked.
        /// Increases tolerance and recalculates from the last seed point.
        /// </summary>
        private void OnGrowRegionClicked()
        {
            // Without a previous seed the buttons do nothing, and the tolerance does not change.
            if (lastRegionSeedLocal.HasValue && lastRegionTarget != null)
            {
                // Increase tolerance
                regionGrowTolerance = Mathf.Clamp(regionGrowTolerance + REGION_TOLERANCE_STEP,
                                                REGION_TOLERANCE_MIN, REGION_TOLERANCE_MAX);

                // Update the tolerance label
                if (toleranceLabel != null)
                {
                    toleranceLabel.text = $"T: {regionGrowTolerance:F1}";
                }

                Logger.LogDebug($"[RegionGrow] Increased tolerance to {regionGrowTolerance}");

                // Recompute from the last seed with the new tolerance
                RegionGrowFromSeed(lastRegionSeedLocal.Value, lastRegionTarget);
            }
        }

        /// <summary>
        /// Handler for when the "−" (Shrink) button is clicked.
        /// Decreases tolerance and recalculates from the last seed point.
        /// </summary>
        private void OnShrinkRegionClicked()
        {
            // The same rule as growing applies: nothing happens until a region seed exists.
            if (lastRegionSeedLocal.HasValue && lastRegionTarget != null)
            {
                // Decrease tolerance
                regionGrowTolerance = Mathf.Clamp(regionGrowTolerance - REGION_TOLERANCE_STEP,
                                                REGION_TOLERANCE_MIN, REGION_TOLERANCE_MAX);

                // Update the tolerance label
                if (toleranceLabel != null)
                {
                    toleranceLabel.text = $"T: {regionGrowTolerance:F1}";
                }

                Logger.LogDebug($"[RegionGrow] Decreased tolerance to {regionGrowTolerance}");

                // Recompute from the last seed with the new tolerance
                RegionGrowFromSeed(lastRegionSeedLocal.Value, lastRegionTarget);
            }
        }

        /// <summary>
        /// Called when the “Clear Lines” button is clicked in fullscreen.
        /// </summary>
        private void OnClearDrawingsClicked()
        {
            Logger.LogDebug("Clear Lines button clicked");
            EvtClearAllDrawingsClicked.Invoke();
        }

        /// <summary>
        /// Called when the "Add Lines" button is clicked in fullscreen.
        /// </summary>
        private void OnAddLinesClicked()
        {
            Logger.LogDebug("Add Lines button clicked");
            EvtAddLinesClicked.Invoke();
        }

        /// <summary>
        /// For an orthographic panel (or fullscreen ortho preview),
        /// set up zoom + drawn line interactions using the volVM’s camera and RenderTexture.
        /// </summary>
        private void RegisterOrthoPanelInteractions(VisualElement panel, string plane)
        {
            // 1) Zoom
            panel.RegisterCallback<WheelEvent>(evt =>
            {
                HandleOrthoPanelZoom(evt, plane);
            }, TrickleDown.TrickleDown);

            // 2) Handle mouse button press/release/move for drawing
            panel.RegisterCallback<MouseDownEvent>(evt =>
            {
                Logger.LogDebug($"Mouse DOWN in {plane} panel. Button: {evt.button}, Position: {evt.localMousePosition}");

                // Middle-click is left to the camera for panning
                if (evt.button == 2) { evt.StopPropagation(); return; }

                // Right-click for drawing lines
                if (evt.button == 1) // Right mouse button
                {
                    // Drawing only starts on the xy panel or while the fullscreen preview is
                    // active. The same condition gates move, up and repaint, so all four handlers
                    // agree.
                    if (plane == "xy" || isFullScreenOrtho) // Allow drawing to start on normal 'xy' panel OR enlarged fullscreen panel
                    {
                        // REGION GROWING MODE
                        if (currentDrawingMode == DrawingMode.Region)
                        {
                            // Save seed for possible re-grow in “+/−”
                            lastRegionSeedLocal = evt.localMousePosition;
                            lastRegionTarget = panel;

                            RegionGrowFromSeed(evt.localMousePosition, panel);
                            evt.StopPropagation();
                            return;
                        }

                        // Normal line/freehand drawing logic
                        Logger.LogDebug($"RIGHT MOUSE DOWN in {plane} panel: starting drawing at {evt.localMousePosition}");
                        isDrawingLine = true;

                        if (currentDrawingMode == DrawingMode.Line)
                        {
                            // If the ray misses, drawStartWorld keeps whatever the previous line
                            // left there, while isDrawingLine is still set.
                            if (TryGetWorldPosition(panel, evt.localMousePosition, plane, out Vector3 worldPosDown))
                            {
                                drawStartWorld = worldPosDown;
                                drawCurrentWorld = worldPosDown;
                                Logger.LogDebug($"Started line at world position: {worldPosDown}");
                            }
                            currentDrawingPathWorld = null;
                        }
                        else // FREEHAND
                        {
                            // In freehand mode a path is started even when the first point misses.
                            // Points are added once the cursor reaches the slice.
                            currentDrawingPathWorld = new List<Vector3>();
                            if (TryGetWorldPosition(panel, evt.localMousePosition, plane, out Vector3 worldPosDown))
                            {
                                currentDrawingPathWorld.Add(worldPosDown);
                                Logger.LogDebug($"Started freehand path at world position: {worldPosDown}");
                            }
                        }
                        panel.MarkDirtyRepaint();
                        evt.StopPropagation();
                    }
                }
            }, TrickleDown.NoTrickleDown);

            // 3) MouseMove: update line or path while drawing
            panel.RegisterCallback<MouseMoveEvent>(evt =>
            {
                if (isDrawingLine && (plane == "xy" || isFullScreenOrtho))
                {
                    Logger.LogDebug($"MOUSE MOVE while drawing: current pos={evt.localMousePosition}");

                    if (currentDrawingMode == DrawingMode.Line)
                    {
                        if (TryGetWorldPosition(panel, evt.localMousePosition, plane, out Vector3 worldPosMove))
                        {
                            drawCurrentWorld = worldPosMove;
                            Logger.LogDebug($"Updated line end to world position: {worldPosMove}");
                        }
                    }
                    else // FREEHAND
                    {
                        if (currentDrawingPathWorld != null && TryGetWorldPosition(panel, evt.localMousePosition, plane, out Vector3 worldPosMove))
                        {
                            // Moves of 0.001 world units or less are not recorded, so holding the
                            // mouse still does not pile up duplicate points.
                            if (currentDrawingPathWorld.Count == 0 ||
                                Vector3.Distance(
                                    currentDrawingPathWorld[currentDrawingPathWorld.Count - 1],
                                    worldPosMove
                                ) > 0.001f)
                            {
                                currentDrawingPathWorld.Add(worldPosMove);
                                Logger.LogDebug($"Added path point at world position: {worldPosMove}");
                            }
                        }
                    }
                    panel.MarkDirtyRepaint();
                    evt.StopPropagation();
                }
            }, TrickleDown.NoTrickleDown);


            // 4) MouseUp: finalize the line or freehand path
            panel.RegisterCallback<MouseUpEvent>(evt =>
            {
                Logger.LogDebug($"Mouse UP in {plane} panel. Button: {evt.button}, Drawing: {isDrawingLine}");
                if (evt.button == 1 && isDrawingLine) // RIGHT BUTTON
                {
                    if (plane == "xy" || isFullScreenOrtho)
                    {
                        Logger.LogDebug("RIGHT MOUSE UP in " + plane + " panel: finishing drawing");
                        isDrawingLine = false;

                        if (currentDrawingMode == DrawingMode.Line)
                        {
                            // The flag is appended in step with the line, so drawnLinesWorld and
                            // linesAddedTo3D keep matching indices.
                            drawnLinesWorld.Add(new Vector3[] { drawStartWorld, drawCurrentWorld });
                            linesAddedTo3D.Add(false);

                            // Check for ortho preview
                            if (isFullScreenOrtho)
                            {
                                // Get volVM and scale the line length
                                var volVM = GetAssociatedVolumetricAssetViewModel();
                                if (volVM != null)
                                {
                                    // Line length is shown only in fullscreen, as world distance
                                    // times the conversion factor. With a factor of 128 per world
                                    // unit, 0.5 world units shows 64.
                                    float millimetresPerWorld = EstimateMillimetresPerWorldUnit(volVM);
                                    float worldDist = Vector3.Distance(drawStartWorld, drawCurrentWorld);
                                    float lengthMm = worldDist * millimetresPerWorld;
                                    ShowLineLength(lengthMm);
                                }
                            }
                        }
                        else if (currentDrawingPathWorld != null && currentDrawingPathWorld.Count > 1)
                        {
                            drawnPathsWorld.Add(new List<Vector3>(currentDrawingPathWorld));
                            pathsAddedTo3D.Add(false);
                        }
                        currentDrawingPathWorld = null;
                        panel.MarkDirtyRepaint();
                        evt.StopPropagation();
                    }
                }
            }, TrickleDown.NoTrickleDown);


            // 5) Overlay painting (generateVisualContent)
            panel.generateVisualContent += (ctx) =>
            {
                // The in-progress shape is drawn first, then stored lines and paths, and the seed
                // crosshair last, so the crosshair sits on top of the outline.
                if (plane != "xy" && !isFullScreenOrtho) return;
                var volVM = GetAssociatedVolumetricAssetViewModel();
                if (volVM == null) return;
                var cam = GetSliceCamera(volVM, plane);
                if (cam == null) return;

                // --- Current drawing (in progress) ---
                if (isDrawingLine)
                {
                    if (currentDrawingMode == DrawingMode.Line)
                    {
                        Vector2 screenStart = WorldToScreenInOverlay(drawStartWorld, cam, panel, plane, volVM);
                        Vector2 screenEnd = WorldToScreenInOverlay(drawCurrentWorld, cam, panel, plane, volVM);
                        DrawLine(ctx, screenStart, screenEnd, DRAWING_LINE_COLOR, LINE_THICKNESS);
                    }
                    else if (currentDrawingPathWorld != null && currentDrawingPathWorld.Count > 1)
                    {
                        for (int i = 1; i < currentDrawingPathWorld.Count; i++)
                        {
                            Vector2 screenStart = WorldToScreenInOverlay(currentDrawingPathWorld[i - 1], cam, panel, plane, volVM);
                            Vector2 screenEnd = WorldToScreenInOverlay(currentDrawingPathWorld[i], cam, panel, plane, volVM);
                            DrawLine(ctx, screenStart, screenEnd, DRAWING_LINE_COLOR, LINE_THICKNESS);
                        }
                    }
                }

                // --- Line segments ---
                for (int lineIdx = 0; lineIdx < drawnLinesWorld.Count; lineIdx++)
                {
                    var segment = drawnLinesWorld[lineIdx];
                    if (segment.Length == 2)
                    {
                        // The bounds check falls back to the drawing colour if the flag list is
                        // shorter than the line list.
                        Color color = (lineIdx < linesAddedTo3D.Count && linesAddedTo3D[lineIdx])
                            ? ADDED_TO_3D_LINE_COLOR
                            : DRAWING_LINE_COLOR;
                        Vector2 screenStart = WorldToScreenInOverlay(segment[0], cam, panel, plane, volVM);
                        Vector2 screenEnd = WorldToScreenInOverlay(segment[1], cam, panel, plane, volVM);
                        DrawLine(ctx, screenStart, screenEnd, color, LINE_THICKNESS);
                    }
                }

                // --- Freehand/polyline paths ---
                for (int w = 0; w < drawnPathsWorld.Count; w++)
                {
                    var path = drawnPathsWorld[w];
                    if (path != null && path.Count >= 2)
                    {
                        Color color = (w < pathsAddedTo3D.Count && pathsAddedTo3D[w])
                            ? ADDED_TO_3D_LINE_COLOR
                            : DRAWING_LINE_COLOR;
                        for (int i = 1; i < path.Count; i++)
                        {
                            Vector2 screenStart = WorldToScreenInOverlay(path[i - 1], cam, panel, plane, volVM);
                            Vector2 screenEnd = WorldToScreenInOverlay(path[i], cam, panel, plane, volVM);
                            DrawLine(ctx, screenStart, screenEnd, color, LINE_THICKNESS);
                        }
                        // Close the loop for paths with more than two points
                        if (path.Count > 2)
                        {
                            Vector2 screenStart = WorldToScreenInOverlay(path[path.Count - 1], cam, panel, plane, volVM);
                            Vector2 screenEnd = WorldToScreenInOverlay(path[0], cam, panel, plane, volVM);
                            DrawLine(ctx, screenStart, screenEnd, color, LINE_THICKNESS);
                        }
                    }
                }

                // Display the region grow seed as a yellow crosshair
                if (lastRegionSeedWorld != Vector3.zero && lastRegionPathIndex >= 0)
                {
                    Vector2 screenPos = WorldToScreenInOverlay(lastRegionSeedWorld, cam, panel, plane, volVM);
                    float size = 8f;
                    DrawLine(ctx, screenPos + new Vector2(-size, 0), screenPos + new Vector2(size, 0), Color.yellow, 2f);
                    DrawLine(ctx, screenPos + new Vector2(0, -size), screenPos + new Vector2(0, size), Color.yellow, 2f);
                    var p = ctx.painter2D;
                    p.strokeColor = Color.yellow;
                    p.lineWidth = 1.5f;
                    p.BeginPath();
                    p.Arc(screenPos, size * 1.5f, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
                    p.Stroke();
                }
            };
            panel.pickingMode = PickingMode.Position;

            // Set background color to a very small alpha to ensure it receives input events
            if (panel.style.backgroundColor.value.a < 0.01f)
            {
                panel.style.backgroundColor = new StyleColor(new Color(0f, 0f, 0f, 0.01f));
            }

            // Log panel details to verify it's receiving mouse events
            Logger.LogDebug($"Registered interactions for {plane} panel. Panel name: {panel.name}, PickingMode: {panel.pickingMode}");
        }

        /// <summary>
        /// Removes the overlay painting callbacks from a panel.
        /// </summary>
        private void UnregisterOrthoPanelInteractions(VisualElement panel)
        {
            // Only the painter callback is detached. The mouse and wheel lambdas stay on the
            // element, which is then removed from the hierarchy by the caller.
            panel.generateVisualContent = null;
        }

        /// <summary>
        /// Handles zoom for the user-specified slice camera (xy/xz/yz/custom)
        /// in either a normal panel or the fullscreen overlay.
        /// </summary>
        private void HandleOrthoPanelZoom(WheelEvent evt, string plane)
        {
            // Get the volumetric VM
            VolumetricAssetViewModel volVM = GetAssociatedVolumetricAssetViewModel();
            if (volVM == null)
                return;

            // Find the zoomable camera
            Camera zoomCam = GetSliceCamera(volVM, plane);
            if (zoomCam == null)

                return;

            Debug.Log($"[OrthoZoom] plane={plane}, delta={evt.delta}, currentOrtho={zoomCam.orthographic}, orthoSize={zoomCam.orthographicSize}, fov={zoomCam.fieldOfView}");

            // We can read the wheel delta from evt.delta.y
            float scrollAmount = evt.delta.y;
            // Near-zero deltas are ignored, so the camera is not re-rendered for them.
            if (Mathf.Abs(scrollAmount) < 0.01f)
                return;

            if (zoomCam.orthographic)
            {
                // ortho-based zoom: scale the orthographic size by the scroll amount
                float zoomFactor = 1f + (scrollAmount * 0.05f);

                if (zoomFactor < 0.1f) zoomFactor = 0.1f; // Prevent negative or too small zoom factor
                zoomCam.orthographicSize = Mathf.Clamp(
                    zoomCam.orthographicSize * zoomFactor,
                    0.0001f,
                    100000f
                );

                // The custom plane keeps its own zoom state in the view model. The same factor is
                // passed on so that state matches the camera's new size.
                if (plane == "custom" && volVM != null)      // keep scale in sync
                    volVM.AdjustCustomOrthoZoom(zoomFactor);

            }
            else
            {
                // perspective-based zoom
                float fovChange = scrollAmount * 1.5f;
                float newFov = zoomCam.fieldOfView + fovChange;
                zoomCam.fieldOfView = Mathf.Clamp(newFov, 5f, 120f);
            }

            // Re-render this camera immediately, so user sees the zoom sooner
            zoomCam.Render();

            // Then, re-paint the UI
            var panel = evt.target as VisualElement;
            panel?.MarkDirtyRepaint();
            Debug.Log($"[OrthoZoom] Updated -> orthoSize={zoomCam.orthographicSize}, fov={zoomCam.fieldOfView}");

            // Prevent further zoom (the default zoom in SplitscreenComponentView)
            evt.StopPropagation();
        }

        /// <summary>
        /// Tries to find the 3D world position of a point on the given RenderTexture panel.
        /// Returns false if the corresponding slicing plane is not found or no intersection.
        /// </summary>
        /// <param name="targetElement">Either 'xyPanel' or the fullscreenDrawingOverlay</param>
        /// <param name="localPos">Mouse position in local coords</param>
        /// <param name="plane">"xy","xz","yz","custom"</param>
        /// <param name="worldPos">Out world position</param>
        private bool TryGetWorldPosition(VisualElement targetElement,
                                         Vector2 localPos,
                                         string plane,
                                         out Vector3 worldPos)
        {
            worldPos = Vector3.zero;

            var volVM = GetAssociatedVolumetricAssetViewModel();
            if (volVM == null) return false;

            Camera cam = GetSliceCamera(volVM, plane);
            if (cam == null) return false;

            Rect imageContentRect = GetImageContentRectInOverlay(targetElement, plane, volVM);
            if (imageContentRect.width <= 0 || imageContentRect.height <= 0)
                return false;

            // Check if the click is inside the image/render content rect
            if (!imageContentRect.Contains(localPos))
            {
                Logger.LogWarning($"Click outside image content area: localPos={localPos}, contentRect={imageContentRect}");
                return false;
            }

            // Map to normalized (0-1) within actual image content
            Vector2 rel = new Vector2(localPos.x - imageContentRect.xMin, localPos.y - imageContentRect.yMin);
            Vector2 normalized = new Vector2(
                rel.x / imageContentRect.width,
                rel.y / imageContentRect.height
            );
            normalized.y = 1f - normalized.y; // Flip Y for Unity
            normalized.x = Mathf.Clamp01(normalized.x);
            normalized.y = Mathf.Clamp01(normalized.y);

            Ray ray = cam.ViewportPointToRay(normalized);
            // Each plane is hit only on its own slicing layer, so a ray through overlapping planes
            // resolves to the plane that is being viewed. An unknown plane name yields no mask and
            // no hit.
            string layerMask = plane switch
            {
                "xy" => "SlicingPlaneXY",
                "xz" => "SlicingPlaneXZ",
                "yz" => "SlicingPlaneYZ",
                "custom" => "CustomSlicingPlane",
                _ => null
            };
            if (layerMask == null)
                return false;

            if (Physics.Raycast(ray, out RaycastHit hit, 1000f, LayerMask.GetMask(layerMask)))
            {
                worldPos = hit.point;
                Logger.LogDebug($"Ray hit at world={worldPos}, norm={normalized}, local={localPos}");
                return true;
            }

            // Log rays that miss
            Logger.LogWarning($"Ray miss for {plane}: norm={normalized}, dir={ray.direction}");
            return false;
        }


        /// <summary>
        /// A simple helper to compute the actual image content rect within any overlay panel (not just xyPanel!).
        /// </summary>
        private Rect GetImageContentRectInOverlay(VisualElement overlayElement, string planeName, VolumetricAssetViewModel volVM)
        {
            float panelWidth = overlayElement.resolvedStyle.width;
            float panelHeight = overlayElement.resolvedStyle.height;

            // Without a view model, a sized panel or a texture, the whole panel is treated as
            // image content, so mapping degrades to panel-relative coordinates.
            if (volVM == null || panelWidth <= 0 || panelHeight <= 0)
                return new Rect(0, 0, panelWidth, panelHeight);

            RenderTexture rt = planeName switch
            {
                "xy" => volVM.xyRenderTexture,
                "xz" => volVM.xzRenderTexture,
                "yz" => volVM.yzRenderTexture,
                "custom" => volVM.customOrthoRenderTexture,
                _ => null
            };
            if (rt == null || rt.width <= 0 || rt.height <= 0)
                return new Rect(0, 0, panelWidth, panelHeight);

            // Aspect-fit: compute the image area inside the panel
            float imageWidth = rt.width;
            float imageHeight = rt.height;
            float effectiveWidth = panelWidth, effectiveHeight = panelHeight;
            float offsetX = 0, offsetY = 0;

            // This is an aspect fit that matches ScaleToFit on the background. With an 800×400
            // panel and a 512×512 texture, the panel aspect (2) exceeds the image aspect (1). The
            // image is then 400 wide and offset 200 from the left.
            float panelAspect = panelWidth / panelHeight;
            float imageAspect = imageWidth / imageHeight;

            if (panelAspect > imageAspect)
            {
                effectiveHeight = panelHeight;
                effectiveWidth = panelHeight * imageAspect;
                offsetX = (panelWidth - effectiveWidth) / 2f;
            }
            else
            {
                effectiveWidth = panelWidth;
                effectiveHeight = panelWidth / imageAspect;
                offsetY = (panelHeight - effectiveHeight) / 2f;
            }

            return new Rect(offsetX, offsetY, effectiveWidth, effectiveHeight);
        }

        /// <summary>
        /// Projects a world position to screen space of the given overlay (not just 'xyPanel').
        /// </summary>
        private Vector2 WorldToScreenInOverlay(Vector3 worldPos, Camera cam, VisualElement overlayElement, string planeName, VolumetricAssetViewModel volVM)
        {
            // Returning zero puts the point at the panel's top-left. Callers draw it anyway, but
            // DrawLine skips segments whose ends both collapse there.
            if (cam == null || volVM == null || overlayElement == null)
                return Vector2.zero;

            Rect imageContentRect = GetImageContentRectInOverlay(overlayElement, planeName, volVM);
            if (imageContentRect.width <= 0 || imageContentRect.height <= 0)
                return Vector2.zero;

            // This is the inverse of TryGetWorldPosition. Viewport Y is flipped back to top-down
            // UI coordinates and offset into the fitted image rect, so drawings line up with the
            // letterboxed image.
            Vector3 viewport = cam.WorldToViewportPoint(worldPos);
            float screenX = viewport.x * imageContentRect.width + imageContentRect.xMin;
            float screenY = (1f - viewport.y) * imageContentRect.height + imageContentRect.yMin;
            return new Vector2(screenX, screenY);
        }

        private void DrawLine(MeshGenerationContext ctx,
                             Vector2 start,
                             Vector2 end,
                             Color color,
                             float thickness)
        {
            // Don't draw lines too small (prevent rendering artifacts)
            if ((start - end).sqrMagnitude < 0.01f)
                return;

            try
            {
                var painter = ctx.painter2D;

                // Get camera zoom for scaling line thickness
                var volVM = GetAssociatedVolumetricAssetViewModel();
                float zoomCompensation = 1.0f;
                if (volVM != null)
                {
                    Camera cam = GetSliceCamera(volVM, currentFullScreenPlane ?? "xy");
                    if (cam != null && cam.orthographic)
                    {
                        // Scale thickness with the orthographic size
                        zoomCompensation = Mathf.Max(0.5f, cam.orthographicSize / 5f);
                    }
                }

                float zoomedThickness = thickness * zoomCompensation;

                painter.strokeColor = color;
                painter.lineWidth = zoomedThickness;

                painter.BeginPath();
                painter.MoveTo(start);
                painter.LineTo(end);
                painter.Stroke();

                // Draw end point circles to make them more visible
                painter.fillColor = color;

                // End caps are 0.7 × the stroke width in radius, so the dots are slightly wider
                // than the stroke.
                float dotSize = zoomedThickness * 0.7f;

                // Start point
                painter.BeginPath();
                painter.Arc(start, dotSize, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
                painter.Fill();

                // End point
                painter.BeginPath();
                painter.Arc(end, dotSize, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
                painter.Fill();

                Logger.LogDebug($"Drew line from {start} to {end} with color {color} and thickness {zoomedThickness}");
            }
            catch (Exception e)
            {
                Logger.LogError($"Error drawing line: {e.Message}\n{e.StackTrace}", null, false);
            }
        }

        /// <summary>
        /// Clears any lines drawn on the Ortho panel
        /// </summary>
        public void ClearDrawings()
        {
            Logger.LogDebug("ClearDrawings method called - clearing all lines");

            isDrawingLine = false;
            // Clearing always resets the mode to Freehand. Entering fullscreen then sets Region
            // after calling this.
            currentDrawingMode = DrawingMode.Freehand;
            drawnLinesWorld.Clear();
            linesAddedTo3D.Clear();
            drawnPathsWorld.Clear();
            pathsAddedTo3D.Clear();
            currentDrawingPathWorld = null;

            drawnPaths.Clear();
            currentDrawingPath = null;

            // Clear any region-grow state:
            lastRegionSeedLocal = null;
            // Zeroing the seed together with setting the index to −1 is what hides the crosshair.
            lastRegionSeedWorld = Vector3.zero;
            lastRegionPathIndex = -1;
            lastRegionTarget = null;

            if (regionCircumferenceLabel != null) { regionCircumferenceLabel.RemoveFromHierarchy(); regionCircumferenceLabel = null; }
            if (regionAreaLabel != null) { regionAreaLabel.RemoveFromHierarchy(); regionAreaLabel = null; }
            if (lineLengthLabel != null) { lineLengthLabel.RemoveFromHierarchy(); lineLengthLabel = null; }

            if (fullScreenDrawingOverlay != null)
            {
                fullScreenDrawingOverlay.MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Mark all current drawings as added to 3D when added to the project
        /// </summary>
        public void MarkLinesAsAddedTo3D()
        {
            Logger.LogDebug("Marking all drawings as added to 3D");
            for (int i = 0; i < drawnLinesWorld.Count; i++)
            {
                while (linesAddedTo3D.Count <= i) linesAddedTo3D.Add(false);
                linesAddedTo3D[i] = true;
            }
            for (int i = 0; i < drawnPathsWorld.Count; i++)
            {
                while (pathsAddedTo3D.Count <= i) pathsAddedTo3D.Add(false);
                pathsAddedTo3D[i] = true;
            }
            if (fullScreenDrawingOverlay != null)
            {
                fullScreenDrawingOverlay.MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Returns a copy of line segments (start, end) drawn in world space,
        /// including all freehand path segments.
        /// </summary>
        public List<Vector3[]> GetDrawnLinesWorld()
        {
            // Start with line segments
            List<Vector3[]> allSegments = new List<Vector3[]>();
            foreach (var seg in drawnLinesWorld)
            {
                if (seg != null && seg.Length == 2)
                    allSegments.Add(new Vector3[] { seg[0], seg[1] });
            }

            // Add segments from freehand or region-grown paths
            foreach (var path in drawnPathsWorld)
            {
                if (path != null && path.Count >= 2)
                {
                    // Each path becomes consecutive open segments, last to first is not added. A
                    // path of n points yields n − 1 segments.
                    for (int i = 0; i < path.Count - 1; i++)
                    {
                        allSegments.Add(new Vector3[] { path[i], path[i + 1] });
                    }
                }
            }

            Logger.LogDebug($"[SplitscreenComponentView] GetDrawnLinesWorld: Returning {allSegments.Count} total segments");
            return allSegments;
        }

        /// <summary>
        /// Returns a deep copy of all freehand (and region-grown) paths as sequences of 3D Vector3 points.
        /// </summary>
        public List<List<Vector3>> GetDrawnPathsWorld()
        {
            // Each inner list is copied, so callers cannot change the stored paths through the
            // result.
            return drawnPathsWorld
                .Select(path => new List<Vector3>(path))
                .ToList();
        }

        // Helper for VolumetricAssetViewModel
        private VolumetricAssetViewModel GetAssociatedVolumetricAssetViewModel()
        {
            return SplitscreenSetting?.GetAssociatedVolumetricAssetViewModel();
        }

        private Camera GetSliceCamera(VolumetricAssetViewModel volVM, string plane)
        {
            if (volVM == null) return null;
            return plane switch
            {
                "xy" => volVM.xyCamera,
                "xz" => volVM.xzCamera,
                "yz" => volVM.yzCamera,
                "custom" => volVM.customOrthoCamera,
                _ => null
            };
        }

        /// <summary>
        /// Performs region growing from a seed point using flood fill algorithm
        /// Target view can be either 'xy' by default or the current fullscreen plane
        /// </summary>
        private void RegionGrowFromSeed(Vector2 localSeedPos, VisualElement targetElement)
        {
            var volVM = GetAssociatedVolumetricAssetViewModel();
            if (volVM == null) { Logger.LogWarning("RegionGrow: Volumetric VM missing"); return; }

            // Use current fullscreen plane if in fullscreen mode
            string planeName = isFullScreenOrtho ? currentFullScreenPlane : "xy";
            Logger.LogDebug($"[RegionGrow] Processing plane: {planeName}, isFullScreen: {isFullScreenOrtho}");

            RenderTexture rt = planeName switch
            {
                "xy" => volVM.xyRenderTexture,
                "xz" => volVM.xzRenderTexture,
                "yz" => volVM.yzRenderTexture,
                "custom" => volVM.customOrthoRenderTexture,
                _ => null
            };

            if (rt == null)
            {
                Logger.LogWarning($"RegionGrow: {planeName} RenderTexture missing");
                if (planeName == "custom" && volVM.customOrthoRenderTexture == null)
                {
                    Logger.LogWarning("CustomOrthoRenderTexture is null - You must first create a custom plane using 3 green dots and the plane button before region growing can work on the custom view.");
                }
                return;
            }

            Logger.LogDebug($"[RegionGrow] RenderTexture found: {rt.width}x{rt.height}");

            // 1) Ensure click is inside image area
            Rect imageContentRect = GetImageContentRectInOverlay(targetElement, planeName, volVM);
            if (!imageContentRect.Contains(localSeedPos))
            {
                Logger.LogWarning("RegionGrow: Seed outside image area");
                return;
            }

            // 2) Map click → RT pixel
            Vector2 rel = new Vector2(
                localSeedPos.x - imageContentRect.xMin,
                localSeedPos.y - imageContentRect.yMin
            );
            // This maps panel-local coordinates to render-texture pixels using the fitted image
            // rect, not the whole panel. For example, with the image drawn 400 px wide, a texture
            // 800 px wide and a click 100 px right of the image's left edge, px = 200. The clamp
            // keeps a click on the far edge at width − 1.
            int px = Mathf.Clamp(Mathf.RoundToInt(rel.x * rt.width / imageContentRect.width), 0, rt.width - 1);
            int py = Mathf.Clamp(Mathf.RoundToInt(rel.y * rt.height / imageContentRect.height), 0, rt.height - 1);

            // 3) Copy RT → Texture2D
            Texture2D tex = new Texture2D(rt.width, rt.height, TextureFormat.RGBA32, false);
            // ReadPixels always reads from RenderTexture.active. The texture is made active only
            // for the copy, and the previous active texture is restored so other rendering is not
            // redirected.
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex.Apply();
            RenderTexture.active = prev;

            // Colour the seed pixel magenta
            var origCol = tex.GetPixel(px, py);
            tex.SetPixel(px, py, Color.magenta);
            tex.Apply();
            // The seed's own colour is put back before the fill, so the mark does not become the seed value.
            tex.SetPixel(px, py, origCol);

            // 4) Grayscale + blur
            var mat = new OpenCVForUnity.CoreModule.Mat(rt.height, rt.width, OpenCVForUnity.CoreModule.CvType.CV_8UC4);
            OpenCVForUnity.UnityUtils.Utils.texture2DToMat(tex, mat);
            var gray = new OpenCVForUnity.CoreModule.Mat();
            OpenCVForUnity.ImgprocModule.Imgproc.cvtColor(mat, gray, OpenCVForUnity.ImgprocModule.Imgproc.COLOR_RGBA2GRAY);
            mat.release();
            var blurred = new OpenCVForUnity.CoreModule.Mat();
            // A 3×3 Gaussian blur evens out single-pixel noise, so the fixed-range fill does not
            // stop at isolated speckles inside an otherwise uniform area.
            OpenCVForUnity.ImgprocModule.Imgproc.GaussianBlur(gray, blurred, new OpenCVForUnity.CoreModule.Size(3, 3), 0);

            // 5) Flood-fill
            var mask = new OpenCVForUnity.CoreModule.Mat(blurred.rows() + 2, blurred.cols() + 2, OpenCVForUnity.CoreModule.CvType.CV_8UC1, new OpenCVForUnity.CoreModule.Scalar(0));
            var seed = new OpenCVForUnity.CoreModule.Point(px, py);
            // Mat.get takes row then column, so the order is (py, px). It is the reverse of the
            // (px, py) order used in the OpenCV Point above.
            var seedVal = blurred.get(py, px);
            Logger.LogDebug($"[RegionGrow] Seed value at ({px},{py}): {seedVal[0]}");

            // With fixed range, a pixel joins the region when its blurred gray value lies within
            // seed ± tolerance. For example, seed 120 with tolerance 5 accepts 115 through 125.
            // Both bounds use the same tolerance, so the range is symmetric around the seed.
            var lo = new OpenCVForUnity.CoreModule.Scalar(regionGrowTolerance); // low tolerance
            var hi = new OpenCVForUnity.CoreModule.Scalar(regionGrowTolerance); // high tolerance
            int conn = 4;
            int newMaskVal = 255;
            // The flag word packs four things. The low bits hold the connectivity (4). Bits 8 to
            // 15 hold the value written into the mask (255). FLOODFILL_MASK_ONLY leaves `blurred`
            // untouched and writes only into `mask`. FLOODFILL_FIXED_RANGE compares every
            // candidate pixel with the seed value rather than with its already-filled neighbour,
            // so the region cannot creep along a slow gradient.
            int flags = conn
                      | newMaskVal << 8
                      | OpenCVForUnity.ImgprocModule.Imgproc.FLOODFILL_MASK_ONLY
                      | OpenCVForUnity.ImgprocModule.Imgproc.FLOODFILL_FIXED_RANGE;

            var boundsRect = new OpenCVForUnity.CoreModule.Rect();
            int filledPixels = OpenCVForUnity.ImgprocModule.Imgproc.floodFill(
                blurred,
                mask,
                seed,
                new OpenCVForUnity.CoreModule.Scalar(255),
                boundsRect,
                lo,
                hi,
                flags
            );
            Logger.LogDebug($"[RegionGrow] Flood fill filled {filledPixels} pixels with tolerance {regionGrowTolerance}");
            gray.release();
            blurred.release();

            // 6) Extract interior region
            var region = new OpenCVForUnity.CoreModule.Mat(mask,
                        new OpenCVForUnity.CoreModule.Rect(1, 1, rt.width, rt.height));
            var clean = new OpenCVForUnity.CoreModule.Mat();
            region.copyTo(clean);

            // Morphological cleanup
            if (OpenCVForUnity.CoreModule.Core.countNonZero(region) > 100)
            {
                var kernel = OpenCVForUnity.ImgprocModule.Imgproc.getStructuringElement(
                    OpenCVForUnity.ImgprocModule.Imgproc.MORPH_ELLIPSE,
                    new OpenCVForUnity.CoreModule.Size(2, 2));
                OpenCVForUnity.ImgprocModule.Imgproc.erode(clean, clean, kernel);
                OpenCVForUnity.ImgprocModule.Imgproc.dilate(clean, clean, kernel);
                kernel.release();
            }

            // 7) Find contours
            var contours = new List<OpenCVForUnity.CoreModule.MatOfPoint>();
            var hierarchy = new OpenCVForUnity.CoreModule.Mat();
            OpenCVForUnity.ImgprocModule.Imgproc.findContours(
                clean,
                contours,
                hierarchy,
                OpenCVForUnity.ImgprocModule.Imgproc.RETR_EXTERNAL,
                OpenCVForUnity.ImgprocModule.Imgproc.CHAIN_APPROX_NONE);

            // cleanup
            hierarchy.release();
            clean.release();
            region.release();
            mask.release();
            UnityEngine.Object.Destroy(tex);
            if (contours.Count == 0)
            {
                Logger.LogDebug("RegionGrow: no contours");
                return;
            }
            Logger.LogDebug($"[RegionGrow] Found {contours.Count} contours");
            for (int i = 0; i < Mathf.Min(3, contours.Count); i++)
            {
                Logger.LogDebug($"[RegionGrow] Contour {i}: area={OpenCVForUnity.ImgprocModule.Imgproc.contourArea(contours[i])}, points={contours[i].toArray().Length}");
            }

            // Find largest
            contours.Sort((a, b) => OpenCVForUnity.ImgprocModule.Imgproc.contourArea(b)
                                     .CompareTo(OpenCVForUnity.ImgprocModule.Imgproc.contourArea(a)));
            var pts = contours[0].toArray();

            // Apply more aggressive smoothing
            OpenCVForUnity.CoreModule.Point[] finalContourPts;

            // First, check if we have way too many points
            if (pts.Length > 500)
            {
                var matOfPoint = new OpenCVForUnity.CoreModule.MatOfPoint2f(pts);
                var approxCurve = new OpenCVForUnity.CoreModule.MatOfPoint2f();
                double epsilon = 0.001 * OpenCVForUnity.ImgprocModule.Imgproc.arcLength(matOfPoint, true);
                OpenCVForUnity.ImgprocModule.Imgproc.approxPolyDP(matOfPoint, approxCurve, epsilon, true);
                finalContourPts = approxCurve.toArray();

                // If the approximation dropped too many points, resample instead
                if (finalContourPts.Length < pts.Length / 10)
                {
                    finalContourPts = SmartSampleContour(pts, 200);
                }
            }
            else
            {
                finalContourPts = pts;
            }

            // Apply a smoothing pass to remove any remaining irregularities
            finalContourPts = SmoothContour(finalContourPts, 2);

            Logger.LogDebug($"[RegionGrow] Contour has {finalContourPts.Length} points after processing");

            // 8) Project onto the plane
            // Retrieve the camera for the region-grow plane
            Logger.LogDebug($"[RegionGrow] Tolerance: {regionGrowTolerance}");
            Camera planeCam = GetSliceCamera(volVM, planeName);
            if (planeCam == null)
            {
                Logger.LogWarning($"RegionGrow: {planeName} camera missing");
                if (planeName == "custom")
                {
                    Logger.LogWarning("Custom ortho camera is null - You must first create a custom plane using 3 green dots and the plane button before region growing can work on the custom view.");
                }
                return;
            }

            Logger.LogDebug($"[RegionGrow] Camera found: ortho={planeCam.orthographic}, pos={planeCam.transform.position}");
            if (planeCam.orthographic)
            {
                Logger.LogDebug($"[RegionGrow] Orthographic size: {planeCam.orthographicSize}");
            }

            // Force render the camera to ensure all planes are in their final positions
            planeCam.Render();

            // Temporarily compensate for the discrepancy between actual camera view and RT
            float scaleX = planeCam.orthographic ? 1f : 1.035f; // Approximate compensation for horizontal direction
            float scaleY = planeCam.orthographic ? 1f : 1.035f; // Approximate compensation for vertical direction

            Logger.LogDebug($"[RegionGrow] Using scaling factors - Horizontal: {scaleX}, Vertical: {scaleY}");

            var worldCloud = new List<Vector3>();

            // Log some sample points from contour
            for (int i = 0; i < Mathf.Min(5, finalContourPts.Length); i++)
            {
                Logger.LogDebug($"[RegionGrow] Point {i}: pixel=({finalContourPts[i].x}, {finalContourPts[i].y})");
            }

            foreach (var p in finalContourPts)
            {
                // Apply compensation for the size discrepancy
                float adjustedPX = (float)p.x * scaleX;
                float adjustedPY = (float)p.y * scaleY;

                // Normalize and then apply the inverse compensation
                float normX = adjustedPX / rt.width;
                // Texture rows count from the top while viewport Y counts from the bottom. The
                // vertical coordinate is flipped, so pixel row 0 maps to viewport y = 1.
                float normY = 1f - (adjustedPY / rt.height);

                // The inverse compensation (needed to cancel out the rendering scaling)
                float compensateX = (scaleX - 1f) * 0.5f;
                float compensateY = (scaleY - 1f) * 0.5f;

                // Apply compensation
                normX -= compensateX;
                normY += compensateY;

                // Get ray and perform raycast
                Ray ray = planeCam.ViewportPointToRay(new Vector2(normX, normY));
                string layerMask = planeName switch
                {
                    "xy" => "SlicingPlaneXY",
                    "xz" => "SlicingPlaneXZ",
                    "yz" => "SlicingPlaneYZ",
                    "custom" => "CustomSlicingPlane",
                    _ => null
                };
                // Contour points whose ray misses the slicing plane are dropped, not approximated.
                // The world polygon can therefore have fewer points than the pixel contour, but it
                // keeps their order.
                if (Physics.Raycast(ray, out RaycastHit hit, 1000f,
                                    LayerMask.GetMask(layerMask)))
                {
                    Vector3 pt = hit.point;
                    worldCloud.Add(pt);
                }
            }

            // At least three world points are needed to form a closed polygon with an area. With
            // fewer, nothing is stored or measured, and any earlier region path stays unchanged.
            if (worldCloud.Count < 3)
            {
                Logger.LogDebug("RegionGrow: path too small");
                return;
            }

            // Also set the seed's world position from its pixel coordinates:
            float adjSX = px * scaleX;  // same “scaleX/ scaleY” used above
            float adjSY = py * scaleY;
            float normXSeed = adjSX / rt.width;
            float normYSeed = 1f - (adjSY / rt.height);

            // Same compensation:
            float compX = (scaleX - 1f) * 0.5f;
            float compY = (scaleY - 1f) * 0.5f;
            normXSeed -= compX;
            normYSeed += compY;

            Ray rayS = planeCam.ViewportPointToRay(new Vector2(normXSeed, normYSeed));
            string layerNameS = planeName switch
            {
                "xy" => "SlicingPlaneXY",
                "xz" => "SlicingPlaneXZ",
                "yz" => "SlicingPlaneYZ",
                "custom" => "CustomSlicingPlane",
                _ => null
            };
            if (Physics.Raycast(rayS, out RaycastHit hitS, 1000f, LayerMask.GetMask(layerNameS)))
            {
                lastRegionSeedWorld = hitS.point;
                Logger.LogDebug($"[RegionGrow] Set seed world position: {lastRegionSeedWorld}");
            }
            else
            {
                Logger.LogWarning("[RegionGrow] Failed to raycast seed position");
            }

            // --- Update the existing path if we have one, or add if we don't ---
            if (lastRegionPathIndex >= 0 && lastRegionPathIndex < drawnPathsWorld.Count)
            {
                // Update existing path instead of adding a new one
                drawnPathsWorld[lastRegionPathIndex] = worldCloud;
                Logger.LogDebug($"[RegionGrow] Replaced existing path at index {lastRegionPathIndex}");
            }
            else
            {
                // No existing region path, add a new one
                drawnPathsWorld.Add(worldCloud);
                pathsAddedTo3D.Add(false); // So this path can be committed
                // The index is taken after Add, so it points at the path just appended. It is
                // reset to −1 by ClearDrawings and on entering fullscreen.
                lastRegionPathIndex = drawnPathsWorld.Count - 1;
                Logger.LogDebug($"[RegionGrow] Added new path at index {lastRegionPathIndex}");
            }

            targetElement.MarkDirtyRepaint();
            targetElement.parent?.MarkDirtyRepaint();

            // In fullscreen, compute and show circumference and area
            if (isFullScreenOrtho)
            {
                // 1) Compute circumference
                float totalWorldLength = 0f;
                // The modulo closes the loop. The last point connects back to the first, so the
                // perimeter includes the closing edge. For a unit square with 4 points, the total
                // is 4.
                for (int i = 0; i < worldCloud.Count; i++)
                {
                    Vector3 start = worldCloud[i];
                    Vector3 end = worldCloud[(i + 1) % worldCloud.Count]; // Wrap around
                    totalWorldLength += Vector3.Distance(start, end);
                }

                // Convert to real-world units using the estimated scaling factor
                float millimetresPerWorld = EstimateMillimetresPerWorldUnit(volVM);
                float lengthMm = totalWorldLength * millimetresPerWorld;
                ShowRegionCircumference(lengthMm);

                // 2) Compute approximate area via polygon triangulation
                //    (assuming the contour is planar).

                // Step A: Compute the centroid of the polygon
                Vector3 centroid = Vector3.zero;
                foreach (var pt in worldCloud)
                {
                    centroid += pt;
                }
                centroid /= worldCloud.Count;

                // Step B: Sum the signed areas of each triangle
                //         formed by (centroid, pointA, pointB).
                float totalAreaWorld = 0f;
                Vector3 crossSum = Vector3.zero;
                for (int i = 0; i < worldCloud.Count; i++)
                {
                    Vector3 p1 = worldCloud[i] - centroid;
                    Vector3 p2 = worldCloud[(i + 1) % worldCloud.Count] - centroid;

                    // p1 x p2 is twice the triangle's signed area, along the plane's normal
                    Vector3 cross = Vector3.Cross(p1, p2);
                    crossSum += cross;
                }
                totalAreaWorld = crossSum.magnitude * 0.5f;

                // Step C: Convert area in world-space => real-world area
                float areaMmSq = totalAreaWorld * (millimetresPerWorld * millimetresPerWorld);

                // Step D: Display it on-screen
                ShowRegionArea(areaMmSq);
            }
        }

        /// <summary>
        /// Resamples a contour to a target number of points using a smart distribution
        /// that preserves more points in areas of high curvature
        /// </summary>
        private OpenCVForUnity.CoreModule.Point[] SmartSampleContour(OpenCVForUnity.CoreModule.Point[] contour, int targetPoints)
        {
            // Contours already at or under the target are returned as they are, so the per-point
            // angle arrays are never built for them.
            if (contour.Length <= targetPoints)
                return contour;

            List<OpenCVForUnity.CoreModule.Point> result = new List<OpenCVForUnity.CoreModule.Point>();

            // Angle change at each point
            float[] angles = new float[contour.Length];

            // Calculate angle changes (curvature) at each point
            for (int i = 0; i < contour.Length; i++)
            {
                // Neighbour indices wrap around, so the first and last points measure curvature
                // across the closing edge of the contour.
                int prev = (i - 1 + contour.Length) % contour.Length;
                int next = (i + 1) % contour.Length;

                var p0 = contour[prev];
                var p1 = contour[i];
                var p2 = contour[next];

                // Vectors
                float v1x = (float)(p1.x - p0.x);
                float v1y = (float)(p1.y - p0.y);
                float v2x = (float)(p2.x - p1.x);
                float v2y = (float)(p2.y - p1.y);

                // Calculate angle
                float angle1 = Mathf.Atan2(v1y, v1x);
                float angle2 = Mathf.Atan2(v2y, v2x);

                // Angle change (curvature)
                float angleDiff = Mathf.Abs(Mathf.DeltaAngle(angle1 * Mathf.Rad2Deg, angle2 * Mathf.Rad2Deg));

                angles[i] = angleDiff;
            }

            // Calculate threshold - keep points with curvature above this value
            float threshold = angles.Average() * 1.5f;

            // Select points - prefer high curvature points
            float sampleStep = (float)contour.Length / targetPoints;
            float counter = 0;

            for (int i = 0; i < contour.Length; i++)
            {
                counter++;

                // Sample uniformly but preserve high curvature points
                if (counter >= sampleStep || angles[i] > threshold)
                {
                    result.Add(contour[i]);
                    counter = 0;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Applies Gaussian smoothing to a contour
        /// </summary>
        private OpenCVForUnity.CoreModule.Point[] SmoothContour(OpenCVForUnity.CoreModule.Point[] contour, int iterations)
        {
            // With fewer than five points, the five-point window would reuse the same points on
            // both sides, so short contours are returned unsmoothed.
            if (contour.Length < 5)
                return contour;

            OpenCVForUnity.CoreModule.Point[] result = new OpenCVForUnity.CoreModule.Point[contour.Length];

            for (int iter = 0; iter < iterations; iter++)
            {
                for (int i = 0; i < contour.Length; i++)
                {
                    // Get points in a window around current point
                    var p0 = contour[(i - 2 + contour.Length) % contour.Length];
                    var p1 = contour[(i - 1 + contour.Length) % contour.Length];
                    var p2 = contour[i];
                    var p3 = contour[(i + 1) % contour.Length];
                    var p4 = contour[(i + 2) % contour.Length];

                    // Apply Gaussian weights (5-point window)
                    double x = (p0.x + 2 * p1.x + 4 * p2.x + 2 * p3.x + p4.x) / 10.0;
                    double y = (p0.y + 2 * p1.y + 4 * p2.y + 2 * p3.y + p4.y) / 10.0;

                    result[i] = new OpenCVForUnity.CoreModule.Point(x, y);
                }

                // Copy the result back to the source for the next iteration
                if (iter < iterations - 1)
                {
                    System.Array.Copy(result, contour, contour.Length);
                }
            }

            return result;
        }

        /// <summary>
        /// Display the computed circumference so the user can verify it.
        /// </summary>
        private void ShowRegionCircumference(float lengthMm)
        {
            // Measurement labels are created only in fullscreen, and they are removed on clear and
            // on exit.
            if (!isFullScreenOrtho) return; // only show in fullscreen

            if (regionCircumferenceLabel == null)
            {
                regionCircumferenceLabel = new Label();
                regionCircumferenceLabel.name = "region-circumference-label";
                regionCircumferenceLabel.style.position = Position.Absolute;
                // The labels are stacked at y = 5 (circumference), 30 (area) and 55 (length), so
                // they do not overlap.
                regionCircumferenceLabel.style.top = 5;  // fixed Y
                regionCircumferenceLabel.style.width = 180;
                regionCircumferenceLabel.style.height = 20;
                regionCircumferenceLabel.style.fontSize = 24;
                regionCircumferenceLabel.style.color = Color.white;
                regionCircumferenceLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
                regionCircumferenceLabel.pickingMode = PickingMode.Ignore;
                RootVisualElement.Add(regionCircumferenceLabel);
            }

            regionCircumferenceLabel.text = $"C: {lengthMm:F2} mm";

            RepositionCircumferenceLabel();
            regionCircumferenceLabel.BringToFront();
        }

        /// <summary>
        /// Re-center the circumference label after its width is known.
        /// </summary>
        private void RepositionCircumferenceLabel()
        {
            if (regionCircumferenceLabel == null)
                return;

            // Center horizontally:
            float panelW = RootVisualElement.layout.width;
            // Before layout the width is 0 or NaN. Positioning is then deferred to the next
            // geometry change, and OnRootGeometryChanged repositions all three labels and
            // unregisters itself.
            if (panelW <= 0 || float.IsNaN(panelW))
            {
                RootVisualElement.RegisterCallback<GeometryChangedEvent>(OnRootGeometryChanged);
                return;
            }

            float labelW = regionCircumferenceLabel.resolvedStyle.width;
            // Before the label has been laid out, its declared width of 180 is used for centring.
            if (labelW <= 0) labelW = 180f;

            float xPos = (panelW - labelW) * 0.5f;
            regionCircumferenceLabel.style.left = xPos;
        }

        private void OnRootGeometryChanged(GeometryChangedEvent evt)
        {
            // Re-try positioning now that we have a valid layout:
            RepositionCircumferenceLabel();
            RepositionAreaLabel();
            RepositionLineLengthLabel();
            RootVisualElement.UnregisterCallback<GeometryChangedEvent>(OnRootGeometryChanged);
        }

        /// <summary>
        /// Displays the computed area.
        /// </summary>
        private void ShowRegionArea(float areaMmSq)
        {
            if (!isFullScreenOrtho) return; // only in fullscreen

            if (regionAreaLabel == null)
            {
                regionAreaLabel = new Label();
                regionAreaLabel.name = "region-area-label";
                regionAreaLabel.style.position = Position.Absolute;

                // Place it below the circumference label so they don't overlap
                // Circumference is at y=5, so y=30 for the area
                regionAreaLabel.style.top = 30;
                regionAreaLabel.style.width = 180;
                regionAreaLabel.style.height = 20;
                regionAreaLabel.style.fontSize = 24;
                regionAreaLabel.style.color = Color.white;
                regionAreaLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
                regionAreaLabel.pickingMode = PickingMode.Ignore;

                RootVisualElement.Add(regionAreaLabel);
            }

            regionAreaLabel.text = $"A: {areaMmSq:F2} mm²";

            RepositionAreaLabel();
            regionAreaLabel.BringToFront();
        }

        /// <summary>
        /// Re-center the area label after its width is known.
        /// </summary>
        private void RepositionAreaLabel()
        {
            if (regionAreaLabel == null)
                return;

            // Center horizontally:
            float panelW = RootVisualElement.layout.width;
            if (panelW <= 0 || float.IsNaN(panelW))
            {
                RootVisualElement.RegisterCallback<GeometryChangedEvent>(OnRootGeometryChanged);
                return;
            }

            float labelW = regionAreaLabel.resolvedStyle.width;
            if (labelW <= 0) labelW = 180f; // fallback default

            float xPos = (panelW - labelW) * 0.5f;
            regionAreaLabel.style.left = xPos;
        }

        /// <summary>
        /// Convert from "one world unit" to real millimetres, using the average over
        /// the axes of the volume's real size divided by its world-space size.
        /// </summary>
        private float EstimateMillimetresPerWorldUnit(VolumetricAssetViewModel volVM)
        {
            // Each fallback returns 1, so measurements read as raw world units when the model or
            // bounds are missing, rather than as zero.
            if (volVM == null)
            {
                return 1f; // Default to no scale factor if volumetric view model is not available
            }

            // Get the actual volume model to access real size values
            var volumeModel = volVM.AssetModel as VolumetricAssetModel;
            if (volumeModel == null)
            {
                return 1f;
            }

            // Get volume bounds to compare with real size
            Vector3 worldSize = volVM.GetVolObjBounds().size;
            if (worldSize == Vector3.zero)
            {
                return 1f;
            }

            // Raw dimension values from the volume model
            float rawWidthMm = volumeModel.imageWidth * volumeModel.voxelSizeX;
            float rawHeightMm = volumeModel.imageHeight * volumeModel.voxelSizeY;
            float rawDepthMm = volumeModel.numSlices * volumeModel.voxelSizeZ;

            // Calculate millimetres per world unit for each dimension
            float scaleX = worldSize.x > 0.000001f ? rawWidthMm / worldSize.x : 0;
            float scaleY = worldSize.y > 0.000001f ? rawHeightMm / worldSize.y : 0;
            float scaleZ = worldSize.z > 0.000001f ? rawDepthMm / worldSize.z : 0;

            // Use an average of valid scale factors as a representative conversion
            float sum = 0;
            int validScaleCount = 0;

            if (scaleX > 0)
            {
                sum += scaleX;
                validScaleCount++;
            }
            if (scaleY > 0)
            {
                sum += scaleY;
                validScaleCount++;
            }
            if (scaleZ > 0)
            {
                sum += scaleZ;
                validScaleCount++;
            }

            if (validScaleCount == 0)
            {
                return 1f;
            }

            float avgScale = sum / validScaleCount;
            return avgScale;
        }

        /// <summary>
        /// Show line length in mm
        /// </summary>
        private void ShowLineLength(float lengthMm)
        {
            if (!isFullScreenOrtho) return;

            if (lineLengthLabel == null)
            {
                lineLengthLabel = new Label();
                lineLengthLabel.name = "line-length-label";
                lineLengthLabel.style.position = Position.Absolute;
                lineLengthLabel.style.top = 55;
                lineLengthLabel.style.width = 180;
                lineLengthLabel.style.height = 20;
                lineLengthLabel.style.fontSize = 24;
                lineLengthLabel.style.color = Color.white;
                lineLengthLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
                lineLengthLabel.pickingMode = PickingMode.Ignore;
                RootVisualElement.Add(lineLengthLabel);
            }
            lineLengthLabel.text = $"L: {lengthMm:F2} mm";
            RepositionLineLengthLabel();
            lineLengthLabel.BringToFront();
        }

        /// <summary>
        /// Center the line length label horizontally
        /// </summary>
        private void RepositionLineLengthLabel()
        {
            if (lineLengthLabel == null) return;
            float panelW = RootVisualElement.layout.width;
            if (panelW <= 0 || float.IsNaN(panelW))
            {
                RootVisualElement.RegisterCallback<GeometryChangedEvent>(OnRootGeometryChanged);
                return;
            }
            float labelW = lineLengthLabel.resolvedStyle.width;
            if (labelW <= 0) labelW = 180f;
            float xPos = (panelW - labelW) * 0.5f;
            lineLengthLabel.style.left = xPos;
        }
    }
}
