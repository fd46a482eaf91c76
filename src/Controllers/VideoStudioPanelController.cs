/*
 * Drives the video studio panel. It starts, pauses and resumes screen or camera capture through
 * UiManager, turns each finished capture file into a temporary recording to preview, and lists
 * saved project recordings as RecordingComponentController children whose click, browse, download,
 * promote and delete events it handles. Preview state lives in the static PreviewingRecording
 * property, which keeps at most one recording marked IsSelected. SetupVideo replaces the
 * VideoPlayer component on this game object and prepares it asynchronously, and OnVideoPrepared
 * then shows the first frame. UpdatePerFrame and the slider, play, pause and mute handlers keep
 * playback and progress in step, while unsaved (IsTemporary) previews are guarded by confirmation
 * dialogs.
 */
using System;
using System.Collections;
using System.Linq;
using Dravinor.Base;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Dravinor.Views;
using Newtonsoft.Json;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;

namespace Dravinor.Controllers
{
    public class VideoStudioPanelController : Controller<VideoStudioPanelView>
    {
        /****
         * Constants
         ****/

        private const string PROJECT_RECORDING_COMPONENT_UI_DOCUMENT = "ProjectRecordingComponentUIDocument-container";

        private const int THUMBNAIL_DOWNSCALE_FACTOR = 2;

        /****
         * Private Variables
         ****/

        private ProjectViewModel projectViewModel;

        /// <summary>
        /// Static, so the value is shared by every instance of this controller and outlives any one
        /// of them; UpdateAfterView reloads it into a freshly built view.
        /// </summary>
        private static MultimediaAssetViewModel previewingRecording;

        /// <summary>
        /// Replaced rather than reused by SetupVideo for each new preview; it stays null until the
        /// first preview, which UpdatePerFrame checks for.
        /// </summary>
        private VideoPlayer videoPlayer;

        /// <summary>
        /// Container that each RecordingComponentController is created into, looked up by name in
        /// Init.
        /// </summary>
        private UIDocument projectRecordingUIDocument;

        /// <summary>
        /// Obtained once from AudioSourceSingleton in SetupVideo and kept for every later player,
        /// so a mute set by ToggleVideoSound carries over to the next video.
        /// </summary>
        private AudioSource audioSource;

        /// <summary>
        /// Raised after capture starts from the record button, either directly or from the
        /// confirmation dialog; it is not raised when the user declines.
        /// </summary>
        public event Action EvtOnUserConfirmedOverrideNewRecording = delegate { };

        /// <summary>
        /// The view model and recording document must be resolved before
        /// CreateProjectRecordingComponents uses them; the capture completion handler added here is
        /// removed again in OnDestroy.
        /// </summary>
        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();
            TryGetUIDocumentByName(PROJECT_RECORDING_COMPONENT_UI_DOCUMENT, out projectRecordingUIDocument);

            // Register media capture end event
            UiManager.CaptureBase.CompletedFileWritingAction += CompletedFileWritingActionEventHandler;
            
            CreateProjectRecordingComponents();
        }

        /// <summary>
        /// Builds one child controller per saved recording, so an empty RecordingList creates none;
        /// SaveButtonClickedEventHandler creates the same kind of child with the same arguments for
        /// a newly saved recording.
        /// </summary>
        private void CreateProjectRecordingComponents()
        {
            // Creates ProjectRecordingComponentController for all project recordings
            foreach (MultimediaAssetModel project in projectViewModel.ProjectModel.RecordingList)
            {
                Create<RecordingComponentController>(this, projectRecordingUIDocument, project, true);
            }
        }

        /// <summary>
        /// Detaches only the prepare and error handlers; SetupVideo removes the duration and loop
        /// handlers itself before destroying a player.
        /// </summary>
        private void UnsubscribeVideoEvents(VideoPlayer vp)
        {
            vp.prepareCompleted -= OnVideoPrepared;
            vp.errorReceived -= OnVideoError;
        }

