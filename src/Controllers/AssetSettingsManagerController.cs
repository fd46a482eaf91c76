/*
 * Maintains the list of saved settings for one asset and keeps the asset's active setting in step
 * with the rest of the project. Init finds the asset view model, caches its active setting and
 * builds one child component per saved setting. Selecting a child only swaps the active setting on
 * the view model; UpdateOnChange later notices the swap and raises EvtLoadAssetSetting with the
 * new and previous models. Deleting and creating settings change the asset model and the children
 * here, while save, reset, load, delete and create are also raised as events for the parent to act
 * on.
 */
using Dravinor.Base;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using System;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class AssetSettingsManagerController : Controller<AssetSettingsManagerView>
    {
        //Static fields
        const string ASSET_COMPONENT_UI_DOCUMENT_NAME = "AssetSettingButtonUIDocument-container";

        //Member fields
        UIDocument assetSettingComponentUIDocument;

        /// <summary>
        /// Held as the base type; Init fills it from whichever asset view model subtype was
        /// subscribed.
        /// </summary>
        AssetViewModel assetViewModel;
        /// <summary>
        /// Last active setting seen by UpdateOnChange, compared by reference to detect when the
        /// active setting has been replaced.
        /// </summary>
        AssetSettingViewModel currentAssetSettingViewModel;

        //Events
        public event Action<AssetSettingModel, AssetSettingModel> EvtLoadAssetSetting = (AssetSettingModel a, AssetSettingModel b) => { };
        /// <summary>
        /// Like the other events here, it starts with an empty handler, so raising it with no
        /// subscriber does not throw.
        /// </summary>
        public event Action<AssetSettingModel> EvtSaveAssetSetting = (AssetSettingModel a) => { };
        public event Action<AssetSettingModel> EvtDeleteAssetSetting = (AssetSettingModel a) => { };
        public event Action<AssetSettingModel, AssetSettingModel> EvtCreateNewAssetSetting = (AssetSettingModel a, AssetSettingModel b) => { };
        public event Action EvtResetAssetSetting = () => { };

        //Methods
        protected override void Init()
        {
            // Tries the base type first, then the surface, multimedia and volumetric subtypes in
            // that order, and the first non-null result wins; reading ActiveAssetSettingViewModel
            // right after requires that one of them was subscribed.
            assetViewModel = GetSubscribed<AssetViewModel>();
            if (assetViewModel == null) assetViewModel = GetSubscribed<SurfaceAssetViewModel>();
            if (assetViewModel == null) assetViewModel = GetSubscribed<MultimediaAssetViewModel>();
            if (assetViewModel == null) assetViewModel = GetSubscribed<VolumetricAssetViewModel>();
            currentAssetSettingViewModel = assetViewModel.ActiveAssetSettingViewModel;

            // The document found here is the template given to every setting component, both when
            // the list is built and when a new setting is created.
            TryGetUIDocumentByName(ASSET_COMPONENT_UI_DOCUMENT_NAME, out assetSettingComponentUIDocument);

            SetUpAssetSettingButtons();
        }

        void SetUpAssetSettingButtons()
        {
            // Existing components are removed first, so rebuilding does not leave two buttons for
            // one setting.
            DestroySubcontrollers<AssetSettingComponentController>();
            if (assetViewModel != null)
            {
                foreach (var assetSetting in assetViewModel.AssetModel.AssetSettings)
                {
                    // One component per entry in AssetSettings, each bound to that setting's view
                    // model.
                    Controller.Create<AssetSettingComponentController>(this, assetSettingComponentUIDocument, assetSetting.GetViewModel(), true);
                }
            }
        }

        protected override void RegisterModels() { }

        protected override void UpdateOnChange()
        {
            // Reacts only to a change of reference; if the new active setting is null, no event is
            // raised but the cache still moves to null.
            if (currentAssetSettingViewModel != assetViewModel.ActiveAssetSettingViewModel)
            {
                if (assetViewModel.ActiveAssetSettingViewModel != null)
                    EvtLoadAssetSetting(assetViewModel.ActiveAssetSettingViewModel.OriginalAssetSetting, currentAssetSettingViewModel.OriginalAssetSetting);
                currentAssetSettingViewModel = assetViewModel.ActiveAssetSettingViewModel;
            }
        }

        protected override AssetSettingsManagerView InstantiateView()
        {
            return new AssetSettingsManagerView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        protected override void RegisterViewEvents()
        {
            View.EvtCreateAssetSettingButtonClicked += CreateAssetSetting;
        }

        protected override void RegisterSubControllerEvents(Controller controller)
        {
            // Selection and deletion are handled in this class; save and reset are passed up
            // unchanged through this controller's own events.
            if (controller is AssetSettingComponentController assetSettingsComponentController)
            {
                ((AssetSettingComponentController)controller).EvtAssetSettingComponentSelected += LoadAssetSetting;
                ((AssetSettingComponentController)controller).EvtDeleteAssetSetting += DeleteAssetSetting;
                ((AssetSettingComponentController)controller).EvtSaveAssetSetting += (assetSettingModel) => { EvtSaveAssetSetting(assetSettingModel); };
                ((AssetSettingComponentController)controller).EvtResetAssetSetting += () => { EvtResetAssetSetting(); };
            }
        }

        /// <summary>
        /// Only swaps the active setting; the load event follows from UpdateOnChange once it sees
        /// the new reference.
        /// </summary>
        void LoadAssetSetting(AssetSettingViewModel assetSettingViewModel)
        {
            AssetSettingViewModel currentAssetSettingViewModel = assetViewModel.ActiveAssetSettingViewModel;
            assetViewModel.ActiveAssetSettingViewModel = assetSettingViewModel;
        }

        /// <summary>
        /// The delete event is raised before the setting leaves the asset model, so listeners still
        /// receive it while it is in the asset's list; the component is destroyed last.
        /// </summary>
        void DeleteAssetSetting(AssetSettingComponentController assetSettingComponentController)

        {
            EvtDeleteAssetSetting(assetSettingComponentController.AssetSettingViewModel.OriginalAssetSetting);
            assetViewModel.AssetModel.RemoveAssetSetting(assetSettingComponentController.AssetSettingViewModel.OriginalAssetSetting);
            DestroySubcontroller(assetSettingComponentController);
        }

        /// <summary>
        /// The new setting starts as a shallow copy of the active setting's edited values, so
        /// unsaved edits carry over under the new name. The component and the create event come
        /// first; making it active afterwards lets UpdateOnChange see a changed active setting and
        /// raise EvtLoadAssetSetting.
        /// </summary>
        void CreateAssetSetting(string newAssetSettingName)
        {
            AssetSettingModel  oldAssetSettingModel = assetViewModel.ActiveAssetSettingViewModel.OriginalAssetSetting;
            AssetSettingModel  newAssetSettingModel = assetViewModel.ActiveAssetSettingViewModel.EditedAssetSetting.ShallowCopy();
            newAssetSettingModel.Name = newAssetSettingName;
            Controller.Create<AssetSettingComponentController>(this, assetSettingComponentUIDocument, newAssetSettingModel.GetViewModel(), true);
            EvtCreateNewAssetSetting(newAssetSettingModel, oldAssetSettingModel);
            assetViewModel.ActiveAssetSettingViewModel = newAssetSettingModel.GetViewModel();
        }
    }
}
