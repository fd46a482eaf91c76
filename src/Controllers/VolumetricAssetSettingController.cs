/*
 * Connects the volumetric settings view to two view models. Each slider or toggle change is
 * recorded as an override on the active VolumetricAssetSettingViewModel and also applied straight
 * to the VolumetricAssetViewModel, so the render changes at once. When the asset's active setting
 * is swapped, UpdateOnChange moves the subscription to the new setting and links it to the asset,
 * and on every change it reapplies the setting's EditedAssetSetting to the asset. A request from
 * the transfer function editor refreshes the asset's histogram textures.
 */
using Dravinor.Base;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityVolumeRendering;

namespace Dravinor.Controllers
{
    public class VolumetricAssetSettingController : Controller<VolumetricAssetSettingView>
    {
        private VolumetricAssetSettingViewModel currentVolumetricAssetSettingViewModel;
        private VolumetricAssetViewModel volumetricAssetViewModel;

        private DetailsPanelController detailsPanelController;

        protected override void Init()
        {
            volumetricAssetViewModel = GetSubscribed<VolumetricAssetViewModel>();
            currentVolumetricAssetSettingViewModel =
                volumetricAssetViewModel.ActiveAssetSettingViewModel as VolumetricAssetSettingViewModel;

            // Update the current asset setting view model when the volumetric asset has been loaded from the model loader
            // Note that this view model contains the default asset setting from the model loader
            currentVolumetricAssetSettingViewModel.UpdateAssetViewModel(volumetricAssetViewModel);

            detailsPanelController = ParentController as DetailsPanelController;
            
            UiManager.TransferFunctionEditor.EvtOnUpdateTFMaterialRequested += () =>
            {
                volumetricAssetViewModel.UpdateHistogramTextures();
            };
        }

        /// <summary>
        /// Runs on every change notification: it first resubscribes and relinks if the active
        /// setting is a different instance, then pushes the edited setting to the asset even when
        /// nothing was swapped.
        /// </summary>
        protected override void UpdateOnChange()
        {
            if (currentVolumetricAssetSettingViewModel != volumetricAssetViewModel.ActiveAssetSettingViewModel)
            {
                RegisterModels();
                currentVolumetricAssetSettingViewModel.UpdateAssetViewModel(volumetricAssetViewModel);
            }

            volumetricAssetViewModel.SetPropertiesWithAssetSetting(currentVolumetricAssetSettingViewModel
                .EditedAssetSetting);
        }

        /// <summary>
        /// Unsubscribes the old setting before subscribing the new one, so notifications come only
        /// from the active setting; UpdateOnChange calls this as well, not just the base
        /// registration.
        /// </summary>
        protected override void RegisterModels()
        {
            UnsubscribeTo(currentVolumetricAssetSettingViewModel);
            currentVolumetricAssetSettingViewModel =
                volumetricAssetViewModel.ActiveAssetSettingViewModel as VolumetricAssetSettingViewModel;
            SubscribeTo(currentVolumetricAssetSettingViewModel);
        }

        protected override VolumetricAssetSettingView InstantiateView()
        {
            return new VolumetricAssetSettingView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        /// <summary>
        /// Every handler follows the same two steps, recording an override on the setting and then
        /// applying the value to the asset.
        /// </summary>
        protected override void RegisterViewEvents()
        {
            View.EvtAlphaUpdated += OnAlphaChange;
            View.EvtGainUpdated += OnGainChange;
            View.EvtContrastUpdated += OnContrastChange;
            View.EvtVisibilityWindowUpdated += OnVisibilityWindowChange;
            View.EvtRenderModeUpdated += OnRenderModeChange;
            View.EvtCameraClippingUpdated += OnCameraClippingChange;
            View.EvtCameraClippingDistanceUpdated += OnCameraClippingDistanceChange;
        }
        
        /// <summary>
        /// The override keeps the value in the setting view model, and the direct call changes the
        /// asset immediately instead of waiting for the next UpdateOnChange.
        /// </summary>
        private void OnVisibilityWindowChange(float minVal, float maxVal)
        {
            currentVolumetricAssetSettingViewModel.OverrideSetVisibilityWindow(minVal, maxVal);

            volumetricAssetViewModel.SetVisibilityWindow(minVal, maxVal);
        }

        private void OnAlphaChange(float alpha)
        {
            currentVolumetricAssetSettingViewModel.OverrideAlpha(alpha);

            volumetricAssetViewModel.SetAlpha(alpha);
        }

        private void OnContrastChange(float contrast)
        {
            currentVolumetricAssetSettingViewModel.OverrideContrast(contrast);

            volumetricAssetViewModel.SetContrast(contrast);
        }

        private void OnGainChange(float gain)
        {
            currentVolumetricAssetSettingViewModel.OverrideGain(gain);

            volumetricAssetViewModel.SetGain(gain);
        }

        /// <summary>
        /// RenderMode here is the UnityVolumeRendering enum, since UnityEngine is not imported in
        /// this file.
        /// </summary>
        private void OnRenderModeChange(RenderMode renderMode)
        {
            currentVolumetricAssetSettingViewModel.OverrideRenderMode(renderMode);

            volumetricAssetViewModel.SetRenderMode(renderMode);
        }

        private void OnCameraClippingChange(bool enabled)
        {
            currentVolumetricAssetSettingViewModel.OverrideCameraClipping(enabled);

            volumetricAssetViewModel.SetCameraClipping(enabled);
        }

        private void OnCameraClippingDistanceChange(float distance)
        {
            currentVolumetricAssetSettingViewModel.OverrideCameraClippingDistance(distance);

            volumetricAssetViewModel.SetCameraClippingDistance(distance);
        }
    }
}
