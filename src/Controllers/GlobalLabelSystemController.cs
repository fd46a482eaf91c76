#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Data;
using Dravinor.ViewModels;
using Dravinor.Views;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Controller that manages the global label system.
    /// Handles loading and synchronizing labels across all assets.
    /// </summary>
    public class GlobalLabelSystemController : Controller<GlobalLabelSystemView>
    {
        /// <summary>
        /// Second argument carries the caller's request to delay label component controller
        /// creation by one frame.
        /// </summary>
        public event Action<LabelViewModel, bool> EvtOnLabelLoaded = (_, _) => { };
        
        private ProjectViewModel? projectViewModel;
        private ProjectSettingViewModel? currentProjectSettingViewModel;

        // Track which labels are currently loaded to avoid duplicates
        private readonly HashSet<LabelViewModel> loadedLabels = new();

        protected override void RegisterModels() { }

        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();
            currentProjectSettingViewModel = projectViewModel.ActiveProjectSettingViewModel;
        }

        protected override GlobalLabelSystemView InstantiateView()
        {
            var view = new GlobalLabelSystemView(primaryUIDocument);
            return view;
        }

        protected override void RegisterViewEvents() { }

        protected override void UpdateOnChange()
        {
            // Reacts only when the active project setting object changes, not on every model
            // update.
            if (projectViewModel.ActiveProjectSettingViewModel == currentProjectSettingViewModel) return;

            currentProjectSettingViewModel = projectViewModel.ActiveProjectSettingViewModel;
            // A null setting leaves the previous labels loaded; labels are reloaded only for a
            // non-null setting.
            if (currentProjectSettingViewModel is not null)
            {
                FreshLoadNewLabels();
            }
        }

        /// <summary>
        /// Removes a label from the system and deletes any associated region lines
        /// </summary>
        /// <param name="labelToRemove">The label to remove</param>
        internal void RemoveLabel(LabelModel labelToRemove)
        {
            // Removes from the original asset setting, so the deletion survives a reset of edited
            // values.
            var assetViewModel = projectViewModel.ProjectModel.AssetList.Find(assetModel => assetModel.Id == labelToRemove.AssetId).GetViewModel();
            assetViewModel.ActiveAssetSettingViewModel.OriginalAssetSetting.GetViewModel().RemoveLabel(labelToRemove);
            loadedLabels.Remove(labelToRemove.GetViewModel());
            
            // Remove region lines for this label if they exist
            try
            {
                // Region line cleanup is best effort; any failure here is logged and the label
                // stays removed.
                var splitscreenPanelController = UnityEngine.Object.FindObjectOfType<SplitscreenPanelController>();
                if (splitscreenPanelController != null)
                {
                    var componentController = splitscreenPanelController.GetSplitscreenComponentControllerByAssetId(labelToRemove.AssetId);
                    if (componentController != null)
                    {
                        componentController.RemoveRegionLinesForLabel(labelToRemove);
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[GlobalLabelSystemController] Failed to remove region lines for deleted label: {ex.Message}");
            }
        }

        /// <summary>
        /// Loads labels when switching assets or views.
        /// </summary>
        /// <param name="doesDelayLabelComponentControllerCreation">If true, delays label component controller creation by one frame</param>
        private void LoadLabel(LabelViewModel labelViewModel, bool doesDelayLabelComponentControllerCreation = false)
        {
            // Pin indices are reassigned on every load, so numbering depends on load order. The
            // label is added after its index is found, so its own old index takes no part in the
            // gap search.
            labelViewModel.PinIndex = FindAvailablePinIndex();
            loadedLabels.Add(labelViewModel);

            labelViewModel.Load();
            FindAndSetLabelLookAtTarget(labelViewModel);

            EvtOnLabelLoaded.Invoke(labelViewModel, doesDelayLabelComponentControllerCreation);
        }

        /// <summary>
        /// Loads all labels in the current project setting.
        /// </summary>
        /// <param name="doesDelayLabelComponentControllerCreation">If true, delays label component controller creation by one frame</param>
        internal void FreshLoadNewLabels(bool doesDelayLabelComponentControllerCreation = false)
        {
            // Unloads first so pin indices restart from zero and no stale label remains in the
            // set.
            UnloadAllLabels();
            foreach (var assetSetting in currentProjectSettingViewModel.EditedProjectSetting.ActiveAssetSettings)
            {
                var labelList = assetSetting.GetViewModel().EditedAssetSetting.LabelList;
                // Asset settings without a label list are skipped rather than treated as an error.
                if (labelList is not null)
                {
                    foreach (var label in labelList)
                    {
                        LoadLabel(label.GetViewModel(), doesDelayLabelComponentControllerCreation);
                    }
                }
            }
        }

        internal void UnloadAllLabels()
        {
            // Iterates over a copy so Unload can run even if it ends up touching the set.
            loadedLabels.ToList().ForEach(labelViewModel => { labelViewModel.Unload(); });
            loadedLabels.Clear();
        }

        /// <summary>
        /// Finds the splitscreen component that contains the associated asset.
        /// Then finds the main camera of that split screen and sets it as the LookAtTarget.
        /// </summary>
        private void FindAndSetLabelLookAtTarget(LabelViewModel labelViewModel)
        {
            // Uses the first splitscreen setting whose asset ids contain the label's asset.
            var splitscreenSetting = currentProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings
                .Find(splitscreenSetting => splitscreenSetting.AssetIds
                .Contains(labelViewModel.LabelModel.AssetId));

            // If no splitscreen holds the asset or it is not loaded yet, the look-at target is
            // left unchanged.
            if (splitscreenSetting is not null && splitscreenSetting.GetViewModel(isDefaultSelected: false).IsLoaded)
            {
                var camera = splitscreenSetting.GetViewModel(isDefaultSelected: false).CameraGameObject;
                labelViewModel.LookAtComponent.LookAtTarget = camera.transform;
                if (labelViewModel.GameObject)
                {
                    // Manually orient the label towards the camera to avoid visible delay.
                    labelViewModel.GameObject.transform.LookAt(camera.transform, camera.transform.up);
                }
            }
        }

        /// <summary>
        /// Acts only on labels currently loaded through this controller.
        /// </summary>
        public void ToggleAllLabels(bool isVisible)
        {
            foreach (var label in loadedLabels)
            {
                label.Visibility = isVisible;
            }
        }

        /// <summary>
        /// Finds the lowest available pin index by looking for gaps in the sequence.
        /// Since IDs are recycled and available, this ensures we fill gaps first.
        /// </summary>
        /// <returns>The lowest available pin index</returns>
        private int FindAvailablePinIndex()
        {
            // Lazy sequence; it is enumerated again for the count below.
            var sortedIndices = loadedLabels.OrderBy(label => label.PinIndex).Select(label => label.PinIndex);

            // Find the first gap in the sequence (0, 1, 2, 4, ... -> return 3)
            foreach (var (pinIndex, i) in sortedIndices.Select((pinIndex, i) => (pinIndex, i)))
            {
                // The first position whose value differs from its rank is the lowest free index;
                // 0,1,3 gives 1.
                if (pinIndex != i)
                {
                    return i;
                }
            }
            
            // If no gaps found, return next sequential index
            return sortedIndices.ToList().Count;
        }
        /// <summary>
        /// Ignored for unknown assets or when labeling is off for the asset.
        /// </summary>
        internal void AddLabel(LabelModel labelToAdd)
        {
            var assetModel = projectViewModel.ProjectModel.AssetList
                .Find(assetModel => assetModel.Id == labelToAdd.AssetId);
            if (assetModel is null || !assetModel.GetViewModel().IsActiveLabeling)
            {
                return;
            }

            // Loaded into the scene before being added to the original asset setting.
            LoadLabel(labelToAdd.GetViewModel());

            assetModel.GetViewModel().ActiveAssetSettingViewModel.OriginalAssetSetting.GetViewModel().AddLabel(labelToAdd);
        }
    }
}
