/*
 * Binds the volumetric settings panel's controls to outgoing events, and binds view model data
 * back into those controls. Init looks up the histogram, the palette, the sliders, the dropdown
 * and the toggle by name and gives them starting values. RegisterCallbacks turns each control
 * change into one of the Evt…Updated events. It also wires hover and press on the root to the
 * sub-sidebar tab events with the id "volumetric-sliders-tab". Display works in the other
 * direction: a settings view model writes its model values into the controls without raising
 * change events, and a loaded asset view model sets up the histogram and palette images and the
 * click that opens the transfer function editor.
 */
using System;
using System.Collections.Generic;
using Dravinor.ViewModels;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityVolumeRendering;

namespace Dravinor.Views
{
    public class VolumetricAssetSettingView : View, IAssetSettingView
    {
        public event Action<float> EvtAlphaUpdated;
        public event Action<float> EvtGainUpdated;
        public event Action<float> EvtContrastUpdated;
        public event Action<float, float> EvtVisibilityWindowUpdated;
        public event Action<RenderMode> EvtRenderModeUpdated;
        public event Action<bool> EvtCameraClippingUpdated;
        public event Action<float> EvtCameraClippingDistanceUpdated;
        /// <summary>
        /// These two events start with an empty handler, so they can be invoked without a null
        /// check, unlike the ?.Invoke used for the other events.
        /// </summary>
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (_,_) => {};
        public event Action<string> EvtSelectSubSidebarTab = _ => {};

        private const string PANEL_ID = "volumetric-asset-setting";
        private const string HISTOGRAM_CONTAINER = "volumetric-asset-setting__histogram-container";
        private const string PALLET_CONTAINER = "volumetric-asset-setting__palette-container";
        private const string ALPHA_SLIDER = "volumetric-asset-setting__alpha-slider";
        private const string GAIN_SLIDER = "volumetric-asset-setting__gain-slider";
        private const string CONTRAST_SLIDER = "volumetric-asset-setting__contrast-slider";
        private const string VISIBILITY_SLIDER = "volumetric-asset-setting__visibility-slider";
        private const string RENDERMODE_DROPDOWN = "volumetric-asset-setting__rendermode-dropdown";
        private const string CAMERA_CLIPPING_TOGGLE = "volumetric-asset-setting__camera-clipping-toggle";
        private const string CAMERA_CLIPPING_DISTANCE_SLIDER = "volumetric-asset-setting__camera-clipping-distance-slider";

        private VisualElement volumetricAssetSettingPanel;
        private VisualElement histogramContainer;
        private VisualElement paletteContainer;
        private Slider alphaSlider;
        private Slider gainSlider;
        private Slider contrastSlider;
        private MinMaxSlider visibilitySlider;
        private DropdownField renderModeDropdown;
        private Toggle cameraClippingToggle;
        private Slider cameraClippingDistanceSlider;
        /// <summary>
        /// Kept so SetupHistogramField can unregister the exact delegate it added before it adds a
        /// new one, since unregistering needs the same delegate instance.
        /// </summary>
        private EventCallback<ClickEvent> histogramClickCallback;

        private bool isHovered;

        /// <summary>
        /// The setter raises the soft highlight event only when the state actually changes, so
        /// several over or out events in a row produce a single notification.
        /// </summary>
        private bool IsHovered
        {
            get => isHovered;
            set
            {
                if (isHovered != value)
                {
                    isHovered = value;
                    EvtToggleSubSidebarTabSoftHighlight.Invoke(isHovered, "volumetric-sliders-tab");
                }
            }
        }

        public VolumetricAssetSettingView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }

