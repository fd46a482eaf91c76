/*
 * Base for persisted models. Each one has an Id, a LoadStatus and a SaveStatus that notify
 * observers only when they change, and a cache file under the user directory named from its class
 * and Id. Load and Save choose between the server and the cache from AppSession.IsOnline;
 * subclasses implement the four abstract server and cache operations. SaveToServerTask sends
 * locally generated models through UploadToServerTask and synced ones through UpdateToServerTask.
 * JSON serialization is opt-in, so only members marked JsonProperty are written or read.
 */
using Dravinor.Base;
using Dravinor.Tasks;
using Newtonsoft.Json;
using System.IO;
using System;
using System.Collections.Generic;

namespace Dravinor.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Model : Observable, IHasId
    {
        [JsonProperty]
        public string Id { get; protected set; }
        protected bool IsLocalData => AppResource.IsLocalData(this);

        public LoadStatus LoadStatus { get; private set; }
        public SaveStatus SaveStatus { get; private set; }
        /// <summary>
        /// True for either loaded state, whether the data came from the cache or the server.
        /// </summary>
        public bool IsLoaded => LoadStatus == LoadStatus.LoadedFromCache || LoadStatus == LoadStatus.LoadedFromServer;
        
        protected virtual string LocalDir
        {
            get
            {
                // The class name minus a trailing "Model" plus the Id: AssetModel with Id abc
                // gives Asset_abc. A class named exactly Model keeps its name, because the length
                // check fails.
                var modelClassName = GetType().Name;
                if (modelClassName.Length > "Model".Length &&
                    modelClassName.EndsWith("Model"))
                {
                    modelClassName = modelClassName[..^"Model".Length];
                }

                var localDirPath = modelClassName + "_" + Id;
                return Path.Combine(AppResource.GetUserDir(), localDirPath);
            }
        }
        
        protected virtual string LocalJsonFile => Path.Combine(LocalDir, Id + ".json");

        protected Model(string id = null, LoadStatus loadStatus = LoadStatus.NotLoaded, SaveStatus saveStatus = SaveStatus.NotSaved)
        {
            // A null id gets a locally generated one, which later makes IsLocalData true for this
            // model.
            Id = id ?? AppResource.GenerateLocalId();
            LoadStatus = loadStatus;
            SaveStatus = saveStatus;
        }

        protected void UpdateId(string newId)
        {
            // Setting the same id is a no-op and sends no notification.
            if (newId == Id)
            {
                return;
            }
            
            // Only models whose id is still local may be renamed; any other model throws here.
            if (!IsLocalData)
            {
                throw new InvalidOperationException(
                    "Modifying IDs of synced objects is not allowed.");
            }

            Id = newId;
            RegisterChange();
        }

        protected virtual void UpdateLoadStatus(
            LoadStatus loadStatus, bool alwaysNotifyObservers=false)
        {
            // Observers hear about a status change only when the value differs, unless
            // alwaysNotifyObservers forces it.
            if (LoadStatus != loadStatus || alwaysNotifyObservers)
            {
                LoadStatus = loadStatus;
                RegisterChange();
            }
        }
        
        protected virtual void UpdateSaveStatus(
            SaveStatus saveStatus, bool alwaysNotifyObservers=false)
        {
            if (SaveStatus != saveStatus || alwaysNotifyObservers)
            {
                SaveStatus = saveStatus;
                RegisterChange();
            }
        }

        public virtual void Load(bool forceReload = false)
        {
            try
            {
                if (AppSession.IsOnline)
                {
                    // When online, data previously loaded from the cache is still refreshed from
                    // the server; only a prior server load is skipped.
                    if (LoadStatus != LoadStatus.LoadedFromServer || forceReload)
                    {
                        LoadFromServer().Queue(this, TaskType.MetaDownload);
                    }
                }
                else if (!IsLoaded || forceReload)
                {
                    // When offline, the cache is read only if nothing is loaded yet or a reload is
                    // forced.
                    LoadFromCache();
                }
            }
            catch (Exception e)
            {
                // Exceptions from queuing or cache loading are logged and not rethrown to the
                // caller.
                Logger.LogError(e);
            }
        }

        protected virtual void SaveToCache()
        {
            if (!SaveJsonFile(LocalJsonFile, true))
            {
                Logger.LogWarning(
                    $"Unable to save JSON data to '{LocalJsonFile}'.", this);
            }
        }

        public virtual void Save()
        {
            Logger.LogDebug("Saving model");
            try
            {
                if (AppSession.IsOnline)
                {
                    Logger.LogDebug("saving to server");
                    // When online and caching is allowed, the model is both queued for the server
                    // and written to the cache.
                    SaveToServerTask().Queue(this, TaskType.MetaUpload);
                }

                if (AppConfig.CachingAllowed)
                {
                    SaveToCache();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }
        
        public CoroutineTask SaveToServerTask()
        {
            // A model whose id is still local has never been created on the server, so it is
            // uploaded; otherwise it is updated.
            return IsLocalData ? UploadToServerTask() : UpdateToServerTask();
        }

        /// <summary>
        /// The model as SaveToCache last wrote it, or null when there is no cache file.
        /// </summary>
        protected T ReadFromCache<T>() where T : Model
        {
            return File.Exists(LocalJsonFile) ? NewFromJson<T>(File.ReadAllText(LocalJsonFile)) : null;
        }

        public abstract CoroutineTask LoadFromServer();
        public abstract void LoadFromCache();

        public abstract CoroutineTask UpdateToServerTask();
        public abstract CoroutineTask UploadToServerTask();
    }
}
