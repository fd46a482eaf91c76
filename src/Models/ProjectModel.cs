/*
 * Holds one project of a workspace: its metadata from a server JSON object or the local cache, its
 * assets, asset settings, project settings, recordings and social links, and keeps the server in
 * step through coroutine web requests. The JObject constructor fills the metadata and project
 * settings. LoadAssetList and LoadAssetSettings then fill AssetList, RecordingList, AssetTypes and
 * the AssetSettings dictionary, which most other members read. LoadFromServer only downloads asset
 * content. Edits change local state first and call RegisterChange, then start or queue the
 * matching request. Uploading a local project creates it on the server, which replaces its local
 * id, before its assets are linked to it.
 */
using Dravinor.Data;
using Dravinor.Tasks;
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Dravinor.ViewModels;
using Dravinor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dravinor.Networking;
using Dravinor.Base;
using Unity.Mathematics;
using Dravinor.Collections;
using System;
using System.Text.RegularExpressions;

namespace Dravinor.Models
{
    /// <summary>
    /// Model supplies the id, load and save status, RegisterChange, UpdateId, cache reading and
    /// LocalDir used throughout. Most mutators here update local lists, then fire a server request
    /// without waiting for it.
    /// </summary>
    public class ProjectModel : Model, IHasName, IHasThumbnail
    {
        /// <summary>
        /// Name given by the offline constructor to a project created while not yet on the server.
        /// </summary>
        private const string OFFLINE_NAME = "Local Project";


        public bool InCollection;
        /// <summary>
        /// Asset settings keyed by setting id, filled by LoadAssetSettings and AddAssetSetting.
        /// Dictionary.Add throws ArgumentException on a repeated id, so each setting id may enter
        /// only once.
        /// </summary>
        public readonly Dictionary<string, AssetSettingModel> AssetSettings = new Dictionary<string, AssetSettingModel>();
        public Vector3 dimensions;

        /// <summary>
        /// Created lazily by GetViewModel and reused afterwards, so each project has at most one
        /// view model.
        /// </summary>
        private ProjectViewModel viewModel;

        [JsonProperty] public string Name { get; private set; }
        [JsonProperty] public string Notes { get; private set; }

        /// <summary>
        /// The codes given to the project itself (chosen in Create Project, or stored on the
        /// server); used when none of its assets carries a code.
        /// </summary>
        private readonly string[] ipccc;

        /// <summary>
        /// Recomputed on every read from AssetList, keeping the first occurrence of each code in
        /// asset order. For example, assets with codes ["A","B"] and ["B","C"] give ["A","B","C"].
        /// Its JSON name matches the constructor parameter ipccc_temp, so a cached project reads
        /// the codes back into the project's own codes.
        /// </summary>
        [JsonProperty]
        public string[] Ipccc_temp
        {
            get
            {
                var localList = new List<string>();
                foreach (var assetModel in AssetList)
                {
                    // Assets with a null or empty code list add nothing here.
                    if (assetModel.ipccc != null && assetModel.ipccc.Count != 0)
                    {
                        foreach (var ipccc in assetModel.ipccc)
                        {
                            if (!localList.Contains(ipccc))
                            {
                                localList.Add(ipccc);
                            }
                        }
                    }
                }

                // Without asset codes the project's own codes are used. Never returns an empty
                // array: with no codes the result is a single empty string, so callers may index
                // [0] without a length check.
                if (localList.Count == 0 && ipccc != null)
                {
                    localList.AddRange(ipccc.Where(code => !string.IsNullOrEmpty(code)));
                }
                if (localList.Count == 0)
                {
                    localList.Add("");
                }

                return localList.ToArray();
            }
        }


        [JsonProperty] public UserModel Owner { get; private set; }

        [JsonProperty]
        public UserModel Creator { get; private set; }
        [JsonProperty] public WorkspaceModel OriginalWorkspace { get; private set; }
        [JsonProperty] public string CreationTimeStamp { get; private set; }
        [JsonProperty] public bool IsPublic { get; private set; }
        [JsonProperty] public bool UserViewed { get; private set; }
        [JsonProperty] public bool IsFeatured { get; private set; }
        [JsonProperty] public string DefaultProjectSettingId { get; private set; }
        [JsonProperty] public int ViewCount { get; private set; }

        /// <summary>
        /// LoadAssetList clears and refills this list. AddAsset, RemoveAsset and the recording
        /// methods change it afterwards.
        /// </summary>
        [JsonProperty(PropertyName="AssetList")]
        public SelectionList<AssetModel> AssetList { get; private set; } = new SelectionList<AssetModel>();

        [JsonProperty(PropertyName="ProjectSettingList")]
        public SelectionList<ProjectSettingModel> ProjectSettingList { get; private set; } = new SelectionList<ProjectSettingModel>();

        /// <summary>
        /// Besides the setter's RegisterChange, the constructor subscribes to the file's
        /// OnPropertyChanged, so changes inside the file also mark the project changed.
        /// </summary>
        [JsonProperty(PropertyName="Thumbnail")]
        public SyncableFile ThumbnailFile
        {
            get => thumbnailFile;
            private set
            {
                thumbnailFile = value;
                RegisterChange();
            }
        }

        /// <summary>
        /// The set of asset kinds the project holds. It is seeded from the server's "asset_types"
        /// flags before any asset is loaded, grows in LoadAssetList, AddAsset and
        /// AddRecordingToAssetList, and shrinks only through ValidateAssetTypes. The Has*Asset
        /// flags and GetUniqueAssetTypeCount read it.
        /// </summary>
        public HashSet<AssetType> AssetTypes { get; private set; } = new HashSet<AssetType>();

        /// <summary>
        /// Each read builds a new list from the values of AssetSettings, in dictionary order.
        /// Adding to or removing from the returned list leaves AssetSettings unchanged.
        /// </summary>
        [JsonProperty(PropertyName="AssetSettingList")]
        public List<AssetSettingModel> AssetSettingList
        {
            get
            {
                var localAssetSetting = new List<AssetSettingModel>();
                foreach (var assetSetting in AssetSettings.Values)
                {
                    localAssetSetting.Add(assetSetting);
                }

                return localAssetSetting;
            }
        }


