/*
 * Wraps a multimedia asset model. It mirrors the model's "is_promoted" and "duration" metadata
 * into properties and loads the asset into the scene, either as a prepared VideoPlayer or as an
 * image texture on a MeshRenderer. Load creates a GameObject under the object tagged "AssetParent"
 * and branches on the sub-type. An image finishes loading at once, while a video finishes only
 * when the player's prepareCompleted event calls the base Load.
 * SetTargetRenderTextureOfSplitscreen sizes a splitscreen's render texture to the video or image
 * and routes the content into it. If the video is not yet prepared, it keeps the splitscreen view
 * model and retries when preparation completes.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.Video;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Data;
using Dravinor.Base;

namespace Dravinor.ViewModels
{
    /// <summary>
    /// View model for Multimedia Asset, which can be image, audio or video
    /// </summary>
    public class MultimediaAssetViewModel : AssetViewModel
    {
        /// <summary>
        /// Load looks up the scene parent by this tag; if no object carries it,
        /// FindGameObjectWithTag returns null and reading its transform throws.
        /// </summary>
        private const string ASSET_PARENT_TAG = "AssetParent";

        /// <summary>
        /// Metadata keys under which promotion and duration are stored as strings on the asset
        /// model; the constructor reads them back from there.
        /// </summary>
        public const string IS_PROMOTED_PROPERTY = "is_promoted";
        public const string DURATION_PROPERTY = "duration";

        private bool isPromoted = false;
        private int duration;
        /// <summary>
        /// Starts true but is only observed for the two recording sub-types; other sub-types ignore
        /// it in both getter and setter.
        /// </summary>
        private bool isTemporary = true;
        private AudioSource audioSource;
        /// <summary>
        /// Holds the splitscreen between a deferred SetTargetRenderTextureOfSplitscreen call and
        /// the prepareCompleted retry; it is cleared after a successful retry.
        /// </summary>
        private SplitscreenViewModel temsplitscreenViewModel;

        public override AssetType Type => AssetType.Multimedia;
        public bool IsPromoted {
            get
            {
                return isPromoted;
            } set {
                // Equal values do nothing; otherwise the metadata is written before the field is
                // updated and the change is registered.
                if (isPromoted != value)
                {
                    AssetModel.SetMetadataValue(IS_PROMOTED_PROPERTY, value.ToString());
                    isPromoted = value;
                    RegisterChange();
                    
                }
            }
        }
        public bool IsTemporary
        {
            get
            {
                // Any non-recording sub-type reports false whatever the stored field holds.
                return (SubType == MultimediaAssetModel.AssetSubType.AssetRecording || SubType == MultimediaAssetModel.AssetSubType.ProjectRecording)
                    ? isTemporary
                    : false;
            }
            set
            {
                if (SubType != MultimediaAssetModel.AssetSubType.AssetRecording && SubType != MultimediaAssetModel.AssetSubType.ProjectRecording)
                {
                    // do not allow setting on non-recording types as they are never temporary
                    return;
                }
                if (isTemporary != value)
                {
                    isTemporary = value;
                    RegisterChange();
                }
            }
        }
        public int Duration
        {
            get
            {
                return duration;
            } set
            {
                // The field is updated before the metadata string is written, and both happen
                // before RegisterChange.
                if (duration != value)
                {
                    duration = value;
                    AssetModel.SetMetadataValue(DURATION_PROPERTY, value.ToString());
                    RegisterChange();
                }
            }
        }

        #region View Realtive Properties
        public MultimediaAssetModel MultimediaAssetModel
        {
            get {
                return AssetModel as MultimediaAssetModel;
            }
        }
        public bool IsRecording { get => SubType == MultimediaAssetModel.AssetSubType.AssetRecording ||
                    SubType == MultimediaAssetModel.AssetSubType.ProjectRecording; }
        /// <summary>
        /// Reading this assumes the asset model is a MultimediaAssetModel; otherwise the as-cast
        /// yields null and the member access throws.
        /// </summary>
        public MultimediaAssetModel.AssetSubType SubType { get => (AssetModel as MultimediaAssetModel).SubType; }
        public VideoPlayer VideoPlayer { get; private set; }
        public Texture2D ImageTexture { get; private set; }
        #endregion

        /// <summary>
        /// isPromoted is true only when the stored text equals bool.ToString output exactly, so
        /// "True" gives true and "true" gives false.
        /// </summary>
        public MultimediaAssetViewModel(AssetModel assetModel) : base(assetModel)
        {
            // init view model properties with asset model properties
            isPromoted = AssetModel.GetMetadataValue(IS_PROMOTED_PROPERTY) == true.ToString();
            // A missing value gives 0 and "120" gives 120; int.Parse throws on any non-numeric
            // text.
            duration = AssetModel.GetMetadataValue(DURATION_PROPERTY) == null ? 0 : int.Parse(AssetModel.GetMetadataValue(DURATION_PROPERTY));
        }

        /// <summary>
        /// Only AssetRecording can be promoted. The server save task is started without waiting,
        /// even when the asset was already promoted.
        /// </summary>
        public void Promote()
        {
            if (SubType != MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                Logger.LogError($"Cannot promote asset of type {SubType}");
                return;
            }
            IsPromoted = true;
            AssetModel.SaveToServerTask().Start();
        }
        public void Demote()
        {
            if (SubType != MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                Logger.LogError($"Cannot demote asset of type {SubType}");
                return;
            }
            IsPromoted = false;
            AssetModel.SaveToServerTask().Start();
        }
        public override void Load()
        {

            // The status is set to Loading before any work, so a second call during the
            // asynchronous video preparation returns here.
            if (IsLoaded || IsLoading) { return; }

            AssetLoadStatus = LoadStatus.Loading; // prevent reentrance

            GameObject = new GameObject(Id);
            GameObject assetParent = GameObject.FindGameObjectWithTag(ASSET_PARENT_TAG);
            GameObject.transform.SetParent(assetParent.transform);
            // Video and AssetRecording share the VideoPlayer path and Image uses the texture path;
            // every other sub-type, ProjectRecording included, is marked Failed.
            switch (SubType)
            {
                case MultimediaAssetModel.AssetSubType.Video:
                case MultimediaAssetModel.AssetSubType.AssetRecording:
                    LoadVideo(GameObject);
                    break;
                case MultimediaAssetModel.AssetSubType.Image:
                    LoadImage(GameObject);
                    break;
                default:
                    Logger.LogError($"Cannot load asset of type {SubType}");
                    AssetLoadStatus = LoadStatus.Failed;
                    break;
            }
        }
        /// <summary>
        /// The player plays the local file path and renders into a RenderTexture, but no target
        /// texture is set here; SetTargetRenderTextureOfSplitscreen assigns it later.
        /// </summary>
        private void LoadVideo(GameObject gameObject)
        {
            Debug.Log("LoadVideo method called.");
            
            VideoPlayer = gameObject.AddComponent<VideoPlayer>();
            VideoPlayer.url = (AssetModel as MultimediaAssetModel).MultimediaFile.LocalPath;
            VideoPlayer.renderMode = VideoRenderMode.RenderTexture;
            VideoPlayer.waitForFirstFrame = true;
            VideoPlayer.playOnAwake = false;
            VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            // If the shared original audio source is already in use, an extra source is requested
            // from the singleton; otherwise the original source is taken. Either way it feeds
            // audio track 0.
            audioSource = AudioSourceSingleton.Instance.IsOriginalAudioSourceUsed? 
                AudioSourceSingleton.Instance.AddAdditionalAudioSource() : AudioSourceSingleton.Instance.OriginalAudioSource;
            VideoPlayer.SetTargetAudioSource(0, audioSource);
            
            PrepareVideo();
        }

        /// <summary>
        /// The 2x2 texture is only a starting size, because Texture2D.LoadImage resizes it to the
        /// decoded image. base.Load runs only after decoding succeeds. A missing file, undecodable
        /// data or any exception sets the status to Failed instead.
        /// </summary>
        private void LoadImage(GameObject gameObject)
        {
            Debug.Log("LoadImage method called.");
            try
            {
                Texture2D texture = new Texture2D(2, 2);
                
                string texturePath = (AssetModel as MultimediaAssetModel).MultimediaFile.LocalPath;
                Debug.Log("Loading image from path: " + texturePath);
                
                if (File.Exists(texturePath))
                {
                    byte[] imageData = File.ReadAllBytes(texturePath);
                    
                    Debug.Log("Image data read from file.");
                    if (texture.LoadImage(imageData))
                    {
                        ImageTexture = texture;
                        Debug.Log("Image data loaded into texture.");
                        
                        // update view-model state
                        base.Load();

                        // gameObject does not have mesh. mesh will be added from AssetSettingViewModel
                        // A renderer added here holds no material yet, so the image gets its own.
                        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
                        meshRenderer.material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = ImageTexture };

                        Debug.Log("Image loaded and applied to MeshRenderer.");
                    }
                    else
                    {
                        Debug.LogError("Failed to load image data into texture.");
                        AssetLoadStatus = LoadStatus.Failed;
                    }
                }
                else
                {
                    Debug.LogError($"Image file not found at path: {texturePath}");
                    AssetLoadStatus = LoadStatus.Failed;
                    return;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception occurred while loading image: {ex.Message}");
                AssetLoadStatus = LoadStatus.Failed;
            }
        }
        /// <summary>
        /// Both handlers are attached before Prepare so completion or error is caught. Whichever
        /// fires first removes both through UnsubscribeVideoEvents.
        /// </summary>
        private void PrepareVideo()
        {
            VideoPlayer.prepareCompleted += OnVideoPrepared;
            VideoPlayer.errorReceived += OnVideoError;
            VideoPlayer.Prepare();
        }
        /// <summary>
        /// Detaching first keeps a later prepare from repeating this; the base Load then records
        /// the asset as loaded.
        /// </summary>
        private void OnVideoPrepared(VideoPlayer videoPlayer)
        {
            UnsubscribeVideoEvents(in videoPlayer);
            // update view-model state
            base.Load();
            Debug.Log("[WEBGL] - Video is prepared completed");
            ToggleEnableDelayed().StartAsCoroutine(); // triggers mesh to come alive.
        }
        /// <summary>
        /// Waits one frame, then disables and re-enables the player.
        /// </summary>
        private IEnumerator ToggleEnableDelayed()
        {
            yield return null;
            this.VideoPlayer.enabled = false;
            this.VideoPlayer.enabled = true;

        }

        public override void Unload()
        {
            // An asset that is still loading or has failed is not torn down by this method.
            if (!IsLoaded) { return; }

            // Unity's bool conversion is false once the GameObject has been destroyed, so a
            // destroyed object is skipped.
            if (GameObject)
            {
                UnityEngine.Object.Destroy(GameObject);
            }
            base.Unload();
        }
        /// <summary>
        /// The desired size comes from the prepared video texture or the image. A missing or
        /// differently sized render texture is released and recreated with a 24-bit depth buffer.
        /// For example, a 1920x1080 video and an existing 1280x720 texture produce a new 1920x1080
        /// texture. A video gets the texture as its target, while an image is copied into it.
        /// </summary>
        public void SetTargetRenderTextureOfSplitscreen(SplitscreenViewModel splitscreenViewModel)
        {
            bool needsRTCreationOrUpdate = false;
            int desiredRTWidth = 0;
            int desiredRTHeight = 0;

            if (SubType == MultimediaAssetModel.AssetSubType.Video || SubType == MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                // A prepared player whose texture is still null leaves the size at zero. An
                // existing render texture is then still assigned below.
                if (VideoPlayer != null && VideoPlayer.isPrepared && VideoPlayer.texture != null)
                {
                    desiredRTWidth = VideoPlayer.texture.width;
                    desiredRTHeight = VideoPlayer.texture.height;
                    if (splitscreenViewModel.TargetRenderTexture == null ||
                        splitscreenViewModel.TargetRenderTexture.width != desiredRTWidth ||
                        splitscreenViewModel.TargetRenderTexture.height != desiredRTHeight)
                    {
                        needsRTCreationOrUpdate = true;
                    }
                }
                else if (VideoPlayer != null && !VideoPlayer.isPrepared)
                {
                    Logger.LogDebug("Video player not prepared, deferring RT setup.");
                    temsplitscreenViewModel = splitscreenViewModel;
                    // Removing before adding keeps repeated deferred calls to one subscription,
                    // and only the last splitscreen passed is retried.
                    VideoPlayer.prepareCompleted -= SetSplitscreenViewModelTargetRenderTextureWithVideoTexture;
                    VideoPlayer.prepareCompleted += SetSplitscreenViewModelTargetRenderTextureWithVideoTexture;
                    return;
                }
            }
            else if (SubType == MultimediaAssetModel.AssetSubType.Image && ImageTexture != null)
            {
                desiredRTWidth = ImageTexture.width;
                desiredRTHeight = ImageTexture.height;
                if (splitscreenViewModel.TargetRenderTexture == null ||
                    splitscreenViewModel.TargetRenderTexture.width != desiredRTWidth ||
                    splitscreenViewModel.TargetRenderTexture.height != desiredRTHeight)
                {
                    needsRTCreationOrUpdate = true;
                }
            }
            // The positive-size check keeps a zero-sized render texture from ever being created.
            if (needsRTCreationOrUpdate && desiredRTWidth > 0 && desiredRTHeight > 0)
            {
                if (splitscreenViewModel.TargetRenderTexture != null)
                {
                    splitscreenViewModel.TargetRenderTexture.Release();
                }
                splitscreenViewModel.TargetRenderTexture = new RenderTexture(desiredRTWidth, desiredRTHeight, 24);
                splitscreenViewModel.TargetRenderTexture.Create();
                Logger.LogDebug($"Created/Updated RT for {Id} with size {desiredRTWidth}x{desiredRTHeight}");
            }
            else if (splitscreenViewModel.TargetRenderTexture == null)
            {
                Logger.LogWarning("Could not determine RT size for " + Id + ". Asset might not be fully loaded.");
                return;
            }
            if (SubType == MultimediaAssetModel.AssetSubType.Video || SubType == MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                if (VideoPlayer != null && VideoPlayer.isPrepared)
                {
                    // The texture is assigned, and the video stepped, only when the target
                    // actually changes, so repeated calls with the same texture leave playback
                    // alone.
                    if (VideoPlayer.targetTexture != splitscreenViewModel.TargetRenderTexture)
                    {
                        VideoPlayer.targetTexture = splitscreenViewModel.TargetRenderTexture;
                        VideoPlayer.StepForward();
                        VideoPlayer.StepForward(); // resolve video player call-back not being triggered
                        Logger.LogDebug($"Assigned RT to VideoPlayer for {Id}");
                    }
                }
            }
            else if (SubType == MultimediaAssetModel.AssetSubType.Image && ImageTexture != null && splitscreenViewModel.TargetRenderTexture != null)
            {
                // The image is copied again on every call, even when the render texture was kept.
                Graphics.Blit(ImageTexture, splitscreenViewModel.TargetRenderTexture);
                Logger.LogDebug($"Blitted ImageTexture to RT for {Id}");
            }
        }

        /// <summary>
        /// The handler detaches itself, so each subscription runs once. On success it re-enters
        /// SetTargetRenderTextureOfSplitscreen, which now sees a prepared player and takes the
        /// normal path.
        /// </summary>
        private void SetSplitscreenViewModelTargetRenderTextureWithVideoTexture(VideoPlayer videoPlayer)
        {
            videoPlayer.prepareCompleted -= SetSplitscreenViewModelTargetRenderTextureWithVideoTexture;
            if (temsplitscreenViewModel != null && videoPlayer.texture != null)
            {
                SetTargetRenderTextureOfSplitscreen(temsplitscreenViewModel);
                temsplitscreenViewModel = null;
            }
            else
            {
                Logger.LogError("Failed to set RT after video prepared for " + Id + ". Temp ViewModel or video texture missing.");
            }
        }

        /// <summary>
        /// The GameObject and player stay in place after an error; only the subscriptions and the
        /// status change.
        /// </summary>
        private void OnVideoError(VideoPlayer vp, string message)
        {
            Logger.LogError("VideoPlayer Error: " + message);
            UnsubscribeVideoEvents(in vp);
            AssetLoadStatus = LoadStatus.Failed;
        }
        /// <summary>
        /// Both handlers are removed together, so it does not matter which event fired.
        /// </summary>
        private void UnsubscribeVideoEvents(in VideoPlayer videoPlayer)
        {
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            videoPlayer.errorReceived -= OnVideoError;
        }

        /// <summary>
        /// Asset settings have no effect on this view model.
        /// </summary>
        public override void SetPropertiesWithAssetSetting(AssetSettingModel assetSetting)
        {
        }

        public void ToggleVideoSound(bool doesMute)
        {
            // audioSource is only assigned in LoadVideo, so calling this before a video load, or
            // for an image, dereferences null.
            audioSource.mute = doesMute;
        }
    }
}
