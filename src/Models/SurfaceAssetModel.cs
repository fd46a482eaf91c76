/*
 * Describes a surface (mesh) asset made of one model file and an optional texture file. Each file
 * is a SyncableFile whose property changes call RegisterChange. The asset is built by Newtonsoft,
 * from local file paths, or from a service JObject whose file list is sorted into ObjFile and
 * TextureFile by file type. Uploading runs in a fixed order: mark Saving, create the asset on the
 * server to get asset and file ids, upload both files in parallel, then report the upload as
 * complete. Downloading fetches both files in parallel, and both paths end by setting the save or
 * load status from the final task status.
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
using UnityEngine;
using static Dravinor.JsonExtensions;
using IO = Dravinor.IO;

namespace Dravinor.Models
{
    public sealed class SurfaceAssetModel : AssetModel
    {
        /// <summary>
        /// Only Photogrammetry, Sculpted and Segmented have entries in SubTypeToFileExtensions, so
        /// GetFileExtensions returns an empty array for the other values.
        /// </summary>
        public enum AssetSubType
        {
            Photogrammetry,
            Sculpted,
            Segmented,
            Color,
            PBR,
            PBR_SG,
        }

        /// <summary>
        /// Filled once by the static constructor. Keys are subtypes and values are the model file
        /// extensions listed for them, each with a leading dot.
        /// </summary>
        public static Dictionary<AssetSubType, string[]> SubTypeToFileExtensions;
        public static string[] TextureExtensions;

        /// <summary>
        /// Sculpted, for example, gives .fbx, .obj, .ply and .glb, while Color gives an empty array
        /// rather than throwing.
        /// </summary>
        public static string[] GetFileExtensions(AssetSubType subType)
        {
            return SubTypeToFileExtensions.TryGetValue(subType, out var fileExtensions) ? fileExtensions : Array.Empty<string>();
        }

        static SurfaceAssetModel()
        {
            SubTypeToFileExtensions = new Dictionary<AssetSubType, string[]>
            {
                { AssetSubType.Photogrammetry, new []{ ".fbx", ".obj", ".dae", ".ply", ".glb"} },
                {AssetSubType.Sculpted, new []{ ".fbx", ".obj", ".ply", ".glb"} },
                { AssetSubType.Segmented, new []{ ".fbx", ".obj", ".stl", ".dae", ".ply", ".glb"} },
            };
            
            // Texture extensions form one shared list that is not keyed by subtype.
            TextureExtensions = new[] {".jpg", ".png"};
        }
        
        [JsonProperty] public override AssetType Type => AssetType.Surface;
        [JsonProperty] public AssetSubType SubType { get; private set; }

        /// <summary>
        /// Depends only on the model file: it is true once ObjFile reports IsDownloaded and false
        /// while ObjFile is null. The texture is not checked.
        /// </summary>
        public override bool IsDownloaded => ObjFile is { IsDownloaded: true };

        [JsonProperty("ObjFile")] public SyncableFile ObjFile { get; private set; }

        [JsonProperty("TextureFile")] public SyncableFile TextureFile { get; private set; }

        public GameObject SurfaceObject;

        /// <summary>
        /// Stores any files passed in and subscribes RegisterChange to them. SubType is not set
        /// here, so unless it is assigned later it stays Photogrammetry, the enum's first value.
        /// </summary>
        [JsonConstructor]
        public SurfaceAssetModel(
            ProjectModel project,
            string id = null, 
            string name = null,
            SyncableFile objFile = null, 
            SyncableFile textureFile = null,
            List<string> ipccc = null,
            Dictionary<string, string> metadata = null, 
            string creationTimeStamp = null,
            LoadStatus loadStatus = LoadStatus.NotLoaded)
            : base(project, id, name, ipccc,metadata,creationTimeStamp, null, loadStatus)
        {
            if (objFile != null)
            {
                this.ObjFile = objFile;
                this.ObjFile.OnPropertyChanged += this.RegisterChange;
            }

            if (textureFile != null)
            {
                this.TextureFile = textureFile;
                this.TextureFile.OnPropertyChanged += this.RegisterChange;
            }
            
            // Whatever loadStatus was passed to the base, the model leaves this constructor as
            // NotLoaded.
            UpdateLoadStatus(LoadStatus.NotLoaded, false);
        }

        /// <summary>
        /// Builds a new local asset from files on disk. A null or empty model path throws
        /// NotSupportedException, and both files start with FileType.Undefined.
        /// </summary>
        public SurfaceAssetModel(ProjectModel project, string name, 
            AssetSubType subTypeOverride, string localModelFilePath = null, 
            string localTextureFilePath = null, List<string> ipccc = null,
            LoadStatus loadStatus = LoadStatus.LoadedFromCache) : this(project, name: name, ipccc: ipccc, loadStatus: loadStatus)
        {
            if (string.IsNullOrEmpty(localModelFilePath))
                throw new NotSupportedException("Cannot create surface asset without any model file path");

            if (!string.IsNullOrEmpty(localModelFilePath))
            {
                this.ObjFile = new SyncableFile(FileType.Undefined, localFilePath: localModelFilePath);
            }

            this.ObjFile.OnPropertyChanged += this.RegisterChange;

            // The texture is optional. Without a path TextureFile stays null, and the upload and
            // download tasks get null in its place.
            if (!string.IsNullOrEmpty(localTextureFilePath))
            {
                this.TextureFile = new SyncableFile(FileType.Undefined, localFilePath: localTextureFilePath);
                this.TextureFile.OnPropertyChanged += this.RegisterChange;
            }
            
            this.SubType = subTypeOverride;
        }

        /// <summary>
        /// Each field is looked up under several alternative key names. The files are passed as
        /// null here and are read from the file list below.
        /// </summary>
        public SurfaceAssetModel(ProjectModel project, JObject jsonObject) :
            this(project,
                jsonObject.SearchField<string>(new [] {"Id", "AssetId", "asset_id"}),
                jsonObject.SearchField<string>(new [] {"Name", "AssetName", "asset_name"}),
                null,
                null,
                jsonObject.SearchField<List<string>>(new [] {"Ipccc", "ipccc"}, true, new List<string>()),
                jsonObject.SearchField<Dictionary<string, string>>(new [] {"metadata"}),
                jsonObject.SearchField<string>(new [] {"timeStamp", "CreationTimeStamp", "createdAt", "creation_timestamp"}),
                LoadStatus.NotLoaded)
        {
            // Everything below, including the subtype and the thumbnail, is read only when a file
            // list is present under one of these keys.
            List<JObject> jFileArray = jsonObject.SearchField<List<JObject>>(new[] { "asset_files", "AssetFiles", "files" });
            
            if(jFileArray != null)
            {
                foreach (JObject assetFileObject in jFileArray)
                {
                    var syncableFile = new SyncableFile(assetFileObject);
                    syncableFile.OnPropertyChanged += this.RegisterChange;
                    
                    // Model formats go to ObjFile and images to TextureFile. If the list holds two
                    // files of one kind, the later replaces the earlier, though both stay
                    // subscribed to RegisterChange.
                    switch(syncableFile.FileType)
                    {
                        case FileType.Obj:
                        case FileType.Glb:
                        case FileType.Fbx:
                        case FileType.Ply:
                        case FileType.Dae:
                        case FileType.Stl:
                            ObjFile = syncableFile;
                            break;
                        case FileType.Png:
                        case FileType.Jpg:
                            TextureFile = syncableFile;
                            break;
                        case FileType.Thumbnail:
                            // these will be handled in base class constructor
                            break;
                        // Any other file type logs the type and aborts construction with
                        // ArgumentOutOfRangeException.
                        default:
                            Logger.LogError("Unknown file type for surface assets: " + syncableFile.FileType);
                            throw new ArgumentOutOfRangeException();
                    }
                }

                string subTypeString = jsonObject.SearchField<string>(new[] { "asset_subtype", "subtype" });
                if (!string.IsNullOrEmpty(subTypeString))
                {
                    // Parsing ignores case, so "pbr_sg" gives PBR_SG. An unknown name only logs a
                    // warning, and SubType keeps its current value.
                    if (Enum.TryParse(subTypeString, true, out AssetSubType enumParseResult))
                        SubType = enumParseResult;
                    else
                    {
                        Logger.LogWarning($"Asset sub-type {subTypeString} is not supported.");
                    }
                }

                // If thumbnail is exist => update thumbnail
                JObject thumbnailImageObject = jsonObject.GetField<JObject>("thumbnail");
                if (thumbnailImageObject != null)
                {
                    ThumbnailFile = new SyncableFile(thumbnailImageObject);
                    // Removing the handler before adding it leaves a single RegisterChange
                    // subscription on the thumbnail file, even if one was already attached.
                    ThumbnailFile.OnPropertyChanged -= this.RegisterChange;
                    ThumbnailFile.OnPropertyChanged += this.RegisterChange;
                    
                    // The thumbnail download starts right away, during construction, not as part
                    // of DownloadTask.
                    ThumbnailFile.DownloadTask().Start($"Syncing thumbnail file of project {this.Name}");
                }
            }
        }

        /// <summary>
        /// Creates the asset record on the server and takes the ids it returns. ObjFile must be
        /// set, because a null dictionary key throws. Each file is keyed to the name it is sent
        /// under, so the reply can be matched back to it.
        /// </summary>
        private IEnumerator UpdateFileIds()
        {
            Dictionary<SyncableFile, string> assetFileDict = new Dictionary<SyncableFile, string>()
            {
                {ObjFile, ObjFile.Name}
            };

            if (TextureFile != null)
            {
                assetFileDict.Add(TextureFile, TextureFile.Name);
            }

            var createWebRequest = new WebRequest(CoreApi.Asset.Create, new Dictionary<string, object>()
            {
                { "asset_type", Type.StringId() },
                { "asset_subtype", SubType.ToString() },
                { "metadata", JsonConvert.SerializeObject(Metadata)},
                { "upload_complete", false},
                { "name", Name},
                { "files", assetFileDict.Values.ToArray() }
            }, new Dictionary<string, object>()
            {
                {"workspace_id", Project.Workspace.Id},
            });
            
            yield return createWebRequest.Send();

            if (createWebRequest.Status == TaskStatus.Successful)
            {
                JObject webRequestResult = createWebRequest.GetResult<JObject>();
                // The server's asset id replaces the local one on both the model and its view
                // model.
                string assetId = webRequestResult["data"]["id"].ToString();
                this.UpdateId(assetId);
                this.GetViewModel().UpdateId(assetId);

                List<JObject> assetInfoArray = webRequestResult.GetField<JObject>("data").GetField<List<JObject>>("asset_files");
                // Each sent file receives the file_id of the first returned entry whose
                // original_file_name equals its name. A file with no match keeps its id.
                foreach (var (syncableFile, fileName) in assetFileDict)
                {
                    foreach (var assetInfo in assetInfoArray)
                        if (assetInfo["original_file_name"].ToString() == fileName)
                        {
                            var fileId = assetInfo["file_id"].ToString();
                            syncableFile.UpdateId(fileId);
                            break;
                        }
                }

                RegisterChange();
            }
        }

        /// <summary>
        /// Tells the server the files are in place by setting upload_complete to true on the asset
        /// id that UpdateFileIds stored.
        /// </summary>
        private IEnumerator SignalUploadComplete()
        {
            var createWebRequest = new WebRequest(CoreApi.Asset.Update, new Dictionary<string, object>()
            {
                { "upload_complete", true },
            }, new Dictionary<string, object>()
            {
                {"asset_id", this.Id},
                {"workspace_id", Project.Workspace.Id},
            });
            
            yield return createWebRequest.Send();

            if (createWebRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("Upload complete");
            }
        }

        /// <summary>
        /// Loading from the server means downloading the model and texture files.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            return this.DownloadTask();
        }

        public override void LoadFromCache()
        {
            throw new NotImplementedException();
        }

        public override CoroutineTask UpdateToServerTask()
        {
            return Update().AsSequentialTask();
        }

        public override CoroutineTask UploadToServerTask()
        {
           // The create call runs first so the asset and its files have server ids before the
           // parallel uploads. The completion signal comes only after both uploads, and the Then
           // step maps a Successful status to Saved and any other status to UnSaved.
           return new SequentialTask(
                    new Action(
                        () =>
                            UpdateSaveStatus(SaveStatus.Saving)
                    ),
                    UpdateFileIds(),
                    new ParallelTask(this.ObjFile?.UploadTask(), this.TextureFile?.UploadTask()),
                    SignalUploadComplete()
                
                ).Then(taskStatus =>
                    UpdateSaveStatus(taskStatus == TaskStatus.Successful
                        ? SaveStatus.Saved
                        : SaveStatus.UnSaved));
        }

        /// <summary>
        /// The Loading status is set by an action that runs inside the same parallel task as the
        /// downloads, and a missing texture is passed as null. Only a Successful overall status
        /// gives LoadedFromServer; any other gives Failed.
        /// </summary>
        public CoroutineTask DownloadTask()
        {
            Logger.LogDebug("Downloading " + this.Name);
            
            return new ParallelTask(new Action(
                    () =>
                        UpdateLoadStatus(LoadStatus.Loading)
                    ),
                    this.ObjFile?.DownloadTask(),
                    this.TextureFile?.DownloadTask()
                ).Then(taskStatus =>
                    UpdateLoadStatus(taskStatus == TaskStatus.Successful
                        ? LoadStatus.LoadedFromServer
                        : LoadStatus.Failed));
        }

        /// <summary>
        /// Unlike the create call in UpdateFileIds, this always sends upload_complete as true. The
        /// metadata is sent as a JSON string, not as an object.
        /// </summary>
        public override Dictionary<string, object> GetData()
        {
            return new Dictionary<string, object>()
            {
                { "name", this.Name },
                { "asset_subtype", this.SubType.ToString() },
                { "metadata", JsonConvert.SerializeObject(this.Metadata) },
                { "upload_complete", true },
                { "ipccc", this.ipccc }
            };
        }
    }
}
