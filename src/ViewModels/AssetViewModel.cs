using System;
using Dravinor.Data;
using Dravinor.Tasks;
using UnityEngine;
using UnityVolumeRendering;
using Dravinor.ViewModels;
using Dravinor.Models;

namespace Dravinor.ViewModels
{
    /// <summary>
    /// Base class of asset view models.
    /// </summary>
    public abstract class AssetViewModel : ViewModel, ILoadableViewModel, ISelectableViewModel
    {
        private const string DEFAULT_ASSET_SETTING_NAME = "Default Asset Setting";

        /// <summary>
        /// A flag indicating the load status of this asset.
        /// </summary>
        private LoadStatus assetLoadStatus = LoadStatus.NotLoaded;

        /// <summary>
        /// True, if the asset is selected.
        /// </summary>
        private bool isSelected = false;

        /// <summary>
        /// The view model of the active asset setting.
        /// </summary>
        private AssetSettingViewModel activeAssetSettingViewModel;

        public readonly AssetModel AssetModel;

        /// <summary>
        /// Factory pattern to create a concreate AssetViewModel instance.
        /// </summary>
        /// <param name="assetModel">the corresponding asset model</param>
        /// <returns>The instance of Volumetric / Surface / Multimedia AssetViewModel. Null if no corresponding type to the asset.</returns>
        public static AssetViewModel Create(AssetModel assetModel)
        {
            // A null model gives null instead of throwing, and no warning is logged.
            if(assetModel == null)
            {
                return null;
            }
            switch (assetModel.Type)
            {
                case AssetType.None:
                {
                    // None and unknown types both log a warning and give null, so callers must
                    // handle null.
                    Logger.LogWarning("Unable to detect the asset type from " + assetModel.Name);
                    return null;
                }
                case AssetType.Volumetric:
                {
                    return new VolumetricAssetViewModel(assetModel);
                }
                case AssetType.Surface:
                {
                    return new SurfaceAssetViewModel(assetModel);
                }
                case AssetType.Multimedia:
                {
                    return new MultimediaAssetViewModel(assetModel);
                }
                default:
                {
                    Logger.LogWarning("Unable to detect the asset type from " + assetModel.Name);
                    return null;
                }
            }
        }

        /// <summary>
        /// The current Unity Gameobject of the loaded asset.
        /// </summary>
        public GameObject GameObject { get; protected set; }

