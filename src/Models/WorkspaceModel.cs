/*
 * Holds one workspace: its name, role, thumbnail, projects, collections and members, plus the
 * coroutines that read and write it through the workspace web API. It can be built locally with a
 * generated id, from a server listing object, or from cached JSON, where the active project is
 * kept only as an id until the project list is filled. LoadFromServer fetches the workspace
 * details in one request and rebuilds the projects, then the members, then the collections from
 * the returned lists. Local edits call RegisterChange, while UpdateTask, UploadTask, Delete, the
 * member coroutines and SaveThumbnailToServer push changes to the server and report through a
 * ProgressTracker.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Tasks;
using Dravinor.Collections;
using Dravinor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dravinor.Networking;
using Dravinor.Base;
using Dravinor.Data;

namespace Dravinor.Models
{
    public class WorkspaceModel : Model, IHasName, IHasThumbnail
    {
        [JsonProperty]
        public string Name { get; private set; }
        [JsonProperty]
        public string CreationTimeStamp { get; private set; }
        [JsonProperty]
        public string ProfilePictureFileName { get; private set; }

        // Because reference serialization is turned off, we need to serialize and load by Ids
        [JsonProperty("ActiveProjectId")]
        public string ActiveProjectId
        {
            // Returns the selected project's id. While nothing is selected it returns the id given
            // at construction, so a freshly deserialized workspace still writes its active project
            // back out.
            get
            {
                if(ActiveProject == null)
                {
                    return initialActiveProjectId;
                }
                return ActiveProject.Id;
            }
        }

        // names missing underscore because cannot have properties that have underscores and same name but different capatalzation
        [JsonProperty("Role")]
        public string Role { get; private set; }

        [JsonProperty("Thumbnail")]
        public SyncableFile ThumbnailFile
        {
            get => thumbnailFile;
            // Every assignment counts as a change, including the one made in the constructor.
            private set
            {
                thumbnailFile = value;
                RegisterChange();
            }
        }

        /// <summary>
        /// Derived from the list's selection rather than stored, so selecting through ProjectList
        /// changes it directly.
        /// </summary>
        public ProjectModel ActiveProject => ProjectList.SelectedItem;

        public CollectionModel ActiveCollection => CollectionList.SelectedItem;

        [JsonProperty("ProjectList")]
        public SelectionList<ProjectModel> ProjectList { get; private set; } =
            new SelectionList<ProjectModel>();

        /// <summary>
        /// Unlike ProjectList it carries no JsonProperty attribute, and LoadFromCache does not
        /// restore it; it is filled by LoadCollections or AddCollection.
        /// </summary>
        public SelectionList<CollectionModel> CollectionList { get; private set; } =
            new SelectionList<CollectionModel>();

        /// <summary>
        /// Maps each member user to their role string and is rebuilt wholesale by LoadMembers.
        /// </summary>
        public Dictionary<UserModel, string> Members { get; private set; } = new Dictionary<UserModel, string>();

        private SyncableFile thumbnailFile;
        /// <summary>
        /// Consulted only by ActiveProjectId, and only when no project is selected.
        /// </summary>
        private readonly string initialActiveProjectId;
        private const string NAME_OF_NEW = "Unnamed Local Workspace";

        [JsonConstructor]
        public WorkspaceModel(
            string id,
            string name,
            string creationTimeStamp = null,
            string profilePictureFileName = null,
            string activeProjectId = null,
            string role = null,
            SyncableFile thumbnail = null
            ) : base(id)
        {
            Name = name;
            Role = role;
            CreationTimeStamp = creationTimeStamp;
            ProfilePictureFileName = profilePictureFileName;
            initialActiveProjectId = activeProjectId;
            
            // A missing thumbnail becomes an empty file of undefined type, so ThumbnailFile is not
            // null after construction. Its property changes are forwarded as changes of this
            // workspace, and its download starts straight away.
            ThumbnailFile = thumbnail ?? new SyncableFile(FileType.Undefined);
            ThumbnailFile.OnPropertyChanged += RegisterChange;
            ThumbnailFile.DownloadTask().Start();
        }

        /// <summary>
        /// Creates a local-only workspace with a generated local id, using the default name when
        /// none is given; UploadTask later replaces the id with the server's.
        /// </summary>
        public WorkspaceModel(string name = null): this(
            id: AppResource.GenerateLocalId(),
            name: name ?? NAME_OF_NEW
            )
        {
        }

        /// <summary>
        /// A workspace as the server lists it (GET workspaces).
        /// </summary>
        public WorkspaceModel(JObject workspace) : this(
            workspace.SearchField<string>(new List<string> { "workspace_id", "id" }),
            workspace.SearchField<string>(new List<string> { "name" }),
            workspace.SearchField<string>(new List<string> { "created_at" }),
            role: workspace.SearchField<string>(new List<string> { "role" }),
            thumbnail: workspace.SearchField<JObject>(new List<string> { "thumbnail" }) is JObject file ? new SyncableFile(file) : null)
        {
        }

        public override void LoadFromCache()
        {
            // Only the project list and its selection are taken from the cached copy; the name,
            // members and collections are left as they are.
            var cachedWorkspace = ReadFromCache<WorkspaceModel>();
            if (cachedWorkspace == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            ProjectList.Clear();
            ProjectList.AddRange(cachedWorkspace.ProjectList);
            // The cached ActiveProjectId is the id of the cached selection or, when it had none,
            // the id it was deserialized with.
            ProjectList.SelectItemById(cachedWorkspace.ActiveProjectId);
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Each SetActive method registers a change only when the list reports that the selection
        /// succeeded, so an out-of-range index or an unknown id or name leaves the workspace
        /// unchanged.
        /// </summary>
        public void SetActiveProjectByIndex(int projectIndex)
        {
            if (ProjectList.SelectItemByIndex(projectIndex))
            {
                RegisterChange();
            }
        }

        public void SetActiveProjectById(string projectId)
        {
            if (ProjectList.SelectItemById(projectId))
            {
                RegisterChange();
            }
        }

        public void SetActiveCollectionById(string collectionId)
        {
            if (CollectionList.SelectItemById(collectionId))
            {
                RegisterChange();
            }
        }

        public CollectionModel GetCollectionById(string collectionId)
        {
            return CollectionList.GetItemById(collectionId);
        }
        
        public void SetActiveProjectByName(string projectName)
        {
            if (ProjectList.SelectItemByName(projectName))
            {
                RegisterChange();
            }
        }

        public ProjectModel GetProjectById(string projectId)
        {
            return ProjectList.GetItemById(projectId);
        }

        // Expects as inputs: list all collections in the current active workspace
        private void LoadCollections(List<JObject> collectionJobjects)
        {
            // Replaces all collections with new models built from the server objects, each linked
            // back to this workspace.
            CollectionList.Clear();
            foreach (var collectionJobject in collectionJobjects)
            {
                var collection = new CollectionModel(this, collectionJobject);
                CollectionList.Add(collection);
            }

            // Sorted by name with the alphanumeric comparison, so the displayed order does not
            // follow the server's order.
            CollectionList.Sort((a,b) => Misc.Utils.String.AlphanumericCompare(a.Name, b.Name));

            // An empty result clears the list without registering a change.
            if (CollectionList.Count > 0) { RegisterChange(); }
        }
        
        public void AddCollection(CollectionModel collection) {
            CollectionList.Add(collection);
            RegisterChange();
        }
        
        public void RemoveCollection(CollectionModel collection) {
            CollectionList.Remove(collection);
            RegisterChange();
        }
        
        /// <summary>
        /// Removes the project from every collection whose ProjectIDs contain its id; a change is
        /// registered even when no collection held it.
        /// </summary>
        public void RemoveProjectInCollection(ProjectModel project)
        {
            CollectionList.ForEach(collection =>
            {
                if (collection.ProjectIDs.Contains(project.Id)){collection.RemoveProject(project);}
            });
            RegisterChange();
        }

        // Expects as inputs: list of all projects in the workspace, and list of all assets in the projects, and list of org users
        private void LoadProjectList(List<JObject> projectJObjects, List<JObject> workspaceAssetJObjects, List<JObject> userJObjects, List<JObject> workspaceJObjects)
        {
            // Captured before Clear so the previously active project can be re-selected by id once
            // the list is rebuilt.
            var activeProjecId = ActiveProjectId;

            Logger.LogDebug("workspaceAssetJObjects: " + workspaceAssetJObjects);


            ProjectList.Clear();
            foreach (var projectJObject in projectJObjects)
            {
                // locate the project creator using its ID, then append the creator JSON object to the project JSON object
                var creatorId = projectJObject.GetField<string>("creator_id");
                // FirstOrDefault yields null when no user matches the creator id, and that null is
                // still added as "creator"; JObject.Add throws if the object already has a
                // property with that name.
                var projectCreatorJObject = userJObjects.FirstOrDefault(user => user.GetField<string>("user_id") == creatorId);
                projectJObject.Add("creator", projectCreatorJObject);

                var originatingWorkspaceId = projectJObject.GetField<string>("originating_workspace_id");
                var projectOriginatingWorkspaceJObject = workspaceJObjects.FirstOrDefault(workspace => workspace.GetField<string>("workspace_id") == originatingWorkspaceId);
                // Same lookup for the workspace the project came from, matched on "workspace_id".
                projectJObject.Add("originating_workspace", projectOriginatingWorkspaceJObject);

                // Asset settings may sit under either key name.
                var projectAssetSettings = projectJObject.SearchField<List<JObject>>(new [] { "asset_settings", "AssetSettings"});

                // List of asset ids that are attached to the project
                var projectAssetIdList = projectJObject.SearchField<List<string>>(new [] { "assets"});

                // finds the asset jobjects of the assets attached to the project
                var projectAssetJObjects = workspaceAssetJObjects.Where(asset => projectAssetIdList.Contains(asset.GetField<string>("id"))).ToList();

                // The project is built from the server object after the creator and originating
                // workspace objects have been attached to it.
                var project = new ProjectModel(this, projectJObject);

                // Loads asset settings before setting this project as active
                // because the active project on display requires asset settings
                Logger.LogDebug("projectAssetJObjects: " + projectAssetJObjects);
                project.LoadAssetList(projectAssetJObjects);
                project.LoadAssetSettings(projectAssetSettings);

                ProjectList.Add(project);
            }

            // If the earlier active project is no longer in the list, or none was set, the first
            // project is selected instead.
            ProjectList.SelectItemById(activeProjecId);
            
            if (ProjectList.HasSelected == false)
            {
                ProjectList.SelectItemByIndex(0);
            }
            RegisterChange();
        }

        IEnumerator LoadProjectList()
        {
            // While a load is already in progress, a second call ends at once instead of sending a
            // duplicate request.
            if (LoadStatus.Equals(LoadStatus.Loading))
            {
                yield break;
            }
            UpdateLoadStatus(LoadStatus.Loading);
            var progressTracker = new ProgressTracker();
            yield return progressTracker;
            
            // One request with include=details returns the projects, assets, users, memberships,
            // workspaces and project lists together.
            var getWorkspaceRequest = new WebRequest(
                CoreApi.Workspace.GetDetails,
                queryParameters: new Dictionary<string, object>{
                    {"workspace_id",  Id},
                    {"include", "details"}
                });
            yield return getWorkspaceRequest.Send(progressTracker);
            
            if (getWorkspaceRequest.Status == TaskStatus.Successful)
            {
                var response = getWorkspaceRequest.GetResult<JObject>();
                var data = response.Value<JObject>("data");
                var projectJobjects = data.GetField<List<JObject>>("projects");
                var assetJobjects = data.GetField<List<JObject>>("assets"); 
                var userJobjects = data.GetField<List<JObject>>("users"); 
                var memberJobjects = data.GetField<List<JObject>>("memberships"); 
                var workspaceJobjects = data.GetField<List<JObject>>("workspaces");
                var projectCollectionJobjects = data.GetField<List<JObject>>("project_lists");

                // Projects go first because they need the asset, user and workspace lists; the
                // same users list is then passed to LoadMembers.
                LoadProjectList(projectJobjects, assetJobjects, userJobjects, workspaceJobjects);
                LoadMembers(memberJobjects, userJobjects);
                LoadCollections(projectCollectionJobjects);
                UpdateLoadStatus(LoadStatus.LoadedFromServer);
            }
            else
            {
                // On failure the existing projects, members and collections are kept, and only the
                // status and the tracker change.
                UpdateLoadStatus(LoadStatus.Failed);
                progressTracker.RecordError($"Failed to load data for workspace {Name}.");
            }
        }

        public void LoadMembers(List<JObject> memberJObjects, List<JObject> userJObjects)
        {
            Members.Clear();
            foreach (var memberJObject in memberJObjects)
            {
                // member
                var memberId = memberJObject.GetField<string>("user_id");

                // The signed-in user's entry reuses the session's UserModel object. Any other
                // member is built from the users entry with the same user_id, and First throws
                // when no such entry exists.
                UserModel memberUser;
                // if current user is the member, reuse the current user
                if (memberId == AppSession.CurrentUser.Id)
                {
                    memberUser = AppSession.CurrentUser;
                }
                else
                {
                    memberUser = new UserModel(
                        user: userJObjects.First(user => user.GetField<string>("user_id") == memberId),
                        profilePicture: null
                    );
                }
                
                // add user and its role to the memebers dictionary            
                Members.Add(
                    memberUser,
                    memberJObject.GetField<string>("role")
                );

            }

            foreach (KeyValuePair<UserModel, string> pair in Members)
            {
                Logger.LogDebug(pair.Key.Name);
                Logger.LogDebug(pair.Value);
            }
        }

        public void RemoveProject(ProjectModel project)
        {
            ProjectList.Remove(project);
            RegisterChange();
        }

        public void AddProject(ProjectModel project)
        {
            ProjectList.Add(project);
            RegisterChange();
        }

        public override CoroutineTask LoadFromServer()
        {
            // Wraps the loading coroutine as a sequential task whose description names the
            // workspace.
            return LoadProjectList().AsSequentialTask(description: $"Loading workspace {Name}");
        }

        public override CoroutineTask UpdateToServerTask()
        {
            // Sends only the name; see UpdateTask.
            return UpdateTask().AsSequentialTask();
        }

        public IEnumerator UpdateTask(ProgressTracker progressTracker = null)
        {
            // When no tracker is passed, a new one is created and yielded before the request, in
            // the same way as UploadTask.
            if (progressTracker == null)
            {
                progressTracker = new ProgressTracker();
                yield return progressTracker;
            }
            
            // Update name of the workspace
            var updateRequest = new WebRequest(
                CoreApi.Workspace.Update,
                new Dictionary<string, object>() {
                    {"name", Name}
                },
                new Dictionary<string, object> { {"workspace_id", Id} });

            yield return updateRequest.Send(progressTracker);

            if (updateRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("Updated workspace: " + Name);
                // The change is registered only after the server accepts the name; on failure only
                // an error is recorded on the tracker.
                RegisterChange();
            }
            else
            {
                progressTracker.RecordError($"Failed to update workspace {Id} to have name {Name}.");
            }
        }

        public void UpdateName(string newName)
        {
             // Null, empty or unchanged names are ignored, and the new name stays local until
             // UpdateTask sends it.
             if (!string.IsNullOrEmpty(newName) && newName != Name)
            {
                Name = newName;
                RegisterChange();
            }
        }

        public override CoroutineTask UploadToServerTask() {
            // Uploads without making the new workspace the active one.
            return UploadTask(false).AsSequentialTask();
        }
        
        public IEnumerator UploadTask(bool makeWorkspaceActive, ProgressTracker progressTracker = null)
        {
            if (progressTracker == null)
            {
                progressTracker = new ProgressTracker();
                yield return progressTracker;
            }

            // Creates the workspace on the server from its name alone; projects and members are
            // not sent.
            var request = new WebRequest(
                CoreApi.Workspace.Create,
                new Dictionary<string, object>(){
                    {"name", Name}
                });

            yield return request.Send(progressTracker);

            if (request.Status == TaskStatus.Successful)
            {
                var obj = request.GetResult<JObject>().GetField<JObject>("data");

                // The server's id replaces the local one and the creator becomes owner. Both
                // happen before the workspace is added to the current user's list, so the
                // activation by id that follows can find it.
                Id = obj.GetField<string>("workspace_id");
                Role = "owner";

                AppSession.CurrentUser.WorkspaceList.Add(this);
                if(makeWorkspaceActive)
                {
                    AppSession.CurrentUser.SetActiveWorkspaceById(Id);
                }

                Logger.LogDebug($"Created workspace: {Name}");
                RegisterChange();
            }
            else
            {
                progressTracker.RecordError("Failed to create workspace.");
            }
        }

        public IEnumerator Delete(ProgressTracker progressTracker)
        {
            var request = new WebRequest(
                CoreApi.Workspace.Delete,
                queryParameters: new Dictionary<string, object>
                {
                    {"workspace_id", Id}
                });

            yield return request.Send(progressTracker);

            if (request.Status == TaskStatus.Successful)
            {
                var responseMsg = request.GetResult<string>();
                // Success needs both a successful request and a body that equals "Workspace
                // deleted" once the surrounding quotes are trimmed; any other body marks the
                // tracker failed.
                if (responseMsg.Trim(new[]{'"'}) == "Workspace deleted")
                {
                    Logger.LogDebug($"Deleted workspace: {Name}");
                    AppSession.CurrentUser.WorkspaceList.Remove(this);
                    // After the removal, the current user's first workspace becomes active.
                    AppSession.CurrentUser.SetActiveWorkspaceByIndex(0);
                    RegisterChange();
                }
                else
                {
                    progressTracker.MarkFailed();
                }
            }
        }

        
        public IEnumerator AddMember(
            ProgressTracker progressTracker,
            string memberEmail,
            string role = "member",
            System.Action<WebRequest> postSuccessAction = null,
            System.Action<WebRequest> postErrorAction = null
            )
        {
            var request = new WebRequest(
                CoreApi.Workspace.AddMember,
                new Dictionary<string, object>{
                    {"email", memberEmail},
                    {"role", role}
                },
                new Dictionary<string, object> { { "workspace_id", Id } },
                postSuccessAction:postSuccessAction,
                postErrorAction:postErrorAction
                );

            yield return request.Send(progressTracker);

            // The outcome is read from the "status" field of the JSON body: "success" marks the
            // tracker successful and any other value marks it failed, each with a user-facing
            // description.
            var requestStatus = request.GetResult<JObject>().GetField<string>("status");
            if (requestStatus == "success")
            {
                progressTracker.TryMarkSuccessful();
                progressTracker.Description = "User added successfully.";

            }
            else
            {
                progressTracker.MarkFailed();
                progressTracker.Description = "Error adding user.";
            }
        }

        public IEnumerator RemoveMember(string userId, ProgressTracker progressTracker = null, System.Action<WebRequest> postSuccessAction = null, System.Action<WebRequest> postErrorAction = null)
        {
            // A null or empty id is logged and ends the coroutine without sending a request.
            if (string.IsNullOrEmpty(userId))
            {
                Logger.LogError("User ID cannot be null or empty.");
                yield break;
            }

            var request = new WebRequest(
                CoreApi.Workspace.RemoveMember,
                data: null,
                queryParameters: new Dictionary<string,object> { { "workspace_id", Id }, { "user_id", userId } },
                postSuccessAction:postSuccessAction,
                postErrorAction:postErrorAction
                );

            // The tracker is optional here, so every tracker update below is guarded by a null
            // check.
            yield return request.Send(progressTracker);

            var requestStatus = request.GetResult<JObject>().GetField<string>("status");
            if (requestStatus == "success")
            {
                // for only the current user leave workspace; marks the end of task. Then next time re-launch the app, the workspace won't appear anymore.
                if(progressTracker != null)
                {
                    progressTracker.TryMarkSuccessful();
                    progressTracker.Description = "Removed self from workspace successfully.\nNext time re-launch the app you won't be able to see this workspace.";
                }

                Logger.LogInfo($"User {userId} removed successfully.");
            }
            else
            {
                if(progressTracker != null)
                {
                    progressTracker.MarkFailed();
                    progressTracker.Description = "Error removing self from the workspace.";
                }
                Logger.LogInfo($"Error removing user {userId}.");
            }
        }

        

        public IEnumerator EditRole(
            ProgressTracker progressTracker,
            string userId = "",
            string role = "member",
            System.Action<WebRequest> postSuccessAction = null,
            System.Action<WebRequest> postErrorAction = null
            )
        {
            // Sends the new role in the body and the workspace and user ids as query parameters;
            // the default empty userId is sent unchanged.
            var request = new WebRequest(
                CoreApi.Workspace.UpdateRole,
                new Dictionary<string, object>{
                    {"role", role}
                },
                new Dictionary<string, object> {
                    { "workspace_id", Id },
                    { "user_id",  userId}
                },
                postSuccessAction:postSuccessAction,
                postErrorAction:postErrorAction
                );

            yield return request.Send(progressTracker);

            // Same "status" check as in AddMember.
            var requestStatus = request.GetResult<JObject>().GetField<string>("status");
            if (requestStatus == "success")
            {
                progressTracker.TryMarkSuccessful();
                progressTracker.Description = "User role edited successfully.";
            }
            else
            {
                progressTracker.MarkFailed();
                progressTracker.Description = "Error editing user role.";
            }
        }

        // Handles uploading a thumbnail to the server
        public CoroutineTask SaveThumbnailToServer()
        {
            // Runs three steps in order: get a new file id for the thumbnail, upload the file,
            // then set the workspace's thumbnail_file on the server. The last step reads
            // ThumbnailFile.Id, which the first step sets.
            return new SequentialTask(UpdateThumbnailFileId(), ThumbnailFile.UploadTask(), SignalThumbnailUpdated());
        }

        private IEnumerator UpdateThumbnailFileId()
        {
            var createThumbnailIdReq = new WebRequest(
                CoreApi.Workspace.CreateThumbnail,
                queryParameters: new Dictionary<string, object>
                {
                    { "workspace_id", Id }
                }
            );
            // Sent without a tracker, so the progress and errors of this step are not reported.
            yield return createThumbnailIdReq.Send();

            if (createThumbnailIdReq.Status == TaskStatus.Successful)
            {
                var thumbnail = ThumbnailFile;
                // The new id is read from data.file.file_id in the response and stored on the
                // existing ThumbnailFile object.
                var file = createThumbnailIdReq.GetResultField<JObject>("data").SearchField<JObject>(new List<string> { "file" });
                thumbnail.UpdateId(file.SearchField<string>(new List<string> { "file_id" }));
            }
        }
        
        private IEnumerator SignalThumbnailUpdated()
        {

            // Reuses the general workspace update endpoint, with only thumbnail_file in the body.
            var notifyThumbnailUploadedReq = new WebRequest(
                CoreApi.Workspace.Update,
                queryParameters: new Dictionary<string, object>
                {
                    { "workspace_id", Id }
                },
                data:new Dictionary<string, object> {
                { "thumbnail_file", ThumbnailFile.Id }
                }
            );

            yield return notifyThumbnailUploadedReq.Send();
        }
        
    }
}
