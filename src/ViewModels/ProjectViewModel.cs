using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Dravinor.Tasks;
using Dravinor.Models;
using Dravinor.Data;


namespace Dravinor.ViewModels
{
    /// <summary>
    /// Represents a ViewModel for a Project.
    /// </summary>
    public class ProjectViewModel : ViewModel
    {
        /// <summary>
        /// The project model associated with this view model.
        /// </summary>
        public readonly ProjectModel ProjectModel;

        /// <summary>
        /// The active project setting view model.
        /// </summary>
        private ProjectSettingViewModel activeProjectSettingViewModel;

        /// <summary>
        /// The default project setting view model.
        /// </summary>
        private ProjectSettingViewModel defaultProjectSettingViewModel;

        /// <summary>
        /// The active splitscreen view model.
        /// </summary>
        private SplitscreenViewModel activeSplitscreenViewModel;

        /// <summary>
        /// The active asset view model.
        /// </summary>
        private AssetViewModel activeAssetViewModel;

        /// <summary>
        /// The active main tab.
        /// </summary>
        private string activeMainTab;

        /// <summary>
        /// The active asset sub tab.
        /// </summary>
        private string activeAssetSubTab;

        /// <summary>
        /// The visible splitscreen view models.
        /// </summary>
        private List<SplitscreenViewModel> visibleSplitscreenViewModels;

        /// <summary>
        /// Gets or sets the active project setting view model.
        /// </summary>
        /// <value>The active project setting view model.</value>
        public ProjectSettingViewModel ActiveProjectSettingViewModel
        {
            get
            {
                // Reading the property can run initialization and therefore change the active and
                // default settings.
                if (activeProjectSettingViewModel == null)
                {
                    // safety check
                    InitializeDefaultActiveProjectSetting();
                }

                return activeProjectSettingViewModel;
            }
            set
            {
                if (activeProjectSettingViewModel != value)
                {
                    if (activeProjectSettingViewModel != null)
                    {
                        // The reset of the old project setting is delayed by one frame
                        DelayedResetOldProjectSettingViewModelValues(activeProjectSettingViewModel).StartAsCoroutine();
                    }

                    if (value != null)
                    {
                        // The new setting is marked selected before the old one is cleared, so for
                        // one frame both can report IsSelected.
                        value.IsSelected = true;

                        // All new project setting need asset setting visibility transfer to asset view model visibility
                        ApplySplitscreenVisibilityToAssetVisibility(value.EditedProjectSetting.SplitscreenSettings, ProjectModel.AssetList);
                        ApplyActiveAssetSettingsToAllAssetViewModel(value.EditedProjectSetting.ActiveAssetSettings);
                    }

                    // The field is assigned only after the new setting's visibility and asset
                    // settings are applied, so everything below reads the new setting; clearing
                    // the active splitscreen and asset drops selections that belonged to the old
                    // setting.
                    activeProjectSettingViewModel = value;
                    ActiveSplitscreenViewModel = null;
                    ActiveAssetViewModel = null;
                    RefreshVisibleSplitscreenViewModelList();

                    RegisterChange();
                }
            }
        }

        private IEnumerator DelayedResetOldProjectSettingViewModelValues(ProjectSettingViewModel oldProjectSetting)
        {
            // Yields once so the reset runs on the following frame rather than inside this setter.
            yield return null;

            oldProjectSetting.IsSelected = false;
            oldProjectSetting.ResetEditedValues();
        }