        /// <summary>
        /// The load status of asset of asset viewmodel.
        /// </summary>
        public LoadStatus AssetLoadStatus
        {
            get => assetLoadStatus;
            protected set
            {
                if (assetLoadStatus != value)
                {
                    assetLoadStatus = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Extract the AssetSubType flags from the asset model.
        /// </summary>
        /// <param name="asset">The asset model.</param>
        public static AssetSubType GetAssetSubTypeFlagFromAsset(AssetModel asset)
        {
            if (asset is null)
            {
                return AssetSubType.None;
            }

            if (asset is SurfaceAssetModel surfaceAsset)
            {
                // Each model has its own nested subtype enum, which is mapped onto the shared
                // AssetSubType. Unknown values map to None.
                return surfaceAsset.SubType switch
                {
                    SurfaceAssetModel.AssetSubType.Photogrammetry => AssetSubType.Photogrammetry,
                    SurfaceAssetModel.AssetSubType.Sculpted => AssetSubType.Sculpted,
                    SurfaceAssetModel.AssetSubType.Segmented => AssetSubType.Segmented,
                    _ => AssetSubType.None
                };
            }
            if (asset is MultimediaAssetModel multimediaAsset)
            {
                return multimediaAsset.SubType switch
                {
                    MultimediaAssetModel.AssetSubType.Video => AssetSubType.Video,
                    MultimediaAssetModel.AssetSubType.Audio => AssetSubType.Audio,
                    MultimediaAssetModel.AssetSubType.Image => AssetSubType.Image,
                    MultimediaAssetModel.AssetSubType.Text => AssetSubType.Text,
                    MultimediaAssetModel.AssetSubType.AssetRecording => AssetSubType.AssetRecording,
                    _ => AssetSubType.None
                };
            }
            if (asset is VolumetricAssetModel volumetricAsset)
            {
                return volumetricAsset.SubType switch
                {
                    VolumetricAssetModel.AssetSubType.CT => AssetSubType.CT,
                    VolumetricAssetModel.AssetSubType.MRI => AssetSubType.MRI,
                    VolumetricAssetModel.AssetSubType.Echo => AssetSubType.Echo,
                    _ => AssetSubType.None
                };
            }
            return AssetSubType.None;
        }

        /// <summary>
        /// True if the asset is load completely.
        /// </summary>
        public bool IsLoaded =>
            AssetLoadStatus == LoadStatus.LoadedFromCache || AssetLoadStatus == LoadStatus.LoadedFromServer;

        /// <summary>
        /// True if the asset is still loading.
        /// </summary>
        public bool IsLoading => AssetLoadStatus == LoadStatus.Loading;

        /// <summary>
        /// A flag indicating whether the asset is shown.
        /// </summary>
        public bool Visibility
        {
            get => AssetModel.Visibility;
            set
            {
                // Visibility only changes on a loaded asset, because GameObject is needed. On an
                // unloaded asset the set is ignored and the stored value stays the same.
                if (AssetModel.Visibility != value && IsLoaded)
                {
                    // The scene object is toggled before the model is updated, so both agree when
                    // observers are notified.
                    GameObject.SetActive(value);
                    AssetModel.Visibility = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// A flag indicating whether the asset is selected.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RegisterChange();
                    // The model is notified as well, so observers of the model also see the
                    // selection change.
                    AssetModel.RegisterChange();
                }
            }
        }

        /// <summary>
        /// A flag indicating whether the user is actively labeling the asset.
        /// </summary>
        public bool IsActiveLabeling { get; set; }

        /// <summary>
        /// The asset setting which is used to determine how asset is displayed.
        /// </summary>
        public AssetSettingViewModel ActiveAssetSettingViewModel
        {
            // Reading this property can change state. When no setting is active, it finds or
            // creates the default setting and adds it to the model.
            get
            {
                if (activeAssetSettingViewModel != null)
                {
                    return activeAssetSettingViewModel;
                }
                // Finds the default setting by its name, so a user setting with that name would be
                // picked instead.
                var defaultAssetSetting = AssetModel.AssetSettings
                    .Find(assetSetting => assetSetting.Name == DEFAULT_ASSET_SETTING_NAME)
                    ;
                if (defaultAssetSetting != null)
                {
                    activeAssetSettingViewModel = defaultAssetSetting.GetViewModel();
                }
                // Only creates a default when none was found or its view model was null, which
                // avoids duplicate defaults.
                if (activeAssetSettingViewModel is null)
                {
                    activeAssetSettingViewModel = CreateDefaultAssetSetting();
                }
                if (activeAssetSettingViewModel != null)
                {
                    activeAssetSettingViewModel.IsSelected = true;
                }
                return activeAssetSettingViewModel;
            }
            set
            {
                if (activeAssetSettingViewModel != value)
                {
                    if (activeAssetSettingViewModel != null)
                    {
                        // The old setting is deselected and its unapplied edits are discarded
                        // before the switch, so they do not carry over.
                        activeAssetSettingViewModel.IsSelected = false;
                        // Reset edited properties to safely change the the active settings
                        activeAssetSettingViewModel.ResetEditedValues();
                    }
                    if (value != null)
                    {
                        value.IsSelected = true;
                    }
                    // Setting null clears the active setting. The next read then picks or creates
                    // the default again.
                    activeAssetSettingViewModel = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// The name of the asset.
        /// </summary>
        public string Name
        {
            get => AssetModel.Name;
            set
            {
                if (AssetModel.Name != value)
                {
                    AssetModel.UpdateName(value);
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// The load progress for the asset.
        /// </summary>
        /// <value>
        /// This progress value ranges between 0 and 1.
        /// 1 is fully loaded; 0 is not loaded.
        /// </value>
        private float loadProgress;
        public float LoadProgress
        {
            get => loadProgress;
            protected set
            {
                // Uses Mathf.Approximately, so tiny float jitter in progress does not raise change
                // events.
                if (!Mathf.Approximately(loadProgress, value))
                {
                    loadProgress = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Unload the asset from memory.
        /// </summary>
        public virtual void Unload()
        {
            // The layer is returned first, while Id still names this asset.
            AppSession.ReturnAssignedLayerToPool(Id);
            IsSelected = false;
            AssetLoadStatus = LoadStatus.NotLoaded;
            // Setting this to null deselects the old setting and resets its edits. The next read
            // picks the default again.
            ActiveAssetSettingViewModel = null;
        }

        /// <summary>
        /// Load an asset into memory.
        /// </summary>
        public virtual void Load()
        {
            // GameObject must already be set by the subclass, because the layer is assigned to it.
            AppSession.AssignLayerToAsset(Id, GameObject);
            AssetLoadStatus = LoadStatus.LoadedFromCache;
        }

        protected AssetViewModel(AssetModel asset)
        {
            Id = asset.Id;
            AssetModel = asset;
        }

        /// <summary>
        /// Create a default AssetSetting for current asset, and refresh the active asset setting id.
        /// </summary>
        /// <returns>The AssetSettingViewModel for default asset setting.</returns>
        private AssetSettingViewModel CreateDefaultAssetSetting()
        {
            switch (Type)
            {
                case AssetType.Surface:
                {
                    // The default setting is added to the model, so the next lookup by name finds
                    // it and no duplicate is made.
                    var surfaceSetting = new SurfaceAssetSettingModel(AssetModel, id: null, name: DEFAULT_ASSET_SETTING_NAME);
                    AssetModel.AddAssetSetting(surfaceSetting);
                    return surfaceSetting.GetViewModel();
                }
                case AssetType.Multimedia:
                {
                    var multimediaSetting = new MultimediaAssetSettingModel(AssetModel, id: null, name: DEFAULT_ASSET_SETTING_NAME);
                    AssetModel.AddAssetSetting(multimediaSetting);
                    return multimediaSetting.GetViewModel();
                }
                case AssetType.Volumetric:
                {
                    var volumetricSetting = new VolumetricAssetSettingModel(AssetModel, id: null, name: DEFAULT_ASSET_SETTING_NAME);
                    AssetModel.AddAssetSetting(volumetricSetting);
                    return volumetricSetting.GetViewModel();
                }
                default:
                {
                    return null;
                }
            }
        }

        public abstract AssetType Type { get; }

        /// <summary>
        /// Apply new values from incoming asset setting, set the properties of
        /// asset view object with corresponding values.
        /// </summary>
        /// <param name="assetSetting">asset setting to be applied to the asset.</param>
        #nullable enable
        public abstract void SetPropertiesWithAssetSetting(AssetSettingModel assetSetting);
    }
}
