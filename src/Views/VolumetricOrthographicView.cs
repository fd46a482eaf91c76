/*
 * Connects a UI Toolkit panel with three orthographic slice previews (xy, xz, yz), an optional
 * custom-plane preview, their sliders and their buttons to C# events that outside code subscribes
 * to. Init looks up elements by name and builds the plane slider when the layout lacks one, and
 * RegisterCallbacks wires those fields to the events, so it relies on Init having filled them.
 * Display pulls render textures, volume bounds and saved plane positions from a view model and
 * sets the sliders without raising their change events. The strings "xy", "xz", "yz" and "custom"
 * identify planes both in the events raised and in the texture lookups.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.UIComponent;

namespace Dravinor.Views
{
    public class VolumetricOrthographicView : View, IAssetSettingView
    {
        /// <summary>
        /// Element names queried from the root; the per-plane full buttons are instead found by
        /// name inside their plane element in Init.
        /// </summary>
        private const string PANEL_ID = "volumetric-asset-setting";
        private const string XY_PLANE = "volumetric-asset-setting__xy-plane";
        private const string XZ_PLANE = "volumetric-asset-setting__xz-plane";
        private const string YZ_PLANE = "volumetric-asset-setting__yz-plane";
        private const string XY_SLIDER = "volumetric-asset-setting__xy-slider";
        private const string XZ_SLIDER = "volumetric-asset-setting__xz-slider";
        private const string YZ_SLIDER = "volumetric-asset-setting__yz-slider";
        private const string PLANE_SLIDER = "volumetric-asset-setting__plane-slider";

        private const string FULL_BUTTON_XY = "volumetric-asset-setting__full-btn-xy";
        private const string FULL_BUTTON_XZ = "volumetric-asset-setting__full-btn-xz";
        private const string FULL_BUTTON_YZ = "volumetric-asset-setting__full-btn-yz";
        private const string FULL_BUTTON_CUSTOM = "volumetric-asset-setting__full-btn-custom";

        private const string DOT_BTN = "volumetric-asset-setting__dot-btn";
        private const string PLANE_BTN = "volumetric-asset-setting__plane-btn";
        private const string APPLY_BTN = "volumetric-asset-setting__apply-btn";
        private const string HIDE_BTN = "volumetric-asset-setting__hide-btn";

        #region Sub-sidebar events
        /// <summary>
        /// Both start with empty delegates, so they can be called without null checks, as the
        /// IsHovered setter and the pointer-down handlers do; the other events use ?.Invoke.
        /// </summary>
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = delegate { };
        public event Action<string> EvtSelectSubSidebarTab = delegate { };
        #endregion

        #region Fields
        private VisualElement volumetricAssetSettingPanel;
        private VisualElement xyPlane;
        private Slider xySlider;
        private Button xyFullBtn;
        private VisualElement xzPlane;
        private Slider xzSlider;
        private Button xzFullBtn;
        private VisualElement yzPlane;
        private Slider yzSlider;
        private Button yzFullBtn;
        private Button dotBtn;
        private Button planeBtn;
        private Button applyBtn;
        private CustomSlider planeSlider;
        private VisualElement customPlane;
        private Button customFullBtn;
        private Button hideBtn;
        private bool isHovered;

        public event Action<float> EvtXYSliderUpdated;
        public event Action<float> EvtXZSliderUpdated;
        public event Action<float> EvtYZSliderUpdated;
        public event Action<Vector2, string> EvtPlaneClicked;
        public event Action<string> EvtSliderFocusOut;
        public event Action EvtHideAllSlicingPlanes;
        public event Action<string> EvtFullButtonClicked; // 参数为方向: "xy", "xz", "yz", "custom"
        public event Action EvtDotButtonClicked;
        public event Action EvtPlaneButtonClicked;
        public event Action EvtApplyButtonClicked;
        public event Action EvtHideButtonClicked;
        public event Action<float> EvtPlaneSliderUpdated;
        #endregion

        #region Properties
        /// <summary>
        /// The element the plane slider is moved under in Init.
        /// </summary>
        public VisualElement OrthoViewContainer { get; private set; }
        /// <summary>
        /// The setter raises the highlight event only when the value flips, so repeated over or out
        /// events in the same state send nothing.
        /// </summary>
        private bool IsHovered
        {
            get
            {
                return isHovered;
            }
            set
            {
                if (isHovered != value)
                {
                    isHovered = value;
                    EvtToggleSubSidebarTabSoftHighlight(isHovered, "orthographic-tab");
                }
            }
        }
        #endregion

        #region Constructors
        public VolumetricOrthographicView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }
        #endregion

        #region Init
        protected override void Init()
        {
            // Q returns null for a missing name; the full buttons are queried inside their plane,
            // so a missing plane also leaves its button null through ?..
            volumetricAssetSettingPanel = RootVisualElement.Q<VisualElement>(PANEL_ID);
            xyPlane = RootVisualElement.Q<VisualElement>(XY_PLANE);
            xySlider = RootVisualElement.Q<Slider>(XY_SLIDER);
            xyFullBtn = xyPlane?.Q<Button>("xy-full-btn");

            xzPlane = RootVisualElement.Q<VisualElement>(XZ_PLANE);
            xzSlider = RootVisualElement.Q<Slider>(XZ_SLIDER);
            xzFullBtn = xzPlane?.Q<Button>("xz-full-btn");

            yzPlane = RootVisualElement.Q<VisualElement>(YZ_PLANE);
            yzSlider = RootVisualElement.Q<Slider>(YZ_SLIDER);
            yzFullBtn = yzPlane?.Q<Button>("yz-full-btn");

            dotBtn = RootVisualElement.Q<Button>(DOT_BTN);
            planeBtn = RootVisualElement.Q<Button>(PLANE_BTN);
            planeSlider = RootVisualElement.Q<CustomSlider>(PLANE_SLIDER);
            customPlane = RootVisualElement.Q<VisualElement>("volumetric-asset-setting__custom-plane");
            customFullBtn = customPlane?.Q<Button>("custom-full-btn");

            applyBtn = RootVisualElement.Q<Button>(APPLY_BTN);
            hideBtn = RootVisualElement.Q<Button>(HIDE_BTN);
            OrthoViewContainer = RootVisualElement.Q<VisualElement>("volumetric-asset-setting__orthographic-view");
            
            // 调试信息
            if (dotBtn != null)
            {
                Debug.Log("[VolumetricOrthographicView] Dot button found successfully!");
            }
            else
            {
                Debug.LogWarning("[VolumetricOrthographicView] Dot button NOT found! Looking for: " + DOT_BTN);
            }

            // Set initial values for sliders
            if (xySlider != null) xySlider.value = 0;
            // Placeholder values until Display sets each slider's range and saved position.
            if (xzSlider != null) xzSlider.value = 0;
            if (yzSlider != null) yzSlider.value = 0;

            // Create plane slider if it doesn't exist in UXML
            if (planeSlider == null)
            {
                // Fallback slider ranges from -1 to 1, starts at 0 and stays hidden until
                // SetPlaneSliderVisible(true).
                planeSlider = new CustomSlider("Custom Plane", -1f, 1f, SliderDirection.Horizontal, 0f);
                planeSlider.name = PLANE_SLIDER;
                planeSlider.ShowBubble = true;
                planeSlider.showInputField = true;
                planeSlider.SetValueWithoutNotify(0f);
                planeSlider.style.display = DisplayStyle.None;
            }
            if (customPlane != null)
            {
                // The custom preview is shown and hidden together with the plane slider.
                customPlane.style.display = DisplayStyle.None;
            }

            // Add to container if not already
            if (planeSlider != null && OrthoViewContainer != null && planeSlider.parent != OrthoViewContainer)
            {
                // RemoveFromHierarchy detaches the slider from any earlier parent before it is
                // added; the parent check skips this when it already sits in the container,
                // keeping its position.
                planeSlider.RemoveFromHierarchy();
                OrthoViewContainer.Add(planeSlider);
            }

            // 确保组件能接收键盘事件
            RootVisualElement.focusable = true;
            // Pointer presses take focus again later through a handler registered in
            // RegisterCallbacks.
            RootVisualElement.Focus();
        }
        #endregion

        #region Register callbacks
        protected override void RegisterCallbacks()
        {
            // Only user edits reach these handlers, because Display and the other updates use
            // SetValueWithoutNotify.
            xySlider?.RegisterValueChangedCallback(ChangeXYSliderValue);
            xzSlider?.RegisterValueChangedCallback(ChangeXZSliderValue);
            yzSlider?.RegisterValueChangedCallback(ChangeYZSliderValue);

            xySlider?.RegisterCallback<FocusOutEvent>(OnSliderFocusOutXY);
            xzSlider?.RegisterCallback<FocusOutEvent>(OnSliderFocusOutXZ);
            yzSlider?.RegisterCallback<FocusOutEvent>(OnSliderFocusOutYZ);

            xyPlane?.RegisterCallback<PointerDownEvent>(OnXYPlaneClick);
            xzPlane?.RegisterCallback<PointerDownEvent>(OnXZPlaneClick);
            yzPlane?.RegisterCallback<PointerDownEvent>(OnYZPlaneClick);

            // Pointer over and out events from child elements bubble up to the root; the IsHovered
            // setter filters out the ones that don't change the state.
            RootVisualElement.RegisterCallback<PointerOverEvent>(_ => { IsHovered = true; });
            RootVisualElement.RegisterCallback<PointerOutEvent>(_ => { IsHovered = false; });
            // Query collects the root and every descendant present now, including the plane slider
            // Init moved in. Elements added later get no handler. Because the press bubbles, one
            // press raises the event once for each element on the path from the target up to the
            // root.
            RootVisualElement.Query<VisualElement>().ForEach(element =>
            {
                element.RegisterCallback<PointerDownEvent>(_ => { EvtSelectSubSidebarTab("orthographic-tab"); });
            });

            // 确保组件能获取键盘焦点
            RootVisualElement.RegisterCallback<PointerDownEvent>(_ => RootVisualElement.Focus(), TrickleDown.TrickleDown);
            RootVisualElement.RegisterCallback<KeyDownEvent>(OnKeyDown);

            // Register full button events
            xyFullBtn?.RegisterCallback<ClickEvent>(_ => EvtFullButtonClicked?.Invoke("xy"));
            xzFullBtn?.RegisterCallback<ClickEvent>(_ => EvtFullButtonClicked?.Invoke("xz"));
            yzFullBtn?.RegisterCallback<ClickEvent>(_ => EvtFullButtonClicked?.Invoke("yz"));

            // Register dot/plane button events
            dotBtn?.RegisterCallback<ClickEvent>(_ => EvtDotButtonClicked?.Invoke());
            planeBtn?.RegisterCallback<ClickEvent>(_ => EvtPlaneButtonClicked?.Invoke());
            
            // Register plane slider event
            planeSlider?.RegisterValueChangedCallback(evt => 
            {
                // Only forward changes while the slider is shown
                if (planeSlider.style.display == DisplayStyle.Flex)
                {
                    EvtPlaneSliderUpdated?.Invoke(evt.newValue);
                }
            });

            // Register apply button event
            applyBtn?.RegisterCallback<ClickEvent>(_ => EvtApplyButtonClicked?.Invoke());

            // Register hide button event
            hideBtn?.RegisterCallback<ClickEvent>(_ => EvtHideAllSlicingPlanes?.Invoke());
            customFullBtn?.RegisterCallback<ClickEvent>(_ => EvtFullButtonClicked?.Invoke("custom"));
        }
        #endregion

        #region Display
        /// <summary>
        /// Does nothing unless obj is a VolumetricAssetSettingViewModel.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is VolumetricAssetSettingViewModel assetSetting)
            {
                xyPlane.style.backgroundImage = assetSetting.GetOrthoRenderTexture("xy");
                xzPlane.style.backgroundImage = assetSetting.GetOrthoRenderTexture("xz");
                yzPlane.style.backgroundImage = assetSetting.GetOrthoRenderTexture("yz");
                if (customPlane != null)
                {
                    StyleBackground customRT = assetSetting.GetOrthoRenderTexture("custom");
                    customPlane.style.backgroundImage = customRT;
                }

                Bounds volContainerBounds = assetSetting.GetVolObjContainerBounds();
                // Set slider ranges
                xySlider.lowValue = volContainerBounds.min.z;
                xySlider.highValue = volContainerBounds.max.z;
                xzSlider.lowValue = volContainerBounds.min.y;
                xzSlider.highValue = volContainerBounds.max.y;
                yzSlider.lowValue = volContainerBounds.max.x;
                yzSlider.highValue = -volContainerBounds.min.x;

                // Set initial values for sliders
                var editedAssetSetting = (Dravinor.Models.VolumetricAssetSettingModel)(object)assetSetting.EditedAssetSetting;
                xySlider.SetValueWithoutNotify(editedAssetSetting.XYPlanePosition);
                xzSlider.SetValueWithoutNotify(editedAssetSetting.XZPlanePosition);
                yzSlider.SetValueWithoutNotify(editedAssetSetting.YZPlanePosition);
            }
        }
        #endregion

        #region Event Handlers
        private void OnXYPlaneClick(PointerDownEvent evt)
        {
            // Only the right button (1) reports a point. PointToNormalized clamps to 0..1 within
            // contentRect, and y is flipped because local y grows downward: a press at (50, 25) in
            // a 100×100 rect gives (0.5, 0.25) and is sent as (0.5, 0.75).
            if (evt.button == 1) // Right click
            {
                Vector2 normalizedPos = Rect.PointToNormalized(xyPlane.contentRect, evt.localPosition);
                // Convert to standard coordinates: normalized X from 0 left to 1 right; normalized Y from 0 bottom to 1 top
                Vector2 worldPos = new Vector2(normalizedPos.x, 1 - normalizedPos.y);
                EvtPlaneClicked?.Invoke(worldPos, "xy");
            }
        }

        private void OnXZPlaneClick(PointerDownEvent evt)
        {
            // Same as OnXYPlaneClick, reported for "xz".
            if (evt.button == 1) // Right click
            {
                Vector2 normalizedPos = Rect.PointToNormalized(xzPlane.contentRect, evt.localPosition);
                // Convert to standard coordinates: normalized X from 0 left to 1 right; normalized Y from 0 bottom to 1 top
                Vector2 worldPos = new Vector2(normalizedPos.x, 1 - normalizedPos.y);
                EvtPlaneClicked?.Invoke(worldPos, "xz");
            }
        }

        private void OnYZPlaneClick(PointerDownEvent evt)
        {
            // Same as OnXYPlaneClick, reported for "yz".
            if (evt.button == 1) // Right click
            {
                Vector2 normalizedPos = Rect.PointToNormalized(yzPlane.contentRect, evt.localPosition);
                // Convert to standard coordinates: normalized X from 0 left to 1 right; normalized Y from 0 bottom to 1 top
                Vector2 worldPos = new Vector2(normalizedPos.x, 1 - normalizedPos.y);
                EvtPlaneClicked?.Invoke(worldPos, "yz");
            }
        }

        private void ChangeXYSliderValue(ChangeEvent<float> evt)
        {
            // Passes the raw slider value, which lies in the range Display set from the bounds.
            EvtXYSliderUpdated?.Invoke(evt.newValue);
        }

        private void ChangeXZSliderValue(ChangeEvent<float> evt)
        {
            EvtXZSliderUpdated?.Invoke(evt.newValue);
        }

        private void ChangeYZSliderValue(ChangeEvent<float> evt)
        {
            EvtYZSliderUpdated?.Invoke(evt.newValue);
        }

        private void OnSliderFocusOutXY(FocusOutEvent evt)
        {
            // Tells subscribers which plane's slider lost focus, without a value.
            EvtSliderFocusOut?.Invoke("xy");
        }

        private void OnSliderFocusOutXZ(FocusOutEvent evt)
        {
            EvtSliderFocusOut?.Invoke("xz");
        }

        private void OnSliderFocusOutYZ(FocusOutEvent evt)
        {
            EvtSliderFocusOut?.Invoke("yz");
        }

        private void OnKeyDown(KeyDownEvent evt)
        {
            // Only H is handled; StopPropagation keeps the press from reaching handlers further
            // up.
            if (evt.keyCode == KeyCode.H)
            {
                EvtHideAllSlicingPlanes?.Invoke();
                evt.StopPropagation();
            }
        }

        /// <summary>
        /// Lets outside code raise the same event as the H key and the hide button.
        /// </summary>
        public void HideAllSlicingPlanesFromGlobal()
        {
            EvtHideAllSlicingPlanes?.Invoke();
        }

        /// <summary>
        /// Hiding also resets the slider to 0 without notify, so it reappears at 0 and no update is
        /// sent.
        /// </summary>
        public void SetPlaneSliderVisible(bool visible)
        {
            if (planeSlider != null)
            {
                planeSlider.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
                if (!visible)
                {
                    planeSlider.SetValueWithoutNotify(0f);
                }
            }

            if (customPlane != null)
            {
                customPlane.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        public void UpdatePlaneSliderWithoutNotify(float value)
        {
            // Lets outside code move the slider without raising EvtPlaneSliderUpdated, so a value
            // synced from elsewhere doesn't loop back.
            planeSlider?.SetValueWithoutNotify(value);
        }

        public void SetHideButtonText(string text)
        {
            // Does nothing when the layout has no hide button.
            if (hideBtn != null)
            {
                hideBtn.text = text;
            }
        }
        #endregion
    }
}
