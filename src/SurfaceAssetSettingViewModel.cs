using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;
using UnityEngine;
using System;

namespace Dravinor
{
    /// <summary>
    /// Surface Asset (mesh) Setting View Model
    /// </summary>
    /// <seealso cref="Dravinor.ViewModels.AssetSettingViewModel" />
    public sealed class SurfaceAssetSettingViewModel : AssetSettingViewModel
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => this.EditedAssetSetting.Name;

        /// <summary>
        /// The type of this AssetSettingViewModel
        /// </summary>
        public override AssetType Type { get; } = AssetType.Surface;

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceAssetSettingViewModel"/> class.
        /// </summary>
        /// <param name="assetSetting">The asset setting.</param>
        public SurfaceAssetSettingViewModel(AssetSettingModel assetSetting) : base(assetSetting)
        { }

        /// <summary>
        /// Overrides the brightness.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideBrightness(float newValue)
        {
            ((SurfaceAssetSettingModel)this.EditedAssetSetting).Brightness = newValue;
            // Each override assumes EditedAssetSetting is a SurfaceAssetSettingModel; any other
            // type throws InvalidCastException at the cast. IsEdited is set only after the value
            // has been written.
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the metalic.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideMetalic(float newValue)
        {
            ((SurfaceAssetSettingModel)this.EditedAssetSetting).Metallic = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the smoothness.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideSmoothness(float newValue)
        {
            ((SurfaceAssetSettingModel)this.EditedAssetSetting).Smoothness = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the color.
        /// </summary>
        /// <param name="newValue">The color to update the model with</param>
        public void OverrideColor(Color newValue)
        {
            ((SurfaceAssetSettingModel)this.EditedAssetSetting).Color = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the color of the child.
        /// </summary>
        /// <param name="newValue">The color to update the model with</param>
        /// <param name="childName">Name of the child.</param>
        public void OverrideChildColor(Color newValue, String childName)
        {
            // Find returns the first child whose name matches, so with duplicate names only the
            // first child is recoloured. The name comparison is case-sensitive.
            SurfaceAssetSettingModel childModel = ((SurfaceAssetSettingModel)this.EditedAssetSetting).ChildAssetSettingList.Find(childSetting => childSetting.Name == childName);

            // An unknown child name changes nothing and leaves IsEdited as it was.
            if (childModel == null)
            {
                return;
            }

            childModel.Color = newValue;
            IsEdited = true;
        }

    }
} // namespace "Dravinor"
