/*
 * Stores the layout of one split-screen pane: panel id, the ids of the assets it shows, split
 * orientation, fixed pane size and index, side, camera pose and visibility. Values come from
 * Newtonsoft, from a JObject read under the same key constants that GetData writes back, or from
 * the copy ShallowCopy() returns. All of these go through the main constructor, which fills
 * defaults for a null panel id, a zero dimension and a default camera eye. GetViewModel creates
 * one SplitscreenViewModel lazily and keeps it, and the asset queries look up ids in the current
 * project's asset list.
 */
using System.Collections.Generic;
using System.Linq;
using Dravinor.Collections;
using Dravinor.Data;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using static Dravinor.JsonExtensions;

namespace Dravinor.Models
{
    public class SplitscreenSettingModel : Model
    {
        private const string CAMERA_EYE_PROPERTY = "camera_eye";
        private const string PANEL_ID_PROPERTY = "panel_id";
        private const string ASSET_ID_PROPERTY = "asset_ids";
        private const string ORIENTATION_PROPERTY = "orientation";
        private const string DIMENSION_PROPERTY = "dimension";
        private const string FIX_PANE_INDEX_PROPERTY = "fix_pane_index";
        private const string IS_POSITIONED_LEFT_PROPERTY = "is_positioned_left";
        private const string VISIBILITY_PROPERTY = "visibility";
        /// <summary>
        /// Z position given to a camera eye that is passed in as its default value.
        /// </summary>
        private const int DEFAULT_CAMERA_Z_OFFSET = -2;
        /// <summary>
        /// Created on the first GetViewModel call and reused after that.
        /// </summary>
        private SplitscreenViewModel viewModel;
        
        [JsonProperty("camera_eye")]
        public TransformData CameraEye { get; set; }

        [JsonProperty("panel_id")]
        public string PanelId { get; set; }
        
        [JsonProperty("asset_ids")]
        public List<string> AssetIds { get; private set; } = new List<string>();
        
        [JsonProperty("orientation")]
        public TwoPaneSplitViewOrientation SplitViewOrientation { get; set; }
        
        [JsonProperty("dimension")]
        public Vector2 Dimension { get; set; }
        
        [JsonProperty("fix_pane_index")]
        public int FixPaneIndex { get; set; }
        
        [JsonProperty("is_positioned_left")]
        public bool IsPositionedLeft { get; set; }
        [JsonProperty("visibility")] public bool Visibility { get; set; } = true;
        [JsonConstructor]
        public SplitscreenSettingModel(string panelId = null, 
            List<string> assetIds = null,
            TwoPaneSplitViewOrientation splitViewOrientation = TwoPaneSplitViewOrientation.Vertical, 
             Vector2 dimension = default,
            int fixPaneIndex = 0, 
            bool isPositionedLeft = true,
            TransformData cameraEye = default,
            bool visibility = true)
        {
            // A null panel id is stored as "0".
            this.PanelId = panelId ?? "0";
            this.SplitViewOrientation = splitViewOrientation;
            // A zero dimension counts as unset: (0, 0) becomes
            // ScreenSplitter.DEFAULT_FIXED_PANE_DIMENSION, so a pane size of zero is never stored
            // through this constructor.
            this.Dimension = dimension == Vector2.zero ? ScreenSplitter.DEFAULT_FIXED_PANE_DIMENSION : dimension;
            this.FixPaneIndex = fixPaneIndex;
            this.IsPositionedLeft = isPositionedLeft;

            // A camera eye equal to its default value gets Z = -2 (DEFAULT_CAMERA_Z_OFFSET) and
            // keeps its other default values.
            if (cameraEye == default)
            {
                cameraEye.PositionZ = DEFAULT_CAMERA_Z_OFFSET;
            }

            this.CameraEye = cameraEye;

            // A null list keeps the empty list from the property initializer. A non-null list is
            // stored as given, not copied.
            if (assetIds != null)
            {
                this.AssetIds = assetIds;
            }

            this.Visibility = visibility;
        }

        /// <summary>
        /// Reads each field under its JSON key and passes it to the main constructor, so the same
        /// defaults apply. Orientation is read as an int with 0 as the fallback argument, then cast
        /// to the enum.
        /// </summary>
        public SplitscreenSettingModel(ProjectSettingModel projectSetting, JObject jsonObject) : 
            this(
                jsonObject.SearchField<string>(new[] { PANEL_ID_PROPERTY }),
                jsonObject.SearchField<List<string>>(new[] { ASSET_ID_PROPERTY }, true, null),
                (TwoPaneSplitViewOrientation)jsonObject.SearchField<int>(new[] { ORIENTATION_PROPERTY }, true, 0), 
                jsonObject.SearchField<Vector2>(new[] { DIMENSION_PROPERTY }), 
                jsonObject.SearchField<int>(new[] { FIX_PANE_INDEX_PROPERTY }, true, 0), 
                jsonObject.SearchField<bool>(new[] { IS_POSITIONED_LEFT_PROPERTY }), 
                jsonObject.SearchField<TransformData>(new[] { CAMERA_EYE_PROPERTY }, true), 
                jsonObject.SearchField<bool>(new[] { VISIBILITY_PROPERTY }))
        {
        }

