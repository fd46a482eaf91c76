/*
 * Checks how theater panes respond to panel and pointer input. It covers which assets a pane shows
 * and its camera culls, how the splitter shares the width between panes and how those widths are
 * saved, and where a double click moves the rotation centre. It also checks how a curriculum
 * switches projects. Live state is read from the splitscreen view models, cameras and render
 * textures in the scene; saved state is read from the server through TheaterKit.
 */
using System.Linq;
using Dravinor;
using Dravinor.Controllers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Panes: resized by the line between them, another asset shown in a pane, the rotation centre, and switching
    /// project within a curriculum opened from the gallery.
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

            // The add-asset button lists one toggle per project asset, each named by the asset's
            // id.
            UiDriver.Click(pane.View.RootVisualElement.Q("add-asset-button").Q<Button>());
            var toggle = pane.View.RootVisualElement.Q(volume.Id);
            Assert.True(UiDriver.IsShown(toggle));
            // Toggling appends the volume's id after the surface's and adds its layer to the pane
            // camera. The pane is marked edited at once, and the whole project setting shortly
            // after.
            UiDriver.Toggle(toggle);
            app.Player.Frame();
            Assert.Equal(new[] { surface.Id, volume.Id }, splitscreen.EditedSplitscreen.AssetIds);
            // 1 << layer is the volume's layer bit in the culling mask; a non-zero AND means the
            // camera draws that layer.
            Assert.NotEqual(0, splitscreen.ViewCameraComponent.cullingMask & (1 << volume.GetViewModel().GameObject.layer));
            Assert.True(splitscreen.IsEdited);
            Assert.True(app.Player.WaitUntil(() => kit.ViewModel.ActiveProjectSettingViewModel.IsEdited));

            // Toggling again removes the id and clears that bit.
            UiDriver.Toggle(toggle);
            app.Player.Frame();
            Assert.Equal(new[] { surface.Id }, splitscreen.EditedSplitscreen.AssetIds);
            Assert.Equal(0, splitscreen.ViewCameraComponent.cullingMask & (1 << volume.GetViewModel().GameObject.layer));
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void DraggingTheSplitterResizesThePanesAndTheSavedViewKeepsTheirSizes()
        {
            var kit = new TheaterKit(app).Project("splitter@heart.example", "Splitter", "surface", "volumetric").LogIn().OpenTheater();
            // The alignment switch sets panes 2 and 3 side by side, the left one starting 650
            // wide.
            app.Do("click theater__setting-button", "click global-setting-panel__vertical-alignment-switch");
            var left = kit.ViewModel.VisibleSplitscreenViewModels.Single(pane => pane.EditedSplitscreen.PanelId == "2");
            var right = kit.ViewModel.VisibleSplitscreenViewModels.Single(pane => pane.EditedSplitscreen.PanelId == "3");
            Assert.Equal(650f, left.EditedSplitscreen.Dimension.x);

            // The line between the panes (beside the open details panel) is dragged to the middle of the left pane.
            app.Do("drag unity-dragline-anchor split-screen__content");
            app.Player.Frame();
            Assert.Equal((325f, 975f), (left.EditedSplitscreen.Dimension.x, right.EditedSplitscreen.Dimension.x));
            // The render textures take the new widths, and the left camera's aspect becomes 325
            // divided by its height.
            Assert.Equal((325, 975), (left.TargetRenderTexture.width, right.TargetRenderTexture.width));
            Assert.Equal(325f / left.TargetHeight, left.ViewCameraComponent.aspect, 3);

            app.Do("click side-bar__project-setting-tab", "click project-setting-tab__save-button");
            // The saved eye object holds one entry per pane id, and element 0 of each dimension is
            // the width.
            Assert.True(app.Player.WaitUntil(() => kit.ServerProjectSetting(kit.DefaultSettingId)["eye"] is JObject saved && saved.Count == 2
                && (float)saved["2"]["dimension"][0] == 325f && (float)saved["3"]["dimension"][0] == 975f), "the sizes were not saved:\n" + kit.ServerProjectSetting(kit.DefaultSettingId));

            // Opened again (without the details panel), the left pane keeps its width and the right one takes the rest.
            kit.WaitForUploads();
            kit.LogIn().OpenTheater();
            var splitter = UiDriver.Roots.SelectMany(root => root.Query<TwoPaneSplitView>().ToList()).Single();
            // The splitter keeps the left pane fixed at 325 and gives the right pane the rest of
            // its own width.
            Assert.Equal((TwoPaneSplitViewOrientation.Horizontal, 325f), (splitter.orientation, splitter.fixedPane.layout.width));
            Assert.Equal(splitter.layout.width - 325f, kit.ViewModel.VisibleSplitscreenViewModels.Single(pane => pane.EditedSplitscreen.PanelId == "3").EditedSplitscreen.Dimension.x);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ADoubleClickOnTheMeshSetsTheRotationCentre()
        {
            var kit = new TheaterKit(app).Project("centre@heart.example", "Centre", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            var splitscreen = TheaterKit.Pane(surface).SplitscreenViewModel;
            // The rotation point starts at the origin.
            Assert.Equal(Vector3.zero, splitscreen.RotationPoint.transform.position);

            var panel = TheaterKit.Pane(surface).View.RootVisualElement.Q<Dravinor.UIComponent.AspectRatioPanel>();
            // Two clicks on the pane's panel make the double click.
            UiDriver.Click(panel);
            UiDriver.Click(panel);
            // The centre moves to a vertex of the face under the pointer: a corner of the (scaled) cube.
            Assert.Equal(Vector3.one, splitscreen.RotationPoint.transform.localScale);
            var centre = splitscreen.RotationPoint.transform.position;
            Assert.All(new[] { centre.x, centre.y, centre.z }, c => Assert.Equal(0.707f, System.Math.Abs(c), 2));
            // The camera's movement component now rotates around this same rotation point object.
            Assert.Same(splitscreen.RotationPoint, splitscreen.CameraMovementComponent.rotationPointGO);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void AnotherProjectOfTheCurriculumIsChosenInTheTheater()
        {
            var kit = new TheaterKit(app).Project("curriculum@heart.example", "Lesson one", "surface");
            var secondId = kit.AnotherProject("Lesson two", "image");
            // A curriculum list of both projects is created through the API with the kit's token;
            // opening from the curriculum makes it the current collection.
            var listId = (string)kit.App.Api("POST", $"workspace/{kit.WorkspaceId}/projects/list",
                new { name = "Anatomy", description = "Two lessons", list_type = "curriculum", project_ids = new[] { kit.ProjectId, secondId } }, kit.Token)["data"]["id"];
            kit.LogIn().OpenTheater(fromCurriculum: true);
            Assert.Equal(listId, AppSession.CurrentCollection.Id);

            // Choosing the second lesson reloads the theater scene with its one pane and updates
            // the title, and the server counts one view of that project.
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
