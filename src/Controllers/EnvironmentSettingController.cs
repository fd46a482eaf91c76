/*
 * Connects the light sliders of the environment panel to a splitscreen view model: Init takes the
 * subscribed SplitscreenViewModel, which DetailsPanelController supplies for surface assets, and
 * each slider change is passed straight to it.
 */
using Dravinor.Base;
using Dravinor.Views;
using Dravinor.ViewModels;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Dravinor.Controllers
{
    public class EnvironmentSettingController : Controller<EnvironmentSettingView>
    {
        //Member fields
        SplitscreenViewModel splitscreenViewModel;

        //Methods
        protected override void Init()
        {
            splitscreenViewModel = GetSubscribed<SplitscreenViewModel>();
        }


        protected override void RegisterModels () { }

        protected override EnvironmentSettingView InstantiateView() => new EnvironmentSettingView(primaryUIDocument.visualTreeAsset.Instantiate());

        protected override void RegisterViewEvents()
        {
            // Angle goes through OverrideLightAngle and intensity through SetLightIntensity; no
            // value is cached here.
            View.EvtLightAngleSliderValueChanged += (newValue) => splitscreenViewModel.OverrideLightAngle(newValue);
            View.EvtLightIntensitySliderValueChanged += (newValue) => splitscreenViewModel.SetLightIntensity(newValue);
        }
    }
}