        /// <summary>
        /// The handlers are detached at the end, so each prepared player is paused, stepped and
        /// handed to the view only once.
        /// </summary>
        private void OnVideoPrepared(VideoPlayer vp)
        {
            // Pause to avoid the initial one frame play
            videoPlayer.Pause();
            // Advancing one frame while paused puts the first frame into the output without
            // starting playback.
            videoPlayer.StepForward();

            View.CreateAndSetVideoTargetRenderTexture(videoPlayer);
            UnsubscribeVideoEvents(vp);
        }

        /// <summary>
        /// Logs the message and detaches the handlers; the failed player stays on the game object
        /// until the next SetupVideo replaces it.
        /// </summary>
        private void OnVideoError(VideoPlayer vp, string message)
        {
            Logger.LogError("VideoPlayer Error: " + message);

            UnsubscribeVideoEvents(vp);
        }

        /// <summary>
        /// Called per child controller; only RecordingComponentController children get handlers,
        /// and any other type falls through the switch untouched.
        /// </summary>
        protected override void RegisterSubControllerEvents(Controller controller)
        {
            switch (controller)
            {
                case RecordingComponentController recordingComponentController:
                    recordingComponentController.EvtDownloadedRecordingComponentClicked
                        += ValidateAndPreviewRecording;
                    recordingComponentController.EvtBrowseProjectRecording
                        += BrowsePreviewRecording;
                    recordingComponentController.EvtConvertToAssetButtonClicked
                        += ConvertRecordingToAssetHandler;
                    recordingComponentController.EvtDeleteProjectRecording
                        += DeleteRecordingHandler;
                    recordingComponentController.EvtDownloadProjectRecording
                        += DownloadRecording;
                    break;
            }
        }

        /// <summary>
        /// Queues the project's download task for this recording, passing the clicked component
        /// controller to Queue together with TaskType.FileDownload.
        /// </summary>
        private void DownloadRecording(MultimediaAssetModel recording, RecordingComponentController controller)
        {
            projectViewModel.ProjectModel.DownloadAsset(recording).Queue(controller, TaskType.FileDownload);
        }

        /// <summary>
        /// Asks for confirmation only when the recording is an AssetRecording whose view model is
        /// saved (not temporary) and promoted; every other case, including a null Recording, goes
        /// straight to deletion. Declining the dialog leaves everything unchanged.
        /// </summary>
        private void DeleteRecordingHandler(RecordingComponentController controller)
        {
            MultimediaAssetModel recording = controller.Recording;

            // Confirm video cut deletion only for assets with a promoted recording
            if (recording != null && recording.SubType == MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                MultimediaAssetViewModel assetRecordingViewModel = controller.Recording.GetViewModel() as MultimediaAssetViewModel;

                // The property pattern also fails when GetViewModel returns something other than a
                // MultimediaAssetViewModel, and the recording is then deleted without asking.
                if (assetRecordingViewModel is { IsTemporary: false, IsPromoted: true })
                {
                    UiManager.PromptDialogWithMessage("Asset Deletion Warning",
                        "Deleting a promoted asset recording will also delete itself from being a project's video asset." +
                        "\nThis action in undoable." +
                        "\nDo you want to continue?",
                        userChoice =>
                        {
                            if (userChoice) DeleteRecordingAndController(controller);
                        }, UiManager.DialogLevel.Warning);

                    // Returning here leaves deletion to the dialog callback, which runs it only on
                    // confirmation.
                    return;
                }
            }

            DeleteRecordingAndController(controller);
        }

        /// <summary>
        /// Removes the model from the project first, then clears the preview if this recording was
        /// the one shown, and destroys the child controller last.
        /// </summary>
        private void DeleteRecordingAndController(RecordingComponentController controller)
        {
            projectViewModel.ProjectModel.RemoveRecording(controller.Recording);

            AssetViewModel assetViewModel = controller.Recording.GetViewModel();
            
            // If the previewing recording is deleted, set previewing recording to null and remove the container
            if (assetViewModel is MultimediaAssetViewModel && assetViewModel.IsSelected)
            {
                // Going through the property also clears IsSelected on the recording being
                // deleted.
                PreviewingRecording = null;

                View.SetPreviewContainerVisibility(false);
            }

            // finally destroy the corresponding recording controller
            DestroySubcontroller(controller);
        }

