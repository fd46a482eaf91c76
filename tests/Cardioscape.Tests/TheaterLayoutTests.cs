using System.Linq;
using Dravinor;
using Dravinor.Collections;
using Dravinor.Controllers;
using Dravinor.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Panes: another asset shown in a pane, the rotation centre, and switching project within a curriculum.
    /// </summary>
    [Collection("app")]
    public class TheaterLayoutTests
    {
        private readonly AppFixture app;

        public TheaterLayoutTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void AnotherAssetIsShownInAPaneAndTakenOutAgain()
        {
            var kit = new TheaterKit(app).Project("layout@heart.example", "Layout", "surface", "volumetric").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            var volume = kit.Asset("volumetric");
            var pane = TheaterKit.Pane(surface);
            var splitscreen = pane.SplitscreenViewModel;

            UiDriver.Click(pane.View.RootVisualElement.Q("add-asset-button").Q<Button>());
            var toggle = pane.View.RootVisualElement.Q(volume.Id);
            Assert.True(UiDriver.IsShown(toggle));
            UiDriver.Toggle(toggle);
            app.Player.Frame();
            Assert.Equal(new[] { surface.Id, volume.Id }, splitscreen.EditedSplitscreen.AssetIds);
            Assert.NotEqual(0, splitscreen.ViewCameraComponent.cullingMask & (1 << volume.GetViewModel().GameObject.layer));
            Assert.True(splitscreen.IsEdited);
            Assert.True(app.Player.WaitUntil(() => kit.ViewModel.ActiveProjectSettingViewModel.IsEdited));

            UiDriver.Toggle(toggle);
            app.Player.Frame();
            Assert.Equal(new[] { surface.Id }, splitscreen.EditedSplitscreen.AssetIds);
            Assert.Equal(0, splitscreen.ViewCameraComponent.cullingMask & (1 << volume.GetViewModel().GameObject.layer));
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ADoubleClickOnTheMeshSetsTheRotationCentre()
        {
            var kit = new TheaterKit(app).Project("centre@heart.example", "Centre", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            var splitscreen = TheaterKit.Pane(surface).SplitscreenViewModel;
            Assert.Equal(Vector3.zero, splitscreen.RotationPoint.transform.position);

            var panel = TheaterKit.Pane(surface).View.RootVisualElement.Q<Dravinor.UIComponent.AspectRatioPanel>();
            UiDriver.Click(panel);
            UiDriver.Click(panel);
            // The centre moves to a vertex of the face under the pointer: a corner of the (scaled) cube.
            Assert.Equal(Vector3.one, splitscreen.RotationPoint.transform.localScale);
            var centre = splitscreen.RotationPoint.transform.position;
            Assert.All(new[] { centre.x, centre.y, centre.z }, c => Assert.Equal(0.707f, System.Math.Abs(c), 2));
            Assert.Same(splitscreen.RotationPoint, splitscreen.CameraMovementComponent.rotationPointGO);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void AnotherProjectOfTheCurriculumIsChosenInTheTheater()
        {
            var kit = new TheaterKit(app).Project("curriculum@heart.example", "Lesson one", "surface");
            var secondId = kit.AnotherProject("Lesson two", "image");
            var listId = (string)kit.App.Api("POST", $"workspace/{kit.WorkspaceId}/projects/list",
                new { name = "Anatomy", description = "Two lessons", list_type = "curriculum", project_ids = new[] { kit.ProjectId, secondId } }, kit.Token)["data"]["id"];
            kit.LogIn();
            Assert.True(app.Player.WaitUntil(() => AppSession.CurrentWorkspace.CollectionList.GetItemById(listId)?.ProjectList.Count == 2), "the curriculum did not load");

            // As a curriculum card launches its lesson: its projects downloaded and marked, the first made active.
            var collection = AppSession.CurrentWorkspace.CollectionList.GetItemById(listId);
            foreach (var project in collection.ProjectList)
            {
                project.DownloadAssetsTask().Queue(project, TaskType.FileDownload, "Download project " + project.Name);
                Assert.True(app.Player.WaitUntil(() => project.IsDownloaded), "a lesson did not download");
                project.InCollection = true;
            }
            AppSession.CurrentWorkspace.SetActiveCollectionById(listId);
            kit.OpenTheater(viaGallery: false);

            app.Do("select project-selection Lesson two");
            Assert.True(app.Player.WaitUntil(() => AppSession.CurrentProject.Id == secondId && Object.FindObjectsOfType<SplitscreenComponentController>().Length == 1
                && SceneManager.GetActiveScene().name == "DravinorTheater"), "the second lesson did not open:\n" + TheaterKit.Log());
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-title-label")?.Q<Label>()?.text == "Lesson two"));
            Assert.True(app.Player.WaitUntil(() => (int)((JArray)app.Api("GET", $"workspaces/{kit.WorkspaceId}?include=details", token: kit.Token)["data"]["projects"])
                .Single(p => (string)p["id"] == secondId)["view_count"] == 1), "the view was not counted");
            Assert.Empty(TheaterKit.Errors());
        }
    }
}
