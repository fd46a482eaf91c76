using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;
using UnityVolumeRendering;
using UnityEngine;
using UnityEngine.UIElements;


namespace Dravinor
{
    /// <summary>
    /// Volumetric Asset Setting View Model
    /// </summary>
    /// <seealso cref="Dravinor.ViewModels.AssetSettingViewModel" />
    public class VolumetricAssetSettingViewModel : AssetSettingViewModel
    {
        private VolumetricAssetViewModel volumetricAssetViewModel;

        /// <summary>
        /// The type of this AssetSettingViewModel
        /// </summary>
        public override AssetType Type { get; } = AssetType.Volumetric;
        private readonly VolumetricAssetSettingModel volumetricAssetSettingModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumetricAssetSettingViewModel"/> class.
        /// </summary>
        /// <param name="assetSetting">The asset setting.</param>
        public VolumetricAssetSettingViewModel(AssetSettingModel assetSetting) : base(assetSetting)
        { }
        /// <summary>
        /// This must be called before GetOrthoRenderTexture or GetVolObjContainerBounds, because
        /// both dereference this view model. Until then the field is null.
        /// </summary>
        public void UpdateAssetViewModel(VolumetricAssetViewModel newModel)
        {
            volumetricAssetViewModel = newModel;
        }

        public StyleBackground GetOrthoRenderTexture (string plane) 
        {
            RenderTexture renderTexture = null;
            // Plane names are matched exactly and case-sensitively against "xy", "xz", "yz" and
            // "custom". Any other string leaves renderTexture null.
            if (plane == "xy")
            {
                renderTexture = this.volumetricAssetViewModel.xyRenderTexture;
            }
            if (plane == "xz")
            {

                renderTexture = this.volumetricAssetViewModel.xzRenderTexture;
            }
            if (plane == "yz")
            {

                renderTexture = this.volumetricAssetViewModel.yzRenderTexture;
            }
            if (plane == "custom")
            {
                renderTexture = this.volumetricAssetViewModel.customOrthoRenderTexture;
            }

            // The texture is read from the view model at call time. A later UpdateAssetViewModel
            // call does not change a background that was already returned.
            return new StyleBackground(Background.FromRenderTexture(renderTexture));
        }

        /// <summary>
        /// Gets the volumetric object container bounds.
        /// </summary>
        /// <returns></returns>
        public Bounds GetVolObjContainerBounds()
        {
            // This delegates to the volumetric asset view model, so UpdateAssetViewModel must have
            // been called first.
            return this.volumetricAssetViewModel.GetVolObjBounds();
        }

        /// <summary>
        /// Overrides the set visibility-window.
        /// </summary>
        /// <param name="minVal">The minimum value.</param>
        /// <param name="maxVal">The maximum value.</param>
        public void OverrideSetVisibilityWindow(float minVal, float maxVal)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).MinVal = minVal;
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).MaxVal = maxVal;
            // Both ends are stored as given; nothing here checks that minVal is at most maxVal. As
            // with every override here, EditedAssetSetting must be a VolumetricAssetSettingModel,
            // or the cast throws.
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the alpha.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideAlpha(float newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).Alpha = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the gain.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideGain(float newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).Gain = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the contrast.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideContrast(float newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).Contrast = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the render mode.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideRenderMode(UnityVolumeRendering.RenderMode newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).RenderModeValue = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the cutoutbox range.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public void OverrideCutoutboxRange(Vector3 min, Vector3 max)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).CutoutBoxMin = min;
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).CutoutBoxMax = max;
            // The min and max corners are written as given, without sorting them per axis.
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the x y plane position.
        /// </summary>
        /// <param name="newPosition">The plane position.</param>
        public void OverrideXYPlanePosition(float newPosition)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).XYPlanePosition = newPosition;
            IsEdited = true;
        }
        
        /// <summary>
        /// Overrides the x z plane position.
        /// </summary>
        /// <param name="newPosition">The plane position.</param>
        public void OverrideXZPlanePosition(float newPosition)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).XZPlanePosition = newPosition;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the y z plane position.
        /// </summary>
        /// <param name="newPosition">The plane position.</param>
        public void OverrideYZPlanePosition(float newPosition)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).YZPlanePosition = newPosition;
            IsEdited = true;
        }
      
        /// <summary>
        /// Overrides the camera clipping.
        /// </summary>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        public void OverrideCameraClipping(bool newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).CameraClipping = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the camera clipping distance.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideCameraClippingDistance(float newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).CameraClippingDistance = newValue;
            IsEdited = true;
        }

        /// <summary>
        /// Overrides the histogram.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public void OverrideHistogram(string newValue)
        {
            ((VolumetricAssetSettingModel)this.EditedAssetSetting).Histogram = newValue;
            IsEdited = true;
        }
    }
} // namespace "Dravinor"
