/*
 * Base for the assets of a project: keeps a name, metadata, an ipccc list, settings and a
 * thumbnail file, and pushes edits to the CoreApi asset endpoints. Create reads the asset type
 * from JSON and builds the matching subclass, which supplies IsDownloaded, Type and the GetData
 * request body. Change notifications pass from the thumbnail file to the asset and on to its
 * project through RegisterChange. Name and metadata edits reach the server only once IsDownloaded
 * is true. SaveThumbnailToServer chains three requests that get a file id, upload the file and
 * then link it to the asset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Dravinor.Base;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dravinor.Models
{
    public abstract class AssetModel : Model, IHasName, IHasThumbnail
    {
        /// <summary>
        /// Name given to an asset constructed with a null name.
        /// </summary>
        private const string NAME_OF_NEW = "Unnamed Asset";
        
        [JsonPropertyAttribute("name")] public string Name { get; protected set; }
        /// <summary>
        /// The reference is readonly but its entries are not; SetMetadataValue writes into this
        /// same dictionary.
        /// </summary>
        [JsonProperty("metadata")] protected readonly Dictionary<string, string> Metadata;
        
        private SyncableFile thumbnailFile;
        public SyncableFile ThumbnailFile
        {
            get => thumbnailFile;
            protected set
            {
                // Every assignment notifies observers, including the one made in the constructor.
                thumbnailFile = value;
                RegisterChange();
            }
        }
        
        [JsonProperty] public string CreationTimeStamp { get; private set; }
        public abstract bool IsDownloaded { get; }
        public string timestamp;
        public bool isPublic;
        public string ownerId;
        [JsonProperty] public abstract  AssetType Type { get; }
        public ProjectModel    Project    { get; }
        public bool Visibility { get; set; } = true;
        
        
        // ipccc assigned to the asset by the user
        public List<string> ipccc = new List<string>();

        private AssetViewModel viewModel;

        protected AssetModel(
            ProjectModel                project,
            string                      id,
            string                      name,
            List<string>                ipccc, 
            Dictionary<string, string>  metadata = null,
            string                      creationTimeStamp = null,
            SyncableFile                thumbnail = null,
            LoadStatus loadStatus = LoadStatus.NotLoaded) : base (id, loadStatus, SaveStatus.NotSaved)
        {
            // Falls back to AppSession.CurrentProject. It is assigned before ThumbnailFile, so the
            // setter's RegisterChange already reaches the project.
            Project = project ?? AppSession.CurrentProject;
            Name = name ?? NAME_OF_NEW;
            // Stored as given, with no fallback, so a null argument replaces the empty default
            // list.
            this.ipccc = ipccc;
            Metadata = metadata ?? new Dictionary<string, string>();
            // Defaults to local time in ISO-like form with six fractional-second digits and no
            // time-zone suffix.
            CreationTimeStamp = creationTimeStamp ?? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
            ThumbnailFile = thumbnail ?? new SyncableFile();
            // Property changes on the thumbnail file are forwarded to this asset, and from there
            // to its project.
            ThumbnailFile.OnPropertyChanged += RegisterChange;
        }
        
        public static AssetModel Create(
            ProjectModel   project,
            JObject        jsonObject)
        {
            // An unrecognised type is logged and yields null, so callers have to handle a null
            // result.
            var assetType = GetAssetType(jsonObject);
            switch (assetType)
            {
                case AssetType.Surface:
                    return new SurfaceAssetModel(project, jsonObject);
                case AssetType.Volumetric:
                    return new VolumetricAssetModel(project, jsonObject);
                case AssetType.Multimedia:
                    return new MultimediaAssetModel(project, jsonObject);
                default:
                    Logger.LogError(
                        $"Unable to detect the asset type from {jsonObject}", typeof(AssetModel));
                    return null;
            }
        }

        private static AssetType ConvertAssetTypeId(int assetTypeId)
        {
            // For example, asset_type_id 2 maps to Surface, while 0 or 4 map to None, which makes
            // Create return null.
            return assetTypeId switch
            {
                1 => AssetType.Volumetric,
                2 => AssetType.Surface,
                3 => AssetType.Multimedia,
                _ => AssetType.None
            };
        }

        private static AssetType GetAssetType(in JObject jsonObject)
        {
            // A type name takes precedence over a numeric id. The name is parsed by JsonConvert,
            // so it has to be valid JSON text for the AssetType enum.
            var assetTypeNameValue = 
                jsonObject.SearchField<string>(new[] {"AssetTypeName"});
            
            if (assetTypeNameValue != null)
            {
                return JsonConvert.DeserializeObject<AssetType>(assetTypeNameValue);
            }
            else
            {
                // Both key spellings are searched, so either naming style in the JSON is accepted.
                var assetTypeId =
                    jsonObject.SearchField<int>(new[] {"AssetTypeId", "asset_type_id"});

                return ConvertAssetTypeId(assetTypeId);
            }
        }

        public override void RegisterChange()
        {
            // The owning project is notified first, then this asset's own observers.
            Project?.RegisterChange();
            base.RegisterChange();
        }

        public AssetViewModel GetViewModel()
        {
            // The view model is created on the first call and the same instance is returned
            // afterwards.
            return viewModel ??= AssetViewModel.Create(this);
        }
        
        
        // list of asset settings
        public List<AssetSettingModel> AssetSettings { get; private set; } = new();

        public void LoadAssetSettings(List<AssetSettingModel> assetSettings)
        {
            // Takes a copy, so later changes to the caller's list do not affect AssetSettings.
            AssetSettings = new(assetSettings);
        }
        
        public void AddAssetSetting(AssetSettingModel assetSetting)
        {
            AssetSettings.Add(assetSetting);
            return ;
        }

        public void RemoveAssetSetting(AssetSettingModel assetSetting)
        {
            AssetSettings.Remove(assetSetting);
            return ;
        }

        public IEnumerator ChangeIpccc(List<string> newIpccc)
        {
            // maintain list of ipccc
            ipccc = newIpccc;
            // package and post


            WebRequest webRequest = new WebRequest(CoreApi.Asset.Update,
                data: new Dictionary<string, object>()
                {
                    {
                        "ipccc", newIpccc
                    }
                },
                queryParameters: new Dictionary<string, object>
                {
                    {"asset_id", Id},
                    {"workspace_id", Project.Workspace.Id}
                });
            
            yield return webRequest.Send();
            
            if (webRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("Upload complete");
            }
            
            // Runs whether the request succeeded or not, so observers see the new list either way.
            RegisterChange();
        }
        
        public string GetMetadataValue(string key)
        {
            return Metadata.GetValueOrDefault(key);
        }

        public void SetMetadataValue(string key, string value)
        {
            Metadata[key] = value;
            
            // Edits to an asset that is not downloaded stay local and are not sent.
            if (IsDownloaded)
            {
                // Passing false skips the thumbnail re-upload. The coroutine is started without
                // waiting for it, so this method returns before the server answers.
                Update(false).StartAsCoroutine();
            }
        }
        
        public CoroutineTask Delete()
        {
            WebRequest webRequest = new WebRequest(CoreApi.Asset.Delete,
                queryParameters: new Dictionary<string, object>()
                {
                    { "workspace_id", AppSession.CurrentWorkspace.Id },
                    { "asset_id", Id }
                });

            return webRequest.Send().AsSequentialTask();
        }
        

        public CoroutineTask SaveThumbnailToServer()
        {
            // The steps depend on each other: the first sets ThumbnailFile's id from the server
            // reply, the upload uses the file, and the last step posts that id as the asset's
            // thumbnail_file.
            return new SequentialTask(
                UpdateThumbnailFileId(),
                ThumbnailFile.UploadTask(),
                SignalThumbnailUploadCompleted()
            );
        }

        private IEnumerator UpdateThumbnailFileId()
        {
            WebRequest webRequest = new WebRequest(CoreApi.Asset.CreateThumbnail,
                queryParameters: new Dictionary<string, object>
                {
                    {"workspace_id", AppSession.CurrentWorkspace.Id},
                    {"asset_id", Id}
                });
            
            yield return webRequest.Send();
            
            if (webRequest.Status == TaskStatus.Successful)
            {
                var result = webRequest.GetResultField<JObject>("data");
                var fileObj = result.SearchField<JObject>(new[] {"file"});
                // The id comes from data.file.file_id in the reply. The view model is notified
                // separately so thumbnail displays refresh.
                ThumbnailFile.UpdateId(fileObj.SearchField<string>(new[] { "file_id" }));
                GetViewModel().RegisterChange();
            }
        }

        private IEnumerator SignalThumbnailUploadCompleted()
        {
            // Sends the id that UpdateThumbnailFileId stored, linking the uploaded file to this
            // asset.
            WebRequest webRequest = new WebRequest(CoreApi.Asset.Update,
                data: new Dictionary<string, object>
                {
                    {"thumbnail_file", ThumbnailFile.Id} 
                },
                queryParameters: new Dictionary<string, object>
                {
                    {"workspace_id", AppSession.CurrentWorkspace.Id},
                    {"asset_id", Id}
                });
            
            yield return webRequest.Send();
        }
        
        public void UpdateName(string name)
        {
            Name = name;
            
            if (IsDownloaded)
            {
                Update(false).StartAsCoroutine();
            }
        }
        /// <summary>
        /// The request body comes from the subclass's GetData, so each asset type decides which
        /// fields are sent.
        /// </summary>
        protected IEnumerator Update(bool doesUpdateThumbnailFile = true)
        {
            WebRequest webRequest = new WebRequest(CoreApi.Asset.Update,
                data: GetData(),
                queryParameters: new Dictionary<string, object>
                {
                    {"workspace_id", AppSession.CurrentWorkspace.Id},
                    {"asset_id", Id}
                });
            
            yield return webRequest.Send();
            
            if (webRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("Asset updated successfully", this);

                if (doesUpdateThumbnailFile)
                {
                    // The thumbnail chain is started but not awaited, so SaveStatus becomes
                    // SavedToServer before the thumbnail upload finishes.
                    SaveThumbnailToServer().Start();
                }
                
                UpdateSaveStatus(SaveStatus.SavedToServer);
                RegisterChange();
            }
            else
            {
                // On failure the local edits are kept and only SaveStatus records the failure.
                UpdateSaveStatus(SaveStatus.Failed);
                Logger.LogError(
                    "Failed to update asset setting " +
                    $"'{Name}'. Response: {webRequest.ResultString}");
            }
        }

        public abstract Dictionary<string, object> GetData();
    }
}
