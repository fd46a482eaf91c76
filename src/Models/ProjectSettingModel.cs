/*
 * Holds one named project setting of a project, made of its splitscreen panels, the set of asset
 * settings active in it and a thumbnail file, and keeps that setting in step with the server. Data
 * comes in through one of the constructors or LoadFromCache. Both store asset-setting ids, and
 * InstantiateActiveAssetSettingsList resolves those ids against the project. Upload creates the
 * setting on the server and Update rewrites it. On success both adopt the id the server returns,
 * start one request per asset setting to link it (Update also unlinks old ones) and start the
 * three-step thumbnail save. ShallowCopy gives a copy a fresh local id and its own id set, and
 * either shares the splitscreen panels or clones their edited values, depending on its flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.Base;
using Dravinor.Collections;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Task = Dravinor.Tasks.CoroutineTask;
using static Dravinor.Tasks.Extensions;

namespace Dravinor.Models
{
  public class ProjectSettingModel : Model, IHasName, IHasThumbnail
  {
    /// <summary>
    /// Name used whenever a constructor receives a null name, as the single-argument constructor
    /// always does.
    /// </summary>
    private const string NAME_OF_NEW = "Default Project Setting";
    /// <summary>
    /// Created on first call to GetViewModel and reused after that.
    /// </summary>
    private ProjectSettingViewModel viewModel = null;
    /// <summary>
    /// Backing field for ThumbnailFile, so that the setter can register a change on each
    /// assignment.
    /// </summary>
    private SyncableFile thumbnailFile = null;

#region SERIALIZED PROPERTIES

    [JsonProperty("name")] public string Name { get; set; }

    [JsonProperty("CreatorId")] public string CreatorId { get; private set; }

    /// <summary>
    /// Ids of the asset settings active in this setting. ActiveAssetSettings holds the resolved
    /// models and is rebuilt from these ids by InstantiateActiveAssetSettingsList.
    /// </summary>
    public HashSet<string> ActiveAssetSettingIdList { get; private set; }

    [JsonProperty("Thumbnail")]
    public SyncableFile ThumbnailFile
    {
      get => thumbnailFile;
      // Every assignment registers a change, including the one the constructor makes and
      // assignments of the same file again.
      set
      {
        thumbnailFile = value;
        RegisterChange();
      }
    }

    /// <summary>
    /// True only when a file object exists and it has a DownloadUrl. A file that has an id but no
    /// DownloadUrl yet counts as no thumbnail.
    /// </summary>
    public bool HasThumbnail => ThumbnailFile is { DownloadUrl: { } };

    /// <summary>
    /// Written under "eye" as a list, while the constructor reads incoming "eye" data as a
    /// dictionary and keeps only its values.
    /// </summary>
    [JsonProperty("eye")] public List<SplitscreenSettingModel> SplitscreenSettings { get; private set; }

#endregion
#region IMPLICIT PROPERTIES

    public ProjectModel Project { get; private set; }

    /// <summary>
    /// Stays empty after construction unless the constructor received an id list;
    /// InstantiateActiveAssetSettingsList fills it.
    /// </summary>
    public HashSet<AssetSettingModel> ActiveAssetSettings { get; } = new();

    [JsonProperty]
    public string CreationTimeStamp { get; private set; } = null;

#endregion
#region DESERIALIZATION & CONSTRUCTION

    /// <summary>
    /// Every argument after project and id may be missing. When creatorId is missing, the current
    /// user's id is used, which is null if no user is signed in.
    /// </summary>
    [JsonConstructor]
    public ProjectSettingModel( ProjectModel project,
                                string id,
                                string name,
                                string creatorId = null,
                                string creationTimeStamp = null,
                                Dictionary<string, JObject> splitscreenSettings = null,
                                SyncableFile thumbnail = null,
                                string thumbnailFileId = null,
                                HashSet<string> activeAssetSettingIdList = null)
      : base(id, LoadStatus.NotLoaded, SaveStatus.NotSaved)
    {
      Project = project;
      Name = name ?? NAME_OF_NEW;
      CreatorId = creatorId ?? AppSession.CurrentUser?.Id;

      CreationTimeStamp = creationTimeStamp;

      // Without a file object, a Jpg file is built from thumbnailFileId, which may be null. Its
      // download is started here and is not awaited, so the thumbnail can arrive after
      // construction.
      ThumbnailFile = thumbnail ?? new SyncableFile(thumbnailFileId, FileType.Jpg);
      ThumbnailFile.OnPropertyChanged += RegisterChange;
      ThumbnailFile.DownloadTask().Start();

      SplitscreenSettings = new List<SplitscreenSettingModel>();
      // Only the dictionary's values are used and its keys are dropped. Each panel receives this
      // setting as its parent.
      if ( splitscreenSettings != null )
        foreach ( var settings in splitscreenSettings.Values )
          SplitscreenSettings.Add(new SplitscreenSettingModel(this, settings));

      // deserialize ActiveAssetSettingIdList
      ActiveAssetSettingIdList = activeAssetSettingIdList ?? new HashSet<string>();

      // When the list is null, which is the case for the JObject and single-argument constructors,
      // ActiveAssetSettings stays empty until InstantiateActiveAssetSettingsList is called, and
      // Project must hold its AssetSettings and AssetList by then.
      if ( activeAssetSettingIdList != null ) // only if deserialization, not if it's Default
        InstantiateActiveAssetSettingsList();
    }

    /// <summary>
    /// The first, default setting of a project, with the default name and a local id until it is
    /// saved.
    /// </summary>
    public ProjectSettingModel(ProjectModel project) : this(project, null, null)
    {
    }

    /// <summary>
    /// Reads each field under several alternative keys, and the thumbnail only by its file id.
    /// Linked asset-setting ids are collected after the chained constructor has already made an
    /// empty set.
    /// </summary>
    public ProjectSettingModel(JObject jsonObject, ProjectModel project)
      : this(project,
             jsonObject.SearchField<string>(new[] { "Id", "ProjectSettingId", "project_setting_id" }),
             jsonObject.SearchField<string>(new[] { "Name", "ProjectSettingName", "project_setting_name" }),
             jsonObject.SearchField<string>(new[] { "CreatorId", "Creator", "creator_id" }),
             jsonObject.SearchField<string>(new[]
             {
               "timeStamp", "CreationTimeStamp", "createdAt", "creation_timestamp", "created_at"
             }),
             jsonObject.SearchField<Dictionary<string, JObject>>(new[] { "eye", "splitscreenSetting" }),
             thumbnailFileId: jsonObject.SearchField<string>(new[] { "thumbnail_file", "thumbnail" }))
    {
      // deserialize ActiveAssetSettingIdList
      foreach ( var spec in jsonObject.SearchField<List<JObject>>(new[] { "asset_settings", "AssetSettings", "assetSettingList" }) ?? new List<JObject>() )
      {
        var setting_id = spec.SearchField<string>(new[] { "asset_setting_id", "id" });
        // Entries without an id, or with an empty id, are skipped, and duplicate ids collapse into
        // one because the target is a set.
        if ( !string.IsNullOrEmpty(setting_id) )
          ActiveAssetSettingIdList.Add(setting_id);
      }
    }

    /// <summary>
    /// Rebuilds the resolved set in two passes. First it takes each id found in
    /// Project.AssetSettings and drops unknown ids silently. Then, for every project asset with no
    /// setting in the set yet, it adds that asset's OriginalAssetSetting. Example: with assets A
    /// and B and one id naming a setting of A, the set ends with that setting plus B's original
    /// setting. The added value is null when B's view model has no ActiveAssetSettingViewModel.
    /// </summary>
    internal void InstantiateActiveAssetSettingsList()
    {
      // Clearing first keeps repeated calls from keeping settings whose ids have since left the
      // list.
      ActiveAssetSettings.Clear();
      // deserialize ActiveAssetSettingIdList
      foreach ( var asset_setting_id in ActiveAssetSettingIdList )
      {
        if ( Project.AssetSettings.TryGetValue(asset_setting_id, out var assetSetting) )
          ActiveAssetSettings.Add(assetSetting);
      }

      // add Original Settings
      foreach ( var assetModel in Project.AssetList.Where(assetModel =>
                                                            ActiveAssetSettings.ToList().Find(assetSetting => assetSetting.Asset == assetModel) == null) )
        ActiveAssetSettings.Add(assetModel.GetViewModel().ActiveAssetSettingViewModel?.OriginalAssetSetting);
    }

#endregion
#region SERVER INTERACTION

    /// <summary>
    /// Returns the task without starting it; the caller must start it. Nothing local changes.
    /// </summary>
    public CoroutineTask Delete()
    {
      var webRequest = new WebRequest(CoreApi.ProjectSetting.Delete, null
                                    , new Dictionary<string, object>
                                    {
                                      { "workspace_id", AppSession.CurrentWorkspace.Id }
                                      , { "project_id", Project.Id }
                                      , { "setting_id", Id }
                                    });

      return webRequest.Send().AsSequentialTask();
    }

    /// <summary>
    /// Links one asset setting to this setting on the server. A failure is only logged; it is not
    /// retried and the save status stays as it is.
    /// </summary>
    private IEnumerator AddAssetSetting(AssetSettingModel assetSetting)
    {
      var webRequest = new WebRequest(CoreApi.ProjectSetting.AddAssetSetting, null
                                    , new Dictionary<string, object>
                                    {
                                      { "workspace_id", AppSession.CurrentWorkspace.Id }
                                      , { "project_id", Project.Id }
                                      , { "setting_id", Id }
                                      , { "asset_setting_id", assetSetting.Id }
                                    });

      yield return webRequest.Send();

      if ( webRequest.Status == TaskStatus.Successful )
      {
        Logger.LogDebug(webRequest.ResultString, this);
        Logger.LogDebug("Asset Setting added", this);

        RegisterChange();
      }
      else
      {
        Logger.LogError("Failed to add asset setting '" + assetSetting.Name + "'. Response: " + webRequest.ResultString);
      }
    }

    /// <summary>
    /// Counterpart of AddAssetSetting that unlinks by id, with the same failure handling.
    /// </summary>
    private IEnumerator RemoveAssetSetting(string assetSettingId)
    {
      var webRequest = new WebRequest(CoreApi.ProjectSetting.RemoveAssetSetting, null
                                    , new Dictionary<string, object>
                                    {
                                      { "workspace_id", AppSession.CurrentWorkspace.Id }
                                      , { "project_id", Project.Id }
                                      , { "setting_id", Id }
                                      , { "asset_setting_id", assetSettingId }
                                    });

      yield return webRequest.Send();

      if ( webRequest.Status == TaskStatus.Successful )
      {
        Logger.LogDebug(webRequest.ResultString, this);

        RegisterChange();
      }
      else
      {
        Logger.LogError("Failed to remove asset setting '" + assetSettingId + "'. Response: " + webRequest.ResultString);
      }
    }

    /// <summary>
    /// Project settings come with their project; there is no request for one setting.
    /// </summary>
    public override CoroutineTask LoadFromServer() => new SuccessfulEmptyTask();

    /// <summary>
    /// When nothing is cached, the status becomes Failed and every field keeps its value.
    /// ThumbnailFile and Project are never taken from the cache.
    /// </summary>
    public override void LoadFromCache()
    {
      var cachedSetting = ReadFromCache<ProjectSettingModel>();
      if ( cachedSetting == null )
      {
        UpdateLoadStatus(LoadStatus.Failed);
        return;
      }
      Name = cachedSetting.Name;
      CreatorId = cachedSetting.CreatorId;
      CreationTimeStamp = cachedSetting.CreationTimeStamp;
      // The list is taken from the cached instance as it is, not copied.
      SplitscreenSettings = cachedSetting.SplitscreenSettings;
      ActiveAssetSettingIdList = cachedSetting.ActiveAssetSettingIdList;
      // The cached ids are resolved against the current Project, which must already hold its
      // assets.
      InstantiateActiveAssetSettingsList();
      UpdateLoadStatus(LoadStatus.LoadedFromCache);
    }

    public override CoroutineTask UpdateToServerTask() => Update().AsSequentialTask();

    public override CoroutineTask UploadToServerTask() => Upload().AsSequentialTask();

    /// <summary>
    /// Creates the setting on the server from its name and the panels, sent as a JSON string under
    /// "eye".
    /// </summary>
    private IEnumerator Upload()
    {
      UpdateSaveStatus(SaveStatus.Saving);

      Dictionary<string, object> eyeData = new();
      foreach ( SplitscreenSettingModel splitscreen in this.SplitscreenSettings )
      {
        // TryAdd keeps only the first panel for each PanelId. For example, when two panels have
        // PanelId "1", only the first one is sent.
        eyeData.TryAdd(splitscreen.PanelId, splitscreen.GetData());
      }

      //create new setting in server
      var createProjectSettingWebRequest = new WebRequest(CoreApi.ProjectSetting.Create, new Dictionary<string, object>
      {
        { "name", Name }
      , { "eye", JsonConvert.SerializeObject(eyeData) }
      }, new Dictionary<string, object>
                                            {
                                              { "workspace_id", AppSession.CurrentWorkspace.Id }
                                              , { "project_id", Project.Id }
                                            });

      yield return createProjectSettingWebRequest.Send();

      if ( createProjectSettingWebRequest.Status == TaskStatus.Successful )
      {
        // When "data" holds no id, the local id is kept and the rest of the save still runs.
        if (
          createProjectSettingWebRequest.GetResultField<Dictionary<string, object>>("data")
                                        .TryGetValue("id", out var newId) )
        {
          var id = (string)newId;

          Logger.LogDebug("setting new id " + id, this);
          // The model and its view model are updated together so that both carry the same id.
          UpdateId(id);
          GetViewModel().UpdateId(id);
        }

        // create and connect new asset settings to server
        foreach ( var assetSetting in ActiveAssetSettings )
        {
          // These requests are started, not awaited. The save status below is therefore set before
          // they finish, and their failures do not change it.
          if ( !AppResource.IsLocalData(assetSetting) ) // skip adding "Original Asset" since server creates one by default
            AddAssetSetting(assetSetting).AsSequentialTask().Start();
        }

        Logger.LogDebug(createProjectSettingWebRequest.ResultString, this);

        // The thumbnail save is also started without waiting for it.
        SaveThumbnailToServer().Start();
        UpdateSaveStatus(SaveStatus.SavedToServer);
      }
      else
      {
        UpdateSaveStatus(SaveStatus.Failed);
        Logger.LogError("Failed to save project setting '" + this.Name + "'. Response: " + createProjectSettingWebRequest.ResultString);
      }
    }

    /// <summary>
    /// Works like Upload but targets the existing setting id, and it also unlinks asset settings
    /// that the view model reports as old.
    /// </summary>
    private IEnumerator Update()
    {
      UpdateSaveStatus(SaveStatus.Saving);

      Dictionary<string, object> eyeData = new();
      foreach ( SplitscreenSettingModel splitscreen in this.SplitscreenSettings )
      {
        // Panels whose PanelId is "0" are left out of the update body, although Upload sends them.
        if ( splitscreen.PanelId == "0" ) continue;
        eyeData.TryAdd(splitscreen.PanelId, splitscreen.GetData());
      }

      var projectSettingWebRequest = new WebRequest(CoreApi.ProjectSetting.Update, new Dictionary<string, object>
      {
        { "name", Name }
      , { "eye", JsonConvert.SerializeObject(eyeData) }
      }, new Dictionary<string, object>
                                         {
                                           { "workspace_id", AppSession.CurrentWorkspace.Id }
                                           , { "project_id", Project.Id }
                                           , { "setting_id", Id }
                                         });

      yield return projectSettingWebRequest.Send();

      if ( projectSettingWebRequest.Status == TaskStatus.Successful )
      {
        if ( projectSettingWebRequest.GetResultField<Dictionary<string, object>>("data")
                                     .TryGetValue("id", out var newId) )
        {
          var id = (string)newId;

          Logger.LogDebug("setting new id " + id, this);
          UpdateId(id);
          GetViewModel().UpdateId(id);
        }

        // create and connect new asset settings to server
        foreach ( var assetSetting in ActiveAssetSettings )
        {
          if ( !AppResource.IsLocalData(assetSetting) ) // skip adding "Original Asset" since server creates one by default
            AddAssetSetting(assetSetting).AsSequentialTask().Start();
        }

        // disconnect old asset settings from server
        foreach ( var removeAssetId in GetViewModel().GetOldAssetSettingIds().Where(removeAssetId => !string.IsNullOrEmpty(removeAssetId)) )
        {
          // Local-only ids were never on the server, so no removal request is sent for them. Empty
          // ids were already filtered out above.
          if ( !AppResource.IsLocalId(removeAssetId) )
            RemoveAssetSetting(removeAssetId).AsSequentialTask().Start();
        }

        Logger.LogDebug(projectSettingWebRequest.ResultString, this);

        SaveThumbnailToServer().Start();
        UpdateSaveStatus(SaveStatus.SavedToServer);
      }
      else
      {
        UpdateSaveStatus(SaveStatus.Failed);
        Logger.LogError("Failed to save project setting '" + this.Name + "'. Response: " + projectSettingWebRequest.ResultString);
      }
    }

    /// <summary>
    /// The steps run in order: fetch a server file id, upload the file under that id, then tell the
    /// setting which file is its thumbnail.
    /// </summary>
    public CoroutineTask SaveThumbnailToServer()
    {
      return new SequentialTask(UpdateThumbnailFileId(), ThumbnailFile.UploadTask(), SignalThumbnailUpdated());
    }

    /// <summary>
    /// Asks the server for a thumbnail file record and gives ThumbnailFile the returned file_id. On
    /// failure nothing changes. Uses the project's workspace id, not the session's current
    /// workspace.
    /// </summary>
    private IEnumerator UpdateThumbnailFileId()
    {
      var webRequest
        = new WebRequest(CoreApi.ProjectSetting.CreateThumbnail, null
                       , new Dictionary<string, object>
                       {
                         { "workspace_id", Project.Workspace.Id }
                         , { "project_id", Project.Id }
                         , { "setting_id", Id }
                       });

      yield return webRequest.Send();

      if ( webRequest.Status == TaskStatus.Successful )
      {
        var file = webRequest.GetResultField<JObject>("data")
                             .SearchField<JObject>(new List<string> { "file" });
        ThumbnailFile.UpdateId(file.SearchField<string>(new List<string> { "file_id" }));
        GetViewModel().RegisterChange();
      }
    }

    /// <summary>
    /// Writes the file id into the setting's thumbnail_file field. The response is not checked.
    /// </summary>
    private IEnumerator SignalThumbnailUpdated()
    {
      var webRequest = new WebRequest(CoreApi.ProjectSetting.Update
                                    , new Dictionary<string, object> { { "thumbnail_file", (this.ThumbnailFile.Id) }, }
                                    , new Dictionary<string, object>
                                    {
                                      { "workspace_id", Project.Workspace.Id }
                                      , { "project_id", Project.Id }
                                      , { "setting_id", Id }
                                    });

      yield return webRequest.Send();
    }


#endregion
#region VIEW

    /// <summary>
    /// Creates the view model lazily, so each model has at most one.
    /// </summary>
    public ProjectSettingViewModel GetViewModel()
    {
      return viewModel ?? (viewModel = new ProjectSettingViewModel(this));
    }

#endregion
#region SPLITSCREEN SETTING WORK

    /// <summary>
    /// With the flag set, each panel is cloned from its view model's edited values. Without it, the
    /// new list holds the same panel objects.
    /// </summary>
    private List<SplitscreenSettingModel> CopyEditedSplitscreenSettings(bool doesDeepCopy = false)
    {
      List<SplitscreenSettingModel> splitscreenList = null;
      if ( doesDeepCopy )
      {
        splitscreenList = new List<SplitscreenSettingModel>();

        foreach ( var splitscreenSetting in SplitscreenSettings )
        {
          // Takes the edited values, which may not have been applied to the panel yet.
          splitscreenList.Add(splitscreenSetting.GetViewModel(false).EditedSplitscreen.ShallowCopy());
        }
      }
      else
      {
        // Only the list is new, so changes to a panel through the copy also show in this setting.
        splitscreenList = new List<SplitscreenSettingModel>(SplitscreenSettings);
      }

      return splitscreenList;
    }

    public void ApplyAllEditedSplitscreenSettingValues() =>
      SplitscreenSettings.ForEach(splitscreenSetting => splitscreenSetting.GetViewModel(false).ApplyEditedValues());

    public void ResetAllEditedSplitscreenSettingValues() =>
      SplitscreenSettings.ForEach(splitscreenSetting => splitscreenSetting.GetViewModel(false).ResetEditedValues());

    /// <summary>
    /// Appends a panel with fixed values for every argument except assetIds, panelId and
    /// visibility. No change is registered.
    /// </summary>
    public SplitscreenSettingModel AddSplitscreenSetting(List<string> assetIds, string panelId, bool visibility)
    {
      SplitscreenSettingModel splitscreenSetting =
        new SplitscreenSettingModel(panelId, assetIds, TwoPaneSplitViewOrientation.Vertical, Vector2.zero, 0, true, default, visibility);
      SplitscreenSettings.Add(splitscreenSetting);
      return splitscreenSetting;
    }
#endregion
#region OVERRIDE METHODS

    /// <summary>
    /// The copy gets a new local id and its own copy of the id set, which the constructor resolves
    /// at once. It gets a new empty thumbnail file, not this one. The initializer then replaces the
    /// constructor's empty panel list.
    /// </summary>
    public ProjectSettingModel ShallowCopy(bool doesDeepCopy = false)
    {
      return new ProjectSettingModel(Project, AppResource.GenerateLocalId(), Name, CreatorId, CreationTimeStamp,
                                     activeAssetSettingIdList: new HashSet<string>(ActiveAssetSettingIdList))
      {
        SplitscreenSettings = CopyEditedSplitscreenSettings(doesDeepCopy)
      };
    }

    /// <summary>
    /// Overwrites only the target's panels and active asset settings and rebuilds its resolved set.
    /// The target's name, id and thumbnail stay as they are.
    /// </summary>
    public void ShallowCopy(ProjectSettingModel projectSettingModel, bool doesDeepCopy = false)
    {
      projectSettingModel.SplitscreenSettings = CopyEditedSplitscreenSettings(doesDeepCopy);
      projectSettingModel.ActiveAssetSettingIdList = new HashSet<string>(ActiveAssetSettingIdList);
      projectSettingModel.InstantiateActiveAssetSettingsList();
    }
#endregion
  }
}