        /// <summary>
        /// Each entry is a dictionary with the keys SOCIAL_LINK_WEBSITE_KEY and
        /// SOCIAL_LINK_URL_KEY. The whole list is sent to the server by GetData.
        /// </summary>
        [JsonProperty(PropertyName="SocialLink")] public List<Dictionary<string, string>> SocialLinks { get; private set; } = new();

        /// <summary>
        /// Not serialized. Holds project and asset recordings; a recording marked as promoted is
        /// also placed in AssetList.
        /// </summary>
        public SelectionList<MultimediaAssetModel> RecordingList { get; private set; } = new();

        public bool HasSurfaceAsset => AssetTypes.Contains(AssetType.Surface);

        public bool HasMultimediaAsset => AssetTypes.Contains(AssetType.Multimedia);
        public bool HasVolumetricAsset => AssetTypes.Contains(AssetType.Volumetric);

        /// <summary>
        /// True as soon as one asset setting has a label; false when the project has no asset
        /// settings.
        /// </summary>
        public bool HasAssetSettingLabel
        {
            get
            {
                foreach (var assetSetting in AssetSettingList)
                {
                    if (assetSetting.HasLabel)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// The constructor always assigns a SyncableFile, so in practice the download URL decides
        /// this.
        /// </summary>
        public bool HasThumbnail => ThumbnailFile != null && ThumbnailFile.DownloadUrl != null;
        /// <summary>
        /// Set only in the constructor. A null workspace argument falls back to the session's
        /// current workspace.
        /// </summary>
        public WorkspaceModel Workspace { get; }

        /// <summary>
        /// A project with no assets counts as not downloaded. Otherwise it is downloaded only when
        /// every asset is, so one missing asset makes it false.
        /// </summary>
        public bool IsDownloaded
        {
            get {
                if(AssetList == null || AssetList.Count <= 0 ) 
                    return false;
                foreach(var a in AssetList) {
                    if (!a.IsDownloaded)
                        return false;
                }
                return true;
            }
        }

        private SyncableFile thumbnailFile;

        // Constructor for offline new project
        public ProjectModel(WorkspaceModel workspace) : this(workspace, AppResource.GenerateLocalId(), OFFLINE_NAME,
            AppSession.CurrentUser, AppSession.CurrentUser) { }

        /// <summary>
        /// Used by Newtonsoft.Json when a cached project is read, and chained to by the other two
        /// constructors. Nullable flags and counts default to false and 0, and a missing thumbnail
        /// becomes an empty SyncableFile.
        /// </summary>
        [JsonConstructor]
        public ProjectModel(WorkspaceModel workspace, string id, string name, UserModel owner, UserModel creator, string creationTimeStamp = null, string notes = null,
        string[] ipccc_temp = null, bool? isPublic = null, bool? isFeatured = null, int? viewCount = null, SyncableFile thumbnail = null,
        Dictionary<string, bool> assetTypesDict = null, string defaultProjectSettingId = null, WorkspaceModel originalWorkspace = null, bool? userViewed = null,
        List<Dictionary<string, string>> socialLinks = null)
        : base(id, LoadStatus.NotLoaded, SaveStatus.NotSaved)
        {
            // Later requests read Workspace.Id, so a project built with no workspace takes the one
            // active in the session at construction time.
            Workspace = workspace ?? AppSession.CurrentWorkspace;
            OriginalWorkspace = originalWorkspace;
            Name = name;
            if (owner != null)
            {
                Owner = owner;
            }
            CreationTimeStamp = creationTimeStamp;
            Creator = creator;
            Notes = notes;
            // Kept as the project's own codes. Ipccc_temp returns these only while no asset has a
            // code.
            ipccc = ipccc_temp;
            IsPublic = isPublic ?? false;
            IsFeatured = isFeatured ?? false;
            UserViewed = userViewed ?? false;
            ViewCount = viewCount ?? 0;
            DefaultProjectSettingId = defaultProjectSettingId;
            // This assignment goes through the setter, so RegisterChange runs during construction.
            // Because the file is never null afterwards, the subscription below and the thumbnail
            // requests can use it without a null check.
            ThumbnailFile = thumbnail ?? new ();
            ThumbnailFile.OnPropertyChanged += RegisterChange;
            // With a null argument the empty list stays, so the social-link methods can enumerate
            // and add to it.
            if (socialLinks != null) SocialLinks = socialLinks;

            // Seeds AssetTypes from the server flags so the Has*Asset flags work before any asset
            // is loaded.
            UpdateAssetTypesList(assetTypesDict);

        }

        /// <summary>
        /// A project as the workspace details list it (GET workspaces/{workspace_id}), with its
        /// "creator" and "originating_workspace" objects added by the workspace, and its project
        /// settings. Assets and asset settings are loaded afterwards (LoadAssetList,
        /// LoadAssetSettings).
        /// </summary>
        public ProjectModel(WorkspaceModel workspace, JObject project) : this(workspace,
            project.SearchField<string>("id", "project_id"),
            project.GetField<string>("name"),
            GetUser(project.GetField<JObject>("owner")),
            GetUser(project.GetField<JObject>("creator")),
            project.SearchField<string>("created_at", "creation_timestamp"),
            project.GetField<string>("notes"),
            ipccc_temp: project.GetField<JToken>("ipccc") is JValue { Value: string ipcccCode } ? new[] { ipcccCode } : null,
            isPublic: project.GetField<bool?>("public"),
            isFeatured: project.GetField<bool?>("featured"),
            viewCount: project.GetField<int?>("view_count"),
            thumbnail: project.GetField<JObject>("thumbnail") is JObject thumbnailFile ? new SyncableFile(thumbnailFile) : null,
            assetTypesDict: project.GetField<Dictionary<string, bool>>("asset_types"),
            defaultProjectSettingId: project.GetField<string>("default_project_setting_id"),
            originalWorkspace: GetWorkspace(workspace, project.GetField<JObject>("originating_workspace")),
            userViewed: project.GetField<bool?>("user_viewed"),
            socialLinks: project.GetField<List<Dictionary<string, string>>>("social_links"))
        {
            // Runs after the chained constructor, so Workspace and the metadata are already set
            // when each ProjectSettingModel receives this project. Settings are read from
            // "project_settings" or "ProjectSettings"; when neither is present, the list stays
            // empty.
            foreach (var projectSetting in project.SearchField<List<JObject>>("project_settings", "ProjectSettings")
                                           ?? new List<JObject>())
            {
                ProjectSettingList.Add(new ProjectSettingModel(projectSetting, this));
            }
        }

        /// <summary>
        /// The signed-in user is reused; anyone else is built from the server object, and a missing
        /// object gives null.
        /// </summary>
        private static UserModel GetUser(JObject user)
        {
            if (user == null)
            {
                return null;
            }
            // Server objects name the user id either "user_id" or "id".
            var userId = user.SearchField<string>("user_id", "id");
            // A null id never matches, even when no user is signed in and CurrentUser?.Id is also
            // null, so an id-less object always gives a new UserModel.
            return userId != null && userId == AppSession.CurrentUser?.Id ? AppSession.CurrentUser : new UserModel(user);
        }

        /// <summary>
        /// The workspace a shared project comes from: the listing workspace itself, one of the
        /// user's workspaces, or else one built from the server object.
        /// </summary>
        private static WorkspaceModel GetWorkspace(WorkspaceModel workspace, JObject originatingWorkspace)
        {
            if (originatingWorkspace == null)
            {
                return null;
            }
            // Server objects name the workspace id either "workspace_id" or "id".
            var workspaceId = originatingWorkspace.SearchField<string>("workspace_id", "id");
            if (workspace != null && workspace.Id == workspaceId)
            {
                return workspace;
            }
            // With no signed-in user, or a workspace the user does not have, a new WorkspaceModel
            // is built from the server object.
            return AppSession.CurrentUser?.WorkspaceList.GetItemById(workspaceId) ?? new WorkspaceModel(originatingWorkspace);
        }

        /// <summary>
        /// Builds one setting per JSON object, choosing the setting class by the type of the asset
        /// it belongs to, so the assets must already be in AssetList. Settings for unknown assets,
        /// unknown asset types or an empty setting id are skipped with a warning. Null or empty
        /// input returns before the project settings are refreshed.
        /// </summary>
        public void LoadAssetSettings(List<JObject> assetSettingJObjList)
        {
            // it's possine that assetSetting not loaded in model
            if (assetSettingJObjList == null || assetSettingJObjList.Count <= 0)
            {
                return;
            }

            foreach (var assetSettingJObj in assetSettingJObjList)
            {
                // The asset id is read from "AssetId", "Asset" or "asset_id", whichever is found.
                string assetId = assetSettingJObj.SearchField<string>(new []{"AssetId","Asset", "asset_id"});
                AssetModel asset = AssetList.GetItemById(assetId);
                
                if (asset == null)
                {
                    Logger.LogWarning($"Asset (ID: {assetId} not found in project {Name}.");
                    continue;
                }

                // A volumetric setting also receives its "filter_" sub-object. Any other asset
                // type gives null, which is logged as a failure below.
                AssetSettingModel assetSetting = asset.Type switch
                {
                    AssetType.Surface => new SurfaceAssetSettingModel(asset, assetSettingJObj),
                    AssetType.Volumetric => new VolumetricAssetSettingModel(asset, assetSettingJObj, assetSettingJObj.SearchField<JObject>(new []{"filter_"})),
                    AssetType.Multimedia => new MultimediaAssetSettingModel(asset, assetSettingJObj),
                    _ => null
                };

                if (assetSetting != null && !string.IsNullOrEmpty(assetSetting.Id))
                {
                    // Registers the setting both in the project's dictionary and on its asset. A
                    // repeated setting id throws here.
                    AssetSettings.Add(assetSetting.Id, assetSetting);
                    asset.AddAssetSetting(assetSetting);
                }
                else
                {
                    Logger.LogWarning( $"Failed to add asset setting {assetSettingJObj}.", this);
                }
            }

            // Runs once after every setting is in place, so each project setting can resolve its
            // active asset settings against the full dictionary.
            foreach (var projectSetting in ProjectSettingList) {
                projectSetting.InstantiateActiveAssetSettingsList();
            }
        }

        /// <summary>
        /// Load asset list and the corresponding asset settings
        /// Can only be called after asset settings are loaded!
        /// </summary>
        /// <param name="assetJObjectList"></param>
        public void LoadAssetList(List<JObject> assetJObjectList)
        {
            // Clearing first means a second load replaces the assets instead of duplicating them.
            // AssetTypes is not cleared, so types seeded from the server flags stay.
            AssetList ??= new SelectionList<AssetModel>();
            
            
            AssetList.Clear();
            // Stays Loading while each asset object is built, and becomes LoadedFromServer at the
            // end.
            UpdateLoadStatus(LoadStatus.Loading);
            
            foreach (var assetJObj in assetJObjectList)
            {
                
                var assetModel = AssetModel.Create(this, assetJObj);
                // Each asset is given the settings already in AssetSettings whose Asset.Id equals
                // its id; with none, it gets an empty list.
                assetModel.LoadAssetSettings(GetAssetSettingsOfAsset(assetModel.Id));
                // An asset matching none of the three cases is built but not kept in any list.
                switch (assetModel)
                {
                    case SurfaceAssetModel surfaceAssetModel:
                        AssetTypes.Add(AssetType.Surface);
                        AssetList.Add(surfaceAssetModel);
                        break;
                    case MultimediaAssetModel multimediaAssetModel:
                    {
                        // Project recordings go only into RecordingList, not AssetList, and do not
                        // add Multimedia to AssetTypes.
                        if (multimediaAssetModel.SubType == MultimediaAssetModel.AssetSubType.ProjectRecording)
                        {
                            if (multimediaAssetModel.GetViewModel() is MultimediaAssetViewModel viewModel)
                            {
                                viewModel.IsTemporary = false;
                            }
                            RecordingList.Add(multimediaAssetModel);
                        }
                        else if (multimediaAssetModel.SubType == MultimediaAssetModel.AssetSubType.AssetRecording)
                        {
                            // The metadata value is compared to bool.ToString(), which gives
                            // "True" and "False". Empty or "False" puts the recording only in
                            // RecordingList. "True" also puts it in AssetList and adds Multimedia.
                            // Any other text, such as lowercase "true", matches no branch and adds
                            // it to neither list.
                            string promptedAsset = multimediaAssetModel.GetMetadataValue("is_promoted");
                            if (string.IsNullOrEmpty(promptedAsset) || promptedAsset == false.ToString())
                            {
                                RecordingList.Add(multimediaAssetModel);
                            }
                            else if (!string.IsNullOrEmpty(promptedAsset))
                            {
                                // convert bool into string
                                if (promptedAsset == true.ToString())
                                {
                                    RecordingList.Add(multimediaAssetModel);
                                    AssetTypes.Add(AssetType.Multimedia);
                                    AssetList.Add(multimediaAssetModel);
                                }
                                    
                            }
                                

                            if (multimediaAssetModel.GetViewModel() is MultimediaAssetViewModel viewModel)
                            {
                                viewModel.IsTemporary = false;
                            }
                        }
                        else
                        {
                            // Multimedia assets that are not recordings join AssetList like any
                            // other asset.
                            AssetList.Add(multimediaAssetModel);
                            AssetTypes.Add(AssetType.Multimedia);
                        }
                        break;
                    }
                    case VolumetricAssetModel volumetricAssetModel:
                        AssetTypes.Add(AssetType.Volumetric);
                        AssetList.Add(volumetricAssetModel);
                        break;
                }
            }
                
            UpdateLoadStatus(LoadStatus.LoadedFromServer);
            // Signals listeners once for the whole batch rather than once per asset.
            RegisterChange();
        }

        /// <summary>
        /// Asks the server to create a thumbnail file for this project. The returned
        /// data.file.file_id is given to ThumbnailFile so the following upload targets it. On
        /// failure, the id and view model are left unchanged.
        /// </summary>
        IEnumerator UpdateThumbnailFileId()
        {
            var dataRequest = new WebRequest(CoreApi.Project.CreateThumbnail, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id}
            });

            yield return dataRequest.Send();

            if (dataRequest.Status == Tasks.TaskStatus.Successful)
            {
                SyncableFile thumbnail = ThumbnailFile;
                var fileData = dataRequest.GetResultField<JObject>("data")
                    .SearchField<JObject>(new List<string>() {"file"});

                thumbnail.UpdateId(fileData.SearchField<string>(new List<string>() {"file_id"}));

                GetViewModel().RegisterChange();
            }
        }

        /// <summary>
        /// Points the project's thumbnail_file at the file id obtained by UpdateThumbnailFileId.
        /// </summary>
        IEnumerator SignalThumbnailUploadCompleted()
        {
            var dataRequest = new WebRequest(CoreApi.Project.Update, data: new Dictionary<string, object> {
                {"thumbnail_file", ThumbnailFile.Id},
            }, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id}
            });

