/*
 * Loads a volumetric asset and reports on it. Init takes the subscribed view model and its default
 * asset setting, then starts loading. On each change notification, UpdateOnChange raises
 * EvtOnAssetLoaded while the asset is loaded and EvtOnAssetLoadingProgress while it is loading,
 * and reapplies the settings when the active setting view model has been swapped.
 */
using System;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine.UIElements;
using UnityVolumeRendering;

namespace Dravinor.Controllers
{
    public class VolumetricAssetController : Controller<VolumetricAssetView>, IAssetController
    {
        private VolumetricAssetViewModel volumetricAssetViewModel;
        private AssetSettingViewModel activeAssetSettingViewModel;

        public event Action<AssetViewModel> EvtOnAssetLoaded = delegate { };

        public event Action<float> EvtOnAssetLoadingProgress = delegate { };

        protected override void Init()
        {
            volumetricAssetViewModel = GetSubscribed<VolumetricAssetViewModel>();
            
            // The default asset setting from model loader is used
            activeAssetSettingViewModel = volumetricAssetViewModel.ActiveAssetSettingViewModel;

            volumetricAssetViewModel.Load();
        }

        protected override void RegisterModels() { }

        protected override VolumetricAssetView InstantiateView()
        {
            return new VolumetricAssetView(primaryUIDocument.visualTreeAsset.Instantiate(),
                volumetricAssetViewModel.Id);
        }

        protected override void RegisterViewEvents() { }

        /// <summary>
        /// The events fire each time this runs in those states, not only on transitions, so
        /// listeners can receive EvtOnAssetLoaded repeatedly.
        /// </summary>
        protected override void UpdateOnChange()
        {
            if (volumetricAssetViewModel.IsLoaded)
            {
                EvtOnAssetLoaded.Invoke(volumetricAssetViewModel);
            }

            if (volumetricAssetViewModel.IsLoading)
            {
                EvtOnAssetLoadingProgress.Invoke(volumetricAssetViewModel.LoadProgress);
            }
            
            // If Asset Settings changed, reassign the settings. We assume the viewmodel's aren't consistent. i.e. every instance has a new asset viewmodel.
            if (activeAssetSettingViewModel != volumetricAssetViewModel.ActiveAssetSettingViewModel)
            {
                // The comparison is by reference, so only a swapped view model triggers this;
                // edits inside the same setting object do not.
                activeAssetSettingViewModel = volumetricAssetViewModel.ActiveAssetSettingViewModel;

                volumetricAssetViewModel.SetPropertiesWithAssetSetting(activeAssetSettingViewModel.EditedAssetSetting);
            }
        }
    }
}
