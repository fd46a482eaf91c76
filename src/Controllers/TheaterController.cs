/*
 * Runs the theater scene for the session's active project. It collects the serialized UI documents
 * by the name of their root element and disables them, loads the current user and project, and
 * creates five sub-controllers that share the project view model and the primary document. It then
 * acts as the hub between them, turning one sub-controller's events into calls on others, and
 * chaining thumbnail capture, server save and model updates in that order. Asset visibility
 * changes from the view keep the model, the splitscreen view models and the active selection in
 * step, and leaving for the gallery unloads every view model before the scene switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravinor.ViewModels;
using Dravinor.Base;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class TheaterController : Controller<TheaterView>, ISceneController
    {
        /// <summary>
        /// Name passed to SceneManager.LoadScene when leaving for the gallery; it has to match a
        /// scene included in the build.
        /// </summary>
        const string GALLERY_SCENE_NAME = "DravinorGallery";

        [Header("Main tabs")]
        [SerializeField] UIDocument projectSettingsPanelUIDocument;
        [SerializeField] UIDocument videoStudioPanelUIDocument;
        [SerializeField] UIDocument theaterProjectInfoPanelUIDocument;
        [SerializeField] UIDocument theaterSettingsPanelUIDocument;
        [SerializeField] UIDocument accountInfoPanelUIDocument;

        [Header("SubSidebar")]
        [SerializeField] UIDocument surfaceAssetSubSidebarComponentUIDocument;
        [SerializeField] UIDocument volumetricAssetSubSidebarComponentUIDocument;
        [SerializeField] UIDocument videoAssetSubSidebarComponentUIDocument;
        [SerializeField] UIDocument imageAssetSubSidebarComponentUIDocument;

        [Header("Asset Settings")]
        [SerializeField] UIDocument splitscreenSettingUIDocument;
        [SerializeField] UIDocument labelSettingUIDocument;
        [SerializeField] UIDocument assetSettingUIDocument;
        [SerializeField] UIDocument assetInfoUIDocument;
        [SerializeField] UIDocument surfaceAssetSettingUIDocument;
        [SerializeField] UIDocument surfaceSubAssetSettingUIDocument;
        [SerializeField] UIDocument volumetricAssetSettingUIDocument;
        [SerializeField] UIDocument volumetricCutoutBoxUIDocument;
        [SerializeField] UIDocument volumetricOrthographicUIDocument;

        [Header("Components")]
        [SerializeField] UIDocument projectSettingButtonUIDocument;
        [SerializeField] UIDocument splitscreenUIDocument;
        [SerializeField] UIDocument videoPlayerUIDocument;
        [SerializeField] UIDocument surfaceAssetUIDocument;
        [SerializeField] UIDocument labelComponentUIDocument;
        [SerializeField] UIDocument assetSettingButtonUIDocument;
        [SerializeField] private UIDocument projectRecordingComponentUIDocument;

        private ProjectModel            projectModel;
        private ProjectViewModel        projectViewModel;
        private SplitscreenPanelController       splitscreenPanelController;
        private DetailsPanelController  detailsPanelController;
        private GlobalLabelSystemController globalLabelSystemController;
        private SidebarController        sidebarController;
        private SubSidebarController     subSidebarController;


        //Temp flag to address when theater project info calls the capture thumbnail action
        private bool hasProjectThumbnailRecaptured = false;

        /// <summary>
        /// Lookup of every serialized UIDocument by the name of its root visual element, filled
        /// once in Init; UiDocumentReferences hands out this same dictionary, not a copy.
        /// </summary>
        readonly Dictionary<string, UIDocument> uIDocumentReferences = new();
        public Dictionary<string, UIDocument> UiDocumentReferences => uIDocumentReferences;


        protected override void Init()
        {
            // Dictionary.Add throws on a repeated key, so each document's root element needs a
            // distinct name, and every serialized field must be assigned, since each one is
            // dereferenced here.
            uIDocumentReferences.Add(projectSettingButtonUIDocument.rootVisualElement.name, projectSettingButtonUIDocument);
            uIDocumentReferences.Add(splitscreenUIDocument.rootVisualElement.name, splitscreenUIDocument);
            uIDocumentReferences.Add(videoPlayerUIDocument.rootVisualElement.name, videoPlayerUIDocument);
            uIDocumentReferences.Add(surfaceAssetUIDocument.rootVisualElement.name, surfaceAssetUIDocument);
            uIDocumentReferences.Add(labelComponentUIDocument.rootVisualElement.name, labelComponentUIDocument);
            uIDocumentReferences.Add(assetSettingButtonUIDocument.rootVisualElement.name, assetSettingButtonUIDocument);
            uIDocumentReferences.Add(assetSettingUIDocument.rootVisualElement.name, assetSettingUIDocument);
            uIDocumentReferences.Add(assetInfoUIDocument.rootVisualElement.name, assetInfoUIDocument);
            uIDocumentReferences.Add(surfaceAssetSubSidebarComponentUIDocument.rootVisualElement.name, surfaceAssetSubSidebarComponentUIDocument);
            uIDocumentReferences.Add(volumetricAssetSubSidebarComponentUIDocument.rootVisualElement.name, volumetricAssetSubSidebarComponentUIDocument);
            uIDocumentReferences.Add(videoAssetSubSidebarComponentUIDocument.rootVisualElement.name, videoAssetSubSidebarComponentUIDocument);
            uIDocumentReferences.Add(imageAssetSubSidebarComponentUIDocument.rootVisualElement.name, imageAssetSubSidebarComponentUIDocument);
            uIDocumentReferences.Add(splitscreenSettingUIDocument.rootVisualElement.name, splitscreenSettingUIDocument);
            uIDocumentReferences.Add(labelSettingUIDocument.rootVisualElement.name, labelSettingUIDocument);
            uIDocumentReferences.Add(surfaceAssetSettingUIDocument.rootVisualElement.name, surfaceAssetSettingUIDocument);
            uIDocumentReferences.Add(surfaceSubAssetSettingUIDocument.rootVisualElement.name, surfaceSubAssetSettingUIDocument);
            uIDocumentReferences.Add(volumetricAssetSettingUIDocument.rootVisualElement.name, volumetricAssetSettingUIDocument);
            uIDocumentReferences.Add(volumetricCutoutBoxUIDocument.rootVisualElement.name, volumetricCutoutBoxUIDocument);
            uIDocumentReferences.Add(volumetricOrthographicUIDocument.rootVisualElement.name, volumetricOrthographicUIDocument);
            uIDocumentReferences.Add(projectSettingsPanelUIDocument.rootVisualElement.name, projectSettingsPanelUIDocument);
            uIDocumentReferences.Add(theaterProjectInfoPanelUIDocument.rootVisualElement.name, theaterProjectInfoPanelUIDocument);
            uIDocumentReferences.Add(theaterSettingsPanelUIDocument.rootVisualElement.name, theaterSettingsPanelUIDocument);
            uIDocumentReferences.Add(accountInfoPanelUIDocument.rootVisualElement.name, accountInfoPanelUIDocument);
            uIDocumentReferences.Add(videoStudioPanelUIDocument.rootVisualElement.name, videoStudioPanelUIDocument);
            
            uIDocumentReferences.Add(projectRecordingComponentUIDocument.rootVisualElement.name, projectRecordingComponentUIDocument);
            
            // Every registered document starts disabled, so none of them shows until something
            // enables it again.
            foreach (var uIDocument in uIDocumentReferences.Values)
            {
                uIDocument.enabled = false;
            }
        }

        protected override void RegisterModels()
        {
            var user = AppSession.CurrentUser;
            // The user is loaded only when present, with false passed to Load, and is subscribed
            // to either way.
            if (user != null)
            {
                user.Load(false);
            }
            SubscribeTo(user);

            // The project model, the view model and all sub-controllers are set only when a
            // workspace with an active project exists; the view and sub-controller handlers below
            // use these fields without null checks, so they rely on this branch having run.
            if (AppSession.CurrentWorkspace != null && AppSession.CurrentWorkspace.ActiveProject != null)
            {
                projectModel = AppSession.CurrentWorkspace.ActiveProject;
                projectViewModel = projectModel.GetViewModel();
                SubscribeTo(projectModel);

                CreateSubControllers();
            }
        }

        protected override void RegisterViewEvents()
        {
            // Leaving for the gallery clears InCollection on each project of the active collection
            // (a missing workspace, collection or list just skips this), unloads all view models
            // while the theater's objects still exist, sets the static flag read by the gallery
            // view, and only then loads the gallery scene.
            View.EvtOpenGallery += () =>
            {
                projectViewModel.ProjectModel.Workspace?.ActiveCollection?.ProjectList?.ForEach(project => project.InCollection = false);
                UnloadAllViewModels();

                GalleryWorkspaceView.DoesForceShowProjectCardContainer = true;
                SceneManager.LoadScene(GALLERY_SCENE_NAME);
            };

            // Handles a visibility toggle for one asset. An unknown id, or a value equal to the
            // current one, returns at once, so a repeated toggle does no work.
            View.EvtSetAssetVisibility += (assetId, isVisible) =>
            {
                var assetModel = projectModel.AssetList.Find(assetModel => assetModel.Id == assetId);
                if (assetModel == null) { return; }
                if (assetModel.Visibility == isVisible) { return; }
                assetModel.Visibility = isVisible;

                // Found through the splitscreen settings of the edited project setting; null when
                // no splitscreen holds the asset as its default, in which case only the model and
                // the visible list change.
                var splitscreenViewModel = FindSplitscreenViewModelByAssetId(assetModel.Id);
                if (splitscreenViewModel != null)
                {
                    splitscreenViewModel.Visibility = isVisible;
                    if (isVisible)
                    {
                        SplitscreenPanelView.ReInitializeDimensionsFlag = true; //Must re-initialize if we are toggling visibility after panel initializes
                    }
                    else if (assetModel.Type == AssetType.Multimedia) // If we are hiding multimedia splitscreen then pause it
                    {
                        (assetModel.GetViewModel() as MultimediaAssetViewModel)?.VideoPlayer?.Pause();
                    }
                }

                // Refreshed after the flag changes, so the visible list holds the new value before
                // the active selection is checked.
                projectViewModel.RefreshVisibleSplitscreenViewModelList();

                // Example: hiding asset A while the active splitscreen's first asset is A clears
                // the active splitscreen and asset and hides both side panels; hiding some other
                // asset leaves the selection alone.
                if (projectViewModel.ActiveSplitscreenViewModel != null && isVisible == false && 
                    projectViewModel.ActiveSplitscreenViewModel.FindFirstAssetViewModel() == assetModel.GetViewModel())
                {
                    projectViewModel.ActiveSplitscreenViewModel = null;
                    projectViewModel.ActiveAssetViewModel = null;

                    subSidebarController.HideContainer();
                    detailsPanelController.HideContainer();
                }
                else if (projectViewModel.ActiveSplitscreenViewModel == null & isVisible)
                {
                    // When nothing is active and an asset is shown, the first splitscreen setting
                    // holding it as default becomes active; without such a setting the handler
                    // stops before the asset is made active.
                    var splitscreenSettingModel = projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings.Find(
                        splitscreenSettings => splitscreenSettings.ContainsAssetAsDefault(assetId));
                    if (splitscreenSettingModel == null) { return; }
                    projectViewModel.ActiveSplitscreenViewModel = splitscreenSettingModel.GetViewModel(false);
                    detailsPanelController.ClearAllLabelComponents();
                    projectViewModel.ActiveAssetViewModel = assetModel.GetViewModel();
                }
                    
            };
        }

        /// <summary>
        /// Tears down theater state before the scene is left or refreshed. Each asset view model of
        /// AppSession.CurrentProject is unloaded, then the splitscreens, then each project
        /// setting's edited values are reset, then the labels are unloaded. The active selections
        /// are cleared last, after all of the unloading steps.
        /// </summary>
        private void UnloadAllViewModels()
        {
            AppSession.CurrentProject.AssetList.ForEach(asset => asset.GetViewModel().Unload());
            splitscreenPanelController.UnloadSplitscreens();

            AppSession.CurrentProject.ProjectSettingList.ForEach(projectSetting => projectSetting.GetViewModel().ResetEditedValues());
            globalLabelSystemController.UnloadAllLabels();

            projectViewModel.ActiveSplitscreenViewModel = null;
            projectViewModel.ActiveAssetViewModel = null;
            projectViewModel.ActiveMainTab = null;
            projectViewModel.ActiveAssetSubTab = null;
            projectViewModel.ActiveProjectSettingViewModel = null;
        }

        /// <summary>
        /// Returns the view model of the first splitscreen setting, in list order, that holds the
        /// asset as its default, or null when none does. It reads the edited copy of the active
        /// project setting, so ActiveProjectSettingViewModel must be set.
        /// </summary>
        private SplitscreenViewModel FindSplitscreenViewModelByAssetId(string assetId)
        {
            foreach(var splitscreenSetting in projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings)
            {
                if (splitscreenSetting.ContainsAssetAsDefault(assetId))
                {
                    return splitscreenSetting.GetViewModel(false);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the sub-controllers' views, this one wraps primaryUIDocument itself rather than a
        /// new instance of its visual tree asset.
        /// </summary>
        protected override TheaterView InstantiateView()
        {
            return new TheaterView(primaryUIDocument);
        }

        void CreateSubControllers()
        {
            // All five share this controller as parent, the primary document and the same project
            // view model. The handlers wired below read these fields when they fire, not when they
            // are wired, so an earlier controller's events can reach one created after it.
            splitscreenPanelController = Create<SplitscreenPanelController>(this, primaryUIDocument, projectViewModel);
            globalLabelSystemController = Create<GlobalLabelSystemController>(this, primaryUIDocument, projectViewModel);
            detailsPanelController = Create<DetailsPanelController>(this, primaryUIDocument, projectViewModel);

            sidebarController = Create<SidebarController>(this, primaryUIDocument, projectViewModel);
            subSidebarController = Create<SubSidebarController>(this, primaryUIDocument, projectViewModel);
        }

        protected override void RegisterSubControllerEvents(Controller controller)
        {
            // Each case's pattern variable shadows the field of the same name, so inside a case
            // that name means the controller being wired, while the other names still refer to
            // fields.
            switch (controller)
            {
                case DetailsPanelController detailsPanelController:
                    detailsPanelController.EvtLabelDeleted += label => globalLabelSystemController.RemoveLabel(label);
                    // Each save chain captures a thumbnail first and saves after it; nothing in a
                    // chain runs until Start is called.
                    detailsPanelController.EvtSaveProjectSetting += projectSetting => 
                        splitscreenPanelController.CaptureThumbnail(projectSetting).Then(projectSetting.SaveToServerTask()).Start();
                    // The new setting is made active by its id only after it has been added to the
                    // project model.
                    detailsPanelController.EvtCreateNewProjectSetting += newProjectSetting =>
                        splitscreenPanelController.CaptureThumbnail(newProjectSetting).Then(newProjectSetting.SaveToServerTask())
                        .Then(() => projectModel.AddProjectSetting(newProjectSetting)) // We only want to add the project setting after the thumbnail task completes so server doesn't return null project setting
                        .Then(() => projectViewModel.TrySetActiveProjectSettingById(newProjectSetting.Id)).Start();
                    // Captures from the first sorted visible asset; nothing is captured when no
                    // asset is visible.
                    detailsPanelController.EvtOnProjectThumbnailCaptureRequested += () =>
                    {
                        var firstVisibleAssetViewModel = projectViewModel.GetSortedVisibleAssetViewModels().FirstOrDefault();
                        if (firstVisibleAssetViewModel == null) { return; }
                        var activeAssetId = firstVisibleAssetViewModel.Id;
                        // The capture goes through the pane of that first visible asset; the
                        // project thumbnail is then saved, and hasProjectThumbnailRecaptured is
                        // set only after both steps finish.
                        splitscreenPanelController.GetSplitscreenComponentControllerByAssetId(activeAssetId).
                            CaptureThumbnail(projectModel).Then(projectModel.SaveThumbnailToServer())
                            .Then(() => hasProjectThumbnailRecaptured = true).Start();
                    };

                    // Each asset's thumbnail is taken from its own pane, found by asset id, and
                    // then saved.
                    detailsPanelController.EvtCaptureAssetThumbnail += assetModel => 
                        splitscreenPanelController.GetSplitscreenComponentControllerByAssetId(assetModel.Id)
                        .CaptureThumbnail(assetModel).Then(assetModel.SaveThumbnailToServer()).Start();
        
                    detailsPanelController.EvtAddLabel += label => globalLabelSystemController.AddLabel(label);

                    // The asset setting's thumbnail comes from the pane of the asset the setting
                    // belongs to.
                    detailsPanelController.EvtSaveAssetSetting += assetSetting =>
                        splitscreenPanelController.GetSplitscreenComponentControllerByAssetId(assetSetting.Asset.Id).
                        CaptureThumbnail(assetSetting).Then(assetSetting.SaveToServerTask()).Start();

                    // Only after the save does the new setting join the project model and then
                    // replace oldAssetSetting as the active one in the active project setting, in
                    // that order.
                    detailsPanelController.EvtCreateNewAssetSetting += (newAssetSetting, oldAssetSetting) =>
                        splitscreenPanelController.GetSplitscreenComponentControllerByAssetId(newAssetSetting.Asset.Id).
                        CaptureThumbnail(newAssetSetting).Then(newAssetSetting.SaveToServerTask())
                        .Then(() =>
                        {
                            Logger.LogError("Switching Assset setting");
                            projectModel.AddAssetSetting(newAssetSetting);
                            projectViewModel.ActiveProjectSettingViewModel.SwitchActiveAssetSetting(newAssetSetting, oldAssetSetting);
                        })
                        .Start();

                    // Loading or resetting an asset setting reloads labels with true passed to
                    // FreshLoadNewLabels, whereas a splitscreen panel reload below uses the
                    // default argument.
                    detailsPanelController.EvtAssetSettingLoaded += assetSettingModel => 
                        globalLabelSystemController.FreshLoadNewLabels(true);

                    detailsPanelController.EvtResetAssetSetting += () =>
                        globalLabelSystemController.FreshLoadNewLabels(true);

                    // Splitscreens are refreshed first, then each asset's active setting is
                    // applied again from the reset project setting.
                    detailsPanelController.EvtProjectSettingReset += () =>
                    {
                        splitscreenPanelController.RefreshSplitscreens();
                        RefreshActiveAssetSettings();
                    };

                    detailsPanelController.EvtSplitscreenOrientationChanged += () =>
                        splitscreenPanelController.ChangeSplitscreenOrientation();

                    // Label visibility and the three camera sensitivities are forwarded unchanged
                    // to the label system or the splitscreen panel.
                    detailsPanelController.EvtLabelVisibilityChanged += (newValue) =>
                        globalLabelSystemController.ToggleAllLabels(newValue);

                    detailsPanelController.EvtOrbitSensitivityValueChanged += (newValue) =>
                        splitscreenPanelController.SetGlobalOrbitSensitivity(newValue);

                    detailsPanelController.EvtPanSensitivityValueChanged += (newValue) =>
                        splitscreenPanelController.SetGlobalPanSensitivity(newValue);

                    detailsPanelController.EvtZoomSensitivityValueChanged += (newValue) =>
                        splitscreenPanelController.SetGlobalZoomSensitivity(newValue);

                    break;

                case SplitscreenPanelController splitscreenPanelController:
                    splitscreenPanelController.EvtAddLabel += label => globalLabelSystemController.AddLabel(label);
                    
                    // Focusing happens only while the details panel has a label setting
                    // controller; otherwise the double-click is ignored.
                    splitscreenPanelController.EvtLabelDoubleClicked += labelId =>
                    {
                        if (detailsPanelController.LabelSettingController != null)
                        {
                            detailsPanelController.LabelSettingController.FocusLabelTextFieldById(labelId);
                        }
                    };

                    // The sidebar always follows the new active asset, but the sub-sidebar is
                    // shown only when the details panel is already open, so switching panes does
                    // not open the side panels by itself.
                    splitscreenPanelController.EvtActiveSplitscreenChanged += assetId => { 
                        sidebarController.SetSelectedAssetTabByAssetId(assetId);
                        if(detailsPanelController.IsContainerVisible())
                        {
                            subSidebarController.ShowContainer();
                        }
                    };

                    splitscreenPanelController.EvtSplitscreenPanelReloaded += () =>
                        globalLabelSystemController.FreshLoadNewLabels();

                    // The go-to-gallery button appears only once all splitscreens have loaded.
                    splitscreenPanelController.EvtOnAllSplitscreensLoaded += () => 
                        sidebarController.ShowGoToGalleryButton();

                    // A right-drag in a volumetric pane moves the visibility window of the active
                    // asset: the window is recorded on its setting and applied to the volume, as
                    // the window slider of the volumetric settings does.
                    splitscreenPanelController.EvtVisibilityWindowDragged += window =>
                    {
                        // The drag is applied only when the active asset is volumetric and its
                        // active setting is a volumetric setting; in any other case it is ignored.
                        // window.x and window.y go to both calls in the same order.
                        if (projectViewModel.ActiveAssetViewModel is VolumetricAssetViewModel volumetricAssetViewModel &&
                            volumetricAssetViewModel.ActiveAssetSettingViewModel is VolumetricAssetSettingViewModel volumetricAssetSettingViewModel)
                        {
                            volumetricAssetSettingViewModel.OverrideSetVisibilityWindow(window.x, window.y);
                            volumetricAssetViewModel.SetVisibilityWindow(window.x, window.y);
                        }
                    };

                    break;

                case GlobalLabelSystemController globalLabelSystemController:
                    // A loaded label is handed to the label setting controller only when one
                    // exists and it edits the asset the label belongs to; labels of other assets
                    // get no controller here.
                    globalLabelSystemController.EvtOnLabelLoaded += (labelViewModel, doesDelayLabelComponentControllerCreation) => 
                    {
                        if(detailsPanelController.LabelSettingController != null && detailsPanelController.LabelSettingController.AssetViewModel.Id ==
                            labelViewModel.LabelModel.AssetId) 
                        {
                            detailsPanelController.LabelSettingController.AssignNewControllerToLabel(labelViewModel,
                                doesDelayLabelComponentControllerCreation);
                        }
                    };
        
                    break;

                case SidebarController sidebarController:
                    // Refreshing the scene runs the same teardown as leaving for the gallery,
                    // without loading a scene.
                    sidebarController.EvtRefreshTheaterScene += UnloadAllViewModels;

                    // An asset that exists but is hidden closes both side panels; a visible asset,
                    // or an id with no matching asset, opens them. Either way the asset's
                    // splitscreen and the asset are then made active.
                    sidebarController.EvtAssetTabSelected += assetId => {
                        
                        var asset = projectModel.AssetList.Find(assetModel => assetModel.Id == assetId);
                        if (asset != null && !asset.Visibility)
                        {
                            subSidebarController.HideContainer();
                            detailsPanelController.HideContainer();
                        } 
                        else
                        {
                            subSidebarController.ShowContainer();
                            detailsPanelController.ShowContainer();
                        }

                        splitscreenPanelController.SetActiveSplitscreenAndAssetByAssetId(assetId);
                    };

                    // Toggles both panels based on the details panel's current state. Example:
                    // details open, so both close; details closed on an asset tab, so details and
                    // sub-sidebar open; details closed on a project tab, so details opens on
                    // tabNameOrAssetId and the sub-sidebar stays closed.
                    sidebarController.EvtToggleSidebarsVisibility += (isAssetTab, tabNameOrAssetId) => { 
            
                        if (detailsPanelController.IsContainerVisible())
                        {
                            detailsPanelController.HideContainer();
                            subSidebarController.HideContainer();
                        }
                        else
                        {
                            detailsPanelController.ShowContainer();
                            if(isAssetTab)
                            {
                                subSidebarController.ShowContainer();
                            } 
                            else
                            {
                                detailsPanelController.SidebarTabClickedEventHandler(tabNameOrAssetId);
                            }
                        }
                    };

                    // Project tabs have no sub-sidebar: details is switched to the tab before it
                    // is shown, and the sub-sidebar is hidden.
                    sidebarController.EvtProjectTabSelected += tabName =>
                    {
                        detailsPanelController.SidebarTabClickedEventHandler(tabName);
                        detailsPanelController.ShowContainer();
                        subSidebarController.HideContainer();
                    };
        
                    // Unlike the other asset-setting chains, this one returns early when the asset
                    // has no pane, and after saving it only adds the setting to the project model,
                    // without switching the active setting.
                    sidebarController.EvtAutoSaveAssetSetting += newAssetSetting => 
                    {
                        var splitscreenComponentController = splitscreenPanelController.GetSplitscreenComponentControllerByAssetId(newAssetSetting.Asset.Id);
                        if(splitscreenComponentController == null) { return; }
                        splitscreenComponentController.CaptureThumbnail(newAssetSetting)
                            .Then(newAssetSetting.SaveToServerTask())
                            .Then(() => projectModel.AddAssetSetting(newAssetSetting)).Start();
                    };

                    break;
            }
    
        }

        /// <summary>
        /// Applies each id in the edited project setting's active asset setting list to its asset's
        /// view model. Example: ids [s1, s9] with only s1 in AssetSettingList sets s1 active on its
        /// asset and skips s9.
        /// </summary>
        private void RefreshActiveAssetSettings()
        {
            foreach (var activeAssetSettingId in projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.ActiveAssetSettingIdList)
            {
                var assetSetting = projectModel.AssetSettingList.Find(assetSetting => assetSetting.Id == activeAssetSettingId);
                if (assetSetting != null)
                {
                    assetSetting.Asset.GetViewModel().ActiveAssetSettingViewModel = assetSetting.GetViewModel();
                }
            }
        }
    }
}