            yield return dataRequest.Send();
        }

        /// <summary>
        /// The three steps run in order: a file id must exist before the upload, and the project is
        /// pointed at the file only after the upload has run.
        /// </summary>
        public CoroutineTask SaveThumbnailToServer()
        {
            return new SequentialTask(
                UpdateThumbnailFileId(),
                ThumbnailFile.UploadTask(),
                SignalThumbnailUploadCompleted()
            );
        }

        /// <summary>
        /// Downloads every asset's content in parallel, with the project's load status set to
        /// Loading when the task starts. Afterwards the status is LoadedFromServer when the whole
        /// task succeeded, and DataMissingOnServer otherwise.
        /// </summary>
        public CoroutineTask DownloadAssetsTask()
        {
            Logger.LogDebug($"Downloading assets of project: {Name}", this);
            var parallelTask = new ParallelTask(() => UpdateLoadStatus(LoadStatus.Loading));

            foreach (var asset in AssetList)
            {
                Logger.LogDebug($"Adding Task: {asset.Name} of project: {Name}", this);
                parallelTask.AddSubtask(asset.LoadFromServer());
            }

            parallelTask.AddPostExecutionAction(taskStatus =>
            {
                UpdateLoadStatus(taskStatus == TaskStatus.Successful ? LoadStatus.LoadedFromServer
                    : LoadStatus.DataMissingOnServer);
            });

            return parallelTask;
        }