        protected override void Init()
        {
            volumetricAssetSettingPanel = RootVisualElement.Q<VisualElement>(PANEL_ID);

            histogramContainer = RootVisualElement.Q<VisualElement>(HISTOGRAM_CONTAINER);
            paletteContainer = RootVisualElement.Q<VisualElement>(PALLET_CONTAINER);
            // The minimum heights keep both containers visible before a histogram or palette image
            // has been assigned as their background.
            histogramContainer.style.minHeight = 50;
            paletteContainer.style.minHeight = 20;

            alphaSlider = RootVisualElement.Q<Slider>(ALPHA_SLIDER);
            gainSlider = RootVisualElement.Q<Slider>(GAIN_SLIDER);
            contrastSlider = RootVisualElement.Q<Slider>(CONTRAST_SLIDER);
            visibilitySlider = RootVisualElement.Q<MinMaxSlider>(VISIBILITY_SLIDER);
            renderModeDropdown = RootVisualElement.Q<DropdownField>(RENDERMODE_DROPDOWN);
            cameraClippingToggle = RootVisualElement.Q<Toggle>(CAMERA_CLIPPING_TOGGLE);
            cameraClippingDistanceSlider = RootVisualElement.Q<Slider>(CAMERA_CLIPPING_DISTANCE_SLIDER);

            // Each control is optional here: an element that is not found leaves its field null
            // and skips its default. The defaults are a full visibility window from 0 to 1, alpha
            // and gain 0, contrast 1, and clipping on at distance 1. These use value rather than
            // SetValueWithoutNotify, so any handler already registered on a control would receive
            // them as changes.
            if (visibilitySlider != null)
            {
                visibilitySlider.value = new Vector2(0.0f, 1.0f);
            }

            if (alphaSlider != null)
            {
                alphaSlider.value = 0.0f;
            }

            if (gainSlider != null)
            {
                gainSlider.value = 0.0f;
            }

            if (contrastSlider != null)
            {
                contrastSlider.value = 1.0f;
            }

            if (cameraClippingToggle != null)
            {
                cameraClippingToggle.value = true;
            }

            if (cameraClippingDistanceSlider != null)
            {
                cameraClippingDistanceSlider.value = 1.0f;
            }

            if (renderModeDropdown != null)
            {
                // The choices are the enum names themselves, so ChangeRenderMode can parse a
                // selection straight back with Enum.TryParse. Only these three modes are offered.
                renderModeDropdown.choices = new List<string>() {
                    RenderMode.Direct.ToString(),
                    RenderMode.MIP.ToString(),
                    RenderMode.Isosurface.ToString(),
                };
                renderModeDropdown.value = RenderMode.Direct.ToString();
            }
        }

        protected override void RegisterCallbacks()
        {
            alphaSlider?.RegisterValueChangedCallback(ChangeAlphaLevel);

            gainSlider?.RegisterValueChangedCallback(ChangeGainLevel);

            contrastSlider?.RegisterValueChangedCallback(ChangeContrastLevel);

            visibilitySlider?.RegisterValueChangedCallback(ChangeVisibilityWindow);

            renderModeDropdown?.RegisterValueChangedCallback(ChangeRenderMode);

            cameraClippingToggle?.RegisterValueChangedCallback(ChangeCameraClipping);

            cameraClippingDistanceSlider?.RegisterValueChangedCallback(ChangeCameraClippingDistance);
            
            // register SoftHighlightOnHover
            RootVisualElement.RegisterCallback<PointerOverEvent>(_ => { IsHovered = true; });
            RootVisualElement.RegisterCallback<PointerOutEvent>(_ => { IsHovered = false; });

            // register click event
            RootVisualElement.Query().ForEach(element =>
            {
                element.RegisterCallback<PointerDownEvent>(_ => {
                    EvtSelectSubSidebarTab.Invoke("volumetric-sliders-tab");
                });
            });
        }

