/*
 * Manages the panel of side-by-side 3D views, one child SplitscreenComponentController per visible
 * splitscreen. On each UpdateOnChange it compares the project view model's visible splitscreen
 * count and active project setting with cached copies. When either changes, it unloads every
 * child, lays out the panels again and rebuilds the children. Two counters track how many children
 * were created and how many have reported loaded, so one "all loaded" event can fire. It also
 * forwards camera sensitivity to every child, flips the split orientation and captures a cropped
 * JPG thumbnail of the screen area to the right of the side panels.
 */
#nullable enable
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Base;
using Dravinor.ViewModels;
using Dravinor.Views;
using Dravinor.Models;
using Dravinor.Data;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class SplitscreenPanelController : Controller<SplitscreenPanelView>
    {
        /// <summary>
        /// JPG quality passed to EncodeToJPG for thumbnails; Unity takes 1 to 100, so 20 gives
        /// small, lossy files.
        /// </summary>
        public const int THUMBNAIL_ENCODING_QUALITY = 20;

        const string SPLITSCREEN_UI_DOCUMENT_NAME = "SplitscreenUIDocument-container";
        /// <summary>
        /// Panel-space pixels added to the side panels' width before scaling, so the thumbnail crop
        /// also cuts a margin past their right edge.
        /// </summary>
        const int PADDING_OFFSET = 30;

        /// <summary>
        /// Source of the splitscreen list, the active project setting and the active splitscreen;
        /// every method below reads it.
        /// </summary>
        ProjectViewModel projectViewModel;
        /// <summary>
        /// Last project setting seen by UpdateOnChange, kept to spot when the active one is
        /// swapped.
        /// </summary>
        ProjectSettingViewModel currentProjectSetting;
        SplitscreenViewModel currentSplitscreenViewModel;

        /// <summary>
        /// Counts children that have reported loaded since the last unload; compared with
        /// totalSplitscreenCount in CheckAndFireEventOnAllSplitScreensLoaded.
        /// </summary>
        int loadedSplitscreenCount = 0;
        /// <summary>
        /// Counts children created since the last unload; CreateSplitScreenController raises it.
        /// </summary>
        int totalSplitscreenCount = 0;

        /// <summary>
        /// UI document handed to each child controller as its template; looked up by name in Init.
        /// </summary>
        UIDocument splitscreenPanelUIDocument;

        /// <summary>
        /// Visible splitscreen count as of the last UpdateOnChange; SetupLayout reads this cache,
        /// not the live list.
        /// </summary>
        int visibleSplitscreenViewModelsCount;

        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();
            // Seeded with the current count so the first update does not treat splitscreens that
            // already exist as added. currentProjectSetting still starts null, so a non-null
            // active setting triggers a full reload on that first update.
            visibleSplitscreenViewModelsCount = projectViewModel?.VisibleSplitscreenViewModels?.Count ?? 0;
            TryGetUIDocumentByName(SPLITSCREEN_UI_DOCUMENT_NAME, out splitscreenPanelUIDocument);
        }

        protected override void RegisterModels() { }

        protected override SplitscreenPanelView InstantiateView() => new(primaryUIDocument);

        protected override void RegisterViewEvents() { }

        /// <summary>
        /// Resets both load counters before children are destroyed, so the next batch of load
        /// reports is counted from zero. Each view model is unloaded first, and only then are the
        /// controllers destroyed.
        /// </summary>
        internal void UnloadSplitscreens()
        {
            loadedSplitscreenCount = 0;
            totalSplitscreenCount = 0;

            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                splitscreenComponentController.SplitscreenViewModel.Unload();
            }

            DestroySubcontrollers<SplitscreenComponentController>();
        }

        /// <summary>
        /// Applies each loaded asset's edited setting to that asset's view model. Assets that are
        /// not loaded, and assets whose active setting has no edited copy, are skipped.
        /// </summary>
        void ApplyAssetSettings()
        {
            projectViewModel.ProjectModel.AssetList.ForEach(assetModel =>
            {
                AssetViewModel assetViewModel = assetModel.GetViewModel();
                if (!assetViewModel.IsLoaded) return;
                AssetSettingModel? assetSettingModel = assetViewModel.ActiveAssetSettingViewModel.EditedAssetSetting;
                if (assetSettingModel != null)
                {
                    assetViewModel.SetPropertiesWithAssetSetting(assetSettingModel);
                }
            });
        }

        /// <summary>
        /// Three cases when the count changed: a new setting with a non-null value reloads, pushing
        /// saved splitscreen settings to the view and then asset settings; a new setting that is
        /// null only updates the cache; an unchanged setting reloads without pushing, so splitter
        /// positions come from the view. If only the setting changed, the first case applies.
        /// </summary>
        protected override void UpdateOnChange()
        {
            if (projectViewModel.VisibleSplitscreenViewModels != null && visibleSplitscreenViewModelsCount != projectViewModel.VisibleSplitscreenViewModels.Count)
            {
                // New visible splitscreens added or removed
                visibleSplitscreenViewModelsCount = projectViewModel.VisibleSplitscreenViewModels.Count;
                if (projectViewModel.ActiveProjectSettingViewModel != currentProjectSetting)
                {
                    currentProjectSetting = projectViewModel.ActiveProjectSettingViewModel;
                    if (currentProjectSetting != null)
                    {
                        ReloadSplitscreens(true);
                        ApplyAssetSettings();
                    }
                }
                else
                {
                    ReloadSplitscreens(false);
                }
            }
            else if (projectViewModel.ActiveProjectSettingViewModel != currentProjectSetting)
            {
                currentProjectSetting = projectViewModel.ActiveProjectSettingViewModel;
                if (currentProjectSetting != null)
                {
                    ReloadSplitscreens(true);
                    ApplyAssetSettings();
                }
            }

            // Fires EvtActiveSplitscreenChanged with the first asset's id only when the active
            // splitscreen changes to a non-null value; a change to null updates the cache
            // silently.
            if (projectViewModel.ActiveSplitscreenViewModel != currentSplitscreenViewModel)
            {
                currentSplitscreenViewModel = projectViewModel.ActiveSplitscreenViewModel;
                if (currentSplitscreenViewModel != null)
                {
                    EvtActiveSplitscreenChanged(currentSplitscreenViewModel.FindFirstAssetViewModel().Id);
                }
            }
        }

        /// <summary>
        /// Unload comes first so SetupLayout builds on an empty child list with counters at zero.
        /// The layout always restarts vertical; the reload event fires only after the children
        /// exist.
        /// </summary>
        void ReloadSplitscreens(bool doesApplySplitscreenSettings = true)
        {
            UnloadSplitscreens();
            SetupLayout(TwoPaneSplitViewOrientation.Vertical, doesApplySplitscreenSettings);
            EvtSplitscreenPanelReloaded();
        }

        /// <summary>
        /// Applies the value to every current child that has a camera movement component; children
        /// created later do not receive it from here.
        /// </summary>
        public void SetGlobalOrbitSensitivity(float rotationSensitivity)
        {
            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                splitscreenComponentController.SplitscreenViewModel.CameraMovementComponent?.SetOrbitSensitivity(rotationSensitivity);
            }
        }

        public void SetGlobalPanSensitivity(float panSensitivity)
        {
            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                splitscreenComponentController.SplitscreenViewModel.CameraMovementComponent?.SetPanSensitivity(panSensitivity);
            }
        }

        public void SetGlobalZoomSensitivity(float zoomSensitivity)
        {
            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                splitscreenComponentController.SplitscreenViewModel.CameraMovementComponent?.SetZoomSensitivity(zoomSensitivity);
            }
        }

        /// <summary>
        /// Returns without changes when the view reports no orientation. Otherwise every saved
        /// splitscreen setting is flipped between Vertical and Horizontal, and the panels are
        /// rebuilt with the opposite of the view's current orientation. Passing false makes the
        /// settings take splitter positions from the view instead of pushing saved ones.
        /// </summary>
        public void ChangeSplitscreenOrientation()
        {
            TwoPaneSplitViewOrientation? orientation = View.GetSplitViewOrientation();
            if (!orientation.HasValue)
            {
                return;
            }

            DestroySubcontrollers<SplitscreenComponentController>();

            foreach (SplitscreenSettingModel splitscreenSettingModel in projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings)
            {
                splitscreenSettingModel.SplitViewOrientation = (splitscreenSettingModel.SplitViewOrientation == TwoPaneSplitViewOrientation.Vertical) ? TwoPaneSplitViewOrientation.Horizontal : TwoPaneSplitViewOrientation.Vertical;
            }

            SetupLayout(orientation.Value == TwoPaneSplitViewOrientation.Vertical ? TwoPaneSplitViewOrientation.Horizontal : TwoPaneSplitViewOrientation.Vertical, false);
        }

        /// <summary>
        /// Fresh mode, one panel per asset, runs only when no splitscreen is visible and no setting
        /// is saved. For example, with 3 assets and both counts at zero, 3 panels are made; with 2
        /// visible splitscreens, 2 panels are made from the cached count.
        /// </summary>
        void SetupLayout(TwoPaneSplitViewOrientation splitscreenOrientation = TwoPaneSplitViewOrientation.Vertical, bool doesApplySplitscreenSettings = true)
        {
            if (visibleSplitscreenViewModelsCount == 0 && projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings.Count == 0)
            {
                View.InitializePanels(projectViewModel.ProjectModel.AssetList.Count, splitscreenOrientation, true);
                FreshCreateSubControllerPerAsset();
            }
            else
            {
                View.InitializePanels(visibleSplitscreenViewModelsCount, splitscreenOrientation, true);
                CreateSubControllerPerVisibleAsset(doesApplySplitscreenSettings);
            }
            // Each child camera's viewport is reset to the full normalized rect (0,0,1,1), so the
            // camera fills its own render area and keeps no leftover sub-rect.
            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                SplitscreenViewModel splitscreenViewModel = splitscreenComponentController.SplitscreenViewModel;
                if (splitscreenViewModel.ViewCameraComponent != null)
                {
                    splitscreenViewModel.ViewCameraComponent.rect = new Rect(0, 0, 1, 1);
                }
            }
        }

        /// <summary>
        /// The first child whose first asset has the given id becomes active, together with that
        /// asset. If nothing matches, both active references are cleared to null.
        /// </summary>
        public void SetActiveSplitscreenAndAssetByAssetId(string assetId)
        {
            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                if (splitscreenComponentController.SplitscreenViewModel.FindFirstAssetViewModel() is AssetViewModel assetViewModel && assetViewModel.Id == assetId)
                {
                    projectViewModel.ActiveSplitscreenViewModel = splitscreenComponentController.SplitscreenViewModel;
                    projectViewModel.ActiveAssetViewModel = assetViewModel;
                    return;
                }
            }

            projectViewModel.ActiveSplitscreenViewModel = null;
            projectViewModel.ActiveAssetViewModel = null;
        }

        /// <summary>
        /// Rebuilds the saved splitscreen settings from scratch: every asset, in sorted order, gets
        /// one setting. Panel ids are taken from the view's free list in order; assets beyond the
        /// list length get a null panel id. Hidden assets keep a setting but get no controller.
        /// </summary>
        void FreshCreateSubControllerPerAsset()
        {
            projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings.Clear();

            List<string>? availablePanelIds = View.GetAllAvailablePanelIds();

            foreach (AssetViewModel assetViewModel in projectViewModel.GetSortedAssetViewModels())
            {
                string? panelId = null;
                if (!availablePanelIds.IsNullOrEmpty())
                {
                    panelId = availablePanelIds.First();
                    availablePanelIds.Remove(panelId);
                }
                SplitscreenSettingModel splitscreenSetting = projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.AddSplitscreenSetting(new List<string> { assetViewModel.Id }, panelId: panelId, visibility: assetViewModel.Visibility);

                if (assetViewModel.Visibility)
                {
                    CreateSplitScreenController(splitscreenSetting.GetViewModel(false));
                }
            }

            RefreshSplitscreens();
        }

        /// <summary>
        /// Passes the edited setting of each visible splitscreen, in list order, to the view so the
        /// panels take their sizes and positions from the saved data.
        /// </summary>
        internal void RefreshSplitscreens()
        {
            List<SplitscreenSettingModel> splitscreenSettingModels = new();
            foreach (SplitscreenViewModel splitscreenViewModel in projectViewModel.VisibleSplitscreenViewModels)
            {
                splitscreenSettingModels.Add(splitscreenViewModel.EditedSplitscreen);
            }
            View.SetupSplitscreens(splitscreenSettingModels);
        }

        void CreateSubControllerPerVisibleAsset(bool doesApplySplitscreenSettings)
        {
            foreach (SplitscreenViewModel splitscreenViewModel in projectViewModel.VisibleSplitscreenViewModels)
            {
                // Marks the active splitscreen as selected before its controller is created, so
                // the child starts in the selected state.
                if (splitscreenViewModel == projectViewModel.ActiveSplitscreenViewModel)
                {
                    splitscreenViewModel.IsSelected = true;
                }
                CreateSplitScreenController(splitscreenViewModel);
            }
            // True pushes saved settings into the view. False goes the other way, and each setting
            // is overwritten with the view's current splitter properties.
            if (doesApplySplitscreenSettings)
            {
                RefreshSplitscreens();
            }
            else
            {
                foreach (SplitscreenViewModel splitscreenViewModel in projectViewModel.VisibleSplitscreenViewModels)
                {
                    View.OverrideSplitscreenSettingWithSplitterProperties(splitscreenViewModel.EditedSplitscreen);
                }
            }
        }

        void CreateSplitScreenController(SplitscreenViewModel splitscreenSetting)
        {
            // Counted before Create, so the total already includes this child when it reports
            // loaded.
            totalSplitscreenCount++;
            Create<SplitscreenComponentController>(this, splitscreenPanelUIDocument, splitscreenSetting);
        }

        /// <summary>
        /// Connects each new splitscreen child: load reports feed the counter, label double-clicks
        /// are forwarded, and any change to a child's view model marks the active project setting
        /// as edited.
        /// </summary>
        protected override void RegisterSubControllerEvents(Controller controller)
        {
            if (controller is SplitscreenComponentController splitscreenComponentController)
            {
                splitscreenComponentController.EvtOnSplitscreenLoaded += CheckAndFireEventOnAllSplitScreensLoaded;
                splitscreenComponentController.EvtOnLabelDoubleClicked += (labelId) => EvtLabelDoubleClicked(labelId);
                splitscreenComponentController.EvtSplitscreenViewModelChanged += () => projectViewModel.ActiveProjectSettingViewModel.SetIsEdited(true);
            }
        }

        /// <summary>
        /// Fires EvtOnAllSplitscreensLoaded once, when the loaded count reaches the created count.
        /// For example, with 3 created, the third report fires it. Later reports without an unload
        /// only log a warning.
        /// </summary>
        void CheckAndFireEventOnAllSplitScreensLoaded()
        {
            loadedSplitscreenCount++;

            if (loadedSplitscreenCount == totalSplitscreenCount)
            {
                EvtOnAllSplitscreensLoaded();
                return;
            }
            else if (loadedSplitscreenCount > totalSplitscreenCount)
            {
                Logger.LogWarning($"loaded splitscreens #: {loadedSplitscreenCount} is greater than total splitscreen #: {totalSplitscreenCount}; Is something wrong?");
            }
        }

        /// <summary>
        /// Waits for the end of the frame so the capture contains the rendered frame, and stops if
        /// no texture comes back. Panel units are converted to screen pixels through a scaling
        /// factor. For example, with a 1920 px screen and 960 px panel width, the factor is 2; side
        /// panels 300 wide plus padding 30 give a left skip of 660, so the kept width is 1920 − 660
        /// = 1260 at full height.
        /// </summary>
        public IEnumerator CaptureThumbnail(IHasThumbnail hasThumbnailModel)
        {
            yield return new WaitForEndOfFrame();
            Texture2D source = ScreenCapture.CaptureScreenshotAsTexture();

            if (!source)
                yield break;

            Vector2 screenSize = new(Screen.width, Screen.height);

            // Get pixel space panel orgin coordinate (offset) and size, then calculate scaling factors.
            Vector2 panelOffset = RuntimePanelUtils.ScreenToPanel(View.RootVisualElement.panel, new Vector2(0, 0));
            Vector2 panelSize = RuntimePanelUtils.ScreenToPanel(View.RootVisualElement.panel, screenSize) - panelOffset;
            float scalingFactor = screenSize.x / panelSize.x;

            int topSkipAmount = Screen.width;
            // Side-bar and details-panel widths are read once and kept in a static field for every
            // later capture and instance, so the width is taken from that first read.
            cacheUncollapsedPanelsWidth ??= View.RootVisualElement.Q<VisualElement>("side-bar-container").resolvedStyle.width + View.RootVisualElement.Q<VisualElement>("details-panel-container").resolvedStyle.width;
            int leftSkipAmount = (int)((float)(cacheUncollapsedPanelsWidth + PADDING_OFFSET) * scalingFactor);
            int totalSkipAmount = topSkipAmount - leftSkipAmount;
            Texture2D screenshot = new(totalSkipAmount, source.height);
            screenshot.SetPixels(source.GetPixels(leftSkipAmount, 0, totalSkipAmount, source.height));
            screenshot.Apply();

            hasThumbnailModel.ThumbnailFile.WriteData(screenshot.EncodeToJPG(THUMBNAIL_ENCODING_QUALITY));

            Logger.LogDebug("SplitscreenPanel screenshot saved to " + hasThumbnailModel.ThumbnailFile.LocalPath);
            // Both textures are destroyed after encoding, because Texture2D objects are not freed
            // by garbage collection alone.
            UnityEngine.Object.Destroy(source);
            UnityEngine.Object.Destroy(screenshot);
        }

        /// <summary>
        /// Returns the first child whose first asset has the given id, or null if none does.
        /// </summary>
        public SplitscreenComponentController? GetSplitscreenComponentControllerByAssetId(string assetId)
        {
            foreach (SplitscreenComponentController splitscreenComponentController in GetSubcontrollersOfType<SplitscreenComponentController>())
            {
                if (splitscreenComponentController.SplitscreenViewModel.FindFirstAssetViewModel().Id == assetId)
                {
                    return splitscreenComponentController;
                }
            }
            return null;
        }

        internal void OnEvtAddLabel(LabelModel obj)
        {
            EvtAddLabel(obj);
        }

        internal void OnEvtVolumetricVisibilityWindowDragged(Vector2 dragDelta)
        {
            EvtVisibilityWindowDragged(dragDelta);
        }

        // Thumbnailing
        static float? cacheUncollapsedPanelsWidth;

        /// <summary>
        /// Each event starts with an empty delegate, so invoking it with no subscribers does not
        /// throw.
        /// </summary>
        public event Action<string> EvtLabelDoubleClicked = delegate { };
        public event Action<LabelModel> EvtAddLabel = delegate { };
        public event Action<Vector2> EvtVisibilityWindowDragged = delegate { };
        public event Action EvtOnAllSplitscreensLoaded = delegate { };
        public event Action<string> EvtActiveSplitscreenChanged = delegate { };
        public event Action EvtSplitscreenPanelReloaded = delegate { };
    }
}
