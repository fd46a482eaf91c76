/*
 * Drives the running app to check two things: that mouse drags and the wheel in a pane move its
 * camera and are copied into the pane's edited view, and that saved views can be saved, reset,
 * saved as new, loaded, made default and deleted. Each test builds a project with TheaterKit, logs
 * in and opens the theater in that order, then acts through app.Do commands or UiDriver clicks. It
 * polls with app.Player.WaitUntil until the server copy or the view model shows the change. The
 * second test is one ordered scenario in which each step relies on the state the previous one
 * left. Sharing the "app" collection makes xUnit run these tests one at a time against the same
 * fixture.
 */
using System.Linq;
using Dravinor;
using Dravinor.Controllers;
using Dravinor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Camera moves kept with the view, and project settings (saved views): save, save as new, load, default,
    /// reset, delete, thumbnails.
    /// </summary>
    [Collection("app")]
    public class TheaterProjectSettingTests
    {
        /// <summary>
        /// The shared app fixture, which xUnit passes to the constructor for every test in the
        /// "app" collection.
        /// </summary>
        private readonly AppFixture app;

        public TheaterProjectSettingTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void AnOrbitInAPaneMovesItsCameraAndIsKeptInTheView()
        {
            var kit = new TheaterKit(app).Project("orbit@heart.example", "Orbit", "surface").LogIn().OpenTheater();
            var pane = TheaterKit.Pane(kit.Asset("surface")).SplitscreenViewModel;
            // Vector3 is a struct, so this holds the position from before the drag and is not
            // changed by later camera moves.
            var before = pane.CameraGameObject.transform.position;

            // The second argument picks the mouse button; button 0 orbits here, with a drag of 5
            // along x and none along y.
            kit.DragInPane(kit.Asset("surface"), 0, 5f, 0f);
            var after = pane.CameraGameObject.transform.position;
            // A 0.01 threshold shows a real move rather than float noise; the message prints both
            // positions if it fails.
            Assert.True(Vector3.Distance(before, after) > 0.01f, $"the camera did not move: {before} -> {after}");
            // The edited view's CameraEye must equal the camera's current transform, so the pose
            // is stored in the view and not only on the camera.
            Assert.Equal(new TransformData(pane.CameraGameObject.transform), pane.EditedSplitscreen.CameraEye);
            Assert.True(pane.IsEdited);
            // The edit also marks the active project setting as edited, which the next test relies
            // on before its save button is enabled.
            Assert.True(kit.ViewModel.ActiveProjectSettingViewModel.IsEdited);

            // A middle-button drag pans and the wheel zooms; the view keeps each pose.
            kit.DragInPane(kit.Asset("surface"), 2, 5f, 0f);
            Assert.NotEqual(after, pane.CameraGameObject.transform.position);
            var panned = pane.CameraGameObject.transform.position;
            // One wheel step over the pane's panel zooms the camera.
            app.Do("scroll .aspect-ratio-panel#1 1");
            Assert.NotEqual(panned, pane.CameraGameObject.transform.position);
            // After the pan and the zoom, the stored eye again matches the camera exactly.
            Assert.Equal(new TransformData(pane.CameraGameObject.transform), pane.EditedSplitscreen.CameraEye);
        }

        [Fact]
        public void ProjectSettingsAreSavedSavedAsNewLoadedMadeDefaultAndDeleted()
        {
            // With two assets the saved view holds two panels, which the check on the server's
            // "eye" object counts below.
            var kit = new TheaterKit(app).Project("views@heart.example", "Views", "surface", "image").LogIn().OpenTheater();
            var surface = kit.Asset("surface");

            // A press in a pane chooses its asset, so the camera is moved before the views are opened.
            kit.DragInPane(surface, 0, 5f, 2f);
            app.Do("click side-bar__project-setting-tab");
            // Only the project's default setting exists at this point, so the tab shows exactly
            // one setting component.
            Assert.Single(Object.FindObjectsOfType<ProjectSettingComponentController>());
            var eye = TheaterKit.Pane(surface).SplitscreenViewModel.EditedSplitscreen.CameraEye;
            // The save button is only expected to be enabled once the drag has marked the setting
            // as edited. On failure the message prints that flag and a screen dump.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-setting-tab__save-button")?.Q<Button>()?.enabledInHierarchy == true),
                "save stays disabled; edited: " + kit.ViewModel.ActiveProjectSettingViewModel.IsEdited + "\n" + app.Player.Execute("screen"));
            app.Do("click project-setting-tab__save-button");
            // Polls the server copy of the default setting until its "eye" has two panels and one
            // of them lists the surface as its first asset.
            Assert.True(app.Player.WaitUntil(() => kit.ServerProjectSetting(kit.DefaultSettingId)["eye"] is JObject saved && saved.Count == 2
                && saved.Properties().Any(panel => (string)panel.Value["asset_ids"][0] == surface.Id)), "the view was not saved:\n" + kit.ServerProjectSetting(kit.DefaultSettingId) + TheaterKit.Log());
            var savedSurface = kit.ServerProjectSetting(kit.DefaultSettingId)["eye"].Children<JProperty>().Single(panel => (string)panel.Value["asset_ids"][0] == surface.Id).Value;
            // The saved eye must carry the dragged pose; PositionX is compared to 3 decimal
            // places.
            Assert.Equal(eye.PositionX, (float)savedSurface["camera_eye"]["PositionX"], 3);
            // The thumbnail is checked in its own wait because it may reach the server after the
            // eye does.
            Assert.True(app.Player.WaitUntil(() => kit.ServerProjectSetting(kit.DefaultSettingId)["thumbnail_file"].Type == JTokenType.String),
                "no thumbnail for the view:\n" + TheaterKit.Log());

            // Reset puts an edited view back as saved (the views stay open: the pane's asset is already the chosen one).
            var pane = TheaterKit.Pane(surface).SplitscreenViewModel;
            // A drag the other way makes the eye differ from the saved one, which is what enables
            // reset.
            kit.DragInPane(surface, 0, -5f, 0f);
            Assert.NotEqual(eye, pane.EditedSplitscreen.CameraEye);
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-setting-tab__reset-button")?.Q<Button>()?.enabledInHierarchy == true));
            app.Do("click project-setting-tab__reset-button");
            // After reset, the pane's eye is polled until it equals the eye captured before
            // saving.
            Assert.True(app.Player.WaitUntil(() => TheaterKit.Pane(surface).SplitscreenViewModel.EditedSplitscreen.CameraEye == eye),
                "the view was not reset: " + TheaterKit.Pane(surface).SplitscreenViewModel.EditedSplitscreen.CameraEye);

            // Typing a name and pressing the name's save button stores the current view as a
            // second setting, here named "Close-up".
            app.Do("type project-settings-manager__name-textfield Close-up", "click project-settings-manager__name-save");
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["project_settings"]).Count == 2), "no new view on the server:\n" + TheaterKit.Log());
            var closeUp = ((JArray)kit.ServerProject()["project_settings"]).Single(setting => (string)setting["name"] == "Close-up");
            // The new setting also becomes the active one.
            Assert.True(app.Player.WaitUntil(() => kit.ViewModel.ActiveProjectSettingViewModel.Id == (string)closeUp["id"]));

            // Loading the first view again, making the new one the default, then deleting the first.
            var components = Object.FindObjectsOfType<ProjectSettingComponentController>();
            // Each setting component is found by its view model's Id, so the lookups do not depend
            // on the order the components were found in.
            var first = components.Single(c => c.ProjectSettingViewModel.Id == kit.DefaultSettingId);
            var second = components.Single(c => c.ProjectSettingViewModel.Id == (string)closeUp["id"]);
            UiDriver.Click(first.View.RootVisualElement.Q("project-setting-tab__thumbnail"));
            Assert.True(app.Player.WaitUntil(() => kit.ViewModel.ActiveProjectSettingViewModel.Id == kit.DefaultSettingId));
            // Making the second setting the default changes the project's
            // default_project_setting_id on the server, not the active view.
            UiDriver.Click(second.View.RootVisualElement.Q("project-setting-tab__default-button").Q<Button>());
            Assert.True(app.Player.WaitUntil(() => (string)kit.ServerProject()["default_project_setting_id"] == (string)closeUp["id"]));
            // Close-up is loaded again, so the first setting is no longer active when its delete
            // button is pressed.
            UiDriver.Click(second.View.RootVisualElement.Q("project-setting-tab__thumbnail"));
            Assert.True(app.Player.WaitUntil(() => kit.ViewModel.ActiveProjectSettingViewModel.Id == (string)closeUp["id"]));
            app.Player.Wait(0.2);
            UiDriver.Click(first.View.RootVisualElement.Q("project-setting-tab__delete-button").Q<Button>());
            // Deleting leaves a single setting on the server.
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["project_settings"]).Count == 1), "the view was not deleted:\n" + TheaterKit.Log());
            Assert.Empty(TheaterKit.Errors());
        }
    }
}