        /// <summary>
        /// isDefaultSelected only takes effect when the view model is first created; later calls
        /// return the same instance and ignore the argument.
        /// </summary>
        public SplitscreenViewModel GetViewModel(bool isDefaultSelected = false)
        {
            if (this.viewModel == null)
            {
                this.viewModel = new SplitscreenViewModel(this)
                {
                    IsSelected = isDefaultSelected
                };
            }
            
            return this.viewModel;
        }

        public override void LoadFromCache()
        {
            throw new System.NotImplementedException();
        }

        public override CoroutineTask UpdateToServerTask()
        {
            throw new System.NotImplementedException();
        }

        public override CoroutineTask UploadToServerTask()
        {
            throw new System.NotImplementedException();
        }

        public override CoroutineTask LoadFromServer()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Builds the copy through the main constructor with a new asset id list, so the two models
        /// never share that list. The copy gets its own view model on demand, and the constructor's
        /// defaults apply again: a zero Dimension, for example, comes back as the default pane
        /// dimension.
        /// </summary>
        public SplitscreenSettingModel ShallowCopy()
        {
            return new SplitscreenSettingModel(this.PanelId, 
                new List<string>(this.AssetIds),
                this.SplitViewOrientation,
                this.Dimension,
                this.FixPaneIndex,
                this.IsPositionedLeft, 
                this.CameraEye,
                this.Visibility);
        }
        
        /// <summary>
        /// Writes into an existing model without going through the constructor, so no defaults are
        /// applied and the target keeps its own view model. The asset list is again a new list.
        /// </summary>
        public void ShallowCopy(SplitscreenSettingModel targetSplitscreenSetting)
        {
            targetSplitscreenSetting.PanelId = this.PanelId;
            targetSplitscreenSetting.AssetIds = new List<string>(this.AssetIds);
            targetSplitscreenSetting.SplitViewOrientation = this.SplitViewOrientation;
            targetSplitscreenSetting.Dimension = this.Dimension;
            targetSplitscreenSetting.FixPaneIndex = this.FixPaneIndex;
            targetSplitscreenSetting.IsPositionedLeft = this.IsPositionedLeft;
            targetSplitscreenSetting.CameraEye = this.CameraEye;
            targetSplitscreenSetting.Visibility = this.Visibility;
        }

        public bool ContainsAsset(string assetId)
        {
            return AssetIds.Contains(assetId);
        }

        public bool ContainsAssetAsDefault(string assetIdToCheck)
        {
            // True only when the id is the first entry. For ["a", "b"], "a" is at index 0 and
            // gives true, while "b" (index 1) or an absent id (-1) gives false.
            return this.AssetIds.FindIndex(assetId => assetId == assetIdToCheck) == 0;
        }

        /// <summary>
        /// The keys match the JsonProperty names above, and the asset value is this model's own
        /// list object, not a copy.
        /// </summary>
        public Dictionary<string, object> GetData()
        {
            return new Dictionary<string, object>
            {
                { CAMERA_EYE_PROPERTY, this.CameraEye},
                { PANEL_ID_PROPERTY, this.PanelId },
                { ASSET_ID_PROPERTY, this.AssetIds },
                { ORIENTATION_PROPERTY, this.SplitViewOrientation },
                { DIMENSION_PROPERTY, this.Dimension },
                { FIX_PANE_INDEX_PROPERTY, this.FixPaneIndex },
                { IS_POSITIONED_LEFT_PROPERTY, this.IsPositionedLeft },
                { VISIBILITY_PROPERTY, this.Visibility }
            };
        }

        /// <summary>
        /// Returns true if this model contains a surface or volumetric asset
        /// </summary>
        public bool Contains3dAsset()
        {
            // Ids not found in AppSession.CurrentProject.AssetList are skipped. The loop returns
            // at the first surface or volumetric asset, and an empty list gives false.
            foreach(string assetId in AssetIds)
            {
                var asset = AppSession.CurrentProject.AssetList.GetItemById<AssetModel>(assetId);

                if(asset != null)
                {
                    if(asset.Type == AssetType.Surface || asset.Type == AssetType.Volumetric)
                        return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns true if this model contains volumetric asset
        /// </summary>
        public bool ContainsVolumetricAsset()
        {
            // Uses the same lookup as Contains3dAsset, but only a volumetric asset counts.
            foreach(string assetId in AssetIds)
            {
                var asset = AppSession.CurrentProject.AssetList.GetItemById<AssetModel>(assetId);

                if(asset != null)
                    if(asset.Type == AssetType.Volumetric)
                        return true;
            }

            return false;
        }
    }
}