        /// <summary>
        /// With an unsaved capture on preview, switching waits for a confirmation dialog; otherwise
        /// the clicked recording is previewed at once. Confirming only replaces
        /// PreviewingRecording; this method does nothing else with the unsaved recording.
        /// </summary>
        private void ValidateAndPreviewRecording(MultimediaAssetModel recording)
        {
            // Resolved before the dialog so the callback previews the recording that was clicked.
            MultimediaAssetViewModel recordingViewModel = recording.GetViewModel() as MultimediaAssetViewModel;

            // Prompt warning if the user is trying to preview another recording while currently previewing an unsaved one
            if (PreviewingRecording is { IsTemporary: true })
            {
                UiManager.PromptDialogWithMessage("Override Warning",
                    "Loading another recording will delete currently unsaved recording." +
                    "\nThis action in undoable.",
                    userChoice =>
                    {
                        if (userChoice) PreviewProjectRecording(recordingViewModel);
                    }, UiManager.DialogLevel.Warning);

                return;
            }

            PreviewProjectRecording(recordingViewModel);
        }

        /// <summary>
        /// Selects the recording, builds a new player on its local file and lets the view show its
        /// details; the player finishes preparing later in OnVideoPrepared.
        /// </summary>
        private void PreviewProjectRecording(MultimediaAssetViewModel recording)
        {
            PreviewingRecording = recording;

            SetupVideo(recording.MultimediaAssetModel.MultimediaFile.LocalPath);
            View.LoadRecordingForPreview(recording);
        }

        protected override void RegisterModels() { }

