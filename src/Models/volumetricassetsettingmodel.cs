/*
 * Holds the display settings of a volumetric asset: transfer values, render mode, cutout box,
 * slicing plane positions, camera clipping and a histogram string. It can be built from named
 * optional arguments, which Json.NET also uses, or from a server JSON object whose packed
 * "filter_" entry overrides the defaults. GetData writes the same values back as one JSON string
 * under "filter_", so the property-name constants tie writing and reading together. The two
 * ShallowCopy overloads copy the values either into a new instance with a fresh local id or onto
 * an existing volumetric setting whose identity stays as it was.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityVolumeRendering;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Dravinor.Data;
using Dravinor.Tasks;

namespace Dravinor.Models
{
public class VolumetricAssetSettingModel : AssetSettingModel
{
    /// <summary>
    /// The constructor uses this name when it is given a null name.
    /// </summary>
    private const string NAME_OF_NEW = "Unnamed Asset Setting";

    /// <summary>
    /// The default cutout box spans -1 to 1 on every axis; the constructor uses these bounds when
    /// no box is given.
    /// </summary>
    private static readonly Vector3 defaultCutoutboxMin = new Vector3(-1, -1, -1);
    private static readonly Vector3 defaultCutoutboxMax = new Vector3(1, 1, 1);

    /// <summary>
    /// These names serve as the keys for the Json.NET attributes below, inside the packed "filter_"
    /// string that GetData writes, and in the filter constructor's lookups, so renaming one stops
    /// settings already stored under the old key from being read.
    /// </summary>
    private const string ALPHA_PROPERTY = "Alpha";
    private const string GAIN_PROPERTY = "Gain";
    private const string CONTRAST_PROPERTY = "Contrast";
    private const string MINVAL_PROPERTY = "MinVal";
    private const string MAXVAL_PROPERTY = "MaxVal";
    private const string RENDERMODE_PROPERTY = "RenderMode";
    private const string CUTOUTBOX_MIN_PROPERTY = "CutoutBoxMin";
    private const string CUTOUTBOX_MAX_PROPERTY = "CutoutBoxMax";
    private const string XY_PLANE_POSITION_PROPERTY = "XYPlanePosition";
    private const string XZ_PLANE_POSITION_PROPERTY = "XZPlanePosition";
    private const string YZ_PLANE_POSITION_PROPERTY = "YZPlanePosition";
    private const string CAMERA_CLIPPING_PROPERTY = "CameraClipping";
    private const string CAMERA_CLIPPING_DISTANCE_PROPERTY = "CameraClippingDistance";
    private const string HISTOGRAM_PROPERTY = "Histogram";

    /// <summary>
    /// With these defaults a new setting starts with alpha 0, gain 0, contrast 1 and a value window
    /// from 0 to 1.
    /// </summary>
    private const float DEFAULT_ALPHA = 0f;
    private const float DEFAULT_GAIN = 0f;
    private const float DEFAULT_CONTRAST = 1f;
    private const float DEFAULT_MINVAL = 0f;
    private const float DEFAULT_MAXVAL = 1f;

    private const float DEFAULT_PLANE_POSITION = 0f;
    /// <summary>
    /// This is stored as an int and cast to RenderMode in the constructor, so it selects the enum
    /// member whose value is 0.
    /// </summary>
    private const int DEFAULT_RENDERMODE = 0;

    private const bool DEFAULT_CAMERA_CLIPPING = true;
    private const float DEFAULT_CAMERA_CLIPPING_DISTANCE = 1f;

    [JsonProperty(ALPHA_PROPERTY)]
    public float Alpha;

    [JsonProperty(GAIN_PROPERTY)]
    public float Gain;

    [JsonProperty(CONTRAST_PROPERTY)]
    public float Contrast;

    [JsonProperty(MINVAL_PROPERTY)]
    public float MinVal;

    [JsonProperty(MAXVAL_PROPERTY)]
    public float MaxVal;

    [JsonProperty(RENDERMODE_PROPERTY)]
    public RenderMode RenderModeValue;

    [JsonProperty(CUTOUTBOX_MIN_PROPERTY)]
    public Vector3 CutoutBoxMin;

    [JsonProperty(CUTOUTBOX_MAX_PROPERTY)]
    public Vector3 CutoutBoxMax;

    [JsonProperty(XY_PLANE_POSITION_PROPERTY)]
    public float XYPlanePosition;

    [JsonProperty(XZ_PLANE_POSITION_PROPERTY)]
    public float XZPlanePosition;

    [JsonProperty(YZ_PLANE_POSITION_PROPERTY)]
    public float YZPlanePosition;

    [JsonProperty(CAMERA_CLIPPING_PROPERTY)]
    public bool CameraClipping;
    
    [JsonProperty(CAMERA_CLIPPING_DISTANCE_PROPERTY)]
    public float CameraClippingDistance;

    /// <summary>
    /// The histogram is carried as an opaque string and is copied and packed without being parsed.
    /// </summary>
    [JsonProperty(HISTOGRAM_PROPERTY)]
    public string Histogram;

    public override AssetType AssetType 
    { 
        get
        {
            return AssetType.Volumetric;
        }
    }

    /// <summary>
    /// Every value parameter is nullable, so a missing argument or a missing JSON key can be told
    /// apart from a real zero or false and replaced by its own default.
    /// </summary>
    [JsonConstructor]
    public VolumetricAssetSettingModel(AssetModel asset, string id, string name, string creatorId = null, string transform = null, List<LabelModel> labelList = null,
                       float? alpha = null, float? gain = null, float? contrast = null, float? minVal = null, float? maxVal = null,
                        RenderMode? renderMode = null, Vector3? cutoutBoxMin = null, Vector3? cutoutBoxMax = null,
                        float? xyPlanePosition = null, float? xzPlanePosition = null, float? yzPlanePosition = null,
                        bool? cameraClipping = null, float? cameraClippingDistance = null,
                        string thumbnailFileId = null, string histogram = null, SyncableFile thumbnail = null)
    {
        this.Asset = asset;
        // A null id gets a locally generated one, so ShallowCopy and brand-new settings never
        // share an id with their source.
        this.Id = id ?? AppResource.GenerateLocalId();
        this.Name = name ?? NAME_OF_NEW;
        // When no creator id is given, the current session user must be available, because that
        // user's id is read here.
        this.CreatorId = creatorId ?? AppSession.CurrentUser.Id;
        this.Transform = transform;
        this.LabelList = labelList ?? new List<LabelModel>();
        // Each label is pointed at the owning asset's id; Asset is only read inside this loop, so
        // a null asset fails here only when labels are present.
        foreach (LabelModel label in this.LabelList)
        {
            label.AssetId = this.Asset.Id;
        }

        // GetValueOrDefault substitutes the default for a null argument, for example a null
        // contrast becomes 1 while a passed 0.5 stays 0.5.
        this.Alpha = alpha.GetValueOrDefault(DEFAULT_ALPHA);
        this.Gain = gain.GetValueOrDefault(DEFAULT_GAIN);
        this.Contrast = contrast.GetValueOrDefault(DEFAULT_CONTRAST);
        this.MinVal = minVal.GetValueOrDefault(DEFAULT_MINVAL);
        this.MaxVal = maxVal.GetValueOrDefault(DEFAULT_MAXVAL);
        this.RenderModeValue = renderMode.GetValueOrDefault((RenderMode)DEFAULT_RENDERMODE);

        this.CutoutBoxMin = cutoutBoxMin.GetValueOrDefault(defaultCutoutboxMin);
        this.CutoutBoxMax = cutoutBoxMax.GetValueOrDefault(defaultCutoutboxMax);

        this.XYPlanePosition = xyPlanePosition.GetValueOrDefault(DEFAULT_PLANE_POSITION);
        this.XZPlanePosition = xzPlanePosition.GetValueOrDefault(DEFAULT_PLANE_POSITION);
        this.YZPlanePosition = yzPlanePosition.GetValueOrDefault(DEFAULT_PLANE_POSITION);

        this.CameraClipping = cameraClipping.GetValueOrDefault(DEFAULT_CAMERA_CLIPPING);
        this.CameraClippingDistance = cameraClippingDistance.GetValueOrDefault(DEFAULT_CAMERA_CLIPPING_DISTANCE);

        // An existing SyncableFile takes precedence; otherwise one is built from the file id as a
        // Jpg, and that id may itself be null.
        SyncableFile thumbnailFile = thumbnail ?? new SyncableFile(thumbnailFileId, FileType.Jpg);

        this.ThumbnailFile = thumbnailFile;
        // The thumbnail download starts as soon as any instance is built, including copies made by
        // ShallowCopy.
        this.ThumbnailFile.DownloadTask().Start();
        // Property changes on the thumbnail file are forwarded to RegisterChange for this setting.
        this.ThumbnailFile.OnPropertyChanged += RegisterChange;
        this.Histogram = histogram;
    }

    /// <summary>
    /// A setting as the server lists it with its project (GetData's fields, labels as JSON text).
    /// The volumetric values come from the packed "filter_" entries; a value missing there keeps
    /// its default.
    /// </summary>
    public VolumetricAssetSettingModel(AssetModel asset, JObject jsonObject, JObject filter)
        : this(asset,
            jsonObject.SearchField<string>("id", "asset_setting_id"),
            jsonObject.GetField<string>("name"),
            jsonObject.SearchField<string>("creator_id", "CreatorId"),
            jsonObject.GetField<string>("transform"),
            ReadJsonField<List<LabelModel>>(jsonObject, "labels"),
            thumbnailFileId: jsonObject.SearchField<string>("thumbnail_file", "thumbnail"))
    {
        // The timestamp is taken from whichever of the two keys is present.
        this.CreationTimeStamp = jsonObject.SearchField<string>("created_at", "creation_timestamp");

        // The filter may still be JSON text when the caller could not read it as an object.
        filter ??= ReadJsonField<JObject>(jsonObject, "filter_");
        // Without a filter object from either source, every volumetric value keeps the default the
        // chained constructor assigned.
        if (filter == null)
        {
            return;
        }

        // Each lookup passes the current value as its fallback, so a filter such as {"Alpha":0.5}
        // sets Alpha to 0.5 and leaves Contrast at its default of 1.
        this.Alpha = filter.GetField(ALPHA_PROPERTY, true, this.Alpha);
        this.Gain = filter.GetField(GAIN_PROPERTY, true, this.Gain);
        this.Contrast = filter.GetField(CONTRAST_PROPERTY, true, this.Contrast);
        this.MinVal = filter.GetField(MINVAL_PROPERTY, true, this.MinVal);
        this.MaxVal = filter.GetField(MAXVAL_PROPERTY, true, this.MaxVal);
        this.RenderModeValue = filter.GetField(RENDERMODE_PROPERTY, true, this.RenderModeValue);
        this.CutoutBoxMin = filter.GetField(CUTOUTBOX_MIN_PROPERTY, true, this.CutoutBoxMin);
        this.CutoutBoxMax = filter.GetField(CUTOUTBOX_MAX_PROPERTY, true, this.CutoutBoxMax);
        this.XYPlanePosition = filter.GetField(XY_PLANE_POSITION_PROPERTY, true, this.XYPlanePosition);
        this.XZPlanePosition = filter.GetField(XZ_PLANE_POSITION_PROPERTY, true, this.XZPlanePosition);
        this.YZPlanePosition = filter.GetField(YZ_PLANE_POSITION_PROPERTY, true, this.YZPlanePosition);
        this.CameraClipping = filter.GetField(CAMERA_CLIPPING_PROPERTY, true, this.CameraClipping);
        this.CameraClippingDistance = filter.GetField(CAMERA_CLIPPING_DISTANCE_PROPERTY, true, this.CameraClippingDistance);
        this.Histogram = filter.GetField(HISTOGRAM_PROPERTY, true, this.Histogram);
    }

    /// <summary>
    /// Copies the setting model except that it generates a new id for the setting.
    /// </summary>
    public override AssetSettingModel ShallowCopy()
    {
        // The copy gets a new local id and its own label list holding the same label objects, and
        // it gets a new thumbnail file built with no file id instead of this setting's thumbnail;
        // CreationTimeStamp is not carried over.
        return new VolumetricAssetSettingModel(this.Asset, AppResource.GenerateLocalId(), Name, this.CreatorId, 
            this.Transform, new List<LabelModel>(this.LabelList), 
            this.Alpha, this.Gain, this.Contrast, this.MinVal, this.MaxVal, 
            this.RenderModeValue, this.CutoutBoxMin, this.CutoutBoxMax,
            this.XYPlanePosition, this.XZPlanePosition, this.YZPlanePosition,
            this.CameraClipping, this.CameraClippingDistance,
            null, Histogram, null);
    }

    /// <summary>
    /// Copies the properties of the current asset setting to the target Asset Setting
    /// but does not sync the ids
    /// </summary>
    public override void ShallowCopy(AssetSettingModel targetAssetSetting)
    {
        // A target of any other setting type is left unchanged without an error.
        if (!(targetAssetSetting is VolumetricAssetSettingModel volumetricAssetSettingModel))
        {
            return;
        }

        // Id, Name, CreatorId, the thumbnail and the creation timestamp of the target stay as they
        // were; only the values below are overwritten.
        volumetricAssetSettingModel.Transform = this.Transform;
        // The target receives its own list so that later adds or removes on either list do not
        // affect the other, but both lists refer to the same label objects.
        volumetricAssetSettingModel.LabelList = new List<LabelModel>(this.LabelList);
        volumetricAssetSettingModel.MinVal = this.MinVal;
        volumetricAssetSettingModel.MaxVal = this.MaxVal;
        volumetricAssetSettingModel.Alpha = this.Alpha;
        volumetricAssetSettingModel.Gain = this.Gain;
        volumetricAssetSettingModel.Contrast = this.Contrast;
        volumetricAssetSettingModel.RenderModeValue = this.RenderModeValue;
        volumetricAssetSettingModel.CutoutBoxMin = this.CutoutBoxMin;
        volumetricAssetSettingModel.CutoutBoxMax = this.CutoutBoxMax;
        volumetricAssetSettingModel.XZPlanePosition = this.XZPlanePosition;
        volumetricAssetSettingModel.YZPlanePosition = this.YZPlanePosition;
        volumetricAssetSettingModel.XYPlanePosition = this.XYPlanePosition;
        volumetricAssetSettingModel.CameraClipping = this.CameraClipping;
        volumetricAssetSettingModel.CameraClippingDistance = this.CameraClippingDistance;
        volumetricAssetSettingModel.Histogram = this.Histogram;
    }

    /// <summary>
    /// Labels are sent as JSON text, the same form that the JObject constructor reads back through
    /// ReadJsonField.
    /// </summary>
    public override Dictionary<string, object> GetData()
    {
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "name", this.Name },
            { "transform", this.Transform },
            { "labels", JsonConvert.SerializeObject(LabelList) }
        };

        // All volumetric settings are stored as a json string under the key "filter_".
        data.Add("filter_", JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { ALPHA_PROPERTY, this.Alpha },
            { GAIN_PROPERTY, this.Gain },
            { CONTRAST_PROPERTY, this.Contrast },
            { MINVAL_PROPERTY, this.MinVal },
            { MAXVAL_PROPERTY, this.MaxVal },
            { RENDERMODE_PROPERTY, this.RenderModeValue },
            { CUTOUTBOX_MIN_PROPERTY, this.CutoutBoxMin },
            { CUTOUTBOX_MAX_PROPERTY, this.CutoutBoxMax },
            { XY_PLANE_POSITION_PROPERTY, this.XYPlanePosition },
            { YZ_PLANE_POSITION_PROPERTY, this.YZPlanePosition },
            { XZ_PLANE_POSITION_PROPERTY, this.XZPlanePosition },
            { CAMERA_CLIPPING_PROPERTY, this.CameraClipping },
            { CAMERA_CLIPPING_DISTANCE_PROPERTY, this.CameraClippingDistance },
            { HISTOGRAM_PROPERTY, this.Histogram }
        }));

        // Id, creator and thumbnail are not part of this dictionary, so only name, transform,
        // labels and the packed filter values reach the server.
        return data;
    }

    public override void LoadFromCache()
    {
        // Delegates to the generic cache loader, giving it this concrete type.
        LoadFromCache<VolumetricAssetSettingModel>();
    }

    public override CoroutineTask UpdateToServerTask()
    {
        // Wraps the Update routine so that it runs as one sequential task.
        return this.Update().AsSequentialTask();
    }

    /// <summary>
    /// Upload this asset setting to the server.
    /// </summary>
    public override Dravinor.Tasks.CoroutineTask UploadToServerTask()
    {
        // Wraps the Upload routine so that it runs as one sequential task, like
        // UpdateToServerTask.
        return this.Upload().AsSequentialTask();
    }
}

} // End namespace Dravinor.Models
