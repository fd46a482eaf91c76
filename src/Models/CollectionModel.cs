/*
 * Models a named, ordered list of projects inside a workspace and keeps it in step with the
 * server. ProjectIDs is the form that is sent and cached; ProjectList holds the ids resolved
 * against the workspace's own project list, and ids with no match are dropped. Removing,
 * reordering or replacing projects changes ProjectList first, rebuilds ProjectIDs from it, starts
 * a background update request and registers a change. A collection made locally has a null id
 * until CreateCollection posts it and takes the server's id. Loading from the server does nothing,
 * because collections arrive with the workspace.
 */
using System.Collections;
using System.Collections.Generic;
using Dravinor.Collections;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Linq;

namespace Dravinor.Models
{
    /// <summary>
    /// A list of several project, containing user defined information
    ///</summary>
    public class CollectionModel : Model, Base.IHasName
    {
        /// <summary>
        /// Used as the name when the local constructor is given a null name.
        /// </summary>
        private const string OFFLINE_NAME = "Local Collection";

        [JsonProperty] public string Name { get; private set; }
        [JsonProperty] public string Description { get; private set; }
        [JsonProperty] public string ListType { get; private set; }
        [JsonProperty] public string[] ProjectIDs { get; private set; }
        [JsonProperty] public string CreatedAt { get; private set; }
        public WorkspaceModel Workspace { get; }
        public SelectionList<ProjectModel> ProjectList { get; private set; } = new SelectionList<ProjectModel>();
        /// <summary>
        /// Set to true after a reorder or a full replacement of the projects; nothing in this class
        /// sets it back to false.
        /// </summary>
        public bool ForceRefresh = false;

        /// <summary>
        /// The parameter names list_type, project_ids and created_at match the JSON keys, which
        /// lets Json.NET bind them. A null workspace falls back to the session's current workspace.
        /// </summary>
        [JsonConstructor]
        public CollectionModel(WorkspaceModel workspace, string id, string name, string description, string list_type,
            string[] project_ids, string created_at = null) : base(id)
        {
            Workspace = workspace ?? AppSession.CurrentWorkspace;

            this.Name = name;
            this.Description = description;
            this.ListType = list_type;
            this.ProjectIDs = project_ids;
            this.CreatedAt = created_at;

            ProjectList.Clear();
            // For example, ids [a, b, c] in a workspace that only holds a and c give ProjectList
            // [a, c], while ProjectIDs still has three entries.
            if (ProjectIDs != null && ProjectIDs.Length > 0)
            {
                foreach (var projectId in ProjectIDs)
                {
                    var project = Workspace.ProjectList.Find((item) => { return item.Id == projectId; });
                    if (project != null)
                    {
                        ProjectList.Add(project);
                    }
                }
            }
        }

        public CollectionModel(WorkspaceModel workspace, JObject collectionJObject) : this(workspace,
            collectionJObject.SearchField<string>("id"), collectionJObject.SearchField<string>("name"),
            collectionJObject.SearchField<string>("description"),
            collectionJObject.SearchField<string>("list_type"),
            collectionJObject.SearchField<string[]>("project_ids"),
            collectionJObject.SearchField<string>("created_at"))
        {
            // The chained constructor has already filled the list, so it is cleared first; without
            // that, every project would be added twice.
            ProjectList.Clear();
            if (ProjectIDs != null && ProjectIDs.Length > 0)
            {
                foreach (var projectId in ProjectIDs)
                {
                    var project = Workspace.ProjectList.Find((item) => { return item.Id == projectId; });
                    if (project != null)
                    {
                        ProjectList.Add(project);
                    }
                }
            }
        }

        /// <summary>
        /// A new collection made in the app; it keeps a local id until CreateCollection stores it
        /// on the server.
        /// </summary>
        public CollectionModel(WorkspaceModel workspace, string name, string note, string collectionType,
            string[] projectIds) : this(workspace, null, name ?? OFFLINE_NAME, note, collectionType, projectIds)
        {
        }

