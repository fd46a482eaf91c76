/*
 * Turns the cutout box view's three per-axis ranges into min and max corners and applies them both
 * as an override on the active VolumetricAssetSettingViewModel and directly to the
 * VolumetricAssetViewModel. The controller tracks which setting view model is active and moves its
 * subscription whenever the asset swaps it.
 */
using Dravinor.Base;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine.UIElements;
using UnityVolumeRendering;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Dravinor.Controllers
{
    public class VolumetricCutoutBoxController : Controller<VolumetricCutoutBoxView>
    {
        private VolumetricAssetSettingViewModel currentVolumetricAssetSettingViewModel;
        private VolumetricAssetViewModel volumetricAssetViewModel;

        protected override void Init()
        {
            volumetricAssetViewModel = GetSubscribed<VolumetricAssetViewModel>();
            currentVolumetricAssetSettingViewModel =
                volumetricAssetViewModel.ActiveAssetSettingViewModel as VolumetricAssetSettingViewModel;
            // The null-conditional call skips linking when the active setting is not a
            // VolumetricAssetSettingViewModel.
            currentVolumetricAssetSettingViewModel?.UpdateAssetViewModel(volumetricAssetViewModel);
        }

        /// <summary>
        /// Only resubscribes on a swap; unlike the settings controller, it neither relinks the
        /// setting to the asset nor reapplies it.
        /// </summary>
        protected override void UpdateOnChange()
        {
            if (currentVolumetricAssetSettingViewModel != volumetricAssetViewModel.ActiveAssetSettingViewModel)
            {
                RegisterModels();
            }
        }

        protected override void RegisterModels()
        {
            UnsubscribeTo(currentVolumetricAssetSettingViewModel);
            currentVolumetricAssetSettingViewModel =
                volumetricAssetViewModel.ActiveAssetSettingViewModel as VolumetricAssetSettingViewModel;
            SubscribeTo(currentVolumetricAssetSettingViewModel);
        }

        protected override VolumetricCutoutBoxView InstantiateView()
        {
            return new VolumetricCutoutBoxView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        protected override void RegisterViewEvents()
        {
            View.EvtCutoutboxRangeUpdated += OnCutoutboxRangeChange;
        }

        /// <summary>
        /// Each Vector2 holds one axis as (min, max), so the x parts form the min corner and the y
        /// parts the max: X (0.1, 0.9), Y (0, 1), Z (0.2, 0.5) give min (0.1, 0, 0.2) and max (0.9,
        /// 1, 0.5).
        /// </summary>
        private void OnCutoutboxRangeChange(Vector2 rangeX, Vector2 rangeY, Vector2 rangeZ)
        {
            Vector3 min = new Vector3(rangeX.x, rangeY.x, rangeZ.x);
            Vector3 max = new Vector3(rangeX.y, rangeY.y, rangeZ.y);

            currentVolumetricAssetSettingViewModel.OverrideCutoutboxRange(min, max);

            volumetricAssetViewModel.SetCutoutboxRange(min, max);
        }
    }
}
