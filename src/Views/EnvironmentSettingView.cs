/*
 * Shows light controls for a SplitscreenViewModel and reports slider changes, hover and clicks to
 * listeners. Display fills the two sliders from the view model's light only when a 3D asset is
 * loaded, and hides the root otherwise. Hover and pointer-down on the panel raise the same sidebar
 * events that DetailsPanelView forwards, with environment-tab as the tab suffix.
 */
using System;
using Dravinor.UIComponent;
using UnityEngine.Events;
using UnityEngine.UIElements;
using Dravinor.ViewModels;

namespace Dravinor.Views
{
    public class EnvironmentSettingView : View, IAssetSettingView
    {
        private const string PANEL_ID = "splitscreen-setting-panel";
        private const string LIGHT_INTENSITY_SLIDER = "splitscreen-setting-panel__light-intensity-slider";
        private const string LIGHT_ANGLE_SLIDER = "splitscreen-setting-panel__light-angle-slider";

        private VisualElement splitscreenPanel;
        private CustomSlider lightIntensitySlider;
        private CustomSlider lightAngleSlider;

        private bool isHovered;
        private bool IsHovered
        {
            get => isHovered;
            set
            {
                // Raises the soft highlight event only when the value changes, so repeated
                // pointer-over events while already hovered raise nothing.
                if (isHovered != value)
                {
                    isHovered = value;
                    EvtToggleSubSidebarTabSoftHighlight.Invoke(isHovered, "environment-tab");
                }
            }
        }

        public event Action<float> EvtLightIntensitySliderValueChanged = (a) => {};
        public event Action<float> EvtLightAngleSliderValueChanged = (a) => {};
        public event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight = (a, b) => { };
        public event Action<string> EvtSelectSubSidebarTab = (a) => { };

        public EnvironmentSettingView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }

        protected override void Init()
        {
            splitscreenPanel = RootVisualElement.Q<VisualElement>(PANEL_ID);
            lightIntensitySlider = RootVisualElement.Q<CustomSlider>(LIGHT_INTENSITY_SLIDER);
            lightAngleSlider = RootVisualElement.Q<CustomSlider>(LIGHT_ANGLE_SLIDER);
        }

        protected override void RegisterCallbacks()
        {
            // Only user edits reach listeners here; Display uses SetValueWithoutNotify, which
            // skips this callback.
            lightIntensitySlider.RegisterValueChangedCallback((evt) =>{
                EvtLightIntensitySliderValueChanged.Invoke(evt.newValue);
            });

            lightAngleSlider.RegisterValueChangedCallback((evt) =>{
                EvtLightAngleSliderValueChanged.Invoke(evt.newValue);
            });

            RootVisualElement.RegisterCallback<PointerOverEvent>((_) => { IsHovered = true; });
            RootVisualElement.RegisterCallback<PointerOutEvent>((_) => { IsHovered = false; });
            // Registered on each element the query finds now, so a press anywhere in the panel
            // selects the tab; elements added later get no handler.
            RootVisualElement.Query().ForEach((VisualElement element) => {
                element.RegisterCallback<PointerDownEvent>((_) => { EvtSelectSubSidebarTab.Invoke("environment-tab"); });
            });
        }

        public override void Display(in object obj)
        {
            if(obj is SplitscreenViewModel splitscreenViewModel)
            {
                // Any other object type leaves the view unchanged.
                if(splitscreenViewModel.Contains3dAsset() && splitscreenViewModel.IsLoaded)
                {
                    RootVisualElement.Show();
                    lightIntensitySlider.SetValueWithoutNotify(splitscreenViewModel.LightComponent.intensity);
                    // The angle slider shows the light's local Y rotation in degrees, as given by
                    // localEulerAngles.
                    lightAngleSlider.SetValueWithoutNotify(splitscreenViewModel.LightComponent.transform.localEulerAngles.y);
                }
                else
                {
                     RootVisualElement.Hide();
                }
            }
        }
    }
}
