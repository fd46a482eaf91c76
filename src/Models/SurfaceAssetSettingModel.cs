/*
 * Holds the look of a surface asset (metallic, brightness, smoothness, colour, labels and a
 * thumbnail) and a tree of child settings, one per submesh. The JSON constructor reads a server
 * record and recurses into its "submesh" entries, building each child with the same constructor.
 * GetData writes the fields back in the shape CreateMockup shows, with labels, colour and each
 * child's data nested as JSON text. The two ShallowCopy overloads put this content into a new
 * setting or into an existing one. Both copy the labels and children instead of sharing them. The
 * server tasks wrap the base class's Update and Upload coroutines.
 */
using System.Collections.Generic;
using Dravinor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Dravinor.Networking;
using Dravinor.Tasks;

namespace Dravinor.Models
{
    public class SurfaceAssetSettingModel : AssetSettingModel
    {
        /// <summary>
        /// Used when no name is given, which includes a JSON record without a "name" field.
        /// </summary>
        private const string NAME_OF_NEW = "Unnamed Surface Asset Setting";
        /// <summary>
        /// These defaults apply only when the matching argument is null: a record without
        /// "metallic" gets 0.5, while an explicit 0 is kept as 0.
        /// </summary>
        private const float DEFAULT_METALLIC = 0.5f;
        private const float DEFAULT_SMOOTHNESS = 1.0f;
        private const float DEFAULT_BRIGHTNESS = 1.0f;
    
        /// <summary>
        /// Lets code that holds settings through the base type tell that this one is a surface
        /// setting.
        /// </summary>
        public override AssetType AssetType => AssetType.Surface;

        [JsonProperty("Metallic")] public float Metallic;

        [JsonProperty("Brightness")] public float Brightness;
    
        [JsonProperty("Smoothness")] public float Smoothness;
    
        [JsonProperty("Color")] public Color Color;
    
        /// <summary>
        /// Children are settings of the same asset, one per submesh, and each child can hold
        /// children of its own. The copy methods and GetData walk this tree recursively.
        /// </summary>
        public List<SurfaceAssetSettingModel> ChildAssetSettingList { get; private set; } = new List<SurfaceAssetSettingModel>();

        [JsonConstructor]
        public SurfaceAssetSettingModel(AssetModel asset, string id, string name, string creatorId = null, string creationTimeStamp = null, string transform = null,
            List<LabelModel> labelList = null, float? metallic = null, float? brightness = null, float? smoothness = null, Color? color = null, 
            string thumbnailFileId = null, SyncableFile thumbnail = null)
        {
            Asset = asset;
            // Without an id, a locally generated one is used; ShallowCopy relies on this for every
            // copy it makes.
            Id = id ?? AppResource.GenerateLocalId();
            Name = name ?? NAME_OF_NEW;
            // Without a creator id, the current session user's id is used.
            CreatorId = creatorId ?? AppSession.CurrentUser.Id;
            Transform = transform;
            LabelList = labelList ?? new List<LabelModel>();
            CreationTimeStamp = creationTimeStamp;
            // Labels are pointed at this setting's asset. Asset is only read inside this loop, so
            // a null asset works only when there are no labels.
            foreach (var label in LabelList)
                label.AssetId = Asset.Id;
            Metallic = metallic ?? DEFAULT_METALLIC;
            Brightness = brightness ?? DEFAULT_BRIGHTNESS;
            Smoothness = smoothness ?? DEFAULT_SMOOTHNESS;
            Color = color ?? Color.white;
            // Without a given file, a JPEG file is made from the thumbnail id, which may itself be
            // null.
            ThumbnailFile = thumbnail ?? new SyncableFile(thumbnailFileId, FileType.Jpg);
            // The download starts at construction, so every setting built this way starts its own
            // thumbnail download: parsed children, copies and new settings alike.
            ThumbnailFile.DownloadTask().Start();
            // A change to the thumbnail file marks this setting as changed too.
            ThumbnailFile.OnPropertyChanged += RegisterChange;
        }