        /// <summary>
        /// Skips projects that are already downloaded or still loading, and the rest download in
        /// parallel. An empty collection gives a ParallelTask with no subtasks.
        /// </summary>
        public CoroutineTask DownloadProjectsTask()
        {
            Logger.LogDebug($"Downloading assets of project: {Name}", this);
            ParallelTask allDownload = new ParallelTask();
            foreach (ProjectModel project in ProjectList)
            {
                if (!project.IsDownloaded && project.LoadStatus != LoadStatus.Loading)
                {
                    allDownload.AddSubtask(project.DownloadAssetsTask());
                }
            }

            return allDownload;
        }

        /// <summary>
        /// The list type is sent as ListType, "curriculum" when none was given. The status goes
        /// from Saving to saved or failed, and on failure the local id stays as it was.
        /// </summary>
        public IEnumerator CreateCollection()
        {
            UpdateSaveStatus(SaveStatus.Saving);

            var api = CoreApi.Collection.CreateCollection;

            Dictionary<string, object> postDict = new Dictionary<string, object>()
            {
                { "name", Name },
                { "description", Description },
                { "list_type", ListType ?? "curriculum" },
                { "project_ids", ProjectIDs }
            };

            var parameters = new Dictionary<string, object>()
            {
                { "workspace_id", Workspace.Id },
            };

            var request = new WebRequest(api, postDict, parameters);
            yield return request.Send();

            if (request.Status == TaskStatus.Successful)
            {
                // The new id is read from data.id in the response body.
                var id = request.GetResult<JObject>().Value<JObject>("data").Value<string>("id");
                UpdateId(id);
                UpdateSaveStatus(SaveStatus.SavedToServer);
            }
            else
            {
                UpdateSaveStatus(SaveStatus.Failed);
            }
        }

        /// <summary>
        /// The server delete starts in the background, and the collection is removed from the
        /// workspace straight away without waiting for the result.
        /// </summary>
        public void Delete()
        {
            DeleteFromServer().StartAsCoroutine();
            Workspace.RemoveCollection(this);
        }

        private IEnumerator DeleteFromServer()
        {
            CoreApi api = CoreApi.Collection.DeleteCollection;
            // Construct url parameters
            var parameters = new Dictionary<string, object>
            {
                { "list_id", Id },
                { "workspace_id", Workspace.Id }
            };

            WebRequest request = new WebRequest(api, queryParameters: parameters);
            yield return request.Send();
            if (request.Status == TaskStatus.Successful)
            {
                Logger.LogDebug($"Colletion {Name} deleted successfully.");
            }
            else
            {
                Logger.LogError($"Failed to delete Colletion {Name}.");
            }
        }

        /// <summary>
        /// The local value is changed and announced before the request is sent, and the request's
        /// result does not change it back.
        /// </summary>
        public IEnumerator ChangeDescription(string description)
        {
            Description = description;
            RegisterChange();

            CoreApi api = CoreApi.Collection.UpdateCollection;
            // Construct url parameters.
            var postDict = new Dictionary<string, object>()
            {
                { "description", description },
            };
            var parameters = new Dictionary<string, object>()
            {
                { "workspace_id", Workspace.Id },
                { "list_id", Id },
            };
            WebRequest request = new WebRequest(api, postDict, parameters);
            yield return request.Send(new ProgressTracker("", "", null, ProgressTracker.AggregationMethod.Total));
        }

        /// <summary>
        /// Works like ChangeDescription, but sends only the name field.
        /// </summary>
        public IEnumerator ChangeName(string name)
        {
            Name = name;
            RegisterChange();

            CoreApi api = CoreApi.Collection.UpdateCollection;
            // Construct url parameters.
            var postDict = new Dictionary<string, object>()
            {
                { "name", name },
            };
            var parameters = new Dictionary<string, object>()
            {
                { "workspace_id", Workspace.Id },
                { "list_id", Id },
            };
            WebRequest request = new WebRequest(api, postDict, parameters);

            yield return request.Send(new ProgressTracker("", "", null, ProgressTracker.AggregationMethod.Total));
        }

