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
    /// Labels: added by a right click on the mesh, renamed, hidden, saved with the preset, deleted; their pins hovered,
    /// clicked and double-clicked in the pane; the pane light.
    /// </summary>
    [Collection("app")]
    public class TheaterLabelTests
    {
        /// <summary>
        /// The fixture shared by the "app" collection; xUnit does not run tests of one collection
        /// in parallel, so these facts drive one app in turn.
        /// </summary>
        private readonly AppFixture app;

        public TheaterLabelTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void ALabelIsAddedOnTheMeshRenamedHiddenSavedAndDeleted()
        {
            var kit = new TheaterKit(app).Project("labels@heart.example", "Labels", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            kit.ClickAssetTab(surface);

            // Right clicks add labels only while labelling is on.
            kit.RightClickPane(surface);
            // The first right click came while labelling was off, so it must add nothing.
            Assert.Empty(surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList);
            app.Do("toggle label-setting-panel__active-labeling-toggle");
            kit.RightClickPane(surface);
            var labels = surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList;
            var label = Assert.Single(labels);
            // The depth of the label's start point is compared by magnitude only, to two decimals.
            Assert.Equal(0.707f, System.Math.Abs(label.StartPos.z), 2);
            Assert.True(label.GetViewModel().GameObject.activeSelf);
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("label__name-textfield") != null));

            app.Do("type label__name-textfield Aorta");
            Assert.Equal("Aorta", label.Name);
            Assert.Equal("Aorta", label.GetViewModel().GameObject.GetComponentsInChildren<TMPro.TextMeshPro>().Single(text => text.name == "textMesh").text);
            app.Do("toggle label__display-toggle");
            Assert.False(label.Visibility);
            Assert.False(label.GetViewModel().GameObject.activeSelf);

            app.Player.Wait(0.1);
            // Clicks the save button inside the single asset setting controller's own view; Single
            // throws if there is more than one such controller.
            UiDriver.Click(Object.FindObjectsOfType<AssetSettingComponentController>().Single().View.RootVisualElement.Q("asset-setting-tab__save-button").Q<Button>());
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["asset_settings"]).Count == 1), "the preset was not saved:\n" + TheaterKit.Log());
            // The server keeps a preset's labels as JSON text, so it is parsed again before its
            // fields are read.
            var saved = JArray.Parse((string)((JArray)kit.ServerProject()["asset_settings"])[0]["labels"]);
            Assert.Equal("Aorta", (string)saved.Single()["Name"]);
            Assert.False((bool)saved.Single()["Visibility"]);
            // Saving the project setting links the new preset to the default project setting; the
            // wait below ensures this before the restart reads it back.
            app.Do("click side-bar__project-setting-tab", "click project-setting-tab__save-button");
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProjectSetting(kit.DefaultSettingId)["asset_settings"]).Count == 1));

            // A fresh start reads the label back, still hidden; then it is deleted.
            kit.LogIn().OpenTheater();
            // Starting again builds new models, so the asset and its label are looked up anew.
            surface = kit.Asset("surface");
            label = surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList.Single();
            Assert.Equal(("Aorta", false), (label.Name, label.Visibility));
            Assert.Equal(0.707f, System.Math.Abs(label.StartPos.z), 2);
            kit.ClickAssetTab(surface);
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("label__delete-button") != null));
            var labelObject = label.GetViewModel().GameObject;
            app.Do("click label__delete-button");
            Assert.Empty(surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList);
            // The deletion is only in the edited setting, so the preset counts as edited until
            // saved.
            Assert.True(surface.GetViewModel().ActiveAssetSettingViewModel.IsEdited);
            // The scene object goes away only after a frame, and Unity's == then reports the
            // destroyed object as null.
            app.Player.Frame();
            Assert.True(labelObject == null, "the deleted label is still in the scene");
            Assert.Null(UiDriver.Find("label__name-textfield"));

            // Two new labels: their pins are numbered 0 and 1.
            app.Do("toggle label-setting-panel__active-labeling-toggle");
            kit.RightClickPane(surface);
            kit.RightClickPane(surface);
            labels = surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList;
            // Each pin shows the label's index in the list, so the two new labels read 0 and 1.
            Assert.Equal(new[] { "0", "1" }, labels.Select(added => added.GetViewModel().GameObject.GetComponentsInChildren<TMPro.TextMeshPro>()
                .Single(text => text.name == "pinMesh").text).ToArray());
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void HoverHighlightsALabelPinAClickTogglesItsTextAndADoubleClickFocusesItsName()
        {
            var kit = new TheaterKit(app).Project("pins@heart.example", "Pins", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            kit.ClickAssetTab(surface);
            app.Do("toggle label-setting-panel__active-labeling-toggle");
            kit.RightClickPane(surface);
            var label = surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting.LabelList.Single().GetViewModel().GameObject;
            var pin = label.transform.Find("pinQuad");
            var text = label.transform.Find("textMesh").gameObject;
            // The pin's world position is projected through the pane's camera to panel
            // coordinates, so the clicks below land on the pin.
            var point = TheaterKit.PanePoint(surface, pin.position);

            // The mouse over the pin, then off the model and its label.
            kit.MoveInPane(surface, point);
            Assert.Equal("LabelPinBackgroundActive", pin.GetComponent<MeshRenderer>().sharedMaterial.name);
            // The point (3, 3, 0) is off the unit cube and away from its label, so the pin loses
            // its highlight.
            kit.MoveInPane(surface, TheaterKit.PanePoint(surface, new Vector3(3f, 3f, 0f)));
            Assert.Equal("LabelPinBackground", pin.GetComponent<MeshRenderer>().sharedMaterial.name);

            kit.ClickPaneAt(surface, point);
            Assert.False(text.activeSelf);
            // Keeps this single click apart from the two quick clicks that follow.
            app.Player.Wait(0.5);

            // Two quick clicks: the first shows the text again, the second puts the cursor in the label's name field.
            var nameField = UiDriver.Find("label__name-textfield");
            Assert.False(nameField.Contains(nameField.panel.focusController.focusedElement as VisualElement), "the name field has the focus already");
            kit.ClickPaneAt(surface, point);
            kit.ClickPaneAt(surface, point);
            // One frame lets the shown text and the moved focus take effect before they are
            // checked.
            app.Player.Frame();
            Assert.True(text.activeSelf);
            Assert.True(nameField.Contains(nameField.panel.focusController.focusedElement as VisualElement), "the name field has no focus");
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void TheLightOfASurfacePaneFollowsItsSliders()
        {
            var kit = new TheaterKit(app).Project("light@heart.example", "Light", "surface").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            kit.ClickAssetTab(surface);

            app.Do("slide splitscreen-setting-panel__light-intensity-slider 1.5", "slide splitscreen-setting-panel__light-angle-slider 90");
            var pane = TheaterKit.Pane(surface).SplitscreenViewModel;
            // Intensity is matched to three decimals and the angle as the light's local y rotation
            // to one.
            Assert.Equal(1.5f, pane.LightComponent.intensity, 3);
            Assert.Equal(90f, pane.LightGameObject.transform.localEulerAngles.y, 1);
        }
    }
}
