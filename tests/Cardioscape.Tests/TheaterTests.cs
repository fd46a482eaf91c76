/*
 * End-to-end checks of the theater scene. Each test has a TheaterKit build a project of the named
 * asset kinds for one account, log in, and open or launch the theater. It then drives the UI
 * through app.Do, UiDriver and the kit's click helpers, and reads the results back from view
 * models, scene objects and the server API. Every test but the sidebar one ends by asserting that
 * TheaterKit.Errors() is empty, so any logged error fails it even when its own checks pass. Each
 * test uses its own e-mail address for its project.
 */
using System.Linq;
using Dravinor;
using Newtonsoft.Json.Linq;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Opening the theater, going back, choosing and hiding assets, and the sidebar.
    /// </summary>
    [Collection("app")]
    public class TheaterTests
    {
        /// <summary>
        /// The collection fixture is shared by every test in the "app" collection, so all of them
        /// run against the same player and API helpers.
        /// </summary>
        private readonly AppFixture app;

        public TheaterTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void AProjectOfEachAssetKindOpensInItsPanes()
        {
            // The kinds are given in the order in which the sidebar tabs are expected further
            // down.
            var kit = new TheaterKit(app).Project("panes@heart.example", "Four kinds", "surface", "volumetric", "image", "video").LogIn().OpenTheater();
            var project = kit.ProjectModel;

            // There is one SplitscreenComponentController per shown asset: four kinds give four
            // panes.
            Assert.Equal(4, Object.FindObjectsOfType<SplitscreenComponentController>().Length);
            // The asset name is passed as the failure message, so a failing run names the asset
            // that did not load.
            Assert.All(project.AssetList, asset => Assert.True(asset.GetViewModel().IsLoaded, asset.Name));
            Assert.Equal(new[] { "Heart surface", "Heart CT", "Heart image", "Heart video" },
                app.Find<TabView>("side-bar__asset-list-tab-view").Query<Tab>().ToList().Select(tab => tab.name).ToArray());
            Assert.Equal("Four kinds", app.Find<VisualElement>("project-title-label").Q<Label>().text);

            var surface = (SurfaceAssetViewModel)project.AssetList.Find(a => a.Name == "Heart surface").GetViewModel();
            // The 8 vertices, the 8 by 8 by 8 voxels and the 4-pixel-wide image are the sizes this
            // test expects of the kit's sample files.
            Assert.Equal(8, surface.GameObject.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
            var volume = (VolumetricAssetViewModel)project.AssetList.Find(a => a.Name == "Heart CT").GetViewModel();
            Assert.Equal(new[] { 8, 8, 8 }, new[] { volume.VolObj.dataset.dimX, volume.VolObj.dataset.dimY, volume.VolObj.dataset.dimZ });
            var image = (MultimediaAssetViewModel)project.AssetList.Find(a => a.Name == "Heart image").GetViewModel();
            Assert.Equal(4, image.ImageTexture.width);
            var video = (MultimediaAssetViewModel)project.AssetList.Find(a => a.Name == "Heart video").GetViewModel();
            // The video player's url must equal the local path of the asset's multimedia file.
            Assert.Equal(((MultimediaAssetModel)video.AssetModel).MultimediaFile.LocalPath, video.VideoPlayer.url);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ASurfaceWhoseModelCannotBeReadEndsFailed()
        {
            var kit = new TheaterKit(app).Project("broken.surface@heart.example", "Broken surface", "surface", "image");
            // The surface's model file holds no geometry.
            var files = ((JArray)app.Api("GET", $"workspaces/{kit.WorkspaceId}?include=details", token: kit.Token)["data"]["assets"])
                .Single(a => (string)a["id"] == kit.AssetIds["surface"])["asset_files"];
            // The surface's first file is overwritten with a single OBJ object line and no
            // vertices, which its loader cannot turn into a mesh.
            kit.Upload((string)files[0]["file_id"], System.Text.Encoding.ASCII.GetBytes("o heart\n"));
            // Opened from its card; the panes never all report loaded, so the wait is on the surface itself.
            kit.LogIn().Launch();
            // Only the scene switch is awaited here; the surface's own state is polled next.
            Assert.True(app.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorTheater"), "the theater did not open");

            var surface = (SurfaceAssetViewModel)kit.Asset("surface").GetViewModel();
            // The end of IsLoading marks a finished load, whether it succeeded or not;
            // AssetLoadStatus then tells which.
            Assert.True(app.Player.WaitUntil(() => !surface.IsLoading), "the surface is still loading");
            Assert.Equal(LoadStatus.Failed, surface.AssetLoadStatus);
            // The == comparison with null also counts a destroyed Unity object as gone, which
            // Assert.Null would not.
            Assert.True(surface.GameObject == null, "the failed surface's object is still in the scene");
            // The image still loads, so one failed asset does not keep the other from loading.
            Assert.True(app.Player.WaitUntil(() => kit.Asset("image").GetViewModel().IsLoaded), "the image did not load");
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void AVideoPaneShowsItsProgressWhileTheVideoLoads()
        {
            // Launch is used rather than OpenTheater, so that the polling below can observe frames
            // from before the video has loaded.
            var kit = new TheaterKit(app).Project("video.progress@heart.example", "Video progress", "video").LogIn().Launch();

            // Watched frame by frame: the pane's progress shows while the video prepares, then hides once it is loaded.
            bool shown = false;
            Assert.True(app.Player.WaitUntil(() =>
            {
                // SingleOrDefault together with ?. lets the poll run before the single pane
                // exists; until then progress stays null.
                var progress = Object.FindObjectsOfType<SplitscreenComponentController>().SingleOrDefault()?.View.RootVisualElement.Q("splitscreen-component__progress-bar-container");
                // shown is or-ed on every frame, so a single frame with Flex display is enough,
                // even if the bar hides again before the wait ends.
                shown |= progress?.style.display == DisplayStyle.Flex;
                // A null progress never equals None, so the wait goes on until the pane exists,
                // the video is loaded and the bar is hidden.
                return kit.Asset("video").GetViewModel().IsLoaded && progress?.style.display == DisplayStyle.None;
            }), "the video did not load, or its progress stayed shown");
            Assert.True(shown, "the video pane showed no progress while loading");
            Assert.Empty(TheaterKit.Errors());
        }
    
        [Fact]
        public void GoingBackToTheGalleryUnloadsTheAssets()
        {
            var kit = new TheaterKit(app).Project("back@heart.example", "Back", "surface", "volumetric").LogIn().OpenTheater();
            var surface = kit.Asset("surface");

            // The back button is the way out that must unload the project's assets and panes.
            app.Do("click go-back-to-gallery-button");
            Assert.True(app.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorGallery"));
            // surface was read before leaving, so this checks that the same model's view model was
            // unloaded.
            Assert.False(surface.GetViewModel().IsLoaded);
            Assert.Null(kit.ViewModel.ActiveAssetViewModel);
            Assert.Empty(Object.FindObjectsOfType<SplitscreenComponentController>());

            // The same project opened again loads its panes, its volume's bounds there to be read.
            kit.OpenTheater();
            // kit.Asset is read anew after reopening, because the models may have been rebuilt.
            Assert.True(kit.Asset("surface").GetViewModel().IsLoaded);
            // Clicking the volume's tab reads its bounds; the error check below fails if that logs
            // anything.
            kit.ClickAssetTab(kit.Asset("volumetric"));
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ChoosingAnAssetInTheSidebarOrItsPaneOpensItsPanels()
        {
            var kit = new TheaterKit(app).Project("choose@heart.example", "Choose", "surface", "volumetric").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            var volume = kit.Asset("volumetric");

            // A sidebar tab click makes the surface active and opens its info, setting and
            // splitscreen panels.
            kit.ClickAssetTab(surface);
            Assert.Same(surface.GetViewModel(), kit.ViewModel.ActiveAssetViewModel);
            Assert.Equal("Heart surface", app.Find<VisualElement>("asset-info-panel__asset-name-label").Q<Label>().text);
            Assert.NotNull(UiDriver.Find("surface-asset-setting__brightness-slider"));
            Assert.NotNull(UiDriver.Find("surface-ssb__sliders-tab"));
            Assert.NotNull(UiDriver.Find("splitscreen-setting-panel__light-intensity-slider"));

            // A click in the volume's pane makes it the active asset and also selects its sidebar
            // tab, index 1 as the second asset.
            kit.ClickPane(volume);
            Assert.Same(volume.GetViewModel(), kit.ViewModel.ActiveAssetViewModel);
            // The volume's panel appears only after a wait, while the surface's panel must already
            // be gone.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("volumetric-asset-setting__alpha-slider") != null));
            Assert.Null(UiDriver.Find("surface-asset-setting__brightness-slider"));
            Assert.NotNull(UiDriver.Find("volumetric-ssb__cutout-box-tab"));
            Assert.Equal(1, app.Find<TabView>("side-bar__asset-list-tab-view").selectedTabIndex);

            // Choosing the open asset again closes its panels.
            kit.ClickAssetTab(volume);
            Assert.Null(UiDriver.Find("volumetric-asset-setting__alpha-slider"));
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void TheEyeOfAnAssetTabHidesAndShowsItsPane()
        {
            var kit = new TheaterKit(app).Project("eye@heart.example", "Eye", "surface", "image").LogIn().OpenTheater();
            var image = kit.Asset("image");
            // The button is looked up on every call rather than stored, so the second click
            // reaches the header of the current tab.
            Button Eye() => app.Find<Tab>(image.Name).tabHeader.Q<Button>();

            UiDriver.Click(Eye());
            // With the image hidden, only the surface's pane is left.
            Assert.True(app.Player.WaitUntil(() => Object.FindObjectsOfType<SplitscreenComponentController>().Length == 1));
            Assert.False(image.Visibility);
            // The image's default splitscreen setting in the edited project setting is hidden too,
            // not only the asset model.
            Assert.False(kit.ViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings.Single(s => s.ContainsAssetAsDefault(image.Id)).GetViewModel().Visibility);
            // Hiding the asset also clears the active asset.
            Assert.Null(kit.ViewModel.ActiveAssetViewModel);

            // The asset tabs are built again when the number of panes changes.
            UiDriver.Click(Eye());
            Assert.True(app.Player.WaitUntil(() => Object.FindObjectsOfType<SplitscreenComponentController>().Length == 2));
            Assert.True(image.Visibility);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void TheSidebarCollapsesAndExpands()
        {
            new TheaterKit(app).Project("collapse@heart.example", "Collapse", "surface").LogIn().OpenTheater();

            // The same button toggles the sidebar: the first click adds the collapsed class and
            // the second removes it.
            app.Do("click theater__side-bar-collapse-button");
            Assert.Contains("side-bar-container--collapsed", app.Find<VisualElement>("side-bar-container").GetClasses());
            app.Do("click theater__side-bar-collapse-button");
            Assert.DoesNotContain("side-bar-container--collapsed", app.Find<VisualElement>("side-bar-container").GetClasses());
        }

        [Fact]
        public void TheAssetInformationCapturesItsThumbnail()
        {
            var kit = new TheaterKit(app).Project("asset.info@heart.example", "Asset info", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            kit.ClickAssetTab(surface);

            // The capture button in the asset info panel is expected to upload a thumbnail, which
            // is polled for on the server.
            app.Do("click asset-info-panel__capture-btn");
            // The pattern binds thumbnail only when the field is a JObject, so a missing or null
            // thumbnail keeps the wait going; on a timeout the kit's log is added to the message.
            Assert.True(app.Player.WaitUntil(() => ((JArray)app.Api("GET", $"workspaces/{kit.WorkspaceId}?include=details", token: kit.Token)["data"]["assets"])
                .Single(a => (string)a["id"] == surface.Id)["thumbnail"] is JObject thumbnail && (long)thumbnail["size"] > 0), "no asset thumbnail on the server:\n" + TheaterKit.Log());
            Assert.Empty(TheaterKit.Errors());
        }
}
}
