/*
 * Models a multimedia asset that wraps one syncable file, records its sub-type and moves it
 * between the server, the local cache and an upload. Three constructors build it from serialized
 * JSON, from a local file path, or from a server JObject, and the last two infer the sub-type from
 * the file type unless something overrides it. LoadFromServer and LoadFromCache set the load
 * status from a download result or a cached copy, and UploadToServerTask chains asset creation,
 * file upload and a completion signal. Property changes on the wrapped file reach RegisterChange
 * through its OnPropertyChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravinor.Models
{
    public class MultimediaAssetModel : AssetModel
    {
        public enum AssetSubType
        {
            Unknown,
            Video,
            Audio,
            Image,
            Text,
            AssetRecording,
            ProjectRecording
        }

        [JsonProperty]
        public override AssetType Type => AssetType.Multimedia;

        [JsonProperty] 
        public AssetSubType SubType { get; private set; }

        /// <summary>
        /// A null MultimediaFile counts as not downloaded, as does a file whose own flag is false.
        /// </summary>
        public override bool IsDownloaded => MultimediaFile is { IsDownloaded: true };
        
        /// <summary>
        /// Unknown, AssetRecording and ProjectRecording have no entry in this table.
        /// </summary>
        public static Dictionary<AssetSubType, string[]> SubTypeToFileExtensions = new()
        {
            { AssetSubType.Video, new[] { ".mp4", ".webm" } },
            { AssetSubType.Audio, new[] { ".wav", ".mp3" } },
            { AssetSubType.Image, new[] { ".jpg", ".png" } },
            { AssetSubType.Text, new[] { ".txt" } }
        };

        /// <summary>
        /// Sub-types missing from the table give an empty array instead of throwing, so
        /// AssetRecording yields zero extensions.
        /// </summary>
        public static string[] GetFileExtensions(AssetSubType subType)
        {
            return SubTypeToFileExtensions.TryGetValue(subType, out var fileExtensions) ? fileExtensions : Array.Empty<string>();
        }

        /// <summary>
        /// Serialized under the key "VideoFile", which matches the videoFile parameter of the JSON
        /// constructor, so deserialization passes the file back in through that parameter.
        /// </summary>
        [JsonProperty("VideoFile")]
        public SyncableFile MultimediaFile { get; private set; }

        [JsonConstructor]
        public MultimediaAssetModel(
            ProjectModel project, string id, string name = null, SyncableFile videoFile = null,
            List<string> ipccc = null, Dictionary<string, string> metadata = null, string creationTimeStamp = null)
            : base(project, id, name, ipccc, metadata, creationTimeStamp, loadStatus: LoadStatus.NotLoaded)
        {
            // An empty SyncableFile replaces a missing one, so MultimediaFile is not null after
            // this constructor and the event hook on the next line can attach.
            MultimediaFile = videoFile ?? new SyncableFile();
            MultimediaFile.OnPropertyChanged += RegisterChange; // Catch any changes made to the asset files

            // The status is NotLoaded until LoadFromServer or LoadFromCache runs.
            UpdateLoadStatus(LoadStatus.NotLoaded);
        }
        
        /// <summary>
        /// Builds a new local asset with a null id and status LoadedFromCache, because its content
        /// already sits on disk.
        /// </summary>
        public MultimediaAssetModel(ProjectModel project, string name = null, string localMultimediaFile = null, List<string> ipccc = null, AssetSubType? subTypeOverride = null) 
            : base(project, null, name: name, ipccc: ipccc, loadStatus: LoadStatus.LoadedFromCache)
        {
            MultimediaFile = new SyncableFile(localFilePath: localMultimediaFile);

            if (subTypeOverride.HasValue) 
            {
                SubType = subTypeOverride.Value;
            } 
            else 
            {
                // Only image and video file types, stereoscopic or not, map to a sub-type. Any
                // other file type leaves SubType at its default, Unknown.
                switch (MultimediaFile.FileType) 
                {
                    case FileType.Image:
                    case FileType.StereoscopicImage:
                    {
                        SubType = AssetSubType.Image;
                        break;
                    }
                    case FileType.Video:
                    case FileType.StereoscopicVideo:
                    {
                        SubType = AssetSubType.Video;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Chains to the JSON constructor, trying each field under several key spellings. ipccc
        /// falls back to an empty list, and the other missing keys pass null.
        /// </summary>
        public MultimediaAssetModel(ProjectModel project, JObject jsonObject) 
            : this(project, 
                jsonObject.SearchField<string>("Id", "AssetId", "asset_id"),
                jsonObject.SearchField<string>("Name", "AssetName", "asset_name"),
                ipccc:jsonObject.SearchField(new[] { "Ipccc", "ipccc" }, defaultValue: new List<string>()),
                metadata: jsonObject.SearchField<Dictionary<string, string>>("metadata"),
                creationTimeStamp: jsonObject.SearchField<string>("timeStamp", "CreationTimeStamp", "createdAt", "creation_timestamp")
            )
        {
            // When a file list is present, its first entry replaces the empty file made by the
            // chained constructor. A missing or empty list keeps that empty file and leaves
            // SubType at Unknown.
            var assetFiles = jsonObject.SearchField<List<JObject>>("asset_files", "files");
            if (assetFiles != null && assetFiles.Count > 0) 
            {
                // Only the first entry of the file list is used; a list with several files keeps
                // just the first.
                MultimediaFile = new SyncableFile(assetFiles[0]);
                MultimediaFile.OnPropertyChanged += RegisterChange;

                switch (MultimediaFile.FileType) 
                {
                    case FileType.Image:
                    case FileType.StereoscopicImage:
                    {
                        SubType = AssetSubType.Image;
                        break;
                    }
                    case FileType.Video:
                    case FileType.StereoscopicVideo:
                    {
                        SubType = AssetSubType.Video;
                        break;
                    }
                }
            }
            
            // An explicit sub-type string overrides the one inferred from the file. Parsing
            // ignores case, so "video" gives Video. An unknown string only logs a warning and
            // keeps the inferred value.
            var subTypeString = jsonObject.SearchField<string>("asset_subtype", "subtype");
            if (!string.IsNullOrEmpty(subTypeString)) 
            {
                if (Enum.TryParse(subTypeString, true, out AssetSubType subType))
                {
                    SubType = subType;
                }
                else
                {
                    Logger.LogWarning($"Asset sub-type {subTypeString} is not supported.");
                }
            }

            var thumbnailFile = jsonObject.GetField<JObject>("thumbnail");
            if (thumbnailFile != null) 
            {
                ThumbnailFile = new SyncableFile(thumbnailFile);
                // Removing the handler before adding it keeps RegisterChange attached only once.
                ThumbnailFile.OnPropertyChanged -= RegisterChange;
                ThumbnailFile.OnPropertyChanged += RegisterChange;
                // The thumbnail download starts at construction, without waiting for the asset
                // itself to load.
                ThumbnailFile.DownloadTask().Start($"Syncing thumbnail file of project {Name}");
            }
        }
        
        /// <summary>
        /// A null file gives a task that fails at once and sets the status to Failed. Otherwise the
        /// download task is returned with status hooks: Loading before it runs, then Loaded or
        /// Failed depending on its outcome.
        /// </summary>
        public override Tasks.CoroutineTask LoadFromServer()
        {
            Logger.LogDebug($"Loading {Name} from server");
            if (MultimediaFile == null)
                return new Tasks.FailedEmptyTask(null, () => UpdateLoadStatus(LoadStatus.Failed, false));
            var downloadTask = MultimediaFile.DownloadTask();
            downloadTask.AddPreExecutionAction(() =>
            {
                UpdateLoadStatus(LoadStatus.Loading);
            });
            downloadTask.AddPostExecutionAction((taskStatus) => 
            {
                UpdateLoadStatus(taskStatus == TaskStatus.Successful ? LoadStatus.Loaded : LoadStatus.Failed);
            });
            return downloadTask;
        }
        
        /// <summary>
        /// Takes the name, subtype, codes and file of the cached copy; the asset counts as loaded
        /// only when its file is on disk.
        /// </summary>
        public override void LoadFromCache()
        {
            var cachedAsset = ReadFromCache<MultimediaAssetModel>();
            if (cachedAsset == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            Name = cachedAsset.Name;
            SubType = cachedAsset.SubType;
            ipccc = cachedAsset.ipccc;
            // The handler moves from the replaced file to the cached one, so later changes to the
            // discarded object are not registered.
            MultimediaFile.OnPropertyChanged -= RegisterChange;
            MultimediaFile = cachedAsset.MultimediaFile;
            MultimediaFile.OnPropertyChanged += RegisterChange;
            // Being in the cache is not enough: the status becomes LoadedFromCache only when the
            // cached file is already on disk, and Failed otherwise.
            UpdateLoadStatus(MultimediaFile.IsDownloaded ? LoadStatus.LoadedFromCache : LoadStatus.Failed);
        }

        public override Tasks.CoroutineTask UpdateToServerTask()
        {
            return Update().AsSequentialTask();
        }

        public override Tasks.CoroutineTask UploadToServerTask()
        {
            // The steps run in order because each needs the one before it. The Saving status comes
            // first, then the asset record is created to get the ids, then the file is uploaded,
            // then completion is signalled. The final status of the sequence decides between Saved
            // and Failed.
            return new SequentialTask(
                () => { UpdateSaveStatus(SaveStatus.Saving); },
                UpdateFileIds(),
                MultimediaFile.UploadTask(),
                SignalUploadComplete()
            ).Then(taskStatus =>
            {
                UpdateSaveStatus(taskStatus == TaskStatus.Successful ? SaveStatus.Saved : SaveStatus.Failed);
            });
        }

        private IEnumerator UpdateFileIds()
        {
            // Only assets that exist locally create a server record. Other assets keep their
            // existing ids and go straight to the file upload.
            if (!IsLocalData) yield break;
            var webRequest = new WebRequest(
                CoreApi.Asset.Create, data: new Dictionary<string, object>
                {
                    { "asset_type", Type.StringId() },
                    { "asset_subtype", SubType.ToString() },
                    { "metadata", JsonConvert.SerializeObject(Metadata) },
                    { "name", Name },
                    { "files", new[] { MultimediaFile.Name } }
                }, queryParameters: new Dictionary<string, object>
                {
                    { "workspace_id", Project.Workspace.Id }
                }, timeoutSeconds: AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS, maxTrials: AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS);
            
            yield return webRequest.Send();
            
            if (webRequest.Status == TaskStatus.Successful)
            {
                var jsonObject = webRequest.GetResult<JObject>();
                // The server's data.id becomes the asset id on both the model and its view model.
                // The thumbnail upload is then started without being awaited.
                var assetId = jsonObject["data"]["id"].ToString();
                UpdateId(assetId);
                GetViewModel().UpdateId(assetId);

                SaveThumbnailToServer().Start();

                // The server's file entry is matched to the local file by comparing
                // original_file_name with MultimediaFile.Name.
                var assetFile = jsonObject.GetField<JObject>("data").GetField<List<JObject>>("asset_files")
                    .FirstOrDefault(j => j.GetField<string>("original_file_name") == MultimediaFile.Name);

                var fileId = assetFile.GetField<string>("file_id");
                MultimediaFile.UpdateId(fileId);
                // Registering a change records the new asset and file ids.
                RegisterChange();
            }
        }

        private IEnumerator SignalUploadComplete()
        {
            // Marks the asset, identified by Id, as fully uploaded. Id must already hold the
            // server id, which UpdateFileIds sets for local assets.
            var webRequest = new WebRequest(
                CoreApi.Asset.Update, data: new Dictionary<string, object>
                {
                    { "upload_complete", true }
                }, queryParameters: new Dictionary<string, object>
                {
                    { "asset_id", Id },
                    { "workspace_id", Project.Workspace.Id }
                }, timeoutSeconds: AppConfig.DEFAULT_API_REQUEST_TIMEOUT_SECONDS, maxTrials: AppConfig.DEFAULT_MAX_WEB_REQUEST_TRIALS);
            
            yield return webRequest.Send();
            
            // Only a successful request is logged here. Other outcomes leave no trace in this
            // method.
            if (webRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("Upload complete");
            }
        }

        /// <summary>
        /// Unlike the direct assignments in the constructors and in LoadFromCache, this setter also
        /// registers a change.
        /// </summary>
        public void SetSubType(AssetSubType subType)
        {
            SubType = subType;
            RegisterChange();
        }

        /// <summary>
        /// The update payload always sends upload_complete as true. Metadata is sent as a JSON
        /// string, the same encoding UpdateFileIds uses.
        /// </summary>
        public override Dictionary<string, object> GetData()
        {
            return new Dictionary<string, object>
            {
                { "name", Name },
                { "asset_subtype", SubType.ToString() },
                { "metadata", JsonConvert.SerializeObject(Metadata) },
                { "upload_complete", true },
                { "ipccc", ipccc }
            };
        }
    }
}