        /// <summary>
        /// Because ProjectIDs is rebuilt from ProjectList, ids that never resolved to a project are
        /// dropped from what is sent.
        /// </summary>
        public void RemoveProject(ProjectModel project)
        {
            ProjectList.Remove(project);
            ProjectIDs = ProjectList.Select((a) => { return a.Id; }).ToArray();
            RegisterChange();

            UpdateProjectToServer().StartAsCoroutine();
        }

        /// <summary>
        /// The two positions are swapped, not moved: [A, B, C, D] with fromIndex 0 and toIndex 2
        /// becomes [C, B, A, D]. Indexes that are out of range or equal leave everything unchanged.
        /// </summary>
        public void MakeReorderedProject(int fromIndex, int toIndex)
        {
            if (fromIndex < 0 || fromIndex >= ProjectList.Count || toIndex < 0 || toIndex >= ProjectList.Count ||
                fromIndex == toIndex)
            {
                return;
            }

            var oldItem = ProjectList[fromIndex];
            ProjectList[fromIndex] = ProjectList[toIndex];
            ProjectList[toIndex] = oldItem;

            ProjectIDs = ProjectList.Select((p) => { return p.Id; }).ToArray();

            UpdateProjectToServer().StartAsCoroutine();
            ForceRefresh = true;
            RegisterChange();
        }

        /// <summary>
        /// Replaces the contents in the order given, and that order becomes the collection's
        /// project order on the server.
        /// </summary>
        public void UpdateProject(List<ProjectModel> projectList)
        {
            ProjectList.Clear();
            projectList.ForEach((project) => { ProjectList.Add(project); });
            ProjectIDs = ProjectList.Select((project) => { return project.Id; }).ToArray();

            UpdateProjectToServer().StartAsCoroutine();
            ForceRefresh = true;
            RegisterChange();
        }

        /// <summary>
        /// Sends only project_ids, the full ordered list, so the server order matches ProjectList.
        /// </summary>
        private IEnumerator UpdateProjectToServer()
        {
            UpdateSaveStatus(SaveStatus.Saving);

            var api = CoreApi.Collection.UpdateCollection;

            var postDict = new Dictionary<string, object>()
            {
                { "project_ids", ProjectIDs },
            };

            var parameters = new Dictionary<string, object>()
            {
                { "workspace_id", Workspace.Id },
                { "list_id", Id },
            };

            var request = new WebRequest(api, postDict, parameters);

            yield return request.Send();
        }

        /// <summary>
        /// Collections come with the workspace details (WorkspaceModel.Load); there is no request
        /// for one collection.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            return new SuccessfulEmptyTask();
        }

        public override void LoadFromCache()
        {
            var cachedCollection = ReadFromCache<CollectionModel>();
            if (cachedCollection == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            // Copies the stored values over this instance, keeping its id and workspace.
            Name = cachedCollection.Name;
            Description = cachedCollection.Description;
            ListType = cachedCollection.ListType;
            CreatedAt = cachedCollection.CreatedAt;
            ProjectIDs = cachedCollection.ProjectIDs;
            // The projects are looked up again in this collection's own workspace.
            ProjectList.Clear();
            // A cached entry with no project ids gives an empty list.
            foreach (var projectId in ProjectIDs ?? new string[0])
            {
                var project = Workspace.ProjectList.Find(item => item.Id == projectId);
                if (project != null)
                {
                    ProjectList.Add(project);
                }
            }
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Sends the name, the description and the ordered project ids in one update.
        /// </summary>
        public override CoroutineTask UpdateToServerTask()
        {
            // One request carries all three fields, so the server's copy matches the local name,
            // description and order together.
            var postDict = new Dictionary<string, object>()
            {
                { "name", Name },
                { "description", Description },
                { "project_ids", ProjectIDs },
            };
            var parameters = new Dictionary<string, object>()
            {
                { "workspace_id", Workspace.Id },
                { "list_id", Id },
            };
            return new WebRequest(CoreApi.Collection.UpdateCollection, postDict, parameters).Send()
                .AsSequentialTask($"Updating collection {Name}");
        }

        public override CoroutineTask UploadToServerTask()
        {
            // A new collection is created with a POST instead of updated, and it gets its id from
            // the response.
            return CreateCollection().AsSequentialTask($"Creating collection {Name}");
        }
    }
}
