/*
 * Tracks one file that may exist locally, on the server, or in both places, with a SyncStatus
 * describing how the two copies relate. Every tracked change goes through RegisterChange, which
 * rewrites a JSON metadata file beside the data and raises OnPropertyChanged. SyncTask picks a
 * direction from the status: Outdated or Unknown lead to DownloadTask, Newer or Local lead to
 * UploadTask. Each task is a sequence of coroutine steps: fetch a presigned URL from the file-info
 * endpoint, move the bytes, then set the final status from the sequence result. A reader-writer
 * lock guards content access, and the Syncing status works as a per-object gate that other
 * transfers wait on, one frame at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Dravinor.Base;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Path = Dravinor.IO.Path;
using File = Dravinor.IO.File;

namespace Dravinor.Data
{

    /// <summary>
    /// A file which may or may not have local or remote data, and may not be in sync with remote file.
    /// </summary>
    public class SyncableFile : Serializable, IHasName, IHasId
    {

        private const string META_EXTENSION = ".cardioscape";
        /// <summary>
        /// A URL that expires within this many seconds counts as unusable, so no download starts
        /// with less than three minutes left on its link.
        /// </summary>
        private const double MIN_SECONDS_TO_URL_EXPIRY = 180;

        private FileType fileType;
        private SyncStatus syncStatus;
        /// <summary>
        /// Lets several content reads run together but makes writes exclusive; metadata saves from
        /// property setters are not taken under it.
        /// </summary>
        private readonly ReaderWriterLockSlim readWriteLock = new();

        public event Action OnPropertyChanged = () => { };

        [JsonProperty]
        public string Id { get; private set; }

        [JsonProperty]
        public FileType FileType
        {
            get => fileType;
            private set
            {
                if (fileType != value)
                {
                    // The path is captured before the assignment because LocalPath takes its
                    // extension from fileType; the move keeps the data at the path that matches
                    // the new type.
                    string prevPath = LocalPath;
                    fileType = value;

                    // move previous file to the new file extension
                    File.Move(prevPath, LocalPath, true, false);
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Id plus the lowercase dotted type name; e.g. Id "a1" with a type named Xyz gives
        /// "a1.xyz", and an Undefined type gives just "a1".
        /// </summary>
        public string Name => Id + fileType.GetExtension();

        [JsonProperty]
        public string LocalDir { get; private set; }

        [JsonProperty]
        public string DownloadUrl { get; private set; }

        [JsonProperty(nameof(DownloadUrlExpireTime))]
        public DateTime? DownloadUrlExpireTime { get; private set;}

        public DateTime? CreationTime { get; private set; }

        public DateTime? UpdateTime { get; private set; }

        public string UploadUrl { get; private set; }

        /// <summary>
        /// -1 means the size is unknown; in JSON this is stored as "Size".
        /// </summary>
        [JsonProperty("Size")] public long SizeInBytes { get; private set; } = -1;

        [JsonProperty]
        public string SHA256Checksum { get; private set; }

        private string MetaFile => Path.Combine(LocalDir, Id + META_EXTENSION);

        public string LocalPath => LocalDir != null && Name != null ? Path.Combine(LocalDir, Name) : null;

        public bool LocalFileExists => File.Exists(LocalPath);

        public bool IsDownloaded => LocalFileExists;

        /// <summary>
        /// The sync status of the file as a whole. If either the file info or
        /// the file data are not in "Synced" status, the file will be marked as
        /// "Outdated". The file type and size must match between local and
        /// remote files for the file info to be considered "Synced".
        /// </summary>
        [JsonProperty]
        public SyncStatus SyncStatus
        {
            get => syncStatus;
            private set
            {
                if (syncStatus != value)
                {
                    syncStatus = value;
                    RegisterChange();
                }
            }
        }

        [JsonConstructor]
        public SyncableFile(string id, FileType fileType = FileType.Undefined, string localDir = null,
            string checksum = null, long? size = null, string downloadUrl = null, string downloadUrlExpireTime = null,
            string creationTime = null, string updateTime = null, SyncStatus? syncStatus = null)
        {
            // A missing id is replaced by a locally generated one.
            Id = id ?? AppResource.GenerateLocalId();
            LocalDir = string.IsNullOrEmpty(localDir) ? DefaultLocalDir() : localDir;
            // LocalDir is set first because this goes through the setter, which moves any file at
            // the old-type path and saves metadata when the type differs from the field's current
            // value.
            FileType = fileType;
            SHA256Checksum = checksum;
            SizeInBytes = size ?? -1;
            DownloadUrl = downloadUrl;
            DownloadUrlExpireTime = downloadUrlExpireTime.ToDateTime();
            CreationTime = creationTime.ToDateTime();
            UpdateTime = updateTime.ToDateTime();
            // With no stored status, one is inferred: a local file whose size equals SizeInBytes
            // is Synced, a local file of another size is Unknown, and no local file is Outdated.
            // The field is set directly, so this step raises no event.
            if (syncStatus == null)
            {
                // Initialize the sync status based on local vs. remote file metadata
                if (LocalFileExists)
                {
                    if (SizeInBytes == GetLocalSizeInBytes())
                    {
                        this.syncStatus = SyncStatus.Synced;
                    }
                    else
                    {
                        this.syncStatus = SyncStatus.Unknown;
                    }
                }
                else
                {
                    this.syncStatus = SyncStatus.Outdated;
                }
            }
            else
            {
                this.syncStatus = syncStatus.Value;
            }
        }

        /// <summary>
        /// A file made here. With a local file path, copyData copies that file in under a new id;
        /// without it the file is taken where it is, its name giving the id and the type.
        /// </summary>
        public SyncableFile(FileType fileType = FileType.Undefined, string id = null, string directory = null,
            string localFilePath = null, bool copyData = true)
            : this(id ?? (copyData || string.IsNullOrEmpty(localFilePath) ? null : System.IO.Path.GetFileNameWithoutExtension(localFilePath)),
                string.IsNullOrEmpty(localFilePath) || copyData ? fileType : localFilePath.GetFileType(),
                directory ?? (copyData || string.IsNullOrEmpty(localFilePath) ? null : System.IO.Path.GetDirectoryName(localFilePath)))
        {
            // Without copyData the file is adopted where it is; e.g. "/d/scan.xyz" gives id
            // "scan", the type parsed from ".xyz" and directory "/d". With copyData, the bytes are
            // copied into LocalPath under the new id.
            if (copyData && !string.IsNullOrEmpty(localFilePath))
            {
                CopyDataFrom(localFilePath);
            }
        }

        /// <summary>
        /// A file as the server describes it (files/{file_id}, or a file object inside a model).
        /// </summary>
        public SyncableFile(JObject file, string directory = null)
            : this(file.SearchField<string>(new List<string> { "file_id", "id" }),
                file.SearchField<string>(new List<string> { "file_type" }).GetFileType(), directory,
                file.SearchField<string>(new List<string> { "checksum" }),
                file.SearchField<long?>(new List<string> { "size" }),
                file.SearchField<string>(new List<string> { "presigned_url" }),
                file.SearchField<string>(new List<string> { "presigned_url_expiry_time" }),
                file.SearchField<string>(new List<string> { "created_at" }),
                file.SearchField<string>(new List<string> { "updated_at" }))
        {
        }

        /// <summary>
        /// A file's local path is stored in a metadata file in JSON format.
        /// This way we do not need to include this property in every model that
        /// references the file.
        /// </summary>
        private void SaveMetaFile(bool indented = true)
        {
            // Writes this object's JSON properties to MetaFile, which is named from Id and kept in
            // LocalDir.
            SaveJsonFile(MetaFile, indented);
        }

        /// <summary>
        /// Every setter and data operation ends here, so each change costs one metadata write
        /// before listeners run.
        /// </summary>
        private void RegisterChange()
        {
            // Save meta file when anything changes
            SaveMetaFile();
            
            // Notify other modules
            OnPropertyChanged?.Invoke();
        }

        public bool CopyDataFrom(string sourcePath, bool autoUpdateFileType = true)
        {
            bool success = true;
            // Copying a file onto itself is skipped and counts as success, so the type can still
            // be refreshed from the path.
            if (sourcePath != LocalPath)
            {
                success = File.Copy(sourcePath, LocalPath, true, true);
            }
            if (success && autoUpdateFileType)
            {
                // Update file extension based on new file path
                var newFileType = sourcePath.GetFileType();
                if (newFileType != FileType.Undefined)
                {
                    FileType = newFileType;
                }
            }
            // Runs even when the copy failed, so the metadata is rewritten in every case.
            RegisterChange();
            return success;
        }

        public bool MoveDataFrom(string sourcePath, bool autoUpdateFileType = true)
        {
            bool success = true;
            if (sourcePath != LocalPath)
            {
                // Same flow as CopyDataFrom, except the source file is moved instead of copied.
                success = File.Move(sourcePath, LocalPath, true, true);
            }
            if (success && autoUpdateFileType)
            {
                // Update file extension based on new file path
                var newFileType = sourcePath.GetFileType();
                if (newFileType != FileType.Undefined)
                {
                    FileType = newFileType;
                }
            }
            RegisterChange();
            return success;
        }

        public void UpdateId(string newId)
        {
            // Both old paths are captured before Id changes, because LocalPath and MetaFile are
            // both derived from Id.
            var prevLocalPath = LocalPath;
            var prevMetaPath = MetaFile;
            Id = newId;
            // Data and metadata files are renamed only when local data exists; otherwise
            // RegisterChange simply writes a metadata file under the new id.
            if (File.Exists(prevLocalPath))
            {
                // Rename local file if the file already exists
                File.Move(prevLocalPath, LocalPath, true, true);
                File.Move(prevMetaPath, MetaFile, true, false);
            }
            RegisterChange();
        }

        public bool WriteData(string data)
        {
            // Readers wait while the data is replaced; RegisterChange runs inside the lock, so
            // metadata is saved before they can read the new content.
            readWriteLock.EnterWriteLock();
            try
            {
                var success = File.Write(LocalPath, data, true);
                RegisterChange();
                return success;
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        public bool WriteData(byte[] data)
        {
            readWriteLock.EnterWriteLock();
            try
            {
                var success = File.Write(LocalPath, data, true);
                RegisterChange();
                return success;
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        public byte[] GetContentAsBytes()
        {
            readWriteLock.EnterReadLock();
            try
            {
                return File.ReadAllBytes(LocalPath);
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        public string GetContentAsText()
        {
            readWriteLock.EnterReadLock();
            try
            {
                return File.ReadAllText(LocalPath);
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        public void UpdateDownloadUrl(string newUrl, DateTime? expireTime = null)
        {
            if (DownloadUrl != newUrl)
            {
                DownloadUrl = newUrl;
                DownloadUrlExpireTime = expireTime;
                RegisterChange();
            }
        }

        private bool IsChecksumValid(string newChecksum)
        {
            return true;
        }

        public IEnumerator SyncFileInfo([NotNull] ProgressTracker progressTracker)
        {
            // Offline, this returns without changing the status; otherwise it waits for any
            // running sync, then takes the Syncing gate itself.
            if (!AppSession.IsOnline)
            {
                yield break;
            }
            while (SyncStatus == SyncStatus.Syncing)
            {
                yield return null;
            }
            SyncStatus = SyncStatus.Syncing;
            var request = new WebRequest(CoreApi.File.GetInfo, null, new Dictionary<string, object> { { "file_id", Id } }, 180);
            yield return request.Send(progressTracker);
            if (request.Status == Tasks.TaskStatus.Successful)
            {
                // Must be file
                var file = request.GetResultField<JObject>("file");
                // Setting the type from the server can rename the local file; size and URL are
                // refreshed, and a failed request marks the file Outdated.
                FileType = file.Value<string>("file_type").GetFileType();
                DownloadUrl = file.Value<string>("presigned_url");
                DownloadUrlExpireTime = file.Value<string>("presigned_url_expiry_time").ToDateTime(DateTime.Now);
                SizeInBytes = file.Value<long>("size");
                string checksum = file.Value<string>("checksum");
                SyncStatus = IsChecksumValid(checksum) ? SyncStatus.Synced : SyncStatus.Outdated;
            }
            else
            {
                SyncStatus = SyncStatus.Outdated;
            }
        }

        public CoroutineTask SyncTask()
        {
            switch (SyncStatus)
            {
                case SyncStatus.Outdated:
                case SyncStatus.Unknown:
                    return DownloadTask();
                case SyncStatus.Newer:
                case SyncStatus.Local:
                    return UploadTask();
                // Any status other than the four handled above needs no transfer and gets a task
                // that is already successful.
                default:
                    return new SuccessfulEmptyTask();
            }
        }

        private IEnumerator FetchUploadUrl()
        {
            var progressTracker = new ProgressTracker();
            // Like the other step coroutines, this yields its ProgressTracker before any work;
            // offline, that tracker is marked failed and the step ends.
            yield return progressTracker;

            if (!AppSession.IsOnline)
            {
                progressTracker.MarkFailed();
                yield break;
            }
            var request = new WebRequest(CoreApi.File.GetInfo, null, new Dictionary<string, object> { { "file_id", Id } }, 180);
            yield return request.Send(progressTracker);
            if (request.Status == Tasks.TaskStatus.Successful)
            {
                // Must be file
                var file = request.GetResultField<JObject>("file");
                // Only the PUT URL is kept from this response.
                UploadUrl = file.Value<string>("put_presigned_url");
            }
        }

        private IEnumerator UploadData()
        {
            var progressTracker = new ProgressTracker();
            yield return progressTracker;

            // With no local file there is nothing to send, so the step fails before any network
            // call.
            if (!AppSession.IsOnline || !LocalFileExists)
            {
                progressTracker.MarkFailed();
                yield break;
            }

            while (SyncStatus == SyncStatus.Syncing)
            {
                // Wait a frame while another sync of this file is in progress
                yield return null;
            }

            SyncStatus = SyncStatus.Syncing;

            Logger.LogDebug($"Uploading to S3: {UploadUrl?.Split('?')[0]}", this);
            Logger.LogDebug($"Local file path: {LocalPath}", this);
            // The whole file is read into memory under the read lock and sent in a single PUT.
            var request = WebRequest.Put(UploadUrl, GetContentAsBytes());
            yield return request.Send(progressTracker);
            if (request.Status == Tasks.TaskStatus.Successful)
            {
                SyncStatus = SyncStatus.Synced;
            }
            else
            {
                SyncStatus = SyncStatus.Newer;
            }
        }

        private IEnumerator SignalUploadCompleted()
        {
            var progressTracker = new ProgressTracker();
            yield return progressTracker;
            
            if (!AppSession.IsOnline)
            {
                progressTracker.MarkFailed();
                yield break;
            }

            // Checksum and size describe the local bytes as they are now, after the upload step.
            var args = new Dictionary<string, string>
            {
                { "checksum", LocalPath.SHA256Checksum() },
                { "size", GetLocalSizeInBytes().ToString() }
            };
            var request = new WebRequest(CoreApi.File.CompleteUpload, args, new Dictionary<string, object> { { "file_id", Id } }, 180);
            yield return request.Send(progressTracker);
        }

        public CoroutineTask UploadTask()
        {
            // Progress is weighted 5/90/5 so the transfer fills most of the bar; the Then callback
            // sets Synced on success and Newer otherwise, replacing whatever the steps set.
            var task = new SequentialTask(
                FetchUploadUrl().ScaleProgress(5),
                UploadData().ScaleProgress(90),
                SignalUploadCompleted().ScaleProgress(5)
                ).Then(taskStatus =>
                    SyncStatus = taskStatus == Tasks.TaskStatus.Successful ? SyncStatus.Synced : SyncStatus.Newer);
            // The whole task's progress is scaled by the local file size in bytes.
            task.ScaleProgress(GetLocalSizeInBytes());
            return task;
        }

        private IEnumerator CheckSyncStatus(ProgressTracker progressTracker)
        {
            // No local file means Outdated; offline, the local copy is taken as Synced; online,
            // the server's file info is requested.
            if (!LocalFileExists)
            {
                SyncStatus = SyncStatus.Outdated;
                yield break;
            }
            if (!AppSession.IsOnline)
            {
                SyncStatus = SyncStatus.Synced;
                yield break;
            }

            SyncStatus = SyncStatus.Syncing;
            var request = new WebRequest(CoreApi.File.GetInfo, null, new Dictionary<string, object> { { "file_id", Id } }, 180);
            yield return request.Send(progressTracker);
            if (request.Status == Tasks.TaskStatus.Successful)
            {
                // Must be file
                var file = request.GetResultField<JObject>("file");
                string checksum = file.Value<string>("checksum");
                _ = IsChecksumValid(checksum);
            }
            else
            {
                SyncStatus = SyncStatus.Synced;
            }
        }

        private bool IsDownloadUrlValid()
        {
            // With no expiry time the URL never counts as expiring. E.g. an expiry 120 s away is
            // under the 180 s margin and fails, 300 s away passes, and an empty URL always fails.
            double remainingSeconds = double.MaxValue;
            if (DownloadUrlExpireTime != null)
            {
                remainingSeconds = (DownloadUrlExpireTime.Value - DateTime.Now).TotalSeconds;
            }
            return !string.IsNullOrEmpty(DownloadUrl) && remainingSeconds > MIN_SECONDS_TO_URL_EXPIRY;
        }

        private IEnumerator FetchDownloadUrl()
        {
            var progressTracker = new ProgressTracker();
            yield return progressTracker;

            // Files that AppResource reports as local data fail this step, the same as being
            // offline.
            if (!AppSession.IsOnline || AppResource.IsLocalData(this))
            {
                progressTracker.MarkFailed();
                yield break;
            }
            
            // A cached URL that is still valid completes the step without a request.
            if (IsDownloadUrlValid())
            {
                progressTracker.TryMarkSuccessful();
                yield break;
            }
            var request = new WebRequest(CoreApi.File.GetInfo, null, new Dictionary<string, object> { { "file_id", Id } }, 180);
            yield return request.Send(progressTracker);
            if (request.Status == Tasks.TaskStatus.Successful)
            {
                // Must be file
                var file = request.GetResultField<JObject>("file");
                // The checksum stored here is passed to GetFile in DownloadData along with the
                // URL.
                SHA256Checksum = file.Value<string>("checksum");
                DownloadUrl = file.Value<string>("presigned_url");
                DownloadUrlExpireTime = file.Value<string>("presigned_url_expiry_time").ToDateTime();
            }
        }

        public CoroutineTask DownloadTask()
        {
            var task = new SequentialTask(
                FetchDownloadUrl().ScaleProgress(5),
                DownloadData().ScaleProgress(95)
                ).Then(taskStatus =>
                    SyncStatus = taskStatus == Tasks.TaskStatus.Successful ? SyncStatus.Synced : SyncStatus.Outdated);
            // The whole task's progress is scaled by SizeInBytes, the size last stored or
            // reported.
            task.ScaleProgress(SizeInBytes);
            return task;
        }

        private IEnumerator DownloadData()
        {
            var progressTracker = new ProgressTracker();
            yield return progressTracker;
            // A file already marked Synced returns at once without downloading.
            if (SyncStatus.Equals(SyncStatus.Synced))
            {
                yield break;
            }

            // A Newer local copy is never overwritten by a download; that case fails the step,
            // like being offline or holding local-only data.
            if (!AppSession.IsOnline || AppResource.IsLocalData(this) || SyncStatus == SyncStatus.Newer)
            {
                progressTracker.MarkFailed();
                yield break;
            }
            while (SyncStatus == SyncStatus.Syncing)
            {
                // Wait a frame while another sync of this file is in progress
                yield return null;
            }

            SyncStatus = SyncStatus.Syncing;

            Logger.LogDebug($"Download data from: {DownloadUrl?.Split('?')[0]}", this);
            // The download writes straight to LocalPath and is given the expected checksum.
            var request = WebRequest.GetFile(DownloadUrl, LocalPath, sha256Checksum: SHA256Checksum);
            yield return request.Send(progressTracker);
            if (request.Status == Tasks.TaskStatus.Successful)
            {
                SyncStatus = SyncStatus.Synced;
            }
            else
            {
                SyncStatus = SyncStatus.Outdated;
            }
        }

        private long GetLocalSizeInBytes()
        {
            return File.SizeInBytes(LocalPath);
        }

        public T Load<T>(T defaultValue = default(T))
        {
            // Returns defaultValue when no local file exists or when T is not Texture2D, byte[] or
            // string.
            if (!LocalFileExists)
            {
                return defaultValue;
            }

            if (typeof(T) == typeof(Texture2D))
            {
                return (T)Convert.ChangeType(GetContentAsBytes().ToTexture2D(), typeof(T));
            }

            if (typeof(T) == typeof(byte[]))
            {
                return (T)Convert.ChangeType(GetContentAsBytes(), typeof(T));
            }

            if (typeof(T) == typeof(string))
            {
                return (T)Convert.ChangeType(GetContentAsText(), typeof(T));
            }

            return defaultValue;
        }

        private static string DefaultLocalDir()
        {
            // The default directory is an "assets" folder under the user directory that
            // AppResource provides.
            return Path.Combine(AppResource.GetUserDir(), "assets");
        }
    }

}
