/*
 * Models the settings of a multimedia asset and builds them either from explicit values or from a
 * server JSON object. The main constructor fills missing id, name and creator with local defaults,
 * starts the thumbnail download at once and forwards thumbnail changes to RegisterChange. GetData,
 * the ShallowCopy overloads and the server tasks each pass to inherited members only what this
 * type has.
 */
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dravinor
{
    public class MultimediaAssetSettingModel : AssetSettingModel
    {
        private const string NAME_OF_NEW = "Unnamed Multimedia Asset Setting";
        public override AssetType AssetType { get => AssetType.Multimedia; }

        /// <summary>
        /// Json.NET uses this constructor when deserialising, matching JSON property names to its
        /// parameters.
        /// </summary>
        [JsonConstructor]
        public MultimediaAssetSettingModel(
            AssetModel asset,
            string id,
            string name,
            string creatorId = null,
            string thumbnailFileId = null,
            SyncableFile thumbnail = null
            )
        {
            Asset = asset;
            // Null values get a fresh local id, a placeholder name and the signed-in user's id.
            // The user is looked up only when creatorId is null.
            Id = id ?? AppResource.GenerateLocalId();
            Name = name ?? NAME_OF_NEW;
            CreatorId = creatorId ?? AppSession.CurrentUser.Id;

            // A ready SyncableFile is used as given; otherwise one is built as a JPG from the id.
            ThumbnailFile = thumbnail ??
                new SyncableFile(thumbnailFileId, FileType.Jpg);

            // Every construction, including copies, starts its own thumbnail download.
            ThumbnailFile.DownloadTask().Start();

            ThumbnailFile.OnPropertyChanged += RegisterChange;
        }

        /// <summary>
        /// A setting as the server lists it with its project.
        /// </summary>
        public MultimediaAssetSettingModel(AssetModel asset, JObject jsonObject)
            : this(asset,
                jsonObject.SearchField<string>("id", "asset_setting_id"),
                jsonObject.GetField<string>("name"),
                jsonObject.SearchField<string>("creator_id", "CreatorId"),
                jsonObject.SearchField<string>("thumbnail_file", "thumbnail"))
        {
            // Set after the chained constructor runs, because that constructor has no parameter
            // for it.
            CreationTimeStamp = jsonObject.SearchField<string>("created_at", "creation_timestamp");
        }

        public override Dictionary<string, object> GetData()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // Only the name is sent as data; the thumbnail, transform and labels are not included
            // here.
            data.Add("name", Name);
            return data;
        }

        public override AssetSettingModel ShallowCopy()
        {
            // The copy gets a new local id and a new SyncableFile built from the same thumbnail
            // id, so it doesn't share the file object with this setting.
            return new MultimediaAssetSettingModel(
                      Asset,
                      AppResource.GenerateLocalId(),
                      Name,
                      CreatorId,
                      ThumbnailFile.Id);
        }

        /// <summary>
        /// Copies the transform and a copy of each label onto another multimedia setting; its id,
        /// name, creator, asset and thumbnail stay its own. Any other setting type is left as it is.
        /// </summary>
        public override void ShallowCopy(AssetSettingModel targetAssetSetting)
        {
            if (targetAssetSetting is MultimediaAssetSettingModel assetSetting)
            {
                assetSetting.Transform = Transform;
                // A null label list stays null on the target.
                assetSetting.LabelList = LabelList?.ConvertAll(label => label.ShallowCopy());
            }
        }

        public override void LoadFromCache()
        {
            LoadFromCache<MultimediaAssetSettingModel>();
        }

        public override CoroutineTask UpdateToServerTask()
        {
            return Update().AsSequentialTask();
        }

        public override CoroutineTask UploadToServerTask()
        {
            return Upload().AsSequentialTask();
        }
    }
}
