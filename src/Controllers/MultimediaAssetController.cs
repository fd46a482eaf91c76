/*
 * Drives the view for one multimedia asset. An image is simply shown, while a video or recording
 * gets a VideoPlayer from the view model, and the view's play, pause, mute, loop and scrub events
 * act on that player. Init starts loading if needed. UpdateOnChange raises EvtOnAssetLoaded once
 * the view model reports it is loaded and reports progress while it is loading, and UpdatePerFrame
 * pushes playback progress to the view while the video plays. After a load, sound is unmuted by a
 * short-delayed coroutine rather than at once.
 */
using System;
using System.Collections;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.Video;

namespace Dravinor.Controllers
{
    /// <summary>
    /// A controller for a multimedia asset, including video, image, and recorded types. Handles video playback.
    /// Displays image or video player in view.
    /// </summary>
    public class MultimediaAssetController : Controller<MultimediaAssetView>, IAssetController
    {
        public event Action<AssetViewModel> EvtOnAssetLoaded = (_) => { };
        public event Action<float> EvtOnAssetLoadingProgress = (_) => { };

        // STATIC
        static readonly WaitForSeconds waitForUnmuteVideo = new(0.1f);

        private VideoPlayer? videoPlayer;
        private MultimediaAssetViewModel multimediaViewModel;
        /// <summary>
        /// Limits EvtOnAssetLoaded to a single raise per controller.
        /// </summary>
        private bool hasOnAssetLoadedEventFired = false;
        /// <summary>
        /// Holds the setting last applied to the view model; it is compared only when
        /// EvtOnAssetLoaded first fires, so the check runs once.
        /// </summary>
        private AssetSettingViewModel activeAssetSettingViewModel;

        protected override void Init()
        {
            // Get info from model
            multimediaViewModel = GetSubscribed<MultimediaAssetViewModel>();
            activeAssetSettingViewModel = multimediaViewModel.ActiveAssetSettingViewModel;

            if (multimediaViewModel.SubType == MultimediaAssetModel.AssetSubType.Video
                || multimediaViewModel.SubType == MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                // While a load is still running, only the player reference is taken; the loop
                // handler, pause and player display are skipped.
                if (multimediaViewModel.IsLoading)
                {
                    if (videoPlayer is null) videoPlayer = multimediaViewModel.VideoPlayer;
                    return;
                }
                if (!multimediaViewModel.IsLoaded) multimediaViewModel.Load();
                videoPlayer = multimediaViewModel.VideoPlayer;

                // Checked again after Load; progress is pushed and the delayed unmute is started
                // only if the asset already reports loaded here.
                if (multimediaViewModel.IsLoaded)
                {
                    UpdateVideoPlayerProgress();
                    _ = DelayedUnmuteVideo().StartAsCoroutine();
                }

                videoPlayer.loopPointReached += VideoLoopPointReached;
                View.DisplayLoopButton(!videoPlayer.isLooping);

                // The video starts paused, even after a completed load.
                videoPlayer.Pause();
                View.DisplayVideoPlayer();
            }
            else if (multimediaViewModel.SubType == MultimediaAssetModel.AssetSubType.Image)
            {
                // An image that is still loading returns without showing the image player.
                if (multimediaViewModel.IsLoading)
                {
                    return;
                }
                if (!multimediaViewModel.IsLoaded) multimediaViewModel.Load();
                View.DisplayImagePlayer();
            }
        }

        protected override void RegisterModels()
        {
        }