        /// <summary>
        /// Gets or sets the default project setting.
        /// </summary>
        /// <value>The default project setting.</value>
        public ProjectSettingViewModel DefaultProjectSettingViewModel
        {
            get
            {
                return defaultProjectSettingViewModel;
            }
            set
            {
                // Keeps IsDefault true on exactly one setting, the one held here, when changes go
                // through this setter.
                if (defaultProjectSettingViewModel != value)
                {
                    if (defaultProjectSettingViewModel != null)
                    {
                        defaultProjectSettingViewModel.IsDefault = false;
                    }
                    if (value != null)
                    {
                        value.IsDefault = true;
                    }

                    defaultProjectSettingViewModel = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the active splitscreen view model.
        /// </summary>
        /// <value>The active splitscreen view model.</value>
        public SplitscreenViewModel ActiveSplitscreenViewModel
        {
            get
            {
                return activeSplitscreenViewModel;
            }
            set
            {
                // Setting the same splitscreen again does nothing and registers no change.
                if (activeSplitscreenViewModel != value)
                {
                    if (activeSplitscreenViewModel != null)
                    {
                        activeSplitscreenViewModel.IsSelected = false;
                    }
                    if (value != null)
                    {
                        value.IsSelected = true;
                    }

                    activeSplitscreenViewModel = value;

                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Gets or sets the active asset view model.
        /// </summary>
        /// <value>The active asset view model.</value>
        public AssetViewModel ActiveAssetViewModel
        {
            get
            {
                return activeAssetViewModel;
            }
            set
            {
                if (activeAssetViewModel != value)
                {
                    if (activeAssetViewModel != null)
                    {
                        activeAssetViewModel.IsSelected = false;
                    }
                    if (value != null)
                    {
                        value.IsSelected = true;
                    }

                    activeAssetViewModel = value;

                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Gets or sets the active main tab.
        /// </summary>
        /// <value>The active main tab.</value>
        public string ActiveMainTab
        {
            get
            {
                return activeMainTab;
            }
            set
            {
                if (activeMainTab != value)
                {
                    activeMainTab = value;

                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Gets or sets the active asset sub tab.
        /// </summary>
        /// <value>The active asset sub tab.</value>
        public string ActiveAssetSubTab
        {
            get
            {
                return activeAssetSubTab;
            }
            set
            {
                if (activeAssetSubTab != value)
                {
                    activeAssetSubTab = value;

                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Gets the visible splitscreen view models.
        /// </summary>
        /// <value>The visible splitscreen view models.</value>
        public List<SplitscreenViewModel> VisibleSplitscreenViewModels
        {
            get
            {
                // An empty list counts as stale and triggers a rebuild, so after the sanity checks
                // clear it, every read rebuilds it again.
                if (visibleSplitscreenViewModels == null || visibleSplitscreenViewModels.Count == 0)
                {
                    RefreshVisibleSplitscreenViewModelList();
                }

                return visibleSplitscreenViewModels;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectViewModel"/> class.
        /// </summary>
        /// <param name="projectModel">The project model.</param>
        public ProjectViewModel(ProjectModel projectModel)
        {
            // view model copy some member from the model for easier access
            Id = projectModel.Id;

            ProjectModel = projectModel;

            InitializeDefaultActiveProjectSetting();
        }

        /// <summary>
        /// Refreshes the splitscreen view model list.
        /// </summary>
        public void RefreshVisibleSplitscreenViewModelList()
        {
            // The getter of ActiveProjectSettingViewModel is not used here, to avoid a second call
            // into the same initializer when the field is still null.
            if (activeProjectSettingViewModel == null)
            {
                InitializeDefaultActiveProjectSetting();
            }

            // Initialization failed
            if (activeProjectSettingViewModel == null)
            {
                return;
            }

            List<SplitscreenViewModel> previousVisibleSplitscreenViewModels = visibleSplitscreenViewModels;
            visibleSplitscreenViewModels = activeProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings
                .Where(splitscreenSettingModel => splitscreenSettingModel.GetViewModel().Visibility)  // Filter
                .Select(splitscreenSettingModel => splitscreenSettingModel.GetViewModel()).ToList();  // Map

            // A change is registered only when the count differs, so a swap that keeps the same
            // number of visible splitscreens is not reported here.
            if (previousVisibleSplitscreenViewModels == null || visibleSplitscreenViewModels.Count != previousVisibleSplitscreenViewModels.Count)
            {
                RegisterChange();
            }

            // Sanity check: some models might have become not visible while in another project setting. Thus verify that
            // each visible asset model is in a splitscreen
            foreach (AssetModel assetModel in ProjectModel.AssetList)
            {
                if (!assetModel.GetViewModel().Visibility)
                {
                    continue;
                }

                // A single visible asset missing from every visible splitscreen is enough to throw
                // away the whole layout.
                if (visibleSplitscreenViewModels.Find(splitscreen => splitscreen.EditedSplitscreen.ContainsAsset(assetModel.Id)) == null)
                {
                    // All splitscreen visibility are now broken. Remove all splitscreen and start again
                    visibleSplitscreenViewModels.Clear();
                    // Clearing the settings list of the active project setting wipes every
                    // splitscreen of that setting, not just the visible list, so the layout must
                    // be rebuilt from scratch.
                    ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings.Clear();
                    RegisterChange();
                    return;
                }
            }

            // Sanity check: It is possible to load visible splitscreen where no asset are visible or without assets
            foreach (SplitscreenViewModel splitscreenViewModel in visibleSplitscreenViewModels)
            {
                // A visible splitscreen with no asset view model also throws away the whole
                // layout.
                if (splitscreenViewModel.FindFirstAssetViewModel() == null)
                {
                    // All splitscreen visibility are now broken. Remove all splitscreen and start again
                    visibleSplitscreenViewModels.Clear();
                    ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings.Clear();
                    RegisterChange();
                    return;
                }
            }
        }

        #region Initializers

        /// <summary>
        /// Initializes the active project setting.
        /// </summary>
        private void InitializeDefaultActiveProjectSetting()
        {
            // Verify that a default setting is defined.
            if (!string.IsNullOrEmpty(ProjectModel.DefaultProjectSettingId))
            {
                bool result = TrySetActiveProjectSettingById(ProjectModel.DefaultProjectSettingId);
                if (result)
                {
                    DefaultProjectSettingViewModel = ActiveProjectSettingViewModel;
                }
                else
                {
                    // Falls back to the first setting when the stored default id matches nothing;
                    // the list must hold at least one setting or this throws.
                    ActiveProjectSettingViewModel = ProjectModel.ProjectSettingList[0].GetViewModel();
                    DefaultProjectSettingViewModel = ActiveProjectSettingViewModel;
                    // The stored default id is rewritten to the fallback id, so the unmatched id
                    // is not tried again on the next load.
                    ProjectModel.SetDefaultProjectSetting(ActiveProjectSettingViewModel.Id).StartAsCoroutine();
                }
            }
            else
            {
                // With no default id stored, only the default is set here; the active setting
                // stays null until this runs again from a getter or refresh, where
                // TrySetActiveProjectSettingById picks it up.
                ProjectSettingModel firstProjectSetting = ProjectModel.ProjectSettingList[0];
                DefaultProjectSettingViewModel = firstProjectSetting.GetViewModel();

                // Propagation and save the default project setting id
                ProjectModel.SetDefaultProjectSetting(firstProjectSetting.Id).StartAsCoroutine();
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Tries to set the active asset view model by index.
        /// </summary>
        /// <param name="index">Index.</param>
        public bool TrySetActiveAssetViewModelByIndex(int index)
        {
            // Negative or past-the-end indexes leave the current selection untouched.
            if (index < 0 || index >= ProjectModel.AssetList.Count)
            {
                return false;
            }

            ActiveAssetViewModel = ProjectModel.AssetList[index].GetViewModel();

            return true;
        }
        /// <summary>
        /// Tries to set the active asset view model by id.
        /// </summary>
        /// <returns><c>true</c>, if set active asset view model by id was tryed, <c>false</c> otherwise.</returns>
        /// <param name="id">Identifier.</param>
        public bool TrySetActiveAssetViewModelById(string id)
        {
            AssetModel assetModel = ProjectModel.AssetList.Find(assetModel => assetModel.Id == id);
            if (assetModel == null)
            {
                // An unknown id clears the active asset as well as returning false.
                ActiveAssetViewModel = null;
                return false;
            }

            // Returns false when the asset is already active, so true means the selection actually
            // changed.
            if (ActiveAssetViewModel != assetModel.GetViewModel())
            {
                ActiveAssetViewModel = assetModel.GetViewModel();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to set the active asset view model by layer.
        /// </summary>
        /// <returns><c>true</c>, if set active asset view model by layer was tryed, <c>false</c> otherwise.</returns>
        /// <param name="layer">Layer.</param>
        public bool TrySetActiveAssetViewModelByLayer(int layer)
        {
            // A layer that maps to no asset id leaves the selection as it is.
            if (AppSession.TryGetAssetIdFromLayer(layer, out var assetId))
            {
                return TrySetActiveAssetViewModelById(assetId);
            }

            return false;
        }

        /// <summary>
        /// Tries to set the active project setting by identifier.
        /// </summary>
        /// <returns><c>true</c>, if active project setting by id was set, <c>false</c> otherwise.</returns>
        /// <param name="projectSettingId">Project setting identifier.</param>
        public bool TrySetActiveProjectSettingById(string projectSettingId)
        {
            ProjectSettingModel projectSettingModel = ProjectModel.ProjectSettingList.Find(projectSettingModel => projectSettingModel.Id == projectSettingId);
            if (projectSettingModel == null)
            {
                // A failed lookup also clears the active setting, which re-enters initialization
                // the next time the active setting is read.
                ActiveProjectSettingViewModel = null;
                return false;
            }

            // Remove state of ActiveAssetSettings
            projectSettingModel.ActiveAssetSettings.Clear();

            // Now that the State of ActiveAssetSettings are removed, they are re-generated
            projectSettingModel.InstantiateActiveAssetSettingsList();

            ActiveProjectSettingViewModel = projectSettingModel.GetViewModel();

            return true;
        }

        /// <summary>
        /// Tries to set the active project setting by name.
        /// </summary>
        /// <returns><c>true</c>, if active project setting by name was set, <c>false</c> otherwise.</returns>
        /// <param name="name">Name.</param>
        public bool TrySetActiveProjectSettingByName(string name)
        {
            ProjectSettingModel projectSettingModel = ProjectModel.ProjectSettingList.Find(projectSettingModel => projectSettingModel.Name == name);
            if (projectSettingModel == null)
            {
                ActiveProjectSettingViewModel = null;
                return false;
            }

            ActiveProjectSettingViewModel = projectSettingModel.GetViewModel();

            return true;
        }



        /// <summary>
        /// Gets a sorted list with all values in splitscreenViewModels active for currently selected project setting, Sorted on Type
        /// </summary>
        /// <returns>The sorted visible asset view models.</returns>
        public List<AssetViewModel> GetSortedVisibleAssetViewModels()
        {
            // Copy the visible splitscreens asset view models in a new list
            List<AssetViewModel> sortedAssetViewModelList = new List<AssetViewModel>();
            foreach (SplitscreenViewModel splitscreen in VisibleSplitscreenViewModels)
            {
                // Only the first asset of each splitscreen is taken, so the result has at most one
                // entry per visible splitscreen.
                AssetViewModel assetViewModel = splitscreen.FindFirstAssetViewModel();
                if (assetViewModel != null)
                {
                    sortedAssetViewModelList.Add(assetViewModel);
                }
            }

            // Sorted the list by the asset Types
            sortedAssetViewModelList.Sort((x, y) => Comparer<AssetType>.Default.Compare(x.Type, y.Type));

            return sortedAssetViewModelList;
        }

        /// <summary>
        /// Gets a list with the view models of all assets of the project, Sorted on Type
        /// </summary>
        /// <returns>The sorted asset view models.</returns>
        public List<AssetViewModel> GetSortedAssetViewModels()
        {
            // Copy the asset view models of all assets in a new list
            List<AssetViewModel> sortedAssetViewModelList = ProjectModel.AssetList.Select(assetModel => assetModel.GetViewModel()).ToList();

            // Sorted the list by the asset Types
            sortedAssetViewModelList.Sort((x, y) => Comparer<AssetType>.Default.Compare(x.Type, y.Type));

            return sortedAssetViewModelList;
        }

        /// <summary>
        /// Determines whether or not the current active main tab is one of a project setting or project information.
        /// </summary>
        /// <returns><c>true</c> if is main tab project tab; otherwise, <c>false</c>.</returns>
        public bool IsMainTabProjectTab()
        {
            // These string values must match the tab names the interface assigns to ActiveMainTab
            // exactly.
            return ActiveMainTab == "side-bar__project-setting-tab" ||
                   ActiveMainTab == "side-bar__project-information-tab" ||
                   ActiveMainTab == "theater__setting-button" ||
                   ActiveMainTab == "theater__account-info-button" ||
                   ActiveMainTab == "side-bar__video-studio-tab";
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Applies the splitscreen visibility to asset visibility.
        /// </summary>
        /// <param name="splitscreenSettings">Splitscreen settings.</param>
        /// <param name="assetModels">Asset models.</param>
        private static void ApplySplitscreenVisibilityToAssetVisibility(List<SplitscreenSettingModel> splitscreenSettings, List<AssetModel> assetModels)
        {
            foreach (AssetModel assetModel in assetModels)
            {
                SplitscreenSettingModel assetSplitscreen = splitscreenSettings.Find(splitscreenSetting => splitscreenSetting.ContainsAssetAsDefault(assetModel.Id));

                if (assetSplitscreen != null)
                {
                    assetModel.Visibility = assetSplitscreen.Visibility;
                }
                else
                {
                    assetModel.Visibility = true;
                }
            }
        }
        /// <summary>
        /// Applies the active asset settings to all asset view model.
        /// </summary>
        /// <param name="activeAssetSettings">Active asset settings.</param>
        private void ApplyActiveAssetSettingsToAllAssetViewModel(IEnumerable<AssetSettingModel> activeAssetSettings)
        {
            foreach (AssetSettingModel activeAssetSetting in activeAssetSettings)
            {
                // Matches by reference, so an asset setting whose Asset is not the very instance
                // in this project's list is skipped.
                AssetModel assetModel = ProjectModel.AssetList.Find(assetModel => assetModel == activeAssetSetting.Asset);

                if (assetModel != null)
                {
                    assetModel.GetViewModel().ActiveAssetSettingViewModel = activeAssetSetting.GetViewModel();
                }
            }
        }

        #endregion
    }
}