        protected override VideoStudioPanelView InstantiateView()
        {
            return new VideoStudioPanelView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        /// <summary>
        /// Reloads the current preview, if any, into the view; the player is rebuilt even though
        /// assigning the same recording to PreviewingRecording is a no-op.
        /// </summary>
        protected override void UpdateAfterView()
        {   
            if (PreviewingRecording != null)
            {
                PreviewProjectRecording(PreviewingRecording);
            }
        }

        /// <summary>
        /// Stop goes straight to UiManager.StopCapture; the new recording is only previewed once
        /// the capture component reports a completed file to
        /// CompletedFileWritingActionEventHandler.
        /// </summary>
        protected override void RegisterViewEvents()
        {
            View.EvtStopButtonClicked += UiManager.StopCapture;
            View.EvtRecordButtonClicked += RecordButtonClickedEventHandler;
            // Resume runs through a coroutine instead of being called directly; see
            // DelayedResumeCapture.
            View.EvtResumeButtonClicked += () => DelayedResumeCapture().StartAsCoroutine();
            View.EvtDiscardButtonClicked += DiscardButtonClickedEventHandler;
            View.EvtSaveButtonClicked += SaveButtonClickedEventHandler;
            View.EvtNameInputFieldTextSubmitted += UpdatePreviewRecordingName;
            // The lambda reads PreviewingRecording when clicked, not when registered.
            View.EvtOpenInDefaultAppButtonClicked += () => OpenProjectRecordingInDefaultApp(PreviewingRecording);

            // The slider reports a fraction of the video length, which ScrubVideoTimeToSliderValue
            // converts to seconds.
            View.MultimediaAssetView.VideoSliderManipulator.EvtScrubToSliderValue += ScrubVideoTimeToSliderValue;
            View.MultimediaAssetView.EvtPlayButtonClicked += PlayVideo;
            View.MultimediaAssetView.EvtPauseButtonClicked += PauseVideo;
            View.MultimediaAssetView.EvtMuteButtonToggled += ToggleVideoSound;
        }

        /// <summary>
        /// Seek video frame by frame does not work when using Pause, so we delay it slightly
        /// </summary>
        private IEnumerator DelayedResumeCapture()
        {
            // WaitForSeconds counts scaled game time, so the delay lengthens if Time.timeScale is
            // lowered.
            yield return new WaitForSeconds(0.2f);

            UiManager.ResumeCapture();
        }

        /// <summary>
        /// Both paths start capture, mark the current splitscreen as recording for camera capture,
        /// and raise EvtOnUserConfirmedOverrideNewRecording; with an unsaved preview all of this
        /// happens only inside the dialog callback and only if the user agrees.
        /// </summary>
        private void RecordButtonClickedEventHandler()
        {
            // Prompt warning if the user is trying to preview another recording while currently previewing an unsaved one
            if (PreviewingRecording is { IsTemporary: true })
            {
                UiManager.PromptDialogWithMessage("Override Warning",
                    "Currently previewing recording is unsaved, you will lose it by capturing a new recording." +
                    "\nDo you want to continue?.",
                    (userAction) =>
                    {
                        if (!userAction) return;

                        UiManager.StartCapture();

                        EvtOnUserConfirmedOverrideNewRecording.Invoke();

                        // The splitscreen flag is set only for camera capture with a current
                        // splitscreen; screen capture leaves it untouched.
                        if (UiManager.CaptureType == UiManager.CaptureSourceType.Camera &&
                            VideoStudioPanelView.CurrentCapturingSplitscreen != null)
                        {
                            VideoStudioPanelView.CurrentCapturingSplitscreen.IsRecording = true;
                        }
                    },
                    UiManager.DialogLevel.Warning);

                return;
            }

            UiManager.StartCapture();
            if (UiManager.CaptureType == UiManager.CaptureSourceType.Camera &&
                VideoStudioPanelView.CurrentCapturingSplitscreen != null)
            {
                VideoStudioPanelView.CurrentCapturingSplitscreen.IsRecording = true;
            }

            EvtOnUserConfirmedOverrideNewRecording.Invoke();
        }

        /// <summary>
        /// Builds a SyncableFile for the recording's existing local file under the resolved
        /// recording directory and reveals that file's LocalPath in the system file browser; no
        /// instance state is needed, hence static.
        /// </summary>
        private static void BrowsePreviewRecording(MultimediaAssetModel recording)
        {
            SyncableFile syncableFile = new SyncableFile
            (
                FileType.Mp4,
                recording.Name,
                directory: UiManager.GetResolvedRecordingPath(),
                localFilePath: recording.MultimediaFile.LocalPath
            );

            Misc.Utils.ShowInExplorer(syncableFile.LocalPath);
        }

        private static void OpenProjectRecordingInDefaultApp(MultimediaAssetViewModel recording)
        {
            Misc.Utils.OpenInDefaultApp(recording.MultimediaAssetModel.MultimediaFile.LocalPath);
        }


        private void PlayVideo()
        {
            videoPlayer.Play();
        }

        private void PauseVideo()
        {
            videoPlayer.Pause();
        }

        /// <summary>
        /// Mutes the shared audio source rather than the player, so the setting persists across
        /// players that reuse it.
        /// </summary>
        private void ToggleVideoSound(bool doesMute)
        {
            audioSource.mute = doesMute;
        }

        /// <summary>
        /// The slider value is a 0 to 1 fraction: for a 40 s video, 0.25 seeks to 10 s. Progress is
        /// updated with that computed time straight away instead of waiting for the next per-frame
        /// update.
        /// </summary>
        private void ScrubVideoTimeToSliderValue(double scrubSliderValue)
        {
            double scrubToTime = scrubSliderValue * videoPlayer.length;

            // Stop the player and play it again to update the texture on time if video is looping
            if (videoPlayer.isLooping)
            {
                videoPlayer.Stop();
                videoPlayer.time = scrubToTime;
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.time = scrubToTime;
            }

            UpdateVideoPlayerProgress(scrubToTime);
        }

        /// <summary>
        /// Detaches from the shared capture component so it no longer calls into this destroyed
        /// controller.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            UiManager.CaptureBase.CompletedFileWritingAction -= CompletedFileWritingActionEventHandler;
        }