        /// <summary>
        /// A setting as the server lists it with its project (GetData's fields, labels and colour as
        /// JSON text), with one child setting per entry of "submesh".
        /// </summary>
        public SurfaceAssetSettingModel(AssetModel asset, JObject jsonObject)
            : this(asset,
                jsonObject.SearchField<string>("id", "asset_setting_id"),
                jsonObject.GetField<string>("name"),
                jsonObject.SearchField<string>("creator_id", "CreatorId"),
                jsonObject.SearchField<string>("created_at", "creation_timestamp"),
                jsonObject.GetField<string>("transform"),
                ReadJsonField<List<LabelModel>>(jsonObject, "labels"),
                jsonObject.GetField<float?>("metallic"),
                jsonObject.GetField<float?>("brightness"),
                jsonObject.GetField<float?>("smoothness"),
                ReadJsonField<Color?>(jsonObject, "color"),
                jsonObject.SearchField<string>("thumbnail_file", "thumbnail"))
        {
            // Each submesh entry is the child's own GetData, as JSON text or as an object.
            var submeshes = ReadJsonField<Dictionary<string, JToken>>(jsonObject, "submesh");
            // A record without a "submesh" field gives a setting with no children.
            if (submeshes == null)
                return;
            foreach (var submesh in submeshes.Values)
            {
                // A string entry is parsed as JSON and an object is used as is. Anything else,
                // null included, ends up null and is skipped. Each child runs this same
                // constructor, so nested submesh fields build a deeper tree.
                var childJsonObject = submesh?.Type == JTokenType.String ? JObject.Parse((string)submesh) : submesh as JObject;
                if (childJsonObject != null)
                    ChildAssetSettingList.Add(new SurfaceAssetSettingModel(asset, childJsonObject));
            }
        }

        public override AssetSettingModel ShallowCopy()
        {
            // The copy gets a fresh local id and keeps the asset, name and creator. No timestamp
            // or thumbnail is passed, so the copy has a null creation timestamp and a new JPEG
            // file with no id. Color is set in the initializer because the constructor would
            // otherwise leave it white.
            return new SurfaceAssetSettingModel(Asset, AppResource.GenerateLocalId(), Name, CreatorId, 
                transform: Transform, labelList: DeepCopyLabelList(LabelList), metallic: Metallic, brightness: Brightness, smoothness: Smoothness)
            {
                Color = Color,
                ChildAssetSettingList = DeepCopyChildAssetSettingList()
            };
        }
        /// <summary>
        /// Each child is copied by its own ShallowCopy, so the whole subtree is duplicated and
        /// every copied child gets a new local id. The cast holds because that override returns a
        /// SurfaceAssetSettingModel.
        /// </summary>
        private List<SurfaceAssetSettingModel> DeepCopyChildAssetSettingList()
        {
            var childAssetSettingListCopy = new List<SurfaceAssetSettingModel>();
            foreach (var childAssetSetting in ChildAssetSettingList)
            {
                childAssetSettingListCopy.Add((SurfaceAssetSettingModel)childAssetSetting.ShallowCopy());
            }

            return childAssetSettingListCopy;
        }

        /// <summary>
        /// Copies content only: the target keeps its own id, name, creator, asset and thumbnail. A
        /// target of any other setting type is left untouched.
        /// </summary>
        public override void ShallowCopy(AssetSettingModel targetAssetSetting)
        {
            if (targetAssetSetting is SurfaceAssetSettingModel assetSetting)
            {
                assetSetting.Transform = Transform;
                assetSetting.LabelList = DeepCopyLabelList(LabelList);
                assetSetting.Metallic = Metallic;
                assetSetting.Brightness = Brightness;
                assetSetting.Smoothness = Smoothness;
                assetSetting.Color = Color;
                assetSetting.ChildAssetSettingList = DeepCopyChildAssetSettingList();
            }
        }

        /// <summary>
        /// The new list holds the results of LabelModel.ShallowCopy rather than this setting's own
        /// label objects.
        /// </summary>
        private List<LabelModel> DeepCopyLabelList(List<LabelModel> labelList)
        {
            List<LabelModel> labelListCopy = new List<LabelModel>();
            foreach (LabelModel label in labelList)
            {
                labelListCopy.Add(label.ShallowCopy());
            }
            return labelListCopy;
        }

        public override Dictionary<string, object> GetData()
        {
            // Labels and colour go in as JSON text inside the field map. This is the shape the
            // JSON constructor reads and CreateMockup shows.
            Dictionary<string, object> dataFields = new Dictionary<string, object>
            {
                { "name", Name },
                { "transform", Transform },
                { "labels", JsonConvert.SerializeObject(LabelList) },
                { "metallic", Metallic },
                { "brightness", Brightness },
                { "smoothness", Smoothness },
                { "color", JsonConvert.SerializeObject(Color) }
            };
            // add even if not changed for now
            if (HasChildAssetSetting())
                dataFields.Add("submesh", GetChildData());
            return dataFields;
        }

