/*
 * Models a volumetric scan asset. It keeps the scan's geometry and voxel sizes, turns an imported
 * DICOM series or a single image file into a Unity Texture3D, and stores that texture in a local
 * binary file that it can read back. The Texture3DFile property links the local file and the
 * server copy: the constructors, the compile methods and LoadFromCache set it, the serializer
 * writes to its LocalPath, and the download and upload tasks sync it. Uploading runs in a fixed
 * order: the asset record is created on the server, the returned file ids are attached to the
 * local file objects, and only then is the texture uploaded. Load and save status changes are
 * reported through the base class as each task starts and ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Dravinor.Data;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Collections;
using Dravinor.Networking;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityVolumeRendering;
using Debug = UnityEngine.Debug;
using File = Dravinor.IO.File;
using Path = System.IO.Path;
using Object = System.Object;

namespace Dravinor.Models
{
    public class VolumetricAssetModel : AssetModel
    {
        public enum AssetSubType { CT = 0, MRI = 1, Echo = 2 }
        /// <summary>
        /// CT is the only subtype that also accepts ".dat". The dictionary is public and static, so
        /// any change to it affects every caller of GetFileExtensions.
        /// </summary>
        public static Dictionary<AssetSubType, string[]> SubTypeToFileExtensions = new Dictionary<AssetSubType, string[]>{
            {AssetSubType.CT, new string[] {".dcm", ".nii", ".nrrd", ".dat"} },
            {AssetSubType.MRI, new string[] {".dcm", ".nii", ".nrrd"} },
            {AssetSubType.Echo, new string[] {".dcm", ".nii", ".nrrd"} }
        };
        public static string[] GetFileExtensions(AssetSubType subType)
        {
            if (SubTypeToFileExtensions.TryGetValue(subType, out var extensions))
                return extensions;
            // A subtype with no entry gets an empty array rather than null, so callers can loop
            // over the result without checking it.
            return new string[] { };
        }
        
        [JsonProperty]
        public override AssetType Type => AssetType.Volumetric;

        [JsonProperty]
        public AssetSubType SubType
        {
            get
            {
                // The getter ignores the asset's data and always gives CT. As a result, GetData
                // and UpdateFileIds always send "CT" as asset_subtype.
                return AssetSubType.CT;
            }
        }

        /// <summary>
        /// Voxel sizes scale pixel and slice counts into physical extents in
        /// GetInitialDimensionsNewShader. The default of 1 leaves those counts unscaled.
        /// </summary>
        [JsonProperty]
        public float voxelSizeX = 1f;

		[JsonProperty]
        public float voxelSizeY = 1f;
        
        [JsonProperty]
        public float voxelSizeZ = 1f;
        
        [JsonProperty]
        public int colorType;

        [JsonProperty]
        public bool downsampledResourcesExist;

        [JsonProperty]
        public string metadata;

        [JsonProperty]
        public int imageHeight;

        [JsonProperty]
        public int imageWidth;

        [JsonProperty]
        public int numChannels;

        [JsonProperty]
        public int numFrames;

        [JsonProperty]
        public int numSeries;

        [JsonProperty]
        public int numSlices;

        /// <summary>
        /// Both rescale factors divide the extents in GetInitialDimensionsNewShader. A value of 1
        /// changes nothing, and a value of 0 makes the float division give infinity.
        /// </summary>
        [JsonProperty]
        public float xyRescaleFactor = 1f;

        [JsonProperty]
        public float zRescaleFactor = 1f;

        /// <summary>
        /// Returns false when no texture file object exists, so an asset with no file never counts
        /// as downloaded.
        /// </summary>
        [JsonProperty]
        public override bool IsDownloaded => Texture3DFile != null && Texture3DFile.IsDownloaded;

        /// <summary>
        /// Only this class can replace the file. The constructors, both compile methods and
        /// LoadFromCache do so, and each time they also subscribe RegisterChange to it.
        /// </summary>
        [JsonProperty("Texture3DFile")]
        public SyncableFile Texture3DFile { get; private set; }

        private Texture3D[,] dataTexArray; //[frameIdx,channelIdx]
        private TransferFunction[] channelTfs;

        public VolumeRenderedObject volumeObject;

        /// <summary>
        /// Json.NET uses this constructor to rebuild the cached copy that LoadFromCache reads.
        /// Parameters missing from the JSON take the defaults listed here.
        /// </summary>
        [JsonConstructor]
        public VolumetricAssetModel(
            ProjectModel project,
            string id = null,
            string name = null,
            string texture3DFile = null,
            float? voxelSizeX = null,
            float? voxelSizeY = null,
            float? voxelSizeZ = null,
            int imageWidth = 0,
            int imageHeight = 0, 
            int numSlices = 0,
            List<string> ipccc = null)
            : base(project, 
                id, 
                name, 
                ipccc,
                null,
                null,
                null, 
                LoadStatus.LoadedFromCache) 
        {
            // A missing voxel size becomes 1 here, so null becomes 1f while 0.5 stays 0.5.
            this.voxelSizeX = voxelSizeX != null ? (float) voxelSizeX : 1f;
            this.voxelSizeY = voxelSizeY != null ? (float) voxelSizeY : 1f;
            this.voxelSizeZ = voxelSizeZ != null ? (float) voxelSizeZ : 1f;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            this.numSlices = numSlices;

            // A null or empty path leaves Texture3DFile null. Then IsDownloaded is false and
            // DownloadTask returns a failing task.
            if (!string.IsNullOrEmpty(texture3DFile))
            {
                Texture3DFile = new SyncableFile(texture3DFile);
                // When a property of the file changes, the asset is marked as changed through
                // RegisterChange.
                Texture3DFile.OnPropertyChanged += RegisterChange;
            }

            // The base constructor was given LoadedFromCache, but the status is set back to
            // NotLoaded straight away, so a freshly deserialized asset does not count as loaded
            // until LoadFromCache or a download runs.
            UpdateLoadStatus(LoadStatus.NotLoaded, false);
        }

        /// <summary>
        /// Builds the asset from a server JSON object. Each field is looked up under several
        /// alternative key spellings, so both camel-case and snake-case payloads are accepted.
        /// </summary>
        public VolumetricAssetModel(ProjectModel project, JObject jsonObject) 
            : base(project, 
                jsonObject.SearchField<string>(new []{"Id", "AssetId", "asset_id"}, true),
                jsonObject.SearchField<string>(new []{"Name", "AssetName", "asset_name"}, true),
                jsonObject.SearchField<List<string>>(new []{"Ipccc", "ipccc"}, true, new List<string>()),
                jsonObject.SearchField<Dictionary<string, string>>(new []{"metadata"}, true),
                jsonObject.SearchField<string>(new []{"timeStamp", "CreationTimeStamp", "createdAt", "creation_timestamp"}, true), 
                null, 
                LoadStatus.NotLoaded)
        {
            // Only the first entry of the file list becomes the texture file, and any further
            // entries are ignored.
            var assetFiles = jsonObject.SearchField<List<JObject>>(new[] { "asset_files", "AssetFiles", "files" }, true);
            
            // In this constructor a missing voxel size defaults to 0, not 1. A zero size makes the
            // matching extent in GetInitialDimensionsNewShader 0.
            voxelSizeX = jsonObject.SearchField(new[] { "VoxelSizeX", "voxel_size_x" }, true, 0f);
            voxelSizeY = jsonObject.SearchField(new[] { "VoxelSizeY", "voxel_size_y" }, true, 0f);
            voxelSizeZ = jsonObject.SearchField(new[] { "VoxelSizeZ", "voxel_size_z" }, true, 0f);
            imageWidth = jsonObject.SearchField(new[] { "ImageWidth", "image_width" }, true, 0);
            imageHeight = jsonObject.SearchField(new[] { "ImageHeight", "image_height" }, true, 0);
            numSlices = jsonObject.SearchField(new[] { "NumSlices", "num_slices" }, true, 0);

            if (assetFiles != null && assetFiles.Count > 0)
            {
                var first = assetFiles[0];
                if (first != null)
                {
                    Texture3DFile = new SyncableFile(first);
                    Texture3DFile.OnPropertyChanged += RegisterChange;
                }
                else
                    Logger.LogWarning("JSON object's field \'asset_files\' or \'AssetFiles\' has null for first element.");   
            }
            else
                Logger.LogWarning("JSON object does not have field \'asset_files\' or \'AssetFiles\'.");

            var thumbnail = jsonObject.GetField<JObject>("thumbnail");
            if (thumbnail != null)
            {
                ThumbnailFile = new SyncableFile(thumbnail);
                // The handler is removed before it is added, so it is not attached twice if it was
                // already on the handler list.
                ThumbnailFile.OnPropertyChanged -= RegisterChange;
                ThumbnailFile.OnPropertyChanged += RegisterChange;
                // The thumbnail download starts right away and is not awaited, so construction
                // returns before the thumbnail arrives.
                ThumbnailFile.DownloadTask().Start($"Syncing thumbnail file of project {Name}");
            }
        }

        /// <summary>
        /// Constructs a VolumeRender dataset.
        /// </summary>
        /// <param name="texture3D"></param>
        /// <returns>VolumeDataset type.</returns>
        public VolumeDataset CreateVolumeDataset(Texture3D texture3D)
        {
            // The dataset is named after the asset id, and its dimensions are taken directly from
            // the texture.
            VolumeDataset dataset = new VolumeDataset();
            dataset.datasetName = this.Id;
            dataset.dimX = texture3D.width;
            dataset.dimY = texture3D.height;
            dataset.dimZ = texture3D.depth;
            Color[] pixelArray = texture3D.GetPixels();
            float[] floatArray = new float[pixelArray.Length];

            // Only the red channel of each pixel is copied, in GetPixels order. For example, a
            // 4×4×2 texture gives 32 floats.
            for (int i = 0; i < pixelArray.Length; i++)
            {
                floatArray[i] = pixelArray[i].r;
            }
            dataset.data = floatArray;
            return dataset;
        }
        
        /// <summary>
        /// Imports a DICOM series, turns it into a texture and writes that texture to a new local
        /// file. Each failure is logged and the method returns without throwing.
        /// </summary>
        public void CompileTexture3D(IEnumerable<string> fileCandidates)
        {
            if (fileCandidates == null)
            {
                Logger.LogError("No files selected for texture compilation.", this);
                return;
            }

            var sequenceImporter = ImporterFactory.CreateImageSequenceImporter(ImageSequenceFormat.DICOM);
            // LoadSeries may find several series among the candidates, but only the first one is
            // imported.
            var selectedSeries = sequenceImporter.LoadSeries(fileCandidates).FirstOrDefault();

            if (selectedSeries != null)
            {
                var dataset = sequenceImporter.ImportSeries(selectedSeries);
                if (dataset == null)
                {
                    Logger.LogError("Failed to import VolumeDataset.", this);
                    return;
                }

                var texture3D = dataset.GetDataTexture();
                if (texture3D == null)
                {
                    Logger.LogError("Failed to generate Texture3D from the dataset.", this);
                    return;
                }

                Logger.LogInfo("Texture3D created...");

                // A new file object has to exist before SerializeTexture3D runs, because that
                // method refuses to write without one and writes to its LocalPath. It also
                // replaces any texture file the asset had before.
                Texture3DFile = new SyncableFile(FileType.Tex);
                Texture3DFile.OnPropertyChanged += RegisterChange;
                SerializeTexture3D(texture3D);

                // create an object to link to JSON.
                RegisterChange();

                Logger.LogInfo("Series imported, texture3D creation and serialization completed.", this);
            }
            else
            {
                Logger.LogError("Failed to import DICOM series. Imported series is null.");
            }
        }
        
        /// <summary>
        /// Works like CompileTexture3D but imports a single file in the given format. It returns
        /// the imported dataset so the caller can use it straight away, and it returns null after
        /// any failure.
        /// </summary>
        public VolumeDataset CompileTexture3DAndGetVolDataset(string filePath, ImageFileFormat format)
        {
            if (filePath == null)
            {
                Logger.LogError("No files selected for texture compilation.", this);
                return null;
            }

            var imageFileImporter = ImporterFactory.CreateImageFileImporter(format);
            var dataset = imageFileImporter.Import(filePath);

            if (dataset == null)
            {
                Logger.LogError("Failed to import VolumeDataset.", this);
                return null;
            }

            var texture3D = dataset.GetDataTexture();
            if (texture3D == null)
            {
                Logger.LogError("Failed to generate Texture3D from the dataset.", this);
                return null;
            }

            Logger.LogInfo("Texture3D created...");

            Texture3DFile = new SyncableFile(FileType.Tex);
            Texture3DFile.OnPropertyChanged += RegisterChange;
            SerializeTexture3D(texture3D);

            // create an object to link to JSON.
            RegisterChange();
            Logger.LogInfo($"{format} imported, texture3D creation and serialization completed.", this);

            return dataset;
        }
        
        public void SerializeTexture3D(Texture3D tex)
        {
            if (Texture3DFile == null)
            {
                Logger.LogError("Texture3DFile is null. Cannot serialize Texture3D.", this);
                return;
            }

            // Apply copies the CPU-side pixels to the GPU without rebuilding mipmaps and keeps the
            // texture readable, which GetPixelData on the next line needs.
            tex.Apply(false, false);
            // Only mip level 0 is read, as raw bytes in the texture's own format.
            var rawData = tex.GetPixelData<byte>(0).ToArray();

            File.PrepareFileForWriting(Texture3DFile.LocalPath, true);

            using (var writer = File.BinaryWriter(Texture3DFile.LocalPath))
            {
                // The record is written in this order: width, height, depth, the format as an int,
                // a flag set when the texture has more than one mip level, the byte count, and
                // then the bytes. Both DeserializeTexture3D overloads read the fields in exactly
                // this order.
                writer.Write(tex.width);
                writer.Write(tex.height);
                writer.Write(tex.depth);
                writer.Write((int)tex.format);
                writer.Write(tex.mipmapCount > 1);
                writer.Write(rawData.Length);
                writer.Write(rawData);
            }

            Logger.LogDebug($"Serialized texture at path: {Texture3DFile.LocalPath}");
        }
        /// <summary>
        /// Reads the record written by SerializeTexture3D from the asset's own file. It returns
        /// null when there is no file object or no file on disk.
        /// </summary>
        public Texture3D DeserializeTexture3D()
        {
            if (Texture3DFile == null || !File.Exists(Texture3DFile.LocalPath))
            {
                Logger.LogError("Texture3D file does not exist. Deserializing failed.", this);
                return null;
            }

            int width = 0, height = 0, depth = 0;
            TextureFormat format = TextureFormat.RGBA32;
            bool mipChain = false;
            byte[] rawPixelVal = null;

            using (var reader = File.BinaryReader(Texture3DFile.LocalPath))
            {
                width = reader.ReadInt32();
                height = reader.ReadInt32();
                depth = reader.ReadInt32();
                format = (TextureFormat)reader.ReadInt32();
                mipChain = reader.ReadBoolean();
                // The stored length decides how many pixel bytes are read after the header.
                int length = reader.ReadInt32();
                rawPixelVal = reader.ReadBytes(length);
            }

            // The texture is created again with the stored format and mip flag. Only level 0 data
            // is restored, and Apply with default arguments regenerates the other mip levels.
            Texture3D texture3D = new Texture3D(width, height, depth, format, mipChain);
            // A Temp allocation copies the bytes into native memory, which SetPixelData accepts.
            NativeArray<byte> d = new NativeArray<byte>(rawPixelVal, Allocator.Temp);
            texture3D.SetPixelData(d, 0);
            texture3D.Apply();

            return texture3D;
        }

        /// <summary>
        /// Reads the same record layout from any given path and does not touch Texture3DFile.
        /// </summary>
        public Texture3D DeserializeTexture3D(string path)
        {
            if(!File.Exists(path))
            {
                Logger.LogError("Texture3D file does not exist. Deserializing failed.", this);
                return null;
            }

            int width = 0, height = 0, depth = 0;
            TextureFormat format = TextureFormat.RGBA32;
            bool mipChain = false;
            byte[] rawPixelVal = null;

            using (var reader = File.BinaryReader(path))
            {
                width = reader.ReadInt32();
                height = reader.ReadInt32();
                depth = reader.ReadInt32();
                format = (TextureFormat)reader.ReadInt32();
                mipChain = reader.ReadBoolean();
                int length = reader.ReadInt32();
                rawPixelVal = reader.ReadBytes(length);
            }

            Texture3D texture3D = new Texture3D(width, height, depth, format, mipChain);
            NativeArray<byte> d = new NativeArray<byte>(rawPixelVal, Allocator.Temp);
            texture3D.SetPixelData(d, 0);
            texture3D.Apply();

            return texture3D;
        }


        public Texture3D GetDataTex(int frameIdx, int channelIdx)
        {
           // Neither the array nor the indices are checked. An index out of range throws
           // IndexOutOfRangeException.
           return this.dataTexArray[frameIdx, channelIdx];
        }

        /// <summary>
        /// For each axis, the extent is the pixel or slice count times the voxel size, divided by
        /// the rescale factor. For example, a width of 512 with voxel size 0.5 and xyRescaleFactor
        /// 2 gives 128, and 200 slices at 1.25 with zRescaleFactor 1 gives 250.
        /// </summary>
        public Vector3 GetInitialDimensionsNewShader() {
            float diameter_x = ((float)imageWidth * voxelSizeX) / xyRescaleFactor;
            float diameter_y = ((float)imageHeight * voxelSizeY) / xyRescaleFactor;
            float diameter_z = ((float)numSlices * voxelSizeZ) / zRescaleFactor;
            return new Vector3(
                                diameter_x,
                                diameter_y,
                                diameter_z);
        }

        public override CoroutineTask LoadFromServer()
        {
            // Loading from the server only means downloading the texture file.
            return DownloadTask();
        }

        /// <summary>
        /// Takes the name, the image sizes and the texture file of the cached copy; the asset counts
        /// as loaded only when its texture file is on disk.
        /// </summary>
        public override void LoadFromCache()
        {
            var cachedAsset = ReadFromCache<VolumetricAssetModel>();
            if (cachedAsset == null)
            {
                // Without a cached copy the asset is marked Failed, and its fields keep their
                // current values.
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            Name = cachedAsset.Name;
            voxelSizeX = cachedAsset.voxelSizeX;
            voxelSizeY = cachedAsset.voxelSizeY;
            voxelSizeZ = cachedAsset.voxelSizeZ;
            imageWidth = cachedAsset.imageWidth;
            imageHeight = cachedAsset.imageHeight;
            numSlices = cachedAsset.numSlices;
            // When the cached copy has no texture file, the current Texture3DFile is kept
            // unchanged.
            if (cachedAsset.Texture3DFile != null)
            {
                Texture3DFile = cachedAsset.Texture3DFile;
                Texture3DFile.OnPropertyChanged += RegisterChange;
            }
            // A readable cache entry is not enough: the asset counts as LoadedFromCache only if
            // its texture file is on disk.
            UpdateLoadStatus(IsDownloaded ? LoadStatus.LoadedFromCache : LoadStatus.Failed);
        }

        public override CoroutineTask UpdateToServerTask()
        {
            return Update(true).AsSequentialTask();
        }

        public override CoroutineTask UploadToServerTask()
        {
            Logger.LogDebug("Uploading asset to server", this);

            // Texture3DFile must not be null here, because its UploadTask is created while the
            // sequence is built. The record and file ids are set up first so the upload has server
            // ids, and the final step sets Saved or Failed from the status of the whole sequence.
            return new SequentialTask 
            (
                () => UpdateSaveStatus(SaveStatus.Saving, false),
                UpdateFileIds(),
                Texture3DFile.UploadTask()
            )
            .Then(taskStatus => UpdateSaveStatus(taskStatus == TaskStatus.Successful ? SaveStatus.Saved : SaveStatus.Failed, false));
        }

        private IEnumerator UpdateFileIds()
        {
            Logger.LogDebug("Updating file ids", this);

            // Links each local file object to the name it is registered under on the server. The
            // response's asset_files entries are matched back to these names to find their file
            // ids.
            var assetFileDict = new Dictionary<SyncableFile, string> 
            {
                { Texture3DFile, "bintex.dat" }
            };

            CoreApi apiRequest = CoreApi.Asset.Create;

            // upload_complete is false here, while GetData sends true once the asset is later
            // updated.
            var dataParams = new Dictionary<string, object>
            {
                { "asset_type", Type.StringId() },
                { "name", Name },
                { "asset_subtype", SubType.ToString() },
                { "metadata", JsonConvert.SerializeObject(Metadata) },
                { "upload_complete", false },
                { "voxel_size_x", voxelSizeX },
                { "voxel_size_y", voxelSizeY },
                { "voxel_size_z", voxelSizeZ },
                { "image_width", imageWidth },
                { "image_height", imageHeight },
                { "num_slices", numSlices },
                { "files" , assetFileDict.Values.ToArray() }
            };

            var urlParams = new Dictionary<string, object>
            {
                {"workspace_id", Project.Workspace.Id}
            };

            var webRequest = new WebRequest(apiRequest, dataParams, urlParams);

			yield return webRequest.Send();

            // When the request does not succeed, no ids are assigned and nothing else in this
            // block runs.
            if (webRequest.Status == TaskStatus.Successful)
            {
				Logger.LogDebug("result: " + webRequest.GetResult<JObject>(), this);
                var webResult = webRequest.GetResult<JObject>();
                var dataObject = webResult.GetField<JObject>("data");
                var assetId = dataObject.SearchField<string>(new[] { "id" });

				// The new server id goes to both the model and its view model so that the two stay
				// in step.
				UpdateId(assetId);
                GetViewModel().UpdateId(assetId);
                // The thumbnail is saved in the background and is not awaited.
                SaveThumbnailToServer().Start();

                var serverFiles = dataObject.GetField<List<JObject>>("asset_files");
                foreach (var (syncableFile, localFilePath) in assetFileDict)
                {
                    // The first server file whose original_file_name matches supplies the id. A
                    // local file with no match keeps its current id.
                    foreach (var serverFile in serverFiles)
                    {
                        if ((string)serverFile["original_file_name"] == localFilePath)
                        {
                            var fileId = (string)serverFile["file_id"];

                            syncableFile.UpdateId(fileId);
                            break;
                        }
                    }
                }

                // Registered after the ids change so the stored state includes them.
                RegisterChange();
            }
        }

        public CoroutineTask DownloadTask()
        {
            // With no texture file, a task is returned that marks the asset Failed instead of
            // trying to download.
            if (Texture3DFile == null)
                return new FailedEmptyTask(null, () => UpdateLoadStatus(LoadStatus.Failed, false));
            // The status becomes Loading before the download and then Loaded or Failed, depending
            // on how the download task ends.
            return new SequentialTask
            (
                () => UpdateLoadStatus(LoadStatus.Loading, false),
                Texture3DFile.DownloadTask()
            )
            .Then(taskStatus => UpdateLoadStatus(taskStatus == TaskStatus.Successful ? LoadStatus.Loaded : LoadStatus.Failed, false)); 
        }

        public override Dictionary<string, object> GetData()
        {            
            // This is the payload for server updates. The key names must match the server's field
            // names exactly as they are written here.
            return new Dictionary<string, object>
            {
                { "name", Name },
                { "asset_subtype", SubType.ToString() },
                { "metadata", JsonConvert.SerializeObject(Metadata) },
                { "upload_complete", true },
                { "ipccc", ipccc },
                { "color_type", colorType },
                { "image_height", imageHeight },
                { "image_width", imageWidth },
                { "num_channels", numChannels },
                { "num_frames", numFrames },
                { "num_slices", numSlices },
                { "voxel_size_x", voxelSizeX },
                { "voxel_size_y", voxelSizeY },
                { "voxel_size_z", voxelSizeZ },
                { "xy_recale_factor", xyRescaleFactor },
                { "z_recale_factor", zRescaleFactor }
            };
        }
    }
    /// <summary>
    /// A plain container with the same fields as the header that SerializeTexture3D writes, marked
    /// so that serializers can handle it.
    /// </summary>
    [Serializable]
    public class SerializableTextureData
    {
        public int width;
        public int height;
        public int depth;
        public byte[] rawPixelVal;
        public TextureFormat textureFormat;
        public bool mipChain;


        /// <summary>
        /// A parameterless constructor lets serializers create the object before filling in its
        /// fields.
        /// </summary>
        public SerializableTextureData() { }
    }

}
