/*
 * Acts as the controller for the sidebar tabs of the subscribed ProjectViewModel. It rebuilds the
 * asset tabs when a different project setting becomes active or when the number of visible
 * splitscreen view models changes. When a tab switch leaves an asset whose setting has unsaved
 * edits, the edits are kept as a timestamp-named copy. That copy replaces the original as the
 * active setting and is passed on for saving. The chosen tab is then stored on the view model, a
 * repeat selection from the sidebar toggles sidebar visibility, and other sidebar selections are
 * reported as asset or project tab events.
 */
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class SidebarController : Controller<SidebarView>
    {
        private ProjectViewModel projectViewModel;
        /// <summary>
        /// Name of the last selected main tab. It is null before the first selection, and comparing
        /// it with the incoming name tells a switch from a repeat selection.
        /// </summary>
        private string activeMainTabName;
        private ProjectSettingViewModel currentProjectSettingViewModel;
        /// <summary>
        /// Visible splitscreen count at the last tab rebuild, kept to notice when that count
        /// changes.
        /// </summary>
        private int visibleSplitscreenViewModelsCount;
        public event Action<bool, string> EvtToggleSidebarsVisibility = delegate { };
        public event Action<string> EvtAssetTabSelected = delegate { };
        public event Action<string> EvtProjectTabSelected = delegate { };
        public event Action<AssetSettingModel> EvtAutoSaveAssetSetting = delegate { };
        public event Action EvtRefreshTheaterScene = delegate { };

        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();
        }

        protected override void UpdateOnChange()
        {
            // Reference comparison: a newly active setting view model triggers a rebuild, while a
            // change to null is stored without one. Otherwise the count going, say, from 2 to 3
            // also rebuilds the tabs.
            if (currentProjectSettingViewModel != projectViewModel.ActiveProjectSettingViewModel)
            {
                currentProjectSettingViewModel = projectViewModel.ActiveProjectSettingViewModel;
                if(currentProjectSettingViewModel != null)
                {
                    visibleSplitscreenViewModelsCount = projectViewModel.VisibleSplitscreenViewModels.Count;
                    View.ContructAssetTabs(projectViewModel);
                }
            }
            else if(projectViewModel.VisibleSplitscreenViewModels != null && visibleSplitscreenViewModelsCount != projectViewModel.VisibleSplitscreenViewModels.Count)
            {
                visibleSplitscreenViewModelsCount = projectViewModel.VisibleSplitscreenViewModels.Count;
                View.ContructAssetTabs(projectViewModel);
            }
        }

        protected override void RegisterModels() { }

        protected override SidebarView InstantiateView()
        {
            return new SidebarView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
            View.EvtTabSelected += TabSelectedEventHandler;
            View.RefreshTheaterScene += () => EvtRefreshTheaterScene();
        }

        private void TabSelectedEventHandler(Dictionary<string, string> tabInfo, bool isSelectingFromSidebar)
        {
            // A missing "AssetId" leaves assetId null, which marks a project tab. A missing "Name"
            // skips straight to the final event step with a null tab name.
            tabInfo.TryGetValue("AssetId", out string assetId);
            if (tabInfo.TryGetValue("Name", out string tabName))
            {
                if(projectViewModel?.ActiveAssetViewModel?.ActiveAssetSettingViewModel is AssetSettingViewModel selectedAssetSettingViewModel)
                {
                    // Only for switches not made from the sidebar: the asset of the tab being left
                    // is found by name, and its setting in the edited project setting is
                    // auto-saved if edited.
                    if(activeMainTabName != null && isSelectingFromSidebar == false && activeMainTabName != tabName)
                    {
                        AssetModel previousAsset = projectViewModel.ProjectModel.AssetList.Find(asset => asset.Name == activeMainTabName);
                        if (previousAsset != null)
                        {
                            AssetSettingViewModel previousAssetSettingViewModel = projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.ActiveAssetSettings.FirstOrDefault(assetSetting => assetSetting.Asset == previousAsset)?.GetViewModel();
                            if (previousAssetSettingViewModel?.IsEdited == true)
                            {
                                AssetSettingModel autoSavedAssetSetting = previousAssetSettingViewModel.EditedAssetSetting.ShallowCopy();
                                // The copy is named by local time as year, month, day, hour,
                                // minute and second digits without separators.
                                autoSavedAssetSetting.Name = DateTime.Now.ToString("yyyyMMddHHmmss");

                                //Switch active asset setting model with auto saved one
                                AssetSettingModel editedAssetSetting = previousAssetSettingViewModel.OriginalAssetSetting;
                                // The active project setting swaps the original setting for the
                                // auto-saved copy, so the copy takes the original's place.
                                projectViewModel.ActiveProjectSettingViewModel.SwitchActiveAssetSetting(autoSavedAssetSetting, editedAssetSetting);

                                EvtAutoSaveAssetSetting(autoSavedAssetSetting);

                                // Later edits on the previous asset then work on the saved copy
                                // instead of the original.
                                previousAsset.GetViewModel().ActiveAssetSettingViewModel = autoSavedAssetSetting.GetViewModel();
                            }
                        }
                    }

                    // The same auto-save is applied to the active asset's setting, but only when
                    // it belongs to the tab being left and the tab really changes.
                    if (selectedAssetSettingViewModel.IsEdited == true && activeMainTabName == selectedAssetSettingViewModel.OriginalAssetSetting.Asset.Name && tabName != activeMainTabName)
                    {
                        AssetSettingModel autoSavedAssetSetting = selectedAssetSettingViewModel.EditedAssetSetting.ShallowCopy();
                        autoSavedAssetSetting.Name = DateTime.Now.ToString("yyyyMMddHHmmss");

                        //Switch active asset setting model with auto saved one
                        AssetSettingModel editedAssetSetting = selectedAssetSettingViewModel.OriginalAssetSetting;
                        projectViewModel.ActiveProjectSettingViewModel.SwitchActiveAssetSetting(autoSavedAssetSetting, editedAssetSetting);

                        EvtAutoSaveAssetSetting(autoSavedAssetSetting);

                        projectViewModel.ActiveAssetViewModel.ActiveAssetSettingViewModel = autoSavedAssetSetting.GetViewModel();
                    }
                }

                // The type pattern below also serves as the null check before the new tab is
                // stored on the view model.
                if (activeMainTabName != tabName)
                {
                    activeMainTabName = tabName;
                    if(projectViewModel is ProjectViewModel projectViewModelSubscribed)
                    {
                        projectViewModelSubscribed.ActiveMainTab = tabName;
                    }
                }
                else
                {
                    // A repeat selection from the sidebar toggles visibility and returns when the
                    // asset is the active one (or no asset is active) and that asset is visible,
                    // or when it is a project tab. An asset that is missing or hidden falls
                    // through to the selection events.
                    if (isSelectingFromSidebar == true)
                    {
                        if(projectViewModel is ProjectViewModel projectViewModelSubscribed && (projectViewModelSubscribed.ActiveAssetViewModel == null || (projectViewModelSubscribed.ActiveAssetViewModel != null && assetId == projectViewModelSubscribed.ActiveAssetViewModel.Id)))
                        {
                            if(string.IsNullOrEmpty(assetId) == false)
                            {
                                AssetModel asset = projectViewModel.ProjectModel.AssetList.Find(assetModel => assetModel.Id == assetId);
                                if(asset?.Visibility == true)
                                {
                                    EvtToggleSidebarsVisibility(true, assetId);
                                    return;
                                }
                            }
                            else
                            {
                                EvtToggleSidebarsVisibility(false, tabName);
                                return;
                            }
                        }
                        else if(string.IsNullOrEmpty(assetId) == true)
                        {
                            EvtToggleSidebarsVisibility(false, tabName);
                            return;
                        }
                    }
                }
            }

            // Only selections made from the sidebar raise tab events; other selections just update
            // the state above.
            if(isSelectingFromSidebar == true)
            {
                if (string.IsNullOrEmpty(assetId) == false)
                {
                    EvtAssetTabSelected(assetId);
                }
                else
                {
                    EvtProjectTabSelected(tabName);
                }
            }
        }

        public void SetSelectedAssetTabByAssetId(string assetId)
        {
            View.SetSelectedAssetTabByAssetId(assetId);
        }
        public void ShowGoToGalleryButton()
        {
            View.ShowChangeProjectUtilities();
        }
    }
}
