using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;
using UnityEngine;

namespace Dravinor.ViewModels
{
    /// <summary>
    /// Base class of asset setting view models.
    /// </summary>
    public abstract class AssetSettingViewModel : ViewModel, IOverridableViewModel, ISelectableViewModel
    {

        public abstract AssetType Type { get; }

        /// <summary>
        /// The AssetSettingModel of this view model.
        /// </summary>
        public AssetSettingModel OriginalAssetSetting { get; protected set; }

        /// <summary>
        /// The AssetSettingModel backup used for reset and submit.
        /// </summary>
        public AssetSettingModel EditedAssetSetting { get; private set; }

        /// <summary>
        /// Get a value indicating whether the edited property values are applied.
        /// </summary>
        private bool isEdited = false;

        public bool IsEdited
        {
            get => isEdited;
            protected set
            {
                // Raises a change only when the flag flips, so repeated edits do not flood
                // observers.
                if (isEdited != value)
                {
                    isEdited = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// A flag indicating whether the asset is selected.
        /// </summary>
        private bool isSelected = false;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// A flag indicating whether the asset setting is currently in some project setting list.
        /// </summary>
        /// <value>True, if there exist some project in the AppSession.CurrentProject.ProjectSettingList whose active asset setting list contains the asset setting.</value>
        public bool IsInProjectSettings
        {
            get
            {
                // Scans every project each time it is read, and answers false when the project
                // list is empty.
                foreach (var projectSetting in AppSession.CurrentProject.ProjectSettingList)
                {
                    var projectViewModel = projectSetting.GetViewModel();
                    var protectedProjectSetting = projectViewModel.OriginalProjectSetting;
                    // Checks the original project setting, so edits not yet applied do not count.
                    if (protectedProjectSetting.ActiveAssetSettingIdList.Contains(Id))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Return the concrete AssetSettingViewModel instance.
        /// </summary>
        /// <param name="assetSetting">the original asset setting model.</param>
        /// <returns>The asset setting view model, null if not found the corresponding asset setting type.</returns>
        public static AssetSettingViewModel Create(AssetSettingModel assetSetting)
        {
            // None and unknown types give null, so callers must handle a missing view model.
            switch (assetSetting.AssetType)
            {
                case AssetType.Surface:
                    return new SurfaceAssetSettingViewModel(assetSetting);
                case AssetType.None:
                    return null;
                case AssetType.Volumetric:
                    return new VolumetricAssetSettingViewModel(assetSetting);
                case AssetType.Multimedia:
                    return new MultimediaAssetSettingViewModel(assetSetting);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Base class of asset settings.
        /// </summary>
        /// <param name="assetSetting"></param>
        protected AssetSettingViewModel(AssetSettingModel assetSetting)
        {
            Id = assetSetting.Id;
            OriginalAssetSetting = assetSetting;
            // The edited copy is separate from the original, so edits can be applied or reset
            // against it.
            EditedAssetSetting = OriginalAssetSetting.ShallowCopy();
        }

        /// <summary>
        /// Reset the edited properties if asset setting is edited in current view.
        /// </summary>
        public void ResetEditedValues()
        {
            // Does nothing when nothing was edited, which avoids a copy and a change event.
            if (!IsEdited)
            {
                return;
            }
            OriginalAssetSetting.ShallowCopy(EditedAssetSetting);
            IsEdited = false;
        }

        /// <summary>
        /// Apply the edited properties if asset setting is edited in current view.
        /// </summary>
        public void ApplyEditedValues()
        {
            // Does nothing when nothing was edited, which avoids a copy and a change event.
            if (!IsEdited)
            {
                return;
            }
            EditedAssetSetting.ShallowCopy(OriginalAssetSetting);
            IsEdited = false;
        }

        /// <summary>
        /// Remove the label to the label list.
        /// </summary>
        /// <param name="labelToRemove">the label to be removed.</param>
        public void RemoveLabel(LabelModel labelToRemove)
        {
            // Any label change, even removing a label that is not in the list, marks the setting
            // as edited.
            EditedAssetSetting.LabelList.Remove(labelToRemove);
            IsEdited = true;
        }

        /// <summary>
        /// Add the label to the label list.
        /// </summary>
        /// <param name="labelToAdd">the label to be added.</param>
        public void AddLabel(LabelModel labelToAdd)
        {
            EditedAssetSetting.LabelList.Add(labelToAdd);
            IsEdited = true;
        }

        internal void SetIsEdited(bool isEdited)
        {
            IsEdited = isEdited;
        }

        internal void MarkEdited()
        {
            IsEdited = true;
        }
    }
}
