/*
 * Defines the shared behaviour of one setting of a project asset and keeps it in step with the
 * server. Upload creates the setting under the current workspace, project and asset, and stores
 * the returned id on both the model and its view model. Update resends the same GetData payload
 * for an existing id. Both then start the thumbnail sequence in the background: get a file id,
 * upload the file, then point the setting at that file. Subclasses supply the asset type, the
 * request data and ShallowCopy, which cache loading and copying rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dravinor.Models
{
    /// <summary>
    /// Base class for models related to the settings of an asset in a project
    /// </summary>
    public abstract class AssetSettingModel : Model, Base.IHasName, Base.IHasThumbnail
    {
        /// <summary>
        /// Created on first use by GetViewModel and kept, so a model hands out a single view model
        /// for its lifetime.
        /// </summary>
        private AssetSettingViewModel viewModel;
        public AssetModel Asset { get; protected set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("CreatorId")] public string CreatorId;
        [JsonProperty("transform")] public string Transform;
        protected SyncableFile thumbnailFile;
        [JsonProperty("labels")] public List<LabelModel> LabelList;
        /// <summary>
        /// False both when the list is null and when it is empty.
        /// </summary>
        public bool HasLabel => LabelList != null && LabelList.Count != 0;

        [JsonProperty("Thumbnail")]
        public SyncableFile ThumbnailFile
        {
            get => thumbnailFile;
            // Only this setter registers a change; writing the thumbnailFile field directly does
            // not.
            set
            {
                thumbnailFile = value;
                RegisterChange();
            }
        }

        /// <summary>
        /// Stays null unless filled from JSON or by a subclass, because the setter is protected.
        /// </summary>
        [JsonProperty] public string CreationTimeStamp { get; protected set; } = null;

        public abstract AssetType AssetType { get; }

        /// <summary>
        /// Does nothing while Asset is null; otherwise the asset adds this setting to its own
        /// settings.
        /// </summary>
        public void BindToAsset()
        {
            if (Asset != null)
            {
                Asset.AddAssetSetting(this);
            }
        }

        public abstract Dictionary<string, object> GetData();

        public AssetSettingViewModel GetViewModel()
        {
            if (viewModel == null)
            {
                viewModel = AssetSettingViewModel.Create(this);
            }

            return viewModel;
        }

        /// <summary>
        /// The setting is identified by the current workspace and project, its asset and its own
        /// id, all sent as query parameters with no body.
        /// </summary>
        public CoroutineTask Delete()
        {
            CoreApi api = CoreApi.AssetSetting.Delete;
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "workspace_id", AppSession.CurrentWorkspace.Id },
                { "project_id", AppSession.CurrentProject.Id },
                { "asset_setting_id", Id },
                { "asset_id", Asset.Id }
            };

            WebRequest deleteRequest = new WebRequest(api, queryParameters: parameters);
            return deleteRequest.Send().AsSequentialTask();
        }

        /// <summary>
        /// Needs Asset and the session's current workspace and project to be set, since their ids
        /// build the request.
        /// </summary>
        protected IEnumerator Upload()
        {
            var requestData = GetData();
            CoreApi api = CoreApi.AssetSetting.Create;
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "workspace_id", AppSession.CurrentWorkspace.Id },
                { "asset_id", Asset.Id },
                { "project_id", AppSession.CurrentProject.Id }
            };

            WebRequest request = new WebRequest(api, requestData, parameters);
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Dictionary<string, object> bodyDict = request.GetResultField<Dictionary<string, object>>("data");
                // When the response has no id, the model keeps its current id, but the thumbnail
                // save and the SavedToServer status still follow.
                if (bodyDict.TryGetValue("id", out object id))
                {
                    string value = (string)id;
                    Logger.LogDebug($"Asset setting saved successfully with id: {value}", this);
                    // The view model gets the same id so that both refer to the new server record.
                    UpdateId(value);
                    GetViewModel().UpdateId(value);
                }

                // The thumbnail sequence runs in the background, so the status becomes
                // SavedToServer before the thumbnail has finished.
                SaveThumbnailToServer().Start();
                UpdateSaveStatus(SaveStatus.SavedToServer);
            }
            else
            {
                UpdateSaveStatus(SaveStatus.Failed);
                Logger.LogError(
                    $"Failed to save project setting '{Name}'. Response: {request.ResultString}"
                );
            }
        }

        /// <summary>
        /// The order matters: the upload needs the file id from the first step, and the last step
        /// sends ThumbnailFile.Id, which only exists after that.
        /// </summary>
        public CoroutineTask SaveThumbnailToServer()
        {
            return new SequentialTask(UpdateThumbnailFileId(), ThumbnailFile.UploadTask(), SignalThumbnailUpdated());
        }

        /// <summary>
        /// Asks the server for a thumbnail file record; if the request fails, the file keeps its
        /// previous id.
        /// </summary>
        IEnumerator UpdateThumbnailFileId()
        {
            CoreApi api = CoreApi.AssetSetting.CreateThumbnail;
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "workspace_id", AppSession.CurrentWorkspace.Id },
                { "project_id", AppSession.CurrentProject.Id },
                { "asset_id", Asset.Id },
                { "asset_setting_id", Id },
            };
            WebRequest request = new WebRequest(api, queryParameters: parameters);
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                // Update the thumbnail file with the new file id
                var fileJo = request.GetResultField<JObject>("data");
                // The new id is read from data.file.file_id in the response.
                ThumbnailFile.UpdateId(fileJo.SearchField<JObject>("file").SearchField<string>("file_id"));
                GetViewModel().RegisterChange();
            }
        }

        /// <summary>
        /// Sends only the thumbnail_file field, so the setting's other values are not resent.
        /// </summary>
        IEnumerator SignalThumbnailUpdated()
        {
            CoreApi api = CoreApi.AssetSetting.Update;
            WebRequest request = new WebRequest(api, new Dictionary<string, object>
            {
                {"thumbnail_file", ThumbnailFile.Id }
            }, new Dictionary<string, object>
            {
                { "workspace_id", AppSession.CurrentWorkspace.Id},
                { "asset_id", Asset.Id},
                { "project_id", AppSession.CurrentProject.Id},
                { "asset_setting_id", Id}
            });
            yield return request.Send();
        }

        /// <summary>
        /// Same flow as Upload, but it targets the existing asset_setting_id and registers a change
        /// once the server accepts it.
        /// </summary>
        protected IEnumerator Update()
        {
            var data = GetData();
            CoreApi api = CoreApi.AssetSetting.Update;
            WebRequest request = new WebRequest(api, data, new Dictionary<string, object>
            {
                { "workspace_id", AppSession.CurrentWorkspace.Id },
                { "asset_id", Asset.Id },
                { "project_id", AppSession.CurrentProject.Id },
                { "asset_setting_id", Id }
            });
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Logger.LogDebug($"Asset setting updated successfully", this);
                SaveThumbnailToServer().Start();
                UpdateSaveStatus(SaveStatus.SavedToServer);
                RegisterChange();
            }
            else
            {
                UpdateSaveStatus(SaveStatus.Failed);
                Logger.LogError(
                    $"Failed to update asset setting '{Name}'. Response: {request.ResultString}"
                );
            }
        }

        /// Returns the created asset setting linked to the assets.
        public abstract AssetSettingModel ShallowCopy();

        public abstract void ShallowCopy(AssetSettingModel targetAssetSetting);

        protected AssetSettingModel() : base()
        {
        }

        /// <summary>
        /// Asset settings come with their project; there is no request for one setting.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            // Nothing is fetched; the task just reports success.
            return new SuccessfulEmptyTask();
        }

        /// <summary>
        /// LoadFromCache of a setting of type T: takes the name and, through ShallowCopy, the
        /// values of the cached copy, so id, asset and thumbnail stay as they are.
        /// </summary>
        protected void LoadFromCache<T>() where T : AssetSettingModel
        {
            // A missing cache entry marks the load as failed and leaves every field unchanged.
            var cachedSetting = ReadFromCache<T>();
            if (cachedSetting == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            Name = cachedSetting.Name;
            cachedSetting.ShallowCopy(this);
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Reads a field that GetData sends as JSON text (labels, colour, filter, submeshes), whether
        /// the server gives it back as text or as JSON. A missing field gives default(T).
        /// </summary>
        protected static T ReadJsonField<T>(JObject jsonObject, string fieldName)
        {
            // The field name is matched case-insensitively, and a null jsonObject also returns
            // default.
            var field = jsonObject?.GetValue(fieldName, StringComparison.OrdinalIgnoreCase);
            if (field == null || field.Type == JTokenType.Null)
            {
                return default;
            }

            // A nullable value is read as its underlying type, so that type's converter (e.g. Color's)
            // is used.
            var valueType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // For example, labels returned as the text "[...]" are parsed from that string, while
            // the same labels returned as a JSON array are converted directly.
            return (T)(field.Type == JTokenType.String
                ? JsonConvert.DeserializeObject((string)field, valueType)
                : field.ToObject(valueType));
        }
    }
}
