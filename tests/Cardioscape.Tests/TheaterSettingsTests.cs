/*
 * Checks three theater panels through the running app. The global settings panel writes app
 * preferences and pushes them into every pane and the asset labels. The project information panel
 * sends its edits and a captured thumbnail to the server. The account panel shows the logged-in
 * user's details. The tests act through app.Do commands and read back preferences, view models and
 * the server project.
 */
using System.Linq;
using Dravinor;
using Dravinor.Controllers;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// The theater settings panel, the account panel and the project information panel.
    /// </summary>
    [Collection("app")]
    public class TheaterSettingsTests
    {
        /// <summary>
        /// The shared app fixture, which xUnit passes to the constructor for the "app" collection.
        /// </summary>
        private readonly AppFixture app;

        public TheaterSettingsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void TheaterSettingsSetSensitivitiesLabelsHighlightAndSplitOrientation()
        {
            var kit = new TheaterKit(app).Project("settings@heart.example", "Settings", "surface", "volumetric");
            // The preset is added after the project is created and before logging in and opening
            // the theater. It gives the surface one label named "Aorta" whose flag is true.
            kit.Preset("surface", "With label", new { labels = TheaterKit.LabelsJson(("Aorta", true)) });
            kit.LogIn().OpenTheater();
            // The pane controllers are found once, so the slider checks below apply to the panes
            // present at opening.
            var panes = Object.FindObjectsOfType<SplitscreenComponentController>();

            app.Do("click theater__setting-button");
            // A rotation slider at 100 is expected to give an orbit sensitivity of 20, both in the
            // preferences and in every pane's camera movement component.
            app.Do("slide global-setting-panel__rotation-sensitivity-slider 100", "slide global-setting-panel__zoom-sensitivity-slider 25",
                "slide global-setting-panel__pan-sensitivity-slider 50");
            Assert.Equal(20f, AppPreferences.UI.Camera.OrbitSensitivity.Get());
            Assert.All(panes, pane => Assert.Equal(20f, pane.SplitscreenViewModel.CameraMovementComponent.GetOrbitSensitivity()));
            // Zoom is only checked against the stored preference, not against a fixed number.
            Assert.Equal(AppPreferences.UI.Camera.ZoomSensitivity.Get(), panes[0].SplitscreenViewModel.CameraMovementComponent.GetZoomSensitivity());

            // The preset gave exactly one label, so Single fails if the asset setting holds any
            // other.
            var label = kit.Asset("surface").GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList.Single();
            Assert.Equal("Aorta", label.Name);
            Assert.True(label.GetViewModel().GameObject.activeSelf);
            app.Do("toggle global-setting-panel__labels-toggle");
            // The labels toggle deactivates the label's game object.
            Assert.False(label.GetViewModel().GameObject.activeSelf);

            // The toggle flips whatever value the preference holds, so the test reads it first and
            // expects the opposite rather than a fixed value.
            bool highlight = AppPreferences.UI.Visuals.HighlightSplitscreenOnSelection.Get();
            app.Do("toggle global-setting-panel__enable-splitscreen-highlight-toggle");
            Assert.Equal(!highlight, AppPreferences.UI.Visuals.HighlightSplitscreenOnSelection.Get());

            // This is a live reference to the edited setting's splitscreen list, while before is a
            // copy taken with ToList. The comparison below therefore sees the orientations after
            // the click.
            var settings = kit.ViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.SplitscreenSettings;
            var before = settings.Select(s => s.SplitViewOrientation).ToList();
            app.Do("click global-setting-panel__vertical-alignment-switch");
            // Every pane's orientation is expected to flip: vertical becomes horizontal and
            // anything else becomes vertical.
            Assert.Equal(before.Select(o => o == TwoPaneSplitViewOrientation.Vertical ? TwoPaneSplitViewOrientation.Horizontal : TwoPaneSplitViewOrientation.Vertical),
                settings.Select(s => s.SplitViewOrientation));
            // Once the layout settles, two panes, one per asset, are expected again.
            Assert.True(app.Player.WaitUntil(() => Object.FindObjectsOfType<SplitscreenComponentController>().Length == 2));
            Assert.Empty(TheaterKit.Errors());
        }
    
        [Fact]
        public void ProjectInformationEditsNameAndNotesAndCapturesTheThumbnail()
        {
            var kit = new TheaterKit(app).Project("info@heart.example", "Info", "surface").LogIn().OpenTheater();

            app.Do("click side-bar__project-information-tab");
            // Before editing, the name field shows the project's current name.
            Assert.Equal("Info", ((INotifyValueChanged<string>)app.Find<VisualElement>("edit-name-field")).value);
            // Each field is first put into edit mode by a click and then typed into, in that
            // order.
            app.Do("click edit-project-name", "type edit-name-field Renamed heart", "click edit-project-notes", "type edit-notes-field New notes");
            // Polls the server until both the new name and the new notes are stored.
            Assert.True(app.Player.WaitUntil(() => (string)kit.ServerProject()["name"] == "Renamed heart" && (string)kit.ServerProject()["notes"] == "New notes"));
            // The local project model also carries the new name.
            Assert.Equal("Renamed heart", kit.ProjectModel.Name);

            app.Do("click project-info-panel__capture-btn");
            // A captured project thumbnail counts only once the server reports a size above zero.
            Assert.True(app.Player.WaitUntil(() => kit.ServerProject()["thumbnail"] is Newtonsoft.Json.Linq.JObject thumbnail && (long)thumbnail["size"] > 0),
                "no project thumbnail on the server:\n" + TheaterKit.Log());
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void TheAccountPanelShowsTheUser()
        {
            new TheaterKit(app).Project("account@heart.example", "Account", "surface").LogIn().OpenTheater();

            app.Do("click theater__account-info-button");
            // The display name is expected to be the login prefixed with "Dr ", and the email
            // field shows the login itself.
            Assert.Equal("Dr account@heart.example", app.Value("display-name-value"));
            Assert.Equal("account@heart.example", app.Value("email-value"));
            Assert.Equal("Heart Lab", app.Value("institution-value"));
            // The account panel's workspace list must hold at least one entry.
            Assert.NotEmpty(app.Find<ScrollView>("workspace-scroll-view").contentContainer.Children());
        }
}
}
