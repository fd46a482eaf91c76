/*
 * Backs one asset setting entry. It finds its setting view model, builds the view with that
 * setting's Id, and turns the view's click, delete, reset and save buttons into controller events.
 * Reset discards edits and save applies them to the view model before the matching event fires, so
 * listeners see the settled state.
 */
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using System;

namespace Dravinor.Controllers
{
    public class AssetSettingComponentController : Controller<AssetSettingComponentView>
    {
        public AssetSettingViewModel AssetSettingViewModel { get; private set; }

        protected override void Init()
        {
            // Tries the base setting view model type, then the surface, multimedia and volumetric
            // subtypes; each later check runs only while nothing has been found.
            if (AssetSettingViewModel == null)
            {
                AssetSettingViewModel = GetSubscribed<AssetSettingViewModel>();
            }
            if (AssetSettingViewModel == null)
            {
                AssetSettingViewModel = GetSubscribed<SurfaceAssetSettingViewModel>();
            }
            if (AssetSettingViewModel == null)
            {
                AssetSettingViewModel = GetSubscribed<MultimediaAssetSettingViewModel>();
            }
            if (AssetSettingViewModel == null)
            {
                AssetSettingViewModel = GetSubscribed<VolumetricAssetSettingViewModel>();
            }
        }

        protected override void RegisterModels()
        {
        }

        protected override AssetSettingComponentView InstantiateView()
        {
            return new AssetSettingComponentView(primaryUIDocument.visualTreeAsset.Instantiate(), AssetSettingViewModel.Id);
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<AssetSettingViewModel> EvtAssetSettingComponentSelected = (a) => { };
        public event Action<AssetSettingComponentController> EvtDeleteAssetSetting = (a) => { };
        public event Action<AssetSettingModel> EvtSaveAssetSetting = (a) => { };
        public event Action EvtResetAssetSetting = () => { };

        protected override void RegisterViewEvents()
        {
            View.EvtAssetSettingClicked += () => EvtAssetSettingComponentSelected(AssetSettingViewModel);
            // Passes the controller itself, so a listener can remove this whole entry.
            View.EvtAssetSettingDeleteButtonClicked += () => EvtDeleteAssetSetting(this);
            View.EvtAssetSettingResetButtonClicked += () =>
            {
                // Edits are discarded before listeners are told of the reset.
                AssetSettingViewModel.ResetEditedValues();
                EvtResetAssetSetting();
            };
            View.EvtAssetSettingSaveButtonClicked += () =>
            {
                // Edits are applied first, so the event carries OriginalAssetSetting with the
                // saved values.
                AssetSettingViewModel.ApplyEditedValues();
                EvtSaveAssetSetting(AssetSettingViewModel.OriginalAssetSetting);
            };
        }

    }
}