        public override void Display(in object obj)
        {
            // Any other object type is ignored, and an asset view model is used only once IsLoaded
            // is true.
            switch (obj)
            {
                case VolumetricAssetSettingViewModel volumetricAssetSettingViewModel:
                    // The cast throws if EditedAssetSetting is not a VolumetricAssetSettingModel.
                    // SetValueWithoutNotify keeps the change callbacks from firing, so model
                    // values pushed into the controls are not sent back out as update events.
                    var volumetricAssetSettingModel = (Dravinor.Models.VolumetricAssetSettingModel)volumetricAssetSettingViewModel.EditedAssetSetting;
                    alphaSlider.SetValueWithoutNotify(volumetricAssetSettingModel.Alpha);
                    gainSlider.SetValueWithoutNotify(volumetricAssetSettingModel.Gain);
                    contrastSlider.SetValueWithoutNotify(volumetricAssetSettingModel.Contrast);
                    visibilitySlider.SetValueWithoutNotify(new Vector2(volumetricAssetSettingModel.MinVal, volumetricAssetSettingModel.MaxVal));
                    // The dropdown shows the enum name, which matches the choice strings set in
                    // Init.
                    renderModeDropdown.SetValueWithoutNotify(volumetricAssetSettingModel.RenderModeValue.ToString());
                    cameraClippingToggle.SetValueWithoutNotify(volumetricAssetSettingModel.CameraClipping);
                    cameraClippingDistanceSlider.SetValueWithoutNotify(volumetricAssetSettingModel.CameraClippingDistance);
                    break;
                case VolumetricAssetViewModel { IsLoaded: true } volumetricAssetViewModel:
                    SetupHistogramField(volumetricAssetViewModel);
                    break;
            }
        }

        /// <summary>
        /// Each call replaces the previous click handler on the histogram, so a click opens the
        /// editor once, for the latest view model.
        /// </summary>
        private void SetupHistogramField(VolumetricAssetViewModel volumetricAssetViewModel)
        {
            // Both background images are built from render textures held by the view model.
            histogramContainer.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(volumetricAssetViewModel.HistogramTexture));
            paletteContainer.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(volumetricAssetViewModel.PaletteTexture));

            if (histogramClickCallback != null)
            {
                // Removing the earlier delegate stops a click from also opening the editor for an
                // older view model.
                histogramContainer.UnregisterCallback(histogramClickCallback);
            }
            histogramClickCallback = _ =>
            {
                UiManager.TransferFunctionEditor.Show(volumetricAssetViewModel);
            };
            histogramContainer.RegisterCallback(histogramClickCallback);

            volumetricAssetViewModel.UpdateHistogramTextures();
        }


        private void ChangeAlphaLevel(ChangeEvent<float> evt)
        {
            EvtAlphaUpdated?.Invoke(evt.newValue);
        }

        private void ChangeGainLevel(ChangeEvent<float> evt)
        {
            EvtGainUpdated?.Invoke(evt.newValue);
        }

        private void ChangeContrastLevel(ChangeEvent<float> evt)
        {
            EvtContrastUpdated?.Invoke(evt.newValue);
        }

        private void ChangeVisibilityWindow(ChangeEvent<Vector2> evt)
        {
            // The MinMaxSlider's Vector2 holds the window as (min, max), so a window from 0.2 to
            // 0.8 is sent as 0.2, 0.8.
            EvtVisibilityWindowUpdated?.Invoke(evt.newValue.x, evt.newValue.y);
        }

        private void ChangeRenderMode(ChangeEvent<string> evt)
        {
            // A value that is not a RenderMode name is dropped without raising any event.
            if (Enum.TryParse(evt.newValue, out RenderMode renderModeValue))
            {
                EvtRenderModeUpdated?.Invoke(renderModeValue);
            }
        }

        private void ChangeCameraClipping(ChangeEvent<bool> evt)
        {
            EvtCameraClippingUpdated?.Invoke(evt.newValue);
        }

        private void ChangeCameraClippingDistance(ChangeEvent<float> evt)
        {
            EvtCameraClippingDistanceUpdated?.Invoke(evt.newValue);
        }
    }
}