        /// <summary>
        /// Same status handling as DownloadAssetsTask but for one asset, so the project's load
        /// status follows this single download.
        /// </summary>
        public CoroutineTask DownloadAsset(AssetModel asset)
        {
            var parallelTask = new ParallelTask(() => UpdateLoadStatus(LoadStatus.Loading));

            Logger.LogDebug($"Adding Task: {asset.Name} of project: {Name}", this);
            parallelTask.AddSubtask(asset.LoadFromServer());

            parallelTask.AddPostExecutionAction(taskStatus =>
            {
                UpdateLoadStatus(taskStatus == TaskStatus.Successful ? LoadStatus.LoadedFromServer
                    : LoadStatus.DataMissingOnServer);
            });

            return parallelTask;
        }

        /// <summary>
        /// Linear scan over a fresh copy of all settings, matched on the setting's Asset.Id; an
        /// asset with no settings gives an empty list.
        /// </summary>
        private List<AssetSettingModel> GetAssetSettingsOfAsset(string assetId)
        {
            List<AssetSettingModel> assetSettingList = new List<AssetSettingModel>();
            foreach (var a in AssetSettingList)
            {
                if (a.Asset.Id == assetId)
                {
                    assetSettingList.Add(a);
                }
            }
            return assetSettingList;
        }

