/*
 * Pairs an original project setting with an edited shallow copy and tracks selected, default and
 * edited flags, each of which calls RegisterChange only when its value changes. Asset-setting
 * switches change only the edited copy's active lists and mark it edited. Apply copies the edit
 * onto the original and reset copies the original back over the edit. Both then clear the edited
 * flag, and both do nothing when nothing was edited. Deactivated server-side asset setting ids are
 * remembered per asset id so callers can read them later.
 */
using System.Collections.Generic;
using System.Linq;

using Dravinor.Models;

namespace Dravinor.ViewModels
{
    public class ProjectSettingViewModel : ViewModel, ISelectableViewModel, IOverridableViewModel
    {
        public ProjectSettingModel OriginalProjectSetting { get; protected set; }
        public ProjectSettingModel EditedProjectSetting { get; protected set; }

        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RegisterChange();
                }
            }
        }
        private bool isDefault = false;
        public bool IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
                    RegisterChange();
                }
            }
        }

        private bool isEdited = false;
        public bool IsEdited
        {
            get
            {
                return isEdited;
            }
            private set
            {
                if (isEdited != value)
                {
                    isEdited = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Keyed by asset id, so a second deactivation for the same asset overwrites the first;
        /// neither apply nor reset clears it.
        /// </summary>
        private readonly Dictionary<string, string> oldAssetSettingIds = new();
        public ProjectSettingViewModel(ProjectSettingModel projectSettingModel)
        {
            this.Id = projectSettingModel.Id;
            this.OriginalProjectSetting = projectSettingModel;
            // The edited copy starts equal to the original, and IsEdited starts false.
            this.EditedProjectSetting = projectSettingModel.ShallowCopy(/*hasEditedSplitscreenSettings=*/false);
        }

        public void ResetEditedValues()
        {
            if (!IsEdited) { return; }
            // Splitscreen edits are reset on the original when it has any splitscreen settings,
            // otherwise on the edited copy; the original is then copied over the edit.
            if (OriginalProjectSetting.SplitscreenSettings.Count > 0)
            {
                OriginalProjectSetting.ResetAllEditedSplitscreenSettingValues();
            }
            else
            {
                EditedProjectSetting.ResetAllEditedSplitscreenSettingValues();
            }
            OriginalProjectSetting.ShallowCopy(EditedProjectSetting, /*hasEditedSplitscreenSettings=*/false);
            IsEdited = false;
        }
        public void ApplyEditedValues()
        {
            if (!IsEdited) { return; }
            // The same original-or-edited choice as in reset applies here before the edited values
            // are copied onto the original.
            if (OriginalProjectSetting.SplitscreenSettings.Count > 0) {
                OriginalProjectSetting.ApplyAllEditedSplitscreenSettingValues();
            }
            else {
                EditedProjectSetting.ApplyAllEditedSplitscreenSettingValues();
            }
            
            // copy edited project setting to original project setting
            EditedProjectSetting.ShallowCopy(OriginalProjectSetting, /*hasEditedSplitscreenSettings=*/false);
            IsEdited = false;
        }

        /// <summary>
        /// The id is removed from the id list unconditionally, but it is recorded for later only
        /// for non-local settings.
        /// </summary>
        private void RemoveActiveAssetSetting(AssetSettingModel? assetSettingModel)
        {
            if (assetSettingModel == null) { return; }
            EditedProjectSetting.ActiveAssetSettings.Remove(assetSettingModel);
            EditedProjectSetting.ActiveAssetSettingIdList.Remove(assetSettingModel.Id);
            if (!AppResource.IsLocalData(assetSettingModel))
            {
                // server data is unloaded but not deleted
                //   save deactivated asset setting id before going offline for Reset button
                oldAssetSettingIds[assetSettingModel.Asset.Id] = assetSettingModel.Id;
            }
            IsEdited = true;
        }
        private void AddActiveAssetSetting(AssetSettingModel assetSettingModel)
        {
            if (assetSettingModel == null) { return; }
            EditedProjectSetting.ActiveAssetSettings.Add(assetSettingModel);
            // Only non-local settings get their id added to the id list, while the setting itself
            // is always added to the active list.
            if (!AppResource.IsLocalData(assetSettingModel))
            {
                EditedProjectSetting.ActiveAssetSettingIdList.Add(assetSettingModel.Id);
            }
            IsEdited = true;
        }

        /// <summary>
        /// Removal runs before addition. A null old setting means a pure addition, and a null new
        /// setting means a pure removal. Passing the same setting twice moves it to the end of the
        /// active list.
        /// </summary>
        internal void SwitchActiveAssetSetting(AssetSettingModel newAssetSettingModel, AssetSettingModel? oldAssetSettingModel)
        {
            RemoveActiveAssetSetting(oldAssetSettingModel);
            AddActiveAssetSetting(newAssetSettingModel);
        }

        /// <summary>
        /// Lets code in this assembly set the flag directly, since the property setter is private.
        /// </summary>
        internal void SetIsEdited(bool edited)
        {
            IsEdited = edited;
        }
        public List<string> GetOldAssetSettingIds()
        {
            // Returns a new list, so callers can change it without touching the stored ids.
            return oldAssetSettingIds.Values.ToList();
        }
    }
}
