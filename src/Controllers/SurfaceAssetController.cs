/*
 * Loads one surface asset in Init and reports its state on every update. Each call raises a loaded
 * event while the asset is loaded and a progress event while it is loading. When the asset's
 * active setting is swapped, the new edited setting is applied to the asset's properties.
 */
#nullable enable
using Dravinor.Base;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using System;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class SurfaceAssetController : Controller<SurfaceAssetView>, IAssetController
    {
        SurfaceAssetViewModel surfaceAssetViewModel;
        /// <summary>
        /// Last active setting seen, compared on each update to detect a swap.
        /// </summary>
        AssetSettingViewModel activeAssetSettingViewModel;

        protected override void Init()
        {
            surfaceAssetViewModel = GetSubscribed<SurfaceAssetViewModel>();
            surfaceAssetViewModel.Load();
            activeAssetSettingViewModel = surfaceAssetViewModel.ActiveAssetSettingViewModel;
        }

        protected override void RegisterModels() { }

        protected override SurfaceAssetView InstantiateView() =>
            new((VisualElement)primaryUIDocument.visualTreeAsset.Instantiate(), surfaceAssetViewModel.Id);

        protected override void RegisterViewEvents() { }

        protected override void UpdateOnChange()
        {
            // These fire on every UpdateOnChange call while the condition holds, not only on the
            // first transition, so subscribers may get repeats.
            if (surfaceAssetViewModel.IsLoaded)
            {
                EvtOnAssetLoaded(surfaceAssetViewModel);
            }
            if (surfaceAssetViewModel.IsLoading)
            {
                EvtOnAssetLoadingProgress(surfaceAssetViewModel.LoadProgress);
            }
            if (activeAssetSettingViewModel != surfaceAssetViewModel.ActiveAssetSettingViewModel)
            {
                activeAssetSettingViewModel = surfaceAssetViewModel.ActiveAssetSettingViewModel;
                surfaceAssetViewModel.SetPropertiesWithAssetSetting(activeAssetSettingViewModel.EditedAssetSetting);
            }
        }

        public event Action<AssetViewModel> EvtOnAssetLoaded = delegate { };
        public event Action<float> EvtOnAssetLoadingProgress = delegate { };
    }
}
