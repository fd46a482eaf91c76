/*
 * Builds the side details panel from the project's active main tab and relays the events of the
 * panels it hosts. On each UpdateOnChange it shows or hides a spinner, and when ActiveMainTab
 * differs from the cached tab it destroys every child panel and creates the one for the new tab:
 * fixed tab names map to project-wide panels, while a tab named after an asset builds that asset's
 * info, settings, label and environment panels. RegisterSubControllerEvents wires each child,
 * mostly forwarding its events as this controller's own, though label updates, asset setting loads
 * and deletes also change project state here. The UI documents found in Init are the templates
 * handed to each child.
 */
using Dravinor.Base;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class DetailsPanelController : Controller<DetailsPanelView>
    {
        //Static fields
        const string ENVIRONMENT_SETTING_UI_DOCUMENT_NAME = "EnvironmentSettingUIDocument-container";
        const string LABEL_SETTING_UI_DOCUMENT_NAME = "LabelSettingUIDocument-container";
        const string ASSET_SETTING_UI_DOCUMENT_NAME = "AssetSettingUIDocument-container";
        const string ASSET_INFO_UI_DOCUMENT_NAME = "AssetInfoUIDocument-container";
        const string SURFACE_ASSET_SETTING_UI_DOCUMENT_NAME = "SurfaceAssetSettingUIDocument-container";
        const string VOLUMETRIC_ASSET_SETTING_UI_DOCUMENT_NAME = "VolumetricAssetSettingUIDocument-container";
        const string VOLUMETRIC_CUTOUT_BOX_UI_DOCUMENT_NAME = "VolumetricCutoutBoxUIDocument-container";
        const string VOLUMETRIC_ORTHOGRAPHIC_UI_DOCUMENT_NAME = "VolumetricOrthographicUIDocument-container";
        const string PROJECT_SETTINGS_PANEL_UI_DOCUMENT_NAME = "ProjectSettingsPanelUIDocument-container";
        const string THEATER_PROJECT_INFO_UI_DOCUMENT_NAME = "TheaterProjectInfoPanelUIDocument-container";
        const string THEATER_SETTINGS_PANEL_UI_DOCUMENT_NAME = "TheaterSettingsPanelUIDocument-container";
        const string ACCOUNT_SETTINGS_PANEL_UI_DOCUMENT_NAME = "AccountInfoPanelUIDocument-container";
        const string VIDEO_STUDIO_PANEL_UI_DOCUMENT_NAME = "VideoStudioPanelUIDocument-container";

        //Member fields
        ProjectViewModel projectViewModel;
        /// <summary>
        /// Cached only to detect a switch of project setting; such a switch is absorbed in one
        /// update without rebuilding any panel.
        /// </summary>
        ProjectSettingViewModel currentProjectSettingViewModel;
        /// <summary>
        /// Pane chosen for the current asset by ConstructAssetDetails and handed to the environment
        /// panel.
        /// </summary>
        SplitscreenViewModel currentSplitscreenViewModel;
        /// <summary>
        /// Starts null, so the first update that finds a non-null ActiveMainTab and an unchanged
        /// project setting builds a panel.
        /// </summary>
        string currentMainTab;
        /// <summary>
        /// References returned by Controller.Create; the surface one is used by the reset handler
        /// and the video studio one by SidebarTabClickedEventHandler.
        /// </summary>
        VolumetricAssetSettingController volumetricAssetSettingController;
        SurfaceAssetSettingController surfaceAssetSettingController;

        VideoStudioPanelController videoStudioPanelController;

        /// <summary>
        /// Each document is looked up by name in Init and given to the matching child as its
        /// template; which ones are used depends on the tab.
        /// </summary>
        UIDocument environmentSettingUIDocument;
        UIDocument labelSettingUIDocument;
        UIDocument assetSettingUIDocument;
        UIDocument assetInfoUIDocument;
        UIDocument surfaceAssetSettingUIDocument;
        UIDocument volumetricAssetSettingUIDocument;
        UIDocument volumetricCutoutBoxUIDocument;
        UIDocument volumetricOrthographicUIDocument;
        UIDocument projectSettingsPanelUIDocument;
        UIDocument theaterProjectInfoPanelUIDocument;
        UIDocument theaterSettingsPanelUIDocument;
        UIDocument accountInfoPanelUIDocument;
        UIDocument videoStudioPanelUIDocument;

        // Classes
        public LabelSettingController LabelSettingController { get; private set; } = null;

        // Events
        public event Action<LabelModel> EvtLabelDeleted = (LabelModel x) => { };
        /// <summary>
        /// All events start with empty handlers, so raising them needs no null check.
        /// </summary>
        public event Action<ProjectSettingModel> EvtSaveProjectSetting = (ProjectSettingModel x) => { };
        public event Action<ProjectSettingModel> EvtCreateNewProjectSetting = (ProjectSettingModel x) => { };
        public event Action EvtOnProjectThumbnailCaptureRequested = () => { };
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also invoke or replace
        /// it directly.
        /// </summary>
        public Action<LabelModel> EvtAddLabel = (LabelModel a) => { };
        public event Action<AssetSettingModel> EvtSaveAssetSetting = (AssetSettingModel a) => { };
        public event Action<AssetSettingModel, AssetSettingModel> EvtCreateNewAssetSetting = (AssetSettingModel a, AssetSettingModel b) => { };
        public event Action<AssetSettingModel> EvtAssetSettingLoaded = (AssetSettingModel a) => { };
        public event Action EvtResetAssetSetting = () => { };
        public event Action EvtProjectSettingReset = () => { };
        public event Action EvtSplitscreenOrientationChanged = () => { };
        public event Action<bool> EvtLabelVisibilityChanged = (bool a) => { };
        public event Action<float> EvtOrbitSensitivityValueChanged = (float a) => { };
        public event Action<float> EvtZoomSensitivityValueChanged = (float a) => { };
        public event Action<float> EvtPanSensitivityValueChanged = (float a) => { };
        public event Action<AssetModel> EvtCaptureAssetThumbnail = (AssetModel a) => { };

        //Methods
        protected override void Init()
        {
            // The lookups below run once; the same documents are reused every time a tab's panels
            // are rebuilt.
            projectViewModel = GetSubscribed<ProjectViewModel>();
            TryGetUIDocumentByName(PROJECT_SETTINGS_PANEL_UI_DOCUMENT_NAME, out projectSettingsPanelUIDocument);
            TryGetUIDocumentByName(THEATER_PROJECT_INFO_UI_DOCUMENT_NAME, out theaterProjectInfoPanelUIDocument);
            TryGetUIDocumentByName(ENVIRONMENT_SETTING_UI_DOCUMENT_NAME, out environmentSettingUIDocument);
            TryGetUIDocumentByName(LABEL_SETTING_UI_DOCUMENT_NAME, out labelSettingUIDocument);
            TryGetUIDocumentByName(ASSET_SETTING_UI_DOCUMENT_NAME, out assetSettingUIDocument);
            TryGetUIDocumentByName(ASSET_INFO_UI_DOCUMENT_NAME, out assetInfoUIDocument);
            TryGetUIDocumentByName(SURFACE_ASSET_SETTING_UI_DOCUMENT_NAME, out surfaceAssetSettingUIDocument);
            TryGetUIDocumentByName(VOLUMETRIC_ASSET_SETTING_UI_DOCUMENT_NAME, out volumetricAssetSettingUIDocument);
            TryGetUIDocumentByName(VOLUMETRIC_CUTOUT_BOX_UI_DOCUMENT_NAME, out volumetricCutoutBoxUIDocument);
            TryGetUIDocumentByName(VOLUMETRIC_ORTHOGRAPHIC_UI_DOCUMENT_NAME, out volumetricOrthographicUIDocument);
            TryGetUIDocumentByName(THEATER_SETTINGS_PANEL_UI_DOCUMENT_NAME, out theaterSettingsPanelUIDocument);
            TryGetUIDocumentByName(ACCOUNT_SETTINGS_PANEL_UI_DOCUMENT_NAME, out accountInfoPanelUIDocument);
            TryGetUIDocumentByName(VIDEO_STUDIO_PANEL_UI_DOCUMENT_NAME, out videoStudioPanelUIDocument);
        }

        protected override void UpdateOnChange()
        {
            // Spinner state follows ModelDataIsLoading on every update, before any tab handling.
            if (ModelDataIsLoading) View.ShowSpinner(); else View.HideSpinner();
            // A project setting switch and a tab switch are not handled in the same call: if both
            // change together, the tab is rebuilt on the next update. Example: after loading with
            // setting S and tab T, the first update only caches S and the second builds T's panel.
            if (projectViewModel.ActiveProjectSettingViewModel != currentProjectSettingViewModel)
            {
                currentProjectSettingViewModel = projectViewModel.ActiveProjectSettingViewModel;
            }
            else if (projectViewModel.ActiveMainTab != currentMainTab)
            {
                currentMainTab = projectViewModel.ActiveMainTab;

                // Clears every panel of the previous tab first, so at most one tab's panels exist
                // at a time.
                DestroyAllSubControllers();
                switch (currentMainTab)
                {
                    // Fixed names map to panels bound to the whole project view model; any other
                    // name falls through to the asset lookup.
                    case "side-bar__project-setting-tab":
                        // Create panel
                        Controller.Create<ProjectSettingsManagerController>(this, projectSettingsPanelUIDocument, projectViewModel, false); 
                        break;
                    case "side-bar__project-information-tab":
                        Controller.Create<TheaterProjectInfoController>(this, theaterProjectInfoPanelUIDocument, projectViewModel, false);
                        break;
                    case "theater__setting-button":
                        Controller.Create<TheaterSettingsPanelController>(this, theaterSettingsPanelUIDocument, projectViewModel, false);
                        break;
                    case "theater__account-info-button":
                        Controller.Create<AccountInfoPanelController>(this, accountInfoPanelUIDocument, projectViewModel, false);
                        break;
                    case "side-bar__video-studio-tab":
                        // Only this panel's reference is stored, for
                        // SidebarTabClickedEventHandler.
                        videoStudioPanelController = Controller.Create<VideoStudioPanelController>(this, videoStudioPanelUIDocument, projectViewModel, false);
                        break;
                    default:
                        // An asset tab is named after its asset: the asset's panels are built for
                        // the active asset. Any other tab name, including a null one, closes the
                        // side panel.
                        AssetViewModel selectedAssetViewModel = projectViewModel.ActiveAssetViewModel?.AssetModel.Name == currentMainTab
                            ? projectViewModel.ActiveAssetViewModel
                            : projectViewModel.ProjectModel.AssetList.Find(assetModel => assetModel.Name == currentMainTab)?.GetViewModel();
                        // selectedAssetViewModel reuses the active asset's view model when its
                        // name matches the tab, otherwise it takes the first asset in AssetList
                        // with that name, so with duplicate names the list order decides.
                        if (currentMainTab != null && selectedAssetViewModel != null)
                        {
                            ConstructAssetDetails(selectedAssetViewModel);
                        }
                        else
                        {
                            HideContainer();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The null-conditional call does nothing when no label panel has been created.
        /// </summary>
        internal void ClearAllLabelComponents()
        {
            // Dispose graphic object
            LabelSettingController?.DestroySubControllers();
        }

        /// <summary>
        /// Covers each panel type any tab can create, with the asset panels removed through
        /// DestroyAssetSettingsSubControllers.
        /// </summary>
        private void DestroyAllSubControllers()
        {
            DestroySubcontrollers<TheaterSettingsPanelController>();
            DestroySubcontrollers<ProjectSettingsManagerController>();
            DestroySubcontrollers<TheaterProjectInfoController>();
            DestroySubcontrollers<TheaterSettingsPanelController>();
            DestroySubcontrollers<AccountInfoPanelController>();
            DestroySubcontrollers<VideoStudioPanelController>();
            DestroySubcontrollers<VolumetricAssetSettingController>();
            DestroyAssetSettingsSubControllers();
        }

        /// <summary>
        /// A null view model builds nothing. Info and settings panels come first, then labels for
        /// surface and volumetric assets and the environment panel for surface ones.
        /// </summary>
        private void ConstructAssetDetails(AssetViewModel assetViewModel)
        {
            if (assetViewModel != null)
            {
                // The light panel acts on the pane that shows the asset.
                currentSplitscreenViewModel = projectViewModel.VisibleSplitscreenViewModels?.Find(splitscreenViewModel => splitscreenViewModel.FindFirstAssetViewModel() == assetViewModel)
                    ?? projectViewModel.ActiveSplitscreenViewModel;
                // The info panel is created for every asset type, including ones that get no
                // settings panels.
                Controller.Create<AssetInfoPanelController>(this, assetInfoUIDocument, assetViewModel, true);
                CreateAssetSettingsSubControllers(assetViewModel);
                // LabelSettingController is reassigned only here; ClearAllLabelComponents and the
                // reset handler reach the labels through it.
                if (assetViewModel is SurfaceAssetViewModel || assetViewModel is VolumetricAssetViewModel) LabelSettingController = Controller.Create<LabelSettingController>(this, labelSettingUIDocument, assetViewModel, true);
                // The environment panel receives the splitscreen view model, not the model itself,
                // and only for surface models shown in a pane.
                if (assetViewModel is SurfaceAssetViewModel && currentSplitscreenViewModel != null) Controller.Create<EnvironmentSettingController>(this, environmentSettingUIDocument, currentSplitscreenViewModel, true);
            }
        }

        /// <summary>
        /// The view model is passed typed as its subtype; AssetSettingsManagerController.Init tries
        /// the base type and then each subtype when looking it up. Assets that are neither surface
        /// nor volumetric get no settings panels.
        /// </summary>
        private void CreateAssetSettingsSubControllers(AssetViewModel assetViewModel)
        {
            if (assetViewModel is SurfaceAssetViewModel surfaceAssetViewModel)
            {
                // Surface assets get the settings list plus the surface settings panel, whose
                // reference the reset handler uses.
                Controller.Create<AssetSettingsManagerController>(this, assetSettingUIDocument, surfaceAssetViewModel, true);
                surfaceAssetSettingController = Controller.Create<SurfaceAssetSettingController>(this, surfaceAssetSettingUIDocument, surfaceAssetViewModel, true);

            }
            else if (assetViewModel is VolumetricAssetViewModel volumetricAssetViewModel)
            {
                Controller.Create<AssetSettingsManagerController>(this, assetSettingUIDocument, volumetricAssetViewModel, true);
                volumetricAssetSettingController = Controller.Create<VolumetricAssetSettingController>(this, volumetricAssetSettingUIDocument, volumetricAssetViewModel, true);
                // Volumetric assets also get the cutout box and orthographic panels.
                Controller.Create<VolumetricCutoutBoxController>(this, volumetricCutoutBoxUIDocument, volumetricAssetViewModel, true);
                Controller.Create<VolumetricOrthographicController>(this, volumetricOrthographicUIDocument, volumetricAssetViewModel, true);
            }
        }

        /// <summary>
        /// Lists every type ConstructAssetDetails can create, so leaving an asset tab removes all
        /// of its panels.
        /// </summary>
        private void DestroyAssetSettingsSubControllers()
        {
            DestroySubcontrollers<AssetInfoPanelController>();
            DestroySubcontrollers<LabelSettingController>();
            DestroySubcontrollers<AssetSettingsManagerController>();
            DestroySubcontrollers<EnvironmentSettingController>();
            DestroySubcontrollers<SurfaceAssetSettingController>();
            DestroySubcontrollers<VolumetricAssetSettingController>();
            DestroySubcontrollers<VolumetricOrthographicController>();
            DestroySubcontrollers<VolumetricCutoutBoxController>();
        }   

        protected override void RegisterModels() { }

        /// <summary>
        /// Wraps the primary document directly, whereas child controllers such as the environment
        /// panel instantiate a fresh tree from their document's asset.
        /// </summary>
        protected override DetailsPanelView InstantiateView() => new DetailsPanelView(primaryUIDocument);
        protected override void RegisterViewEvents()
        {
        }

        protected override void UpdatePerFrame()
        {
        }

        /// <summary>
        /// Called for each child; the type tests are separate ifs, so a controller matching several
        /// would receive each set of handlers.
        /// </summary>
        protected override void RegisterSubControllerEvents(Controller controller)
        {
            // LabelSetting Controller
            if (controller is LabelSettingController)
            {
                ((LabelSettingController)controller).EvtLabelDeleted += (LabelModel label) => { EvtLabelDeleted(label); };
                ((LabelSettingController)controller).EvtLabelUpdated += (LabelModel label) => { projectViewModel.ProjectModel.AssetList.Find(assetModel => assetModel.Id == label.AssetId).GetViewModel().ActiveAssetSettingViewModel.OriginalAssetSetting.GetViewModel().SetIsEdited(true); }; // This listener gets the asset that corresponds to the newly updated label
            }
            // Project setting save, save-as-new and reset are forwarded unchanged.
            if (controller is ProjectSettingsManagerController)
            {
                ((ProjectSettingsManagerController)controller).EvtSaveProjectSetting += (projectSettingModel) => {
                    EvtSaveProjectSetting(projectSettingModel); };
                ((ProjectSettingsManagerController)controller).EvtSaveNewProjectSetting += (projectSettingModel) => { EvtCreateNewProjectSetting(projectSettingModel); };
                ((ProjectSettingsManagerController)controller).EvtProjectSettingReset += () => { EvtProjectSettingReset(); };

            }
            // The project thumbnail request is forwarded with no payload.
            if (controller is TheaterProjectInfoController)
            {
                ((TheaterProjectInfoController)controller).EvtOnProjectThumbnailCaptureRequested += () => { EvtOnProjectThumbnailCaptureRequested(); };
            }
            if(controller is AssetSettingsManagerController)
            {
                ((AssetSettingsManagerController)controller).EvtLoadAssetSetting += (newAssetSettingModel, oldAssetSettingModel) => 
                {
                    // The project setting switches from old to new before listeners of
                    // EvtAssetSettingLoaded run, so they see the new setting already active.
                    projectViewModel.ActiveProjectSettingViewModel.SwitchActiveAssetSetting(newAssetSettingModel, oldAssetSettingModel);
                    EvtAssetSettingLoaded(newAssetSettingModel);
                };
                ((AssetSettingsManagerController)controller).EvtSaveAssetSetting += (assetSetting) => 
                {
                    Logger.LogDebug("AssetSettingController: EvtOnAssetSettingThumbnailCaptureRequested");
                    EvtSaveAssetSetting(assetSetting);
                };
                ((AssetSettingsManagerController)controller).EvtCreateNewAssetSetting += (newAssetSettingModel, oldAssetSettingModel) =>
                {
                    // New and old models are forwarded in the same order they arrive.
                    EvtCreateNewAssetSetting(newAssetSettingModel, oldAssetSettingModel);
                };
                ((AssetSettingsManagerController)controller).EvtDeleteAssetSetting += (assetSettingModel) =>
                {
                    // Deletion is applied to the project model here and not relayed upward; the
                    // settings list then removes the setting from the asset model itself.
                    projectViewModel.ProjectModel.DeleteAssetSetting(assetSettingModel);
                };
                ((AssetSettingsManagerController)controller).EvtResetAssetSetting += () =>
                {
                    EvtResetAssetSetting();
                    // Runs after the reset event so the surface panel and the labels rebuild from
                    // the values the reset has restored; the surface panel exists only for surface
                    // models.
                    if (surfaceAssetSettingController) surfaceAssetSettingController.RefreshCurrentAssetSetting();
                    LabelSettingController.ClearLabelControllers();
                };
            }
            // Orientation, label visibility and the three camera sensitivities are forwarded with
            // their values.
            if(controller is TheaterSettingsPanelController)
            {
                ((TheaterSettingsPanelController)controller).EvtChangeSplitscreenOrientation += () => EvtSplitscreenOrientationChanged();
                ((TheaterSettingsPanelController)controller).EvtToggleLabelVisibility += (bool newValue) => EvtLabelVisibilityChanged(newValue);
                ((TheaterSettingsPanelController)controller).EvtOrbitSensitivityValueChanged += (float newValue) => EvtOrbitSensitivityValueChanged(newValue);
                ((TheaterSettingsPanelController)controller).EvtPanSensitivityValueChanged += (float newValue) => EvtPanSensitivityValueChanged(newValue);
                ((TheaterSettingsPanelController)controller).EvtZoomSensitivityValueChanged += (float newValue) => EvtZoomSensitivityValueChanged(newValue);
            }
            // Recording start is signalled through the view, then the panel is hidden.
            if(controller is VideoStudioPanelController) ((VideoStudioPanelController)controller).EvtOnUserConfirmedOverrideNewRecording += () =>
            {
                View.InvokeOnRecordingStartEvent();
                HideContainer();
            };

            if (controller is AssetInfoPanelController assetInfoPanelController)
            {
                // Forwards the asset whose thumbnail should be captured.
                assetInfoPanelController.EvtCaptureAssetThumbnail += (a) => EvtCaptureAssetThumbnail(a);
            }
        }

        /// <summary>
        /// Thin wrappers over the view's container visibility.
        /// </summary>
        public void ShowContainer()
        {
            View.ShowContainer();
        }

        public void HideContainer()
        {
            View.HideContainer();
        }

        public bool IsContainerVisible()
        {
            return View.IsContainerVisible();
        }

        /// <summary>
        /// Only the video studio tab is handled; other names are ignored here, since switching tabs
        /// runs through ActiveMainTab in UpdateOnChange.
        /// </summary>
        public void SidebarTabClickedEventHandler(string tabName)
        {
            if (tabName == "side-bar__video-studio-tab")
            {
                // The controller reference is tested through its bool conversion. With a panel
                // present the click goes to it; otherwise an active capture in UiManager is
                // paused.
                if (videoStudioPanelController)
                    videoStudioPanelController.SidebarTabClickedEventHandler();
                else if (UiManager.IsCapturing()) UiManager.PauseCapture();
            }
        }
    }
}