        protected override void UpdateOnChange()
        {
            if (multimediaViewModel.IsLoaded)
            {
                if (!hasOnAssetLoadedEventFired)
                {
                    hasOnAssetLoadedEventFired = true;
                    EvtOnAssetLoaded?.Invoke(multimediaViewModel);

                    if (activeAssetSettingViewModel != multimediaViewModel.ActiveAssetSettingViewModel)
                    {
                        activeAssetSettingViewModel = multimediaViewModel.ActiveAssetSettingViewModel;
                        // Applies the newly active setting's edited values to the view model.
                        multimediaViewModel.SetPropertiesWithAssetSetting(activeAssetSettingViewModel.EditedAssetSetting);
                    }
                }
            }
            // Load progress is reported on each change while the asset is loading.
            if (multimediaViewModel.IsLoading)
            {
                EvtOnAssetLoadingProgress(multimediaViewModel.LoadProgress);
            }
        }

        // Create and update UI
        protected override MultimediaAssetView InstantiateView()
        {
            var multimediaAssetVisualElement = primaryUIDocument.visualTreeAsset.Instantiate();
            var multimediaAssetView = new MultimediaAssetView(multimediaAssetVisualElement, multimediaViewModel.Id);
            return multimediaAssetView;
        }

        // Add listener callbacks on UI triggers
        protected override void RegisterViewEvents()
        {
            View.VideoSliderManipulator.EvtScrubToSliderValue += ScrubVideoTimeToSliderValue;

            View.EvtPlayButtonClicked += PlayVideo;
            View.EvtPauseButtonClicked += PauseVideo;
            View.EvtMuteButtonToggled += ToggleVideoSound;
            View.EvtLoopButtonToggled += ToggleVideoLoop;
        }

        private void PlayVideo() => videoPlayer.Play();
        private void PauseVideo() => videoPlayer.Pause();

        private void ToggleVideoSound(bool doesMute) => multimediaViewModel.ToggleVideoSound(doesMute);

        private void ToggleVideoLoop(bool doesEnable) => videoPlayer.isLooping = doesEnable;

        protected override void UpdatePerFrame()
        {
            // Unity's object test also covers a destroyed player, and an image asset never gets a
            // player, so nothing runs for it.
            if (!videoPlayer) return;

            if (videoPlayer.isPlaying)
            {
                UpdateVideoPlayerProgress();
            }
        }

        private void UpdateVideoPlayerProgress(double? time = null)
        {
            // Progress is the played fraction; for example, time 30 of length 120 gives 0.25. When
            // a time is passed in, it is used instead of reading the player.
            if (time is null) View.UpdateVideoPlayerProgress((float)(videoPlayer.time / videoPlayer.length), videoPlayer.time);
            else View.UpdateVideoPlayerProgress((float)(time.Value / videoPlayer.length), (float)time);
        }

        private void ScrubVideoTimeToSliderValue(double scrubSliderValue)
        {
            if (!multimediaViewModel.IsLoaded) return;

            // The slider value is scaled by the video length; for example, 0.5 of 120 seconds
            // gives 60.
            double newVideoTime = scrubSliderValue * videoPlayer.length;

            // A looping video is stopped, repositioned and restarted, so scrubbing it also starts
            // playback; a non-looping one only has its time moved.
            if (videoPlayer.isLooping)
            {
                videoPlayer.Stop();
                videoPlayer.time = newVideoTime;
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.time = newVideoTime;
            }

            // Shows the requested time rather than reading it back from the player.
            UpdateVideoPlayerProgress(newVideoTime);
        }

        private void VideoLoopPointReached(VideoPlayer source)
        {
            // Only a non-looping video is paused and has its play button reset here; a looping one
            // keeps playing.
            if (!videoPlayer.isLooping)
            {
                View.DisplayPlayButton(false);
                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Workaround for AVPro Media Capture MT audio sync issue
        /// AVPro's internal state can become out of sync if audio is muted
        /// from the start, causing audio channel assignment failures mid-playback.
        /// This is started as a coroutine to not block the main thread and allow audio to play.
        /// </summary>
        private IEnumerator DelayedUnmuteVideo()
        {
            // Waits on the shared 0.1 second instance before unmuting.
            yield return waitForUnmuteVideo;
            ToggleVideoSound(false);
        }
    }
}
