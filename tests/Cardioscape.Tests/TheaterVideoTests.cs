/*
 * End-to-end checks of the video studio and of the video and image panes. Each test opens a
 * project through TheaterKit and drives the studio with app.Do commands that name UI elements. It
 * then reads the capture state from UiManager, saved recordings from the project model and the
 * server, and player state from the multimedia view models. The studio is used in one order:
 * studio tab and settings, go back, record, studio tab again to pause, stop, then save or discard
 * from the preview. Most waits add TheaterKit.Log() to their failure message, so a timeout carries
 * the app's log.
 */
using System.IO;
using System.Linq;
using Dravinor;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using Newtonsoft.Json.Linq;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using UnityEngine.Video;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// The video studio (record, pause, stop, preview, save, promote, delete) and the multimedia panes.
    /// </summary>
    [Collection("app")]
    public class TheaterVideoTests
    {
        /// <summary>
        /// The collection fixture is shared by all tests in the "app" collection.
        /// </summary>
        private readonly AppFixture app;

        public TheaterVideoTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The preview's save button's text: "Save" while the previewed recording is not yet saved.</summary>
        private static string SaveButtonText() => UiDriver.Find("preview-recording-buttons__save-button")?.Q<Dravinor.UIComponent.CustomLabel>()?.Text;

        [Fact]
        public void ARecordingIsMadePreviewedSavedToTheProjectPromotedAndDeleted()
        {
            var kit = new TheaterKit(app).Project("studio@heart.example", "Studio", "surface").LogIn().OpenTheater();

            // Screen capture is chosen in the settings; the go-back button returns to the studio
            // panel, where the record button is.
            app.Do("click side-bar__video-studio-tab", "click video-studio-panel__setting-button",
                "select video-studio-settings__capture-source-dropdown Screen", "click video-studio-panel__go-back-button");
            app.Do("click video-studio-panel__record-button");
            // Capture starts asynchronously, so it is polled for; the details panel must be closed
            // while capturing.
            Assert.True(app.Player.WaitUntil(() => UiManager.IsCapturing()), "the capture did not start:\n" + TheaterKit.Log());
            Assert.Null(UiDriver.Find("details-panel-container"));
            // The take runs for about 2.5 s, which the recordings list later shows as 00:02.
            app.Player.Wait(2.5);

            // Choosing the studio again pauses the capture and shows its buttons.
            app.Do("click side-bar__video-studio-tab");
            Assert.True(UiManager.IsPaused());
            // Stopping opens the preview, which is awaited through the save button's text.
            app.Do("click video-studio-panel__stop-button");
            Assert.True(app.Player.WaitUntil(() => SaveButtonText() == "Save"), "no preview:\n" + TheaterKit.Log());
            // firstPicture is declared outside the wait so the second take can check later that
            // this texture was freed.
            RenderTexture firstPicture = null;
            // The assignment inside the condition keeps the preview's target texture once it
            // appears; ?. covers a controller that has no VideoPlayer.
            Assert.True(app.Player.WaitUntil(() => (firstPicture = TheaterKit.Controller<VideoStudioPanelController>().GetComponent<VideoPlayer>()?.targetTexture) != null), "the preview shows no picture");

            app.Do("click preview-recording-buttons__save-button");
            // The server project must hold two assets: the surface and the saved recording.
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["assets"]).Count == 2), "the recording is not on the server:\n" + TheaterKit.Log());
            // The recording's id is the one asset id that differs from the surface's.
            var recordingId = ((JArray)kit.ServerProject()["assets"]).Select(id => (string)id).Single(id => id != kit.AssetIds["surface"]);
            var recording = kit.ProjectModel.RecordingList.Single();
            Assert.Equal(recordingId, recording.Id);
            Assert.True(File.Exists(recording.MultimediaFile.LocalPath));
            // The file upload is checked apart from the asset's creation: the wait is for any of
            // its files to report upload_complete.
            Assert.True(app.Player.WaitUntil(() => ((JArray)app.Api("GET", $"workspaces/{kit.WorkspaceId}?include=details", token: kit.Token)["data"]["assets"])
                .Single(a => (string)a["id"] == recordingId)["asset_files"].Any(f => (bool)f["upload_complete"])), "the recording file was not uploaded:\n" + TheaterKit.Log());
            // Assert.Single checks that there is exactly one row and returns it for the delete
            // click further down.
            var row = Assert.Single(Object.FindObjectsOfType<RecordingComponentController>());
            // The list shows the take's length, read from its file.
            Assert.Equal("00:02", row.View.RootVisualElement.Q<Dravinor.UIComponent.CustomLabel>("project-recording__recording-duration").Text);

            // A second take's preview frees the first preview's picture; the take is then discarded.
            app.Do("click video-studio-panel__record-button");
            Assert.True(app.Player.WaitUntil(() => UiManager.IsCapturing()), "the second capture did not start:\n" + TheaterKit.Log());
            // The second take lasts only 0.5 s.
            app.Player.Wait(0.5);
            app.Do("click side-bar__video-studio-tab", "click video-studio-panel__stop-button");
            Assert.True(app.Player.WaitUntil(() => SaveButtonText() == "Save"), "no second preview:\n" + TheaterKit.Log());
            // !firstPicture uses Unity's bool conversion, which turns false once the texture is
            // destroyed, so this waits for the first preview's texture to be released.
            Assert.True(app.Player.WaitUntil(() => !firstPicture), "the first preview's picture is still alive:\n" + TheaterKit.Log());
            app.Do("click preview-recording-buttons__discard-button");

            // The first take's row, kept from earlier, deletes the saved recording.
            UiDriver.Click(row.View.RootVisualElement.Q("project-recording__delete-button").Q<Button>());
            app.Player.Wait(0.5);
            Assert.Empty(kit.ProjectModel.RecordingList);
            Assert.Empty(Object.FindObjectsOfType<RecordingComponentController>());
            // The kit's uploads are waited for before the final error check.
            kit.WaitForUploads();
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void APaneRecordingIsPromotedToAnAssetOfTheProject()
        {
            var kit = new TheaterKit(app).Project("promote@heart.example", "Promote", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");

            // Pane capture with 4x anti-aliasing; after this the stored capture mode reads 1.
            app.Do("click side-bar__video-studio-tab", "click video-studio-panel__setting-button",
                "select video-studio-settings__capture-source-dropdown Pane", "select video-studio-settings__aa-dropdown 4x", "click video-studio-panel__go-back-button");
            Assert.Equal(1, AppPreferences.UI.Capture.Settings.CaptureMode.Get());
            // The studio opened anew shows the anti-aliasing chosen, and the camera capture uses it as 4 samples.
            app.Do("click side-bar__project-information-tab", "click side-bar__video-studio-tab", "click video-studio-panel__setting-button");
            // The dropdown is read back after the studio has been left and reopened.
            Assert.Equal("4x", UiDriver.Find("video-studio-settings__aa-dropdown").Q<DropdownField>().value);
            app.Do("click video-studio-panel__go-back-button", "click video-studio-panel__record-button");
            Assert.True(app.Player.WaitUntil(() => UiManager.IsCapturing()), "the capture did not start:\n" + TheaterKit.Log());
            Assert.Equal(4, ((CaptureFromCamera)UiManager.CaptureBase).CameraRenderAntiAliasing);
            // The surface's pane is flagged as recording while the capture runs, and the flag is
            // cleared after stop.
            Assert.True(TheaterKit.Pane(surface).SplitscreenViewModel.IsRecording);
            app.Player.Wait(0.5);
            app.Do("click side-bar__video-studio-tab", "click video-studio-panel__stop-button");
            Assert.True(app.Player.WaitUntil(() => SaveButtonText() == "Save"), "no preview:\n" + TheaterKit.Log());
            Assert.False(TheaterKit.Pane(surface).SplitscreenViewModel.IsRecording);

            app.Do("click preview-recording-buttons__save-button");
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["assets"]).Count == 2), "the recording is not on the server:\n" + TheaterKit.Log());
            var recording = kit.ProjectModel.RecordingList.Single();
            // The first save stores a pane take as a recording subtype, not yet as a project
            // asset.
            Assert.Equal(MultimediaAssetModel.AssetSubType.AssetRecording, recording.SubType);

            // Saving the saved pane recording again promotes it to a video asset of the project.
            app.Do("click preview-recording-buttons__save-button");
            // The promotion flag is checked at once; the asset list follows, and the new tab
            // appears after a wait.
            Assert.True(((MultimediaAssetViewModel)recording.GetViewModel()).IsPromoted);
            Assert.Contains(recording, kit.ProjectModel.AssetList);
            // Two tabs: the surface and the promoted recording.
            Assert.True(app.Player.WaitUntil(() => app.Find<TabView>("side-bar__asset-list-tab-view").Query<Tab>().ToList().Count == 2));
            kit.WaitForUploads();
            Assert.Empty(TheaterKit.Errors());
        }
    
        [Fact]
        public void PaneCaptureWithNo3dPaneIsChosenWholeAndRecordsNothing()
        {
            // An image is the only asset, so no pane has a 3D view to capture.
            new TheaterKit(app).Project("nopane@heart.example", "No Pane", "image").LogIn().OpenTheater();

            app.Do("click side-bar__video-studio-tab", "click video-studio-panel__setting-button",
                "select video-studio-settings__capture-source-dropdown Pane");
            // Camera capture is chosen without error, with its settings shown and no pane to capture.
            Assert.Empty(TheaterKit.Errors());
            // The stored mode still takes the value that Pane gives, 1.
            Assert.Equal(1, AppPreferences.UI.Capture.Settings.CaptureMode.Get());
            Assert.True(UiDriver.IsShown(UiDriver.Find("video-studio-settings__camera-overrides-container")));
            Assert.Null(VideoStudioPanelView.CurrentCapturingSplitscreen);
            // With no pane to size it, the output shows as 0 x 0, at the 30.00 rate.
            Assert.Equal("Final Output: 0 x 0 @ 30.00", app.Find<Dravinor.UIComponent.CustomLabel>("video-studio-settings__current-output-resolution").value);

            // Recording is refused.
            app.Do("click video-studio-panel__go-back-button", "click video-studio-panel__record-button");
            app.Player.Wait(0.5);
            // After half a second no capture is running.
            Assert.False(UiManager.IsCapturing());
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void AVideoPanePlaysPausesMutesLoopsAndScrubsAndAnImagePaneShowsItsPicture()
        {
            var kit = new TheaterKit(app).Project("media@heart.example", "Media", "video", "image").LogIn().OpenTheater();
            var video = (MultimediaAssetViewModel)kit.Asset("video").GetViewModel();
            var image = (MultimediaAssetViewModel)kit.Asset("image").GetViewModel();
            // The pane's root element, from which the video controls are queried by name.
            var videoPane = TheaterKit.Pane(kit.Asset("video")).View.RootVisualElement;

            // The controls show while the mouse is over the pane.
            kit.MoveInPane(kit.Asset("video"), videoPane.worldBound.center);
            UiDriver.Click(videoPane.Q<Button>("Button_Play"));
            app.Player.Wait(0.5);
            // Half a second of playback, after which the time must have moved past 0.
            Assert.True(video.VideoPlayer.isPlaying);
            Assert.True(video.VideoPlayer.time > 0);
            UiDriver.Click(videoPane.Q<Button>("Button_Pause"));
            Assert.False(video.VideoPlayer.isPlaying);
            UiDriver.Click(videoPane.Q<Button>("Button_Mute"));
            // Mute is read on the audio source that the player targets for track 0.
            Assert.True(video.VideoPlayer.GetTargetAudioSource(0).mute);
            // The loop control shows the button for the other state: "no loop" turns looping on.
            UiDriver.Click(videoPane.Q<Button>("Button_NoLoop"));
            Assert.True(video.VideoPlayer.isLooping);
            // Button_Loop then turns looping off again.
            UiDriver.Click(videoPane.Q<Button>("Button_Loop"));
            Assert.False(video.VideoPlayer.isLooping);

            // Dragging the progress slider to its middle seeks to the middle of the video.
            app.Do("press Slider_Progress 0.5 0.5", "slide Slider_Progress 0.5", "release Slider_Progress 0.5 0.5");
            // The precision argument rounds both values to one decimal place, so the time must
            // match half the video's length to within about 0.05 s.
            Assert.Equal(video.VideoPlayer.length / 2, video.VideoPlayer.time, 1);

            // The image pane shows the decoded picture and no video controls.
            var imagePane = TheaterKit.Pane(kit.Asset("image")).View.RootVisualElement;
            Assert.False(UiDriver.IsShown(imagePane.Q<Button>("Button_Play")));
            // The decoded texture must be 4 by 4, the size this test expects of the image file.
            Assert.Equal((4, 4), (image.ImageTexture.width, image.ImageTexture.height));
            Assert.Empty(TheaterKit.Errors());
        }
}
}
