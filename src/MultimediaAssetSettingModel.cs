using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Serializables;
using Dravinor.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dravinor
{
    public class MultimediaAssetSettingModel : AssetSettingModel
    {
        private const string NAME_OF_NEW = "Unnamed Multimedia Asset Setting";
        public override AssetType AssetType { get => AssetType.Multimedia; }

        /// <summary>
        /// Missing values get defaults: a new local id, a placeholder name and the current user as
        /// creator. A null creatorId requires a signed-in session.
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
            Id = id ?? AppResource.GenerateLocalId();
            Name = name ?? NAME_OF_NEW;
            CreatorId = creatorId ?? AppSession.CurrentUser.Id;

            // Without a thumbnail object, a new one is built from the file id.
            ThumbnailFile = thumbnail ??
                new SyncableFile(thumbnailFileId, FileType.Jpg);

            // Every construction starts a download, and that includes copies.
            ThumbnailFile.DownloadTask().Start();

            ThumbnailFile.OnPropertyChanged += RegisterChange;
        }

        public override Dictionary<string, object> GetData()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // Only the name is sent to the server.
            data.Add("name", Name);
            return data;
        }

        public override AssetSettingModel ShallowCopy()
        {
            // The copy gets a new local id and its own thumbnail object built from the same file
            // id, but it shares the Asset.
            return new MultimediaAssetSettingModel(
                      Asset,
                      AppResource.GenerateLocalId(),
                      Name,
                      CreatorId,
                      ThumbnailFile.Id);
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
