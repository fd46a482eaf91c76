/*
 * Turns the theater settings view's controls into outgoing events. Each camera sensitivity slider
 * stores its new value in AppPreferences and then raises the matching float event, while the
 * orientation switch and the labels toggle are passed on without being stored. Init takes the
 * subscribed ProjectViewModel, no models are registered, and the view is built from a new instance
 * of the document's visual tree asset.
 */
using Dravinor.ViewModels;
using Dravinor.Views;
using System;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class TheaterSettingsPanelController : Controller<TheaterSettingsPanelView>
    {
        ProjectViewModel projectViewModel;
        
        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();
        }

        protected override void RegisterModels()
        {
        }

        protected override TheaterSettingsPanelView InstantiateView()
        {
            return new TheaterSettingsPanelView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        #region View Events

        protected override void RegisterViewEvents()
        {
            View.EvtOnOrbitSensitivitySliderValueChanged += (newValue) =>
            {
                // The preference is written before the event is raised, so a listener that reads
                // AppPreferences during the event already sees newValue.
                AppPreferences.UI.Camera.OrbitSensitivity.Set(newValue);
                EvtOrbitSensitivityValueChanged.Invoke(newValue);
            };
            View.EvtOnZoomSensitivitySliderValueChanged += (newValue) =>
            {
                AppPreferences.UI.Camera.ZoomSensitivity.Set(newValue);
                EvtZoomSensitivityValueChanged.Invoke(newValue);
            };
            View.EvtOnPanSensitivitySliderValueChanged += (newValue) =>
            {
                AppPreferences.UI.Camera.PanSensitivity.Set(newValue);
                EvtPanSensitivityValueChanged.Invoke(newValue);
            };

            // Neither value is persisted here; the switch carries no value, and the toggle passes
            // its bool straight through.
            View.EvtOnVerticalAlignmentSwitchValueChanged += () => EvtChangeSplitscreenOrientation.Invoke();
            View.EvtOnLabelsToggleValueChanged += newValue => EvtToggleLabelVisibility.Invoke(newValue);
        } 
        #endregion

        #region My Events

        /// <summary>
        /// Each event starts with an empty handler, so Invoke needs no null check when nothing has
        /// subscribed.
        /// </summary>
        public event Action EvtChangeSplitscreenOrientation = () => { };
        public event Action<bool> EvtToggleLabelVisibility = newValue => { };
        public event Action<float> EvtOrbitSensitivityValueChanged = (newValue) => { };
        public event Action<float> EvtZoomSensitivityValueChanged = (newValue) => { };
        public event Action<float> EvtPanSensitivityValueChanged = (newValue) => { };
        #endregion
    }

}
