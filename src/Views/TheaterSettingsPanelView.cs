/*
 * Connects the theater settings panel's controls to camera sensitivity and display preferences.
 * Init finds each control by name under RootVisualElement and seeds the sliders at 50 and the
 * labels toggle on. SetupInitialValues then replaces the slider positions and the splitscreen
 * highlight state with stored AppPreferences values, without raising change events.
 * RegisterCallbacks turns slider positions back into camera sensitivities and forwards them, the
 * alignment click and the labels state through the public events. The splitscreen highlight toggle
 * writes straight to AppPreferences instead.
 */
using Dravinor.UIComponent;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class TheaterSettingsPanelView : View
    {
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised directly even when nothing
        /// has subscribed.
        /// </summary>
        public event Action<float> EvtOnOrbitSensitivitySliderValueChanged = delegate (float a) { };
        public event Action<float> EvtOnZoomSensitivitySliderValueChanged = delegate (float a) { };
        public event Action<float> EvtOnPanSensitivitySliderValueChanged = delegate (float a) { };
        public event Action EvtOnVerticalAlignmentSwitchValueChanged = delegate () { };
        public event Action<bool> EvtOnLabelsToggleValueChanged = delegate (bool a) { };

        private const string PANEL_ID = "global-setting-panel";
        /// <summary>
        /// These names must match elements in the loaded tree. If one is missing, Q returns null
        /// and the first call on that field in Init throws.
        /// </summary>
        private const string ZOOM_SENSITIVITY_SLIDER = "global-setting-panel__zoom-sensitivity-slider";
        private const string ROTATION_SENSITIVITY_SLIDER = "global-setting-panel__rotation-sensitivity-slider";
        private const string PAN_SENSITIVITY_SLIDER = "global-setting-panel__pan-sensitivity-slider";
        private const string VERTICAL_ALIGNMENT_SWITCH = "global-setting-panel__vertical-alignment-switch";
        private const string LABELS_TOGGLE = "global-setting-panel__labels-toggle";
        private const string HIGHLIGHT_SPLITSCREEN_TOGGLE = "global-setting-panel__enable-splitscreen-highlight-toggle";
        private const string VERTICAL_ALIGNMENT_SWITCH_DIVIER = "alignment-switch_divider";

        private Slider orbitSensitivitySlider;
        private Slider zoomSensitivitySlider;
        private Slider panSensitivitySlider;
        private CustomButton verticalAlignmentToggle;
        private Divider alignSwitchDivider;
        private CustomToggle labelsToggle;
        private CustomToggle highlightSplitscreenToggle;

        /// <summary>
        /// A slider position is read against 50: sensitivity = position / 50 * camera default. A
        /// position of 50 gives the default, 100 gives twice it and 25 gives half.
        /// </summary>
        private const float DEFAULT_SLIDER_VALUE = 50f;
        /// <summary>
        /// These public defaults are the scale references for both conversions: position to
        /// sensitivity in RegisterCallbacks and sensitivity to position in SetupInitialValues.
        /// </summary>
        public const float DEFAULT_CAMERA_ORBIT_SENSITIVITY_VALUE = 10f;
        public const float DEFAULT_CAMERA_PAN_SENSITIVITY_VALUE = 10f;
        public const float DEFAULT_CAMERA_ZOOM_SENSITIVITY_VALUE = 40f;
        public const bool DEFAULT_LABELS_TOGGLE_VALUE = true;

        public TheaterSettingsPanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId) { }
        public TheaterSettingsPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public TheaterSettingsPanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        protected override void Init()
        {
            orbitSensitivitySlider = RootVisualElement.Q<Slider>(ROTATION_SENSITIVITY_SLIDER);
            zoomSensitivitySlider = RootVisualElement.Q<Slider>(ZOOM_SENSITIVITY_SLIDER);
            panSensitivitySlider = RootVisualElement.Q<Slider>(PAN_SENSITIVITY_SLIDER);
            verticalAlignmentToggle = RootVisualElement.Q<CustomButton>(VERTICAL_ALIGNMENT_SWITCH);
            alignSwitchDivider = RootVisualElement.Q<Divider>(VERTICAL_ALIGNMENT_SWITCH_DIVIER);
            labelsToggle = RootVisualElement.Q<CustomToggle>(LABELS_TOGGLE);
            highlightSplitscreenToggle = RootVisualElement.Q<CustomToggle>(HIGHLIGHT_SPLITSCREEN_TOGGLE);

            // SetupInitialValues overwrites these slider seeds straight away. Only the labels
            // toggle keeps its seeded value, because nothing else sets it.
            orbitSensitivitySlider.SetValueWithoutNotify(DEFAULT_SLIDER_VALUE);
            zoomSensitivitySlider.SetValueWithoutNotify(DEFAULT_SLIDER_VALUE);
            panSensitivitySlider.SetValueWithoutNotify(DEFAULT_SLIDER_VALUE);

            labelsToggle.SetValueWithoutNotify(DEFAULT_LABELS_TOGGLE_VALUE);

            // Must come after the lookups above, since it dereferences the slider and toggle
            // fields.
            SetupInitialValues();
        }

        protected override void RegisterCallbacks()
        {
            // For example, orbit at position 75 gives 75 / 50 * 10 = 15.
            orbitSensitivitySlider.RegisterValueChangedCallback(changeEvt =>
                EvtOnOrbitSensitivitySliderValueChanged(changeEvt.newValue / DEFAULT_SLIDER_VALUE * DEFAULT_CAMERA_ORBIT_SENSITIVITY_VALUE));

            // Zoom at position 75 gives 75 / 50 * 40 = 60, because zoom uses a larger default.
            zoomSensitivitySlider.RegisterValueChangedCallback(changeEvt =>
                EvtOnZoomSensitivitySliderValueChanged(changeEvt.newValue / DEFAULT_SLIDER_VALUE * DEFAULT_CAMERA_ZOOM_SENSITIVITY_VALUE));

            panSensitivitySlider.RegisterValueChangedCallback(changeEvt =>
                EvtOnPanSensitivitySliderValueChanged(changeEvt.newValue / DEFAULT_SLIDER_VALUE * DEFAULT_CAMERA_PAN_SENSITIVITY_VALUE));

            // The alignment control is a button, so this event carries no value and the view keeps
            // no alignment state.
            verticalAlignmentToggle.Button.clicked += () => EvtOnVerticalAlignmentSwitchValueChanged();

            labelsToggle.RegisterValueChangedCallback(changeEvt => EvtOnLabelsToggleValueChanged(changeEvt.newValue));

            // This toggle raises no event. Its new value is stored directly as a preference, so no
            // subscriber of this view is told.
            highlightSplitscreenToggle.RegisterValueChangedCallback(evt =>
            {
                AppPreferences.UI.Visuals.HighlightSplitscreenOnSelection.Set(evt.newValue);
            });
        }

        /// <summary>
        /// Display ignores its argument. The panel's state comes only from Init and the stored
        /// preferences.
        /// </summary>
        public override void Display(in object obj) { }

        /// <summary>
        /// This inverts the callback formula: position = stored / default * 50. A stored zoom of 60
        /// gives 60 / 40 * 50 = 75, which the zoom callback maps back to 60. SetValueWithoutNotify
        /// keeps loading from raising the sensitivity events.
        /// </summary>
        private void SetupInitialValues()
        {
            orbitSensitivitySlider.SetValueWithoutNotify(AppPreferences.UI.Camera.OrbitSensitivity.Get() / DEFAULT_CAMERA_ORBIT_SENSITIVITY_VALUE * DEFAULT_SLIDER_VALUE);
            zoomSensitivitySlider.SetValueWithoutNotify(AppPreferences.UI.Camera.ZoomSensitivity.Get() / DEFAULT_CAMERA_ZOOM_SENSITIVITY_VALUE * DEFAULT_SLIDER_VALUE);
            panSensitivitySlider.SetValueWithoutNotify(AppPreferences.UI.Camera.PanSensitivity.Get() / DEFAULT_CAMERA_PAN_SENSITIVITY_VALUE * DEFAULT_SLIDER_VALUE);

            highlightSplitscreenToggle.SetValueWithoutNotify(AppPreferences.UI.Visuals.HighlightSplitscreenOnSelection.Get());
        }
    }
}
