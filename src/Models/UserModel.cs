/*
 * Represents a user, signed in or offline: profile fields, a profile picture kept in a shared
 * directory, and a workspace list with one workspace selected as active. LoadFromServer fetches
 * the workspaces and reselects the one that was active before. LoadFromCache restores the list and
 * its selection from a cached copy. The active workspace id is kept through serialization by a
 * private JSON property that falls back to the id given at construction. Profile setters change
 * the local value, register a change and then send a single-field update request. Saving the
 * thumbnail takes three steps that must run in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Dravinor.Collections;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Task = System.Threading.Tasks.Task;
using Dravinor.Base;

namespace Dravinor.Models
{
    public class UserModel : Model, IHasName, IHasThumbnail
    {        
        private const string OFFLINE_NAME = "local_user";
        private const string OFFLINE_DISPLAY_NAME = "Unregistered User";
    
        /// <summary>
        /// Can be null: it falls back to the displayName argument, not to the "-" placeholder that
        /// DisplayName gets.
        /// </summary>
        [JsonProperty] public string Name { get; private set; }

        [JsonProperty] public string UserID { get; private set; }
        [JsonProperty] public string Email { get; private set; }
        [JsonProperty] public string LastLoginTime { get; private set; }

        [JsonProperty] public string FirstName { get; private set; }
        [JsonProperty] public string LastName { get; private set; }
        [JsonProperty] public string Institution { get; private set; }
        [JsonProperty] public string ProfessionalTitle { get; private set; }
        [JsonProperty] public string DisplayName { get; private set; }
    
        private SyncableFile thumbnailFile;
        /// <summary>
        /// The setter calls RegisterChange, so the assignment in the constructor also registers a
        /// change.
        /// </summary>
        [JsonProperty("Thumbnail")] public SyncableFile ThumbnailFile
        {
            get => thumbnailFile;
            set
            {
                thumbnailFile = value;
                RegisterChange();
            }
        }
        

        /// <summary>
        /// Serialized so the cache keeps the selection. While nothing is selected, it reports the
        /// id given at construction, so a user read back before its workspaces are loaded still
        /// knows which one to reselect.
        /// </summary>
        [JsonProperty("ActiveWorkspaceId")]
        private string ActiveWorkspaceId => ActiveWorkspace == null ? initialActiveWorkspaceId : ActiveWorkspace.Id;

        private readonly string initialActiveWorkspaceId;
        /// <summary>
        /// Null while no workspace is selected, for example right after the list is cleared.
        /// </summary>
        public WorkspaceModel ActiveWorkspace => WorkspaceList.SelectedItem;

        [JsonProperty("WorkspaceList")] public SelectionList<WorkspaceModel> WorkspaceList { get; private set; } = new SelectionList<WorkspaceModel>();

        [JsonConstructor]
        public UserModel(string id, string name = null, string displayName = null, string activeWorkspaceId = null, 
            string userID = null, string email = null, string lastLoginTime = null, string firstName = null, 
            string lastName = null, string institution = null, string professionalTitle = null, 
            SyncableFile thumbnail = null) : base(id)
        {
            // Missing text fields show as "-", while UserID stays null when it is absent.
            DisplayName = displayName ?? "-";
            // With both name and displayName null, Name ends up null while DisplayName is "-".
            Name = name ?? displayName;
            UserID = userID;
            Email = email ?? "-";
            LastLoginTime = lastLoginTime ?? "-";
            FirstName = firstName ?? "-";
            LastName = lastName ?? "-";
            Institution = institution ?? "-";
            ProfessionalTitle = professionalTitle ?? "-";

            initialActiveWorkspaceId = activeWorkspaceId;
            // Without a given file, a picture file of undefined type is made in the shared
            // profile_pictures directory. The file's own changes are then forwarded to this user,
            // and its download starts.
            ThumbnailFile = thumbnail ?? new SyncableFile(FileType.Undefined, directory: GetUserProfilePictureDir());
            ThumbnailFile.OnPropertyChanged += RegisterChange;
            ThumbnailFile.DownloadTask().Start();
        }
        
        /// <summary>
        /// A user as the server describes it (login data.user, workspace users); the e-mail is the
        /// login name.
        /// </summary>
        public UserModel(JObject user, SyncableFile profilePicture = null) : this(
            user.SearchField<string>(new List<string> { "user_id", "id" }),
            user.SearchField<string>(new List<string> { "email" }),
            user.SearchField<string>(new List<string> { "display_name" }),
            user.SearchField<string>(new List<string> { "active_workspace_id" }),
            user.SearchField<string>(new List<string> { "user_id", "id" }),
            user.SearchField<string>(new List<string> { "email" }),
            user.SearchField<string>(new List<string> { "last_login" }),
            user.SearchField<string>(new List<string> { "first_name" }),
            user.SearchField<string>(new List<string> { "last_name" }),
            user.SearchField<string>(new List<string> { "institution" }),
            user.SearchField<string>(new List<string> { "professional_title" }),
            profilePicture ?? (user.SearchField<JObject>(new List<string> { "thumbnail" }) is JObject file
                ? new SyncableFile(file, GetUserProfilePictureDir()) : null))
        {
        }

        /// <summary>
        /// An offline user: a fresh local id, a fixed login name and display name, and every other
        /// field set to its placeholder.
        /// </summary>
        public UserModel() : 
            this(AppResource.GenerateLocalId(), OFFLINE_NAME, OFFLINE_DISPLAY_NAME) {}

        public static string GetUserProfilePictureDir()
        {
            return Path.Combine(AppResource.SharedDir, "profile_pictures");
        }

        public void SetActiveWorkspaceByIndex(int workspaceIndex)
        {
            // A change is registered only when SelectionList reports that the selection succeeded.
            // The by-name and by-id variants below follow the same rule.
            if (WorkspaceList.SelectItemByIndex(workspaceIndex))
                RegisterChange();
        }
        public void SetActiveWorkspaceByName(string workspaceName)
        {
            if (WorkspaceList.SelectItemByName(workspaceName))
                RegisterChange();
        }
        public void SetActiveWorkspaceById(string workspaceId)
        {
            if (WorkspaceList.SelectItemById(workspaceId))
                RegisterChange();
        }
        public List<string> ListWorkspaceNames()
        {
            return WorkspaceList.ListItemNames();
        }
        public WorkspaceModel FindWorkspaceByName(string workspaceName)
        {
            return WorkspaceList.GetItemByName(workspaceName);
        }

        private void LoadWorkspaceList(List<JObject> workspaceJObjectList)
        {                    
            // Read before Clear: once the list is empty, ActiveWorkspace is null, and the property
            // would give only the constructor's id.
            var previousActiveWorkspaceId = ActiveWorkspaceId;
            
            WorkspaceList.Clear();
            foreach (var workspaceJObject in workspaceJObjectList)
            {
                var workspace = new WorkspaceModel(workspaceJObject);
                WorkspaceList.Add(workspace);
            }

            // If the previous workspace is no longer in the list, the fallback below picks one by
            // a fixed name. If that name is missing too, nothing is selected.
            WorkspaceList.SelectItemById(previousActiveWorkspaceId);
            // fallback - choose the predefined workspace
            if (!WorkspaceList.HasSelected)
                WorkspaceList.SelectItemByName("Digital Cardiac Specimen Repository");

            // Called even when the new list matches the old one.
            RegisterChange();
        }

        private IEnumerator LoadWorkspaceList()
        {
            // Listeners hear of a status only when it changes.
            UpdateLoadStatus(LoadStatus.Loading, alwaysNotifyObservers: false);
            // Asks the server for every workspace of the current user.
            var workspaceSearchRequest = new WebRequest(CoreApi.Workspace.GetWorkspaces);
            yield return workspaceSearchRequest.Send();
            // Only a successful request whose "data" is a JSON array replaces the list. Otherwise
            // the current list and selection stay as they were.
            if (workspaceSearchRequest.Status == TaskStatus.Successful
                && workspaceSearchRequest.GetResult<JObject>().GetValue("data") is JArray resultArray)
            {
                // A response whose data field is not an array is treated as a failed load.
                LoadWorkspaceList(resultArray.ToObject<List<JObject>>());
                UpdateLoadStatus(LoadStatus.LoadedFromServer, alwaysNotifyObservers: false);
            }
            else
            {
                UpdateLoadStatus(LoadStatus.Failed, alwaysNotifyObservers: false);
            }
        }

        public override CoroutineTask LoadFromServer()
        {
            return LoadWorkspaceList().AsSequentialTask("Loading workspace list");
        }
        
        public override void LoadFromCache()
        {
            // Only the workspace list and its selection are taken from the cached user. Profile
            // fields keep the values this object already has. Without a cache entry the status
            // becomes Failed and the list is left alone.
            var cachedUser = ReadFromCache<UserModel>();
            if (cachedUser == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            WorkspaceList.Clear();
            WorkspaceList.AddRange(cachedUser.WorkspaceList);
            // Uses the cached user's selected workspace or, when it has none, the id that user was
            // constructed with.
            WorkspaceList.SelectItemById(cachedUser.ActiveWorkspaceId);
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        public override CoroutineTask UpdateToServerTask()
        {
            // Sends only display name, professional title and institution. E-mail and the
            // thumbnail go through their own requests.
            return new WebRequest(CoreApi.User.Update, new Dictionary<string, object>
            {
                {"display_name", DisplayName},
                {"professional_title", ProfessionalTitle},
                {"institution", Institution}
            }).Send().AsSequentialTask("Updating user");
        }

        /// <summary>
        /// Accounts are made by sign-up, not uploaded.
        /// </summary>
        public override CoroutineTask UploadToServerTask()
        {
            return new SuccessfulEmptyTask();
        }

        public CoroutineTask SaveThumbnailToServer()
        {
            // The order matters. The file first gets a server file id, is then uploaded under that
            // id, and only after that is the user record pointed at it.
            return new SequentialTask(UpdateThumbnailFileId(),
                ThumbnailFile.UploadTask(),
                SignalThumbnailUpdated());
        }

        private IEnumerator UpdateThumbnailFileId()
        {
            var getFileIdRequest = new WebRequest(CoreApi.User.CreateThumbnail, new Dictionary<string, object>
            {
                {"file_name", ThumbnailFile.Name}
            });
            yield return getFileIdRequest.Send();
            // On failure, the thumbnail keeps the id it had before.
            if (getFileIdRequest.Status == TaskStatus.Successful)
            {
                var data = getFileIdRequest.GetResultField<JObject>("data");
                // The response nests the new id as data.file.file_id.
                var fileObject = data.SearchField<JObject>(new List<string>{"file"}, true);
                ThumbnailFile.UpdateId(fileObject.SearchField<string>(new List<string>{"file_id"}, true));
            }
        }
        private IEnumerator SignalThumbnailUpdated()
        {
            // Sends the id that UpdateThumbnailFileId set earlier in the same sequence.
            var updateRequest = new WebRequest(CoreApi.User.Update, new Dictionary<string, object>
            {
                {"thumbnail", ThumbnailFile.Id}
            });
            yield return updateRequest.Send();
        }
        
        public IEnumerator SetName(string name)
        {
            // As an iterator, nothing here runs until the coroutine is started. The local value is
            // then set and registered before the request is sent. It stays changed even if the
            // request fails, which is only logged.
            DisplayName = name;
            RegisterChange();
            var request = new WebRequest(CoreApi.User.Update, new Dictionary<string, object>
            {
                {"display_name", name}
            });
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("User display name updated to: " + name);
            }
            else
            {
                Logger.LogError("Failed to update user display name to: " + name);
            }
        }

        public IEnumerator SetEmail(string email)
        {
            // Works like SetName: the local e-mail is changed first, then sent on its own, and a
            // failure is only logged.
            Email = email;
            RegisterChange();
            var request = new WebRequest(CoreApi.User.Update, new Dictionary<string, object>
            {
                {"email", email}
            });
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("User email updated to: " + email);
            }
            else
            {
                Logger.LogError("Failed to update user email to: " + email);
            }
        }

        public IEnumerator SetProfessionalTitle(string title)
        {
            // Works like SetName: the local title is changed first, then sent as a single-field
            // update.
            ProfessionalTitle = title;
            RegisterChange();
            var request = new WebRequest(CoreApi.User.Update, new Dictionary<string, object>
            {
                {"professional_title", title}
            });
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("User professional title updated to: " + title);
            }
            else
            {
                Logger.LogError("Failed to update user professional title to: " + title);
            }
        }
        public IEnumerator SetInstitution(string institution)
        {
            // Works like SetName: the local institution is changed first, and a failed request
            // leaves it changed, with only a log entry.
            Institution = institution;
            RegisterChange();
            var request = new WebRequest(CoreApi.User.Update, new Dictionary<string, object>
            {
                {"institution", institution}
            });
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("User institution updated to: " + institution);
            }
            else
            {
                Logger.LogError("Failed to update user institution to: " + institution);
            }
        }
    }

}