        /// <summary>
        /// Keys are child names. If two children are both named "Valves", TryAdd keeps the first
        /// and leaves the second out. The result is JSON text of a name-to-JSON-text map, so child
        /// data is encoded twice, and a grandchild's data is nested once more inside its parent's
        /// entry.
        /// </summary>
        private string GetChildData()
        {
            Dictionary<string, string> serilizedChildAssetSetting = new Dictionary<string, string>();
            foreach (var childAssetSetting in ChildAssetSettingList)
                serilizedChildAssetSetting.TryAdd(childAssetSetting.Name,
                    JsonConvert.SerializeObject(childAssetSetting.GetData()));
            return JsonConvert.SerializeObject(serilizedChildAssetSetting);
        }

        public override void LoadFromCache()
        {
            // Runs the base class's generic cache load with this concrete type.
            LoadFromCache<SurfaceAssetSettingModel>();
        }

        public override CoroutineTask UpdateToServerTask()
        {
            // Both server tasks run the base class's Update or Upload coroutine as a sequential
            // task.
            return Update().AsSequentialTask();
        }

        public override CoroutineTask UploadToServerTask()
        {
            return Upload().AsSequentialTask();
        }

        public SurfaceAssetSettingModel GetChildAssetSettingWithId(string id)
        {
            // Searches direct children only and returns null when none has the id.
            return ChildAssetSettingList.Find(assetSetting => assetSetting.Id == id);
        }

        public void AddChildAssetSetting(SurfaceAssetSettingModel settings)
        {
            ChildAssetSettingList.Add(settings);
        }

        public void RemoveChildAssetSettingWithId(string id)
        {
            // Removes at most the first direct child with this id. With no match, Find gives null
            // and Remove leaves the list as it was.
            ChildAssetSettingList.Remove(ChildAssetSettingList.Find(assetSetting => assetSetting.Id == id));
        }
    
        public bool HasChildAssetSetting()
        {
            return !ChildAssetSettingList.IsNullOrEmpty();
        }

        public void ClearChildAssetSettings()
        {
            ChildAssetSettingList.Clear();
        }
        
        public static JObject CreateMockup()
        {
            // A sample in the server's shape. Labels and colour are JSON text, and the nine
            // submesh entries are each a child's data as JSON text. Passing the sample to the JSON
            // constructor gives a setting with nine children.
            return JObject.Parse(@"{
  ""name"": ""Test Asset Setting"",
  ""transform"": null,
  ""labels"": ""[]"",
  ""metallic"": 0.5,
  ""brightness"": 1.0,
  ""smoothness"": 1.0,
  ""color"": ""[1.0,1.0,1.0,1.0]"",
  ""submesh"": {
    ""Aorta"": ""{\""name\"":\""Aorta\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[1.0,0.0303358436,0.0303358436,0.391]\""}"",
    ""Avvalves"": ""{\""name\"":\""Avvalves\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.0,0.100000143,1.0,1.0]\""}"",
    ""Coronary_arteries"": ""{\""name\"":\""Coronary_arteries\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.0,0.6666665,1.0,1.0]\""}"",
    ""Hart_basis"": ""{\""name\"":\""Hart_basis\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.0234906673,1.0,0.381544,0.683]\""}"",
    ""Heartear"": ""{\""name\"":\""Heartear\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.775568247,0.09456555,0.09456555,1.0]\""}"",
    ""Ligament"": ""{\""name\"":\""Ligament\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.8174937,0.5877758,0.5877758,1.0]\""}"",
    ""Pulmonary_trunk"": ""{\""name\"":\""Pulmonary_trunk\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.3120591,0.09557987,0.308451056,1.0]\""}"",
    ""Valves"": ""{\""name\"":\""Valves\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.9683567,0.05070132,1.0,1.0]\""}"",
    ""Venous"": ""{\""name\"":\""Venous\"",\""transform\"":null,\""labels\"":\""[]\"",\""metallic\"":0.5,\""brightness\"":1.0,\""smoothness\"":1.0,\""color\"":\""[0.9333333,1.0,0.0,1.0]\""}""
  }
}
");
        }
    }
}