        // Trigger save to server
        IEnumerator CreateProjectOnServer()
        {
            // Save new project to server
            if (!AppResource.IsLocalData(this))
            {
                // Projects that already have a server id are not created again.
                yield break;
            }
                
            UpdateSaveStatus(SaveStatus.Saving);
                
            // The body holds the project's workspace, but the query uses the session's current
            // workspace. Only the first code of Ipccc_temp is sent; that array is never empty, so
            // index 0 always exists. Owner must be set, and the offline constructor sets it to the
            // current user.
            var dataRequest = new WebRequest(CoreApi.Project.Create, new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"name", Name},
                {"notes", Notes},
                {"ipccc", (Ipccc_temp ?? new[] { "" })[0]},
                {"project_owner_id", Owner.Id},
                {"public", IsPublic}
            }, new Dictionary<string, object> {
                {"workspace_id", AppSession.CurrentWorkspace.Id}
            });

            yield return dataRequest.Send();

            if (dataRequest.Status == Tasks.TaskStatus.Successful)
            {
                var result = dataRequest.GetResult<JObject>();

                // The new server id is read from result.project.id.
                var container = result.Value<JObject>("project");
                string newProjectID = container.Value<string>("id");

                // Replacing the local id here lets the later AddAssetAsync steps in
                // UploadToServerTask send the server id.
                UpdateId(newProjectID);

                // After project is saved to server, add one default project setting
                var firstProjectSetting = new ProjectSettingModel(this);

                // The setting's id is read only after the setting is saved, so it is no longer
                // local; SetDefaultProjectSetting skips ids starting with "_local".
                firstProjectSetting.SaveToServerTask()
                    .Then(() => SetDefaultProjectSetting(firstProjectSetting.Id).StartAsCoroutine())
                    .Then(() => GetViewModel().UpdateId(newProjectID))
                    .Start();

                // The setting joins the list right away, while its own save and the
                // default-setting update are still running.
                ProjectSettingList.Add(firstProjectSetting);
            }
        }

        /// <summary>
        /// Offline, a failed task is returned and nothing is sent. Otherwise the project is
        /// created, then local assets are saved in parallel, then each asset is linked to the
        /// project in sequence. The save status ends as SavedToServer or Failed according to the
        /// whole chain.
        /// </summary>
        public override CoroutineTask UploadToServerTask()
        {
            if (!AppSession.IsOnline)
            {
                return new FailedEmptyTask();
            }
                
            var uploadAssetContent = new ParallelTask();
            var addToProjectTask = new SequentialTask();
            foreach (var assetModel in AssetList)
            {
                if (AppResource.IsLocalData(assetModel))
                {
                    uploadAssetContent.AddSubtask(assetModel.SaveToServerTask());
                }
                // Iterator bodies do not run until the task steps them, so each AddAssetAsync
                // reads the project and asset ids only after the earlier steps have replaced any
                // local ids.
                addToProjectTask.AddSubtask(AddAssetAsync(assetModel));
            }

            var uploadProjectContent = new SequentialTask(
                () => UpdateSaveStatus(Models.SaveStatus.Saving),
                CreateProjectOnServer(),
                uploadAssetContent,
                addToProjectTask
            );
            return uploadProjectContent.Then(taskStatus =>
            {
                UpdateSaveStatus(taskStatus == TaskStatus.Successful ? SaveStatus.SavedToServer : SaveStatus.Failed);
            });
        }

        public override CoroutineTask UpdateToServerTask()
        {
            // Sends the GetData fields without the thumbnail step.
            return Update(false).AsSequentialTask();
        }

        /// <summary>
        /// The project's own fields come with its workspace; what is loaded per project is the
        /// content of its assets.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            return DownloadAssetsTask();
        }

        /// <summary>
        /// Copies only the scalar metadata and social links from the cached copy. Assets, settings,
        /// owner, thumbnail and codes are left as they are. A missing cache entry sets the status
        /// to Failed.
        /// </summary>
        public override void LoadFromCache()
        {
            var cachedProject = ReadFromCache<ProjectModel>();
            if (cachedProject == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            Name = cachedProject.Name;
            Notes = cachedProject.Notes;
            CreationTimeStamp = cachedProject.CreationTimeStamp;
            IsPublic = cachedProject.IsPublic;
            IsFeatured = cachedProject.IsFeatured;
            UserViewed = cachedProject.UserViewed;
            ViewCount = cachedProject.ViewCount;
            DefaultProjectSettingId = cachedProject.DefaultProjectSettingId;
            SocialLinks = cachedProject.SocialLinks;
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Sends the GetData fields with the session's current workspace as workspace_id. On
        /// success, the thumbnail save is started as a separate task and the status is set to
        /// SavedToServer without waiting for it. On failure, the status becomes Failed and an error
        /// dialog shows the server response.
        /// </summary>
        protected IEnumerator Update(bool doesUpdateThumbnailFile = true)
        {
            var dataRequest = new WebRequest(CoreApi.Project.Update, data: GetData(), queryParameters: new Dictionary<string, object> {
                {"workspace_id", AppSession.CurrentWorkspace.Id},
                {"project_id", Id}
            });

            yield return dataRequest.Send();

            if (dataRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("project updated successfully", this);

                if (doesUpdateThumbnailFile)
                {
                    SaveThumbnailToServer().Start();
                }

                UpdateSaveStatus(SaveStatus.SavedToServer);
            }
            else
            {
                UpdateSaveStatus(SaveStatus.Failed);
                string message = $"Failed to update project '{Name}'. Response: {dataRequest.ResultString}";
                Logger.LogError(message);
                UiManager.PromptDialogWithMessage("Update project failed", message, null,
                    UiManager.DialogLevel.Error);
            }

            // Runs after either outcome, so listeners see the new save status.
            RegisterChange();
        }

        #region Save to server
        /// <summary>
        /// Only these four fields are sent by Update; codes, visibility and the default project
        /// setting travel through their own requests.
        /// </summary>
        public Dictionary<string, object> GetData()
        {
            return new Dictionary<string, object> {
                {"name", Name},
                {"notes", Notes},
                {"social_links", SocialLinks},
                {"featured", IsFeatured}
            };
        }
        #endregion

        /// <summary>
        /// A temporary asset, such as a new recording, is saved and linked on the server but kept
        /// out of AssetList and AssetTypes. The asset is saved first if it is still local, then
        /// linked, and both steps are queued as one file-upload task.
        /// </summary>
        public void AddAsset(AssetModel assetModel, bool isTemporaryAsset = false)
        {

            if (!isTemporaryAsset)
            {
                AssetList.Add(assetModel);
                AssetTypes.Add(assetModel.Type);
            }

            RegisterChange();

            var addAssetRequest =
                new SequentialTask(
                    $"Add asset '{assetModel.Name}' to project '{Name}"); // this includes the saveToServer task for the new asset

            // save the asset to the server if its not already
            if (AppResource.IsLocalData(assetModel))
            {
                addAssetRequest.AddSubtask(assetModel.SaveToServerTask());
            }

            addAssetRequest.AddSubtask(AddAssetAsync(assetModel));
            addAssetRequest.Queue(this, TaskType.FileUpload);
            GetViewModel().RefreshVisibleSplitscreenViewModelList();
        }

        /// <summary>
        /// Sets the project's save status to Saving, then to SavedToServer or Failed according to
        /// the link request.
        /// </summary>
        IEnumerator AddAssetAsync(AssetModel assetModel)
        {
            UpdateSaveStatus(SaveStatus.Saving);

            var dataRequest = new WebRequest(CoreApi.Project.AddAsset, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id},
                {"asset_id", assetModel.Id}
            });

            yield return dataRequest.Send();

            if (dataRequest.Status == TaskStatus.Successful)
            {
                UpdateSaveStatus(SaveStatus.SavedToServer);
            }
            else
            {
                UpdateSaveStatus(SaveStatus.Failed);
            }
        }

        /// <summary>
        /// The local list, types and view model change first. The server removal runs afterwards
        /// and its result only shows in the save status.
        /// </summary>
        public void RemoveAsset(AssetModel assetModel)
        {
            AssetList.Remove(assetModel);
            ValidateAssetTypes();
            RegisterChange();
            GetViewModel().RefreshVisibleSplitscreenViewModelList();
            RemoveAssetAsync(assetModel).StartAsCoroutine();
        }

        IEnumerator RemoveAssetAsync(AssetModel assetModel)
        {
            UpdateSaveStatus(SaveStatus.Saving);

            var dataRequest = new WebRequest(CoreApi.Project.RemoveAsset, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id},
                {"asset_id", assetModel.Id}
            });

            yield return dataRequest.Send();

            if (dataRequest.Status == TaskStatus.Successful)
            {
                UpdateSaveStatus(SaveStatus.SavedToServer);
            }
            else
            {
                UpdateSaveStatus(SaveStatus.Failed);
            }
        }
        /// <summary>
        /// Only adds the setting locally; the setting's own save is handled elsewhere.
        /// </summary>
        public void AddProjectSetting(ProjectSettingModel newProjectSetting)
        {
            ProjectSettingList.Add(newProjectSetting);
            RegisterChange();
        }

        /// <summary>
        /// The recording enters RecordingList here and is uploaded as a temporary asset, so it
        /// stays out of AssetList until AddRecordingToAssetList is called.
        /// </summary>
        public void AddRecording(MultimediaAssetModel recording)
        {
            RecordingList.Add(recording);
            AddAsset(recording, true);
        }

        /// <summary>
        /// The server delete starts before the recording leaves RecordingList. It also leaves
        /// AssetList, through RemoveAsset, only when its view model reports it as promoted.
        /// </summary>
        public void RemoveRecording(MultimediaAssetModel recording)
        {

            recording.Delete().Start();
            RecordingList.Remove(recording);
            if (recording.GetViewModel() is MultimediaAssetViewModel multimediaAssetViewModel && multimediaAssetViewModel.IsPromoted)
            {
                RemoveAsset(recording);
            }
        }

        /// <summary>
        /// Only recordings already in RecordingList may be added. There is no server call here, and
        /// AssetList is not checked for an existing entry.
        /// </summary>
        public void AddRecordingToAssetList(MultimediaAssetModel recording)
        {
            if (!RecordingList.Contains(recording))
            {
                Logger.LogError("Recording not found in RecordingList, cannot duplicate it to asset list");
                return;
            }
            AssetList.Add(recording);
            AssetTypes.Add(recording.Type);
            RegisterChange();
            GetViewModel().RefreshVisibleSplitscreenViewModelList();
        }

        /// <summary>
        /// The recording must be in both lists; it stays in RecordingList and only its AssetList
        /// entry is removed.
        /// </summary>
        public void RemoveRecordingFromAssetList(MultimediaAssetModel recording)
        {
            if(!RecordingList.Contains(recording) || !AssetList.Contains(recording))
            {
                Logger.LogError("Recording not found, cannot remove recording from asset list");
                return;
            }
            AssetList.Remove(recording);
            ValidateAssetTypes();
            RegisterChange();
            GetViewModel().RefreshVisibleSplitscreenViewModelList();
        }

        /// <summary>
        /// Drops every type that no remaining asset has, including types seeded from the server
        /// flags. Removals are collected first because changing a HashSet while enumerating it
        /// throws. For example, with one surface and one volumetric asset, removing the volumetric
        /// one leaves {Surface}.
        /// </summary>
        void ValidateAssetTypes()
        {
            var assetTypesToRemove = new HashSet<AssetType>();

            foreach (var assetType in AssetTypes)
            {
                if (!AssetList.Any(assetModel => assetModel.Type == assetType))
                    assetTypesToRemove.Add(assetType);
            }

            foreach (var assetType in assetTypesToRemove)
            {
                AssetTypes.Remove(assetType);
            }
        }

        public void AddAssetSetting(AssetSettingModel newAssetSetting)
        {
            // Throws ArgumentException when a setting with the same id is already registered.
            AssetSettings.Add(newAssetSetting.Id, newAssetSetting);
            newAssetSetting.BindToAsset();
            RegisterChange();
        }

        public string GetLocalDir()
        {
            return LocalDir;
        }

        public void DeleteProjectSetting(ProjectSettingModel projectSettingToDelete)
        {
            // Removed locally before the server delete starts, so the list no longer shows it even
            // if the delete fails.
            ProjectSettingList.Remove(projectSettingToDelete);
            projectSettingToDelete.Delete().Start();
        }

        public void DeleteAssetSetting(AssetSettingModel assetSettingToDelete)
        {
            AssetSettingList.Remove(assetSettingToDelete);
            // The server delete is started after the dictionary entry is gone and is not awaited.
            AssetSettings.Remove(assetSettingToDelete.Id);
            assetSettingToDelete.Delete().Start();
        }

        /// <summary>
        /// The server delete is started and the project leaves both workspace lists at once,
        /// without waiting for the server's answer.
        /// </summary>
        public void Delete()
        {
            DeleteFromServer().StartAsCoroutine();
            Workspace.RemoveProject(this);
            Workspace.RemoveProjectInCollection(this);
        }

        /// <summary>
        /// Only logs the outcome; a failed delete does not put the project back.
        /// </summary>
        IEnumerator DeleteFromServer()
        {
            var dataRequest = new WebRequest(CoreApi.Project.Delete, queryParameters: new Dictionary<string, object> {
                {"project_id", Id},
                {"workspace_id", Workspace.Id}
            });

            yield return dataRequest.Send();

            if (dataRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug($"Project {Name} deleted successfully.");
            }
            else
            {
                Logger.LogError($"Failed to delete project {Name}.");
            }
        }

        /// <summary>
        /// The result reaches the caller only through the two callbacks passed to the request.
        /// </summary>
        public IEnumerator GetSharedToken(Action<WebRequest> postSucessAction = null,
            Action<WebRequest> postErrorAction = null)
        {
            var dataRequest = new WebRequest(CoreApi.Project.GetSharedToken, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id}
            }, postSuccessAction: postSucessAction, postErrorAction: postErrorAction);

            yield return dataRequest.Send(new ProgressTracker());
        }

        /// <summary>
        /// On success, the receiving workspace is reloaded if it is one of the signed-in user's
        /// workspaces, so the shared project shows there.
        /// </summary>
        public IEnumerator ShareWithWorkspace(string receivingWorkspaceId, string access, Action<WebRequest> postErrorAction = null)
        {
            var progressTracker = new ProgressTracker();
            yield return progressTracker;
            var dataRequest = new WebRequest(CoreApi.Project.Share, data: new Dictionary<string, object> {
                {"access", access}
            }, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id},
                {"target_workspace_id", receivingWorkspaceId}
            },
            postErrorAction: postErrorAction);

            yield return dataRequest.Send(progressTracker);

            if (progressTracker.IsSuccessful)
            {
                AppSession.CurrentUser.WorkspaceList.GetItemById(receivingWorkspaceId)?.Load(true);
            }
        }

        /// <summary>
        /// The local value is set even for an unsaved setting, whose id starts with "_local"; such
        /// an id is kept locally and not sent. projectSettingId must not be null, since StartsWith
        /// on null throws.
        /// </summary>
        public IEnumerator SetDefaultProjectSetting(string projectSettingId)
        {
            DefaultProjectSettingId = projectSettingId;

            // all _local Ids should be updated before needing to be called
            if (projectSettingId.StartsWith("_local"))
            {
                Logger.LogDebug($"local default project setting {projectSettingId} has not been saved to server", this);
                yield break;
            }

            Logger.LogDebug(
                $"Setting default project setting: {projectSettingId} in workspace {AppSession.CurrentWorkspace.Id} for project {Id}");
            var dataRequest = new WebRequest(CoreApi.Project.Update,
                data: new Dictionary<string, object> {
                    { "default_project_setting_id", projectSettingId },
                },
                queryParameters: new Dictionary<string, object> {
                { "workspace_id", Workspace.Id },
                { "project_id", Id }
                }
            );

            yield return dataRequest.Send(new ProgressTracker());
        }

        /// <summary>
        /// The name changes locally before the request, and stays changed whatever the server
        /// answers.
        /// </summary>
        public IEnumerator ChangeName(string newName)
        {
            Name = newName;
            RegisterChange();

            var dataRequest = new WebRequest(CoreApi.Project.Update, data: new Dictionary<string, object> {
                {"name", newName},
            }, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id}
            });

            yield return dataRequest.Send(new ProgressTracker());
        }

        public void ChangeIpccc(string ipccc)
        {
            // A single one-element list is built once and passed to every asset.
            var newIpccc = new List<string>() { ipccc };

            foreach (var assetModel in AssetList)
            {
                // Each asset gets exactly this one code, replacing its earlier list; the project
                // reads them back from its assets (its own codes count only while no asset has one).
                assetModel.ChangeIpccc(newIpccc).StartAsCoroutine();
            }

            RegisterChange();
        }

        /// <summary>
        /// Notes change locally before the request and stay changed whatever the server answers.
        /// </summary>
        public IEnumerator ChangeNotes(string newNotes)
        {
            Notes = newNotes;
            RegisterChange();

            var dataRequest = new WebRequest(CoreApi.Project.Update, data: new Dictionary<string, object> {
                {"notes", newNotes}
            }, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id}
            });

            yield return dataRequest.Send(new ProgressTracker());
        }

        public int GetUniqueAssetTypeCount()
        {
            return AssetTypes.Count;
        }

        /// <summary>
        /// The count and viewed flag change locally first. The request sends one local timestamp in
        /// the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss). RegisterChange runs after the request
        /// whatever its result.
        /// </summary>
        public IEnumerator UpdateViewCount()
        {
            ViewCount++;
            UserViewed = true;
            
            var dataRequest = new WebRequest(CoreApi.Project.IncrementViewCount, data: new Dictionary<string, object> {
                {"timestamps", new [] {DateTime.Now.ToString("s")}}
            }, queryParameters: new Dictionary<string, object> {
                {"workspace_id", Workspace.Id},
                {"project_id", Id}
            });
            
            yield return dataRequest.Send(new ProgressTracker());

            RegisterChange();
        }

        /// <summary>
        /// Only adds types: a missing key or a false value leaves that type out. For example,
        /// {"hasSurface": true, "hasVolumetric": false} gives {Surface}.
        /// </summary>
        void UpdateAssetTypesList(Dictionary<string, bool> assetTypesDict)
        {
            if (assetTypesDict == null)
                return;

            if (assetTypesDict.TryGetValue("hasSurface", out bool containsSurface))
            {
                if (containsSurface)
                {
                    AssetTypes.Add(AssetType.Surface);
                }
            }

            if (assetTypesDict.TryGetValue("hasMultimedia", out bool containsMultiMedia))
            {
                if (containsMultiMedia)
                {
                    AssetTypes.Add(AssetType.Multimedia);
                }
            }
            
            if (assetTypesDict.TryGetValue("hasVolumetric", out bool containsVolumetricMedia))
            {
                if (containsVolumetricMedia)
                {
                    AssetTypes.Add(AssetType.Volumetric);
                }
            }
        }

        public List<AssetModel> GetAssets() => AssetList;

        public ProjectViewModel GetViewModel()
        {
            // Built on first use and cached in viewModel.
            return viewModel ?? (viewModel = new ProjectViewModel(this));
        }

        /// <summary>
        /// Stored in each link as its name text and parsed back case-insensitively. Each value,
        /// Custom included, may appear in only one link added through TryAddSocialLink.
        /// </summary>
        public enum SocialWebsite
        {
            Youtube,
            X,
            Facebook,
            Instagram,
            Github,
            Tiktok,
            LinkedIn,
            Custom
        }


        public const string SOCIAL_LINK_WEBSITE_KEY = "website";
        
        public const string SOCIAL_LINK_URL_KEY = "url";

        public (bool, string) TryAddSocialLink(SocialWebsite website, string url)
        {
            string addSocialLinkResExplanation = string.Empty;
            
            if (string.IsNullOrEmpty(url))
            {
                addSocialLinkResExplanation = "Cannot add new social link with empty url";
                Logger.LogError(addSocialLinkResExplanation, this);
                return (false, addSocialLinkResExplanation);
            }
            
            string regexUrl = @"^https://";
            if (!Regex.IsMatch(url, regexUrl))
            {
                addSocialLinkResExplanation = $"The URL \"{url}\" is not in correct format.\nURLs must start with \"https://\".";
                Logger.LogError(addSocialLinkResExplanation, this);
                return (false, addSocialLinkResExplanation);
            }


            bool alreadyExisted = false;
            foreach (var existedLink in SocialLinks)
            {
                // Entries whose website text is missing or does not parse to a SocialWebsite are
                // ignored by this check.
                if (existedLink.TryGetValue(SOCIAL_LINK_WEBSITE_KEY, out var existedWebsiteName) 
                    && Enum.TryParse(existedWebsiteName, true, out SocialWebsite existedWebsite)
                    && website == existedWebsite)
                {
                    alreadyExisted = true;
                    break;
                }
            }

            if (alreadyExisted)
            {
                addSocialLinkResExplanation = $"Social platform \"{website.ToString()}\" already existed. Please consider modify the existing one instead.";
                Logger.LogWarning(addSocialLinkResExplanation);
                return (false, addSocialLinkResExplanation);
            }
            
            SocialLinks.Add(new Dictionary<string, string>()
            {
                { SOCIAL_LINK_WEBSITE_KEY, $"{website.ToString()}" },
                { SOCIAL_LINK_URL_KEY, url }
            });
            RegisterChange();

            UpdateToServerTask().Start();

            return (true, addSocialLinkResExplanation);
        }

        public void RemoveSocialLink(SocialWebsite website)
        {
            // Enumerates a copy so the matching entry can be removed inside the loop. Only the
            // first link of that platform is removed, and the server update is started at once.
            foreach (var existedLink in SocialLinks.ToList())
            {
                if (existedLink.TryGetValue(SOCIAL_LINK_WEBSITE_KEY, out var existedWebsiteName) 
                    && Enum.TryParse(existedWebsiteName, true, out SocialWebsite existedWebsite)
                    && website == existedWebsite)
                {
                    SocialLinks.Remove(existedLink);
                    RegisterChange();

                    UpdateToServerTask().Start();
                    return;
                }
            }
                
            Logger.LogWarning($"Cannot find {website.ToString()} in existing Social links to remove. Is something wrong?");
        

        }

        /// <summary>
        /// Same URL checks as TryAddSocialLink. The first link of oldWebsite is removed if there is
        /// one, and a new link is appended, so the updated link moves to the end of the list. The
        /// new platform is not checked against the remaining entries.
        /// </summary>
        public (bool isSuccessful, string explanation) TryUpdateSocialLink(SocialWebsite oldWebsite, SocialWebsite website, string url)
        {
            string regexUrl = @"^https://";
            string updateSocialLinkResExplanation = string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                updateSocialLinkResExplanation = "Cannot add new social link with empty url";
                Logger.LogError(updateSocialLinkResExplanation, this);
                return (false, updateSocialLinkResExplanation);
            }
            if (!Regex.IsMatch(url, regexUrl))
            {
                updateSocialLinkResExplanation = "URL is not in correct format.\nURL Must start with \"https://\".";
                Logger.LogError(updateSocialLinkResExplanation, this);
                return (false, updateSocialLinkResExplanation);
            }
            
            foreach (var existedLink in SocialLinks.ToList())
            {
                if (existedLink.TryGetValue(SOCIAL_LINK_WEBSITE_KEY, out var existedWebsiteName) 
                    && Enum.TryParse(existedWebsiteName, true, out SocialWebsite existedWebsite)
                    && oldWebsite == existedWebsite)
                {
                    SocialLinks.Remove(existedLink);
                    break;
                }
            }
            // Appended even when no link of oldWebsite was found.
            SocialLinks.Add(new Dictionary<string, string>()
            {
                { SOCIAL_LINK_WEBSITE_KEY, $"{website.ToString()}" },
                { SOCIAL_LINK_URL_KEY, url }
            });
            RegisterChange();

            UpdateToServerTask().Start();
            return (true, updateSocialLinkResExplanation);
        }
    }
}