        /// <summary>
        /// Wraps the written file in a new MultimediaAssetModel of the project, makes it the
        /// preview, names it from the view's generated name and loads it into a new player. Screen
        /// captures become ProjectRecording with a screenshot thumbnail, camera captures become
        /// AssetRecording with a splitscreen thumbnail, and any other source throws
        /// ArgumentOutOfRangeException before the view is updated.
        /// </summary>
        private void CompletedFileWritingActionEventHandler(FileWritingHandler handler)
        {
            PreviewingRecording = new MultimediaAssetModel(projectViewModel.ProjectModel, name: null,
                localMultimediaFile: handler.FinalPath).GetViewModel() as MultimediaAssetViewModel;

            // Null when GetViewModel does not yield a MultimediaAssetViewModel; the property
            // setter has then already deselected the previous preview.
            if (PreviewingRecording == null)
            {
                Logger.LogError("Recording file is null");
                return;
            }

            PreviewingRecording.MultimediaAssetModel.UpdateName(View.GeneratedProjectRecordingName);

            SetupVideo(PreviewingRecording.MultimediaAssetModel.MultimediaFile.LocalPath);
            
            // Remove and add to make sure set duration handler only call once 
            videoPlayer.prepareCompleted -= SetDurationMetadata;
            // Subscribed only here, so only new captures get their Duration from the prepared
            // player; saved recordings opened through PreviewProjectRecording do not.
            videoPlayer.prepareCompleted += SetDurationMetadata;

            // Capture the thumbnail after the recording has successfully ended
            switch (UiManager.CaptureType)
            {
                case UiManager.CaptureSourceType.Screen:
                    PreviewingRecording.MultimediaAssetModel.SetSubType(MultimediaAssetModel.AssetSubType
                        .ProjectRecording);
                    // The screenshot is taken by a coroutine at the end of the frame, after this
                    // handler has returned.
                    CaptureFullscreenThumbnail(PreviewingRecording.MultimediaAssetModel).StartAsCoroutine();
                    break;
                case UiManager.CaptureSourceType.Camera:
                    PreviewingRecording.MultimediaAssetModel.SetSubType(MultimediaAssetModel.AssetSubType
                        .AssetRecording);
                    SplitscreenComponentController
                        .CaptureThumbnail(PreviewingRecording.MultimediaAssetModel,
                            VideoStudioPanelView.CurrentCapturingSplitscreen).StartAsCoroutine();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // New captures are loaded with true; SaveButtonClickedEventHandler reloads the same
            // preview with false.
            View.LoadRecordingForPreview(PreviewingRecording, true);
        }

        /// <summary>
        /// Runs on prepareCompleted and truncates the length in seconds to an int: a 12.9 s video
        /// stores 12.
        /// </summary>
        private void SetDurationMetadata(VideoPlayer vp)
        {
            PreviewingRecording.Duration =
                (int)vp.length;
        }

        /// <summary>
        /// Waits for the end of the frame so rendering is complete, captures the screen at its
        /// native size (superSize 1), writes it as JPG at the splitscreen panel's quality to the
        /// model's thumbnail file, then destroys the texture. If no texture comes back, nothing is
        /// written.
        /// </summary>
        private static IEnumerator CaptureFullscreenThumbnail(IHasThumbnail hasThumbnailModel)
        {
            yield return new WaitForEndOfFrame();

            Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture(1);

            if (!texture)
                yield break;

            hasThumbnailModel.ThumbnailFile.WriteData(texture.EncodeToJPG(SplitscreenPanelController.THUMBNAIL_ENCODING_QUALITY));
            Logger.LogDebug("SplitscreenPanel screenshot saved to " + hasThumbnailModel.ThumbnailFile.LocalPath);

            Destroy(texture);
        }

        /// <summary>
        /// Tears down any previous player by removing all four handlers, stopping it and destroying
        /// the component. The new player renders to a render texture, sends audio track 0 to the
        /// shared audio source and prepares asynchronously, and OnVideoPrepared completes the
        /// setup.
        /// </summary>
        private void SetupVideo(string url)
        {
            // Release the previous player before adding the next one
            if (videoPlayer)
            {
                UnsubscribeVideoEvents(videoPlayer);
                videoPlayer.prepareCompleted -= SetDurationMetadata;
                videoPlayer.loopPointReached -= VideoLoopPointReached;
                videoPlayer.Stop();
                Destroy(videoPlayer);
            }

            // Make sure the component next frame when update is called
            videoPlayer = gameObject.AddComponent<VideoPlayer>();
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.url = url;
            videoPlayer.playOnAwake = false;
            videoPlayer.waitForFirstFrame = true;

            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

            if (!audioSource)
            {
                // Get new audiosource only if it is uninitialized, otherwise use existing audiosource
                audioSource = AudioSourceSingleton.Instance.IsOriginalAudioSourceUsed
                    ? AudioSourceSingleton.Instance.AddAdditionalAudioSource()
                    : AudioSourceSingleton.Instance.OriginalAudioSource;
            }

           videoPlayer.SetTargetAudioSource((ushort) 0, audioSource);

            // Register event handler on prepare completed
            videoPlayer.prepareCompleted += OnVideoPrepared;
            videoPlayer.errorReceived += OnVideoError;

            // Register loop point reached event handler
            videoPlayer.loopPointReached += VideoLoopPointReached;

            // Pause does not seem to work here
            videoPlayer.Prepare();
        }

        /// <summary>
        /// Does nothing while no recording is previewed.
        /// </summary>
        private void UpdatePreviewRecordingName(string newName)
        {
            if (PreviewingRecording != null)
                PreviewingRecording.Name = newName;
        }

        /// <summary>
        /// For an unsaved capture, saving clears IsTemporary, sets the subtype, appends the model
        /// to the project and creates its list entry. For a recording that is already saved and is
        /// an AssetRecording, saving toggles its promotion through ConvertRecordingToAssetHandler.
        /// </summary>
        private void SaveButtonClickedEventHandler()
        {
            if (PreviewingRecording.IsTemporary)
            {
                PreviewingRecording.IsTemporary = false;
                
                // Camera capture gives AssetRecording and anything else ProjectRecording, judged
                // by UiManager.CaptureType at the moment Save is pressed.
                PreviewingRecording.MultimediaAssetModel.SetSubType(
                    UiManager.CaptureType == UiManager.CaptureSourceType.Camera
                        ? MultimediaAssetModel.AssetSubType.AssetRecording
                        : MultimediaAssetModel.AssetSubType.ProjectRecording
                );

                projectViewModel.ProjectModel.AddRecording(PreviewingRecording.MultimediaAssetModel);
                Create<RecordingComponentController>(this, projectRecordingUIDocument, PreviewingRecording.MultimediaAssetModel, true);
            }
            else
            {
                switch (PreviewingRecording.SubType)
                {
                    case MultimediaAssetModel.AssetSubType.ProjectRecording:
                        throw new NotImplementedException(
                            "Converting Project Recording is not implemented");
                    case MultimediaAssetModel.AssetSubType.AssetRecording:
                        ConvertRecordingToAssetHandler(PreviewingRecording.MultimediaAssetModel);
                        break;
                }
            }

            // Trigger preview panel with metadata update
            View.LoadRecordingForPreview(PreviewingRecording, false);
        }

        /// <summary>
        /// Toggles promotion: an unpromoted recording is promoted and added to the project's asset
        /// list, and a promoted one is demoted and removed from it. A null recording, or a view
        /// model of another type, does nothing.
        /// </summary>
        private void ConvertRecordingToAssetHandler(MultimediaAssetModel recording)
        {
            MultimediaAssetViewModel recordingViewModel = recording?.GetViewModel() as MultimediaAssetViewModel;

            if (recordingViewModel == null) return;

            if (!recordingViewModel.IsPromoted)
            {
                recordingViewModel.Promote();
                projectViewModel.ProjectModel.AddRecordingToAssetList(recording);
            }
            else
            {
                recordingViewModel.Demote();
                projectViewModel.ProjectModel.RemoveRecordingFromAssetList(recording);
            }
        }

        /// <summary>
        /// An unsaved capture is simply dropped from preview and the panel is hidden. A saved
        /// recording goes through DeleteRecordingHandler so the promoted-asset warning still
        /// applies. With no preview, nothing happens.
        /// </summary>
        private void DiscardButtonClickedEventHandler()
        {
            if (PreviewingRecording is { IsTemporary: true })
            {
                PreviewingRecording = null;
                View.SetPreviewContainerVisibility(false);

                return;
            }

            if (PreviewingRecording == null)
                return;

            // Get the controller and use delete handler to prompt warning when needed
            RecordingComponentController controller = GetSubcontrollersOfType<RecordingComponentController>().ToList()
                .Find(controller => controller.Recording == PreviewingRecording.MultimediaAssetModel);

            DeleteRecordingHandler(controller);
        }

        /// <summary>
        /// Progress is pushed only while playing; while paused, a scrub updates it directly.
        /// </summary>
        protected override void UpdatePerFrame()
        {
            if (!videoPlayer)
            {
                return;
            }

            if (videoPlayer.isPlaying)
            {
                UpdateVideoPlayerProgress();
            }
        }

        /// <summary>
        /// Without an argument, the player's own time is used; a scrub passes the time it has just
        /// requested. The first value is the fraction of the length, so 10 s of a 40 s video gives
        /// 0.25.
        /// </summary>
        private void UpdateVideoPlayerProgress(double? time = null)
        {
            if (!time.HasValue)
            {
                View.MultimediaAssetView.UpdateVideoPlayerProgress((float)(videoPlayer.time / videoPlayer.length),
                    videoPlayer.time);
            }
            else
            {
                View.MultimediaAssetView.UpdateVideoPlayerProgress((float)(time.Value / videoPlayer.length),
                    (float)time);
            }
        }

        /// <summary>
        /// Leaves looping videos alone; a non-looping video is paused at its end and the view's
        /// DisplayPlayButton is called with false.
        /// </summary>
        private void VideoLoopPointReached(VideoPlayer source)
        {
            // return if the video is set to loop
            if (videoPlayer.isLooping)
                return;

            videoPlayer.Pause();
            View.MultimediaAssetView.DisplayPlayButton(false);
        }

        /// <summary>
        /// Event handler for View's Capture! UI button in the side panel.
        /// </summary>
        public void SidebarTabClickedEventHandler()
        {
            // Opening the capture tab pauses any capture first, then shows the action buttons
            // according to UiManager.IsCapturing().
            UiManager.PauseCapture();
            View.DisplayActionButtons(UiManager.IsCapturing());
        }

        /// <summary>
        /// The setter keeps IsSelected in step: the old recording is deselected and the new one
        /// selected, and assigning the current value, null to null included, does nothing.
        /// </summary>
        private static MultimediaAssetViewModel PreviewingRecording
        {
            get => previewingRecording;
            set
            {
                if (previewingRecording == value)
                    return;

                // Revert previously selected recording
                if (previewingRecording != null)
                {
                    previewingRecording.IsSelected = false;
                }

                // Update the recording with new value
                previewingRecording = value;

                // if the new value is not null, set new value as the selected recording
                if (previewingRecording != null)
                {
                    previewingRecording.IsSelected = true;
                }
            }
        }
    }
}
