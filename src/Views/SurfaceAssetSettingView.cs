/*
 * Binds a panel of three float sliders and a colour field to a surface asset setting. User edits
 * go out as one event per property, and Display writes model values back into the controls without
 * raising those events again. Display also shows the panel only while the surface asset is loaded,
 * and trims controls by subtype. Adding a sub view switches the panel to a submesh mode that hides
 * its own controls and detaches their callbacks. From then on, colour changes from
 * SurfaceSubAssetSettingView children are relayed with the child's Id. Hovering or pressing
 * anywhere in the panel highlights or selects the "sliders-tab" sub sidebar tab.
 */
using System;
using Dravinor.Models;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class SurfaceAssetSettingView : View, IAssetSettingView, ICompositeView
    {
        /// <summary>
        /// Each control name is PANEL_ID plus a "__" suffix and must match an element name in the
        /// UI tree, because Init finds controls with Q and RegisterCallbacks uses the results
        /// directly.
        /// </summary>
        private const string PANEL_ID = "surface-asset-setting";
        private const string BRIGHTNESS_SLIDER = PANEL_ID + "__brightness-slider";
        private const string METALLIC_SLIDER = PANEL_ID + "__metallic-slider";
        private const string SMOOTHNESS_SLIDER = PANEL_ID + "__smoothness-slider";
        private const string COLOR_FIELD = PANEL_ID + "__color-field";

        private Slider brightnessSlider;
        private Slider metallicSlider;
        private Slider smoothnessSlider;
        private ColorField colorField;

        private bool isHovered;

        /// <summary>
        /// The setter compares before assigning, so repeated over or out events with no change in
        /// state raise the highlight event only once per real transition.
        /// </summary>
        private bool IsHovered
        {
            get => isHovered;
            set
            {
                if (isHovered == value) return;
                isHovered = value;
                EvtToggleSubSidebarTabSoftHighlight.Invoke(isHovered, "sliders-tab");
            }
        }

        /// <summary>
        /// Each event starts with an empty handler, so Invoke is safe with no subscribers and needs
        /// no null check.
        /// </summary>
        public event Action<float> EvtBrightnessUpdated = a => { };
        public event Action<float> EvtMetallicUpdated = a => { };
        public event Action<float> EvtSmoothnessUpdated = a => { };
        public event Action<Color> EvtColorUpdated = a => { };
        public event Action<Color, string> EvtChildColorUpdated = (a, b) => { };
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (a, b) => { };
        public event Action<string> EvtSelectSubSidebarTab = (a) => { };

        public SurfaceAssetSettingView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement,
            viewId)
        {
        }

        /// <summary>
        /// Q returns null for a missing name, and RegisterCallbacks would then fail on the first
        /// use of that field.
        /// </summary>
        protected override void Init()
        {
            brightnessSlider = RootVisualElement.Q<Slider>(BRIGHTNESS_SLIDER);
            metallicSlider = RootVisualElement.Q<Slider>(METALLIC_SLIDER);
            smoothnessSlider = RootVisualElement.Q<Slider>(SMOOTHNESS_SLIDER);
            colorField = RootVisualElement.Q<ColorField>(COLOR_FIELD);
        }

        protected override void RegisterCallbacks()
        {
            brightnessSlider.RegisterValueChangedCallback(ChangeBrightnessLevel);
            metallicSlider.RegisterValueChangedCallback(ChangeMetallic);
            smoothnessSlider.RegisterValueChangedCallback(ChangeSmoothness);
            colorField.RegisterValueChangedCallback(ChangeColor);

            // PointerOverEvent and PointerOutEvent also arrive from child elements; the IsHovered
            // guard absorbs the repeats.
            RootVisualElement.RegisterCallback<PointerOverEvent>(_ => IsHovered = true);
            RootVisualElement.RegisterCallback<PointerOutEvent>(_ => IsHovered = false);
            // Query runs once, here, and covers only the elements present now, including the root.
            // Elements added later do not get this handler, so AddSubView registers it on each sub
            // view's elements itself.
            RootVisualElement.Query().ForEach(element =>
                element.RegisterCallback<PointerDownEvent>(_ => EvtSelectSubSidebarTab.Invoke("sliders-tab")));
        }

        /// <summary>
        /// Other object types are ignored. The first case fills in values, and the second case
        /// controls visibility.
        /// </summary>
        public override void Display(in object obj)
        {
            switch (obj)
            {
                case SurfaceAssetSettingViewModel settingViewModel:
                {
                    // The as cast gives null for any other setting model type, and the method then
                    // returns without touching the controls.
                    var editedSetting = settingViewModel.EditedAssetSetting as SurfaceAssetSettingModel;
                    if (editedSetting is null) return;
                    // SetValueWithoutNotify keeps model-driven updates from looping back out as
                    // Evt*Updated events.
                    metallicSlider.SetValueWithoutNotify(editedSetting.Metallic);
                    brightnessSlider.SetValueWithoutNotify(editedSetting.Brightness);
                    smoothnessSlider.SetValueWithoutNotify(editedSetting.Smoothness);
                    colorField.SetValueWithoutNotify(editedSetting.Color);
                    break;
                }
                case SurfaceAssetViewModel surfaceAssetViewModel:
                {
                    // A loaded asset shows the panel and then hides controls by subtype. An
                    // unloaded asset hides the whole panel.
                    if (surfaceAssetViewModel.IsLoaded)
                    {
                        Show();
                        DisplaySlidersOnSurfaceSubType(surfaceAssetViewModel.SubType);
                    }
                    else
                    {
                        Hide();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Each change handler forwards only evt.newValue; the previous value is dropped.
        /// </summary>
        private void ChangeBrightnessLevel(ChangeEvent<float> evt)
        {
            EvtBrightnessUpdated.Invoke(evt.newValue);
        }

        private void ChangeMetallic(ChangeEvent<float> evt)
        {
            EvtMetallicUpdated.Invoke(evt.newValue);
        }

        private void ChangeSmoothness(ChangeEvent<float> evt)
        {
            EvtSmoothnessUpdated.Invoke(evt.newValue);
        }

        private void ChangeColor(ChangeEvent<Color> evt)
        {
            EvtColorUpdated.Invoke(evt.newValue);
        }

        /// <summary>
        /// Hides the controls that do not apply to the subtype. Color hides the colour field; PBR
        /// and PBR_SG hide the three sliders. The model's own subtypes keep every control. Any other
        /// subtype throws.
        /// </summary>
        private void DisplaySlidersOnSurfaceSubType(SurfaceAssetModel.AssetSubType subType)
        {
            switch (subType)
            {
                case SurfaceAssetModel.AssetSubType.Color:
                    colorField.Hide();
                    break;
                case SurfaceAssetModel.AssetSubType.PBR:
                case SurfaceAssetModel.AssetSubType.PBR_SG:
                    brightnessSlider.Hide();
                    metallicSlider.Hide();
                    smoothnessSlider.Hide();
                    break;
                case SurfaceAssetModel.AssetSubType.Photogrammetry:
                case SurfaceAssetModel.AssetSubType.Sculpted:
                case SurfaceAssetModel.AssetSubType.Segmented:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(subType), subType, null);
            }
        }

        /// <summary>
        /// A one-way flag: the first AddSubView sets it, and nothing in this class clears it.
        /// </summary>
        private bool isSubmeshDisplayMode;

        private void SwitchSubmeshDisplayMode()
        {
            // The guard makes hiding and unregistering happen once, however many sub views are
            // added.
            if (isSubmeshDisplayMode) return;
            isSubmeshDisplayMode = true;
            metallicSlider.Hide();
            smoothnessSlider.Hide();
            brightnessSlider.Hide();
            colorField.Hide();

            // After this, the hidden controls no longer raise update events. Display can still set
            // their values silently.
            brightnessSlider.UnregisterValueChangedCallback(ChangeBrightnessLevel);
            metallicSlider.UnregisterValueChangedCallback(ChangeMetallic);
            smoothnessSlider.UnregisterValueChangedCallback(ChangeSmoothness);
            colorField.UnregisterValueChangedCallback(ChangeColor);
        }

        /// <summary>
        /// Order matters. Entering submesh mode hides this panel's own controls, then the sub
        /// view's elements get the tab-select handler, then the sub view joins the tree.
        /// </summary>
        public void AddSubView(View subView)
        {
            SwitchSubmeshDisplayMode();
            subView.RootVisualElement.Query().ForEach(element =>
                element.RegisterCallback<PointerDownEvent>(_ => EvtSelectSubSidebarTab.Invoke("sliders-tab")));
            RootVisualElement.Add(subView);
        }

        public void RegisterSubviewEvents(View subView)
        {
            // Only SurfaceSubAssetSettingView children are wired; any other view is ignored.
            if (subView is not SurfaceSubAssetSettingView view) return;
            // The child's Id tells the receiver which child changed. Calling this twice for the
            // same child adds a second handler, and each change is then relayed twice.
            view.EvtColorUpdated += (value) => EvtChildColorUpdated.Invoke(value, view.Id);
        }
    }
}
