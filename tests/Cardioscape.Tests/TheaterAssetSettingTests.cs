/*
 * Opens a project in the theater through TheaterKit and drives the asset setting panel. Each
 * result is checked in three places: the materials on the rendered meshes, the edited setting
 * model in the asset's view model, and the JSON the server holds. TheaterKit creates the account,
 * project and assets, logs in and opens the theater, and its ServerProject, ServerAssetSetting and
 * ServerProjectSetting calls read back what was stored. Server writes arrive later, so every check
 * on stored data polls with WaitUntil and prints TheaterKit.Log() when it fails. Most tests end by
 * asserting TheaterKit.Errors() is empty, so an error logged anywhere along the way fails them.
 */
using System.Linq;
using Dravinor;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.ViewModels;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Surface appearance and asset presets (asset settings): load, save, create, reset, delete, and the auto-save
    /// of an edited preset when another asset is chosen.
    /// </summary>
    [Collection("app")]
    public class TheaterAssetSettingTests
    {
        private readonly AppFixture app;

        public TheaterAssetSettingTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Casts the asset's view model to the surface kind and looks the named mesh part up in its
        /// MeshRenderers, returning that renderer's material. The cast fails for any other kind of
        /// asset.
        /// </summary>
        private static Material PartMaterial(AssetModel surface, string part) =>
            ((SurfaceAssetViewModel)surface.GetViewModel()).MeshRenderers[part].material;

        [Fact]
        public void ASurfaceSetInTheGalleryToUseTheLineRendererOpensAsAPolylineOfItsVerticesInTheChosenColour()
        {
            // The line-renderer toggle is switched in the gallery's project view before the
            // theater opens, so the theater must pick the setting up from there.
            var kit = new TheaterKit(app).Project("polyline@heart.example", "Polyline", "surface").LogIn();
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-name") != null));
            app.Do("click project-name", "click project-asset-collapse", "toggle asset-setting__use-line-renderer");
            kit.OpenTheater();

            // With the toggle on, the surface is drawn by a Polyline under its game object: eight
            // points, one per vertex of the test mesh, with point 6 at (0.5, 0.5, 0.5).
            var line = ((SurfaceAssetViewModel)kit.Asset("surface").GetViewModel()).GameObject.GetComponentInChildren<Shapes.Polyline>();
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), line.points[6].point);
            Assert.Equal(8, line.points.Count);
            kit.ClickAssetTab(kit.Asset("surface"));
            // Setting the field's value directly runs its change handling, and the line takes the
            // colour including its alpha of 0.5.
            app.Find<ColorField>("surface-asset-setting__color-field").value = new Color(1f, 0f, 0f, 0.5f);
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), line.Color);
        }

        [Fact]
        public void SurfaceAppearanceIsAppliedSavedAndLoadedAgain()
        {
            var kit = new TheaterKit(app).Project("appearance@heart.example", "Appearance", "surface", "parts").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            var parts = kit.Asset("parts");
            kit.ClickAssetTab(surface);

            // With brightness 0.5 the material colour reads (0.5, 0.5, 0.5); metallic and
            // smoothness go to the shader's _Metallic and _Glossiness properties.
            app.Do("slide surface-asset-setting__brightness-slider 0.5", "slide surface-asset-setting__metallic-slider 0.8",
                "slide surface-asset-setting__smoothness-slider 0.3");
            var heart = PartMaterial(surface, "heart");
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f), heart.color);
            Assert.Equal(0.8f, heart.GetFloat("_Metallic"), 3);
            Assert.Equal(0.3f, heart.GetFloat("_Glossiness"), 3);
            // #3366CC gives 0x33/255 = 0.2, 0x66/255 = 0.4, 0xCC/255 = 0.8 with alpha 1, and the
            // material shows exactly these values even though brightness is still 0.5.
            app.Do("type surface-asset-setting__color-field #3366CC");
            Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 1f), heart.color);
            // The edited setting holds the same values, and IsEdited marks it as differing from
            // what was loaded.
            var setting = (SurfaceAssetSettingModel)surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting;
            Assert.Equal(0.8f, setting.Metallic, 3);
            Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 1f), setting.Color);
            Assert.True(surface.GetViewModel().ActiveAssetSettingViewModel.IsEdited);
            // With one asset's tab open there is exactly one AssetSettingComponentController, so
            // Single finds its save button; the server then has its first preset.
            UiDriver.Click(Object.FindObjectsOfType<AssetSettingComponentController>().Single().View.RootVisualElement.Q("asset-setting-tab__save-button").Q<Button>());
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["asset_settings"]).Count == 1), "the preset was not saved:\n" + TheaterKit.Log());

            // A model of several parts has one colour field per part instead.
            kit.ClickAssetTab(parts);
            // The multi-part asset has no metallic slider, and the second foldout of the settings
            // panel belongs to the part named Valves.
            Assert.Null(UiDriver.Find("surface-asset-setting__metallic-slider"));
            Assert.Equal("Valves", app.Find<ScrollView>("settings-panel").Query<Foldout>().ToList()[1].text);
            // The #2 suffix picks the second part's colour field. #0000FF80 is blue with alpha
            // 0x80 = 128, so 128/255, and the part's material now uses the transparent
            // vertex-colour shader.
            app.Do("type surface-subasset-settings__color-field#2 #0000FF80");
            Assert.Equal(new Color(0f, 0f, 1f, 128 / 255f), PartMaterial(parts, "Valves").color);
            Assert.Equal("Custom/VertexColorLitTransparent", PartMaterial(parts, "Valves").shader.name);
            app.Player.Wait(0.1);
            UiDriver.Click(Object.FindObjectsOfType<AssetSettingComponentController>().Single().View.RootVisualElement.Q("asset-setting-tab__save-button").Q<Button>());
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["asset_settings"]).Count == 2), "the parts preset was not saved:\n" + TheaterKit.Log());

            // Each saved preset is found by asset_id. Colours are stored as JSON array text such
            // as "[0.2,0.4,0.8,1.0]", not as numbers.
            var saved = ((JArray)kit.ServerProject()["asset_settings"]).Cast<JObject>().ToList();
            var savedSurface = saved.Single(s => (string)s["asset_id"] == surface.Id);
            Assert.Equal(0.8f, (float)savedSurface["metallic"], 3);
            Assert.Equal(0.5f, (float)savedSurface["brightness"], 3);
            Assert.Equal("[0.2,0.4,0.8,1.0]", (string)savedSurface["color"]);
            var savedParts = saved.Single(s => (string)s["asset_id"] == parts.Id);
            // For a multi-part asset, submesh maps part names to JSON strings that each hold their
            // own colour array text. Element 3 is the alpha, 128/255 ≈ 0.502.
            Assert.Equal(128 / 255f, (float)JArray.Parse((string)JObject.Parse((string)savedParts["submesh"]["Valves"])["color"])[3], 3);
            // The thumbnail file is filled in after the preset itself, so the test polls until it
            // becomes a string.
            Assert.True(app.Player.WaitUntil(() => kit.ServerAssetSetting((string)savedSurface["id"])["thumbnail_file"].Type == JTokenType.String));

            // The saved presets are linked to the view when the view is saved; a fresh start reads them back.
            app.Do("click side-bar__project-setting-tab", "click project-setting-tab__save-button");
            // Saving the view puts both preset ids into the default project setting; without that,
            // a new start would not load them.
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProjectSetting(kit.DefaultSettingId)["asset_settings"]).Count == 2),
                "the presets were not linked to the view:\n" + TheaterKit.Log());
            // Logging in and opening again rebuilds the theater from the server, so these values
            // can only come from saved data.
            kit.LogIn().OpenTheater();
            Assert.Equal(0.8f, PartMaterial(kit.Asset("surface"), "heart").GetFloat("_Metallic"), 3);
            Assert.Equal(new Color(0f, 0f, 1f, 128 / 255f), PartMaterial(kit.Asset("parts"), "Valves").color);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void PresetsAreLoadedSavedCreatedResetAndDeleted()
        {
            var kit = new TheaterKit(app).Project("presets@heart.example", "Presets", "surface");
            // Glossy is stored for the surface before login and is not active, so the tab lists it
            // beside the active preset, two rows in all.
            var glossyId = kit.Preset("surface", "Glossy", new { metallic = 0.9f, brightness = 1f, smoothness = 1f, color = "[1.0,0.0,0.0,1.0]", labels = "[]" }, active: false);
            kit.LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            kit.ClickAssetTab(surface);
            // Row matches on the name of the original (saved) setting, so it still finds a row
            // whose values are being edited.
            AssetSettingComponentController Row(string name) =>
                Object.FindObjectsOfType<AssetSettingComponentController>().Single(row => row.AssetSettingViewModel.OriginalAssetSetting.Name == name);
            // Clicks the Button inside the named element when it has one, otherwise the element
            // itself.
            void ClickIn(AssetSettingComponentController row, string name) =>
                UiDriver.Click(row.View.RootVisualElement.Q(name) is var element && element.Q<Button>() is Button button ? button : element);

            Assert.Equal(2, Object.FindObjectsOfType<AssetSettingComponentController>().Length);
            // Clicking Glossy's thumbnail makes it the active preset: its metallic 0.9 reaches the
            // material, and the edited project setting lists it among the active ones.
            ClickIn(Row("Glossy"), "asset-setting-tab__thumbnail");
            Assert.True(app.Player.WaitUntil(() => surface.GetViewModel().ActiveAssetSettingViewModel.Id == glossyId));
            Assert.True(app.Player.WaitUntil(() => PartMaterial(surface, "heart").GetFloat("_Metallic") > 0.89f));
            Assert.Contains(kit.ViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.ActiveAssetSettings, s => s.Id == glossyId);

            // The edit applies to the active Glossy preset, so saving that row stores 0.2 on the
            // server under the same id.
            app.Do("slide surface-asset-setting__metallic-slider 0.2");
            ClickIn(Row("Glossy"), "asset-setting-tab__save-button");
            Assert.True(app.Player.WaitUntil(() => (float)kit.ServerAssetSetting(glossyId)["metallic"] < 0.21f), "the preset was not saved:\n" + TheaterKit.Log());

            // Saving under a new name creates Matte from the current values, including metallic
            // 0.2, and makes it the active preset.
            app.Do("type asset-settings-manager__name-textfield Matte", "click asset-settings-manager__name-save");
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["asset_settings"]).Any(s => (string)s["name"] == "Matte")),
                "the new preset is not on the server:\n" + TheaterKit.Log());
            Assert.True(app.Player.WaitUntil(() => surface.GetViewModel().ActiveAssetSettingViewModel.OriginalAssetSetting.Name == "Matte"));
            Assert.Equal(0.2f, (float)((JArray)kit.ServerProject()["asset_settings"]).Single(s => (string)s["name"] == "Matte")["metallic"], 3);

            // The unsaved 0.7 is shown on the material first. Reset then brings back Matte's saved
            // 0.2 in both the model and the material, and the short wait lets that happen.
            app.Do("slide surface-asset-setting__metallic-slider 0.7");
            Assert.Equal(0.7f, PartMaterial(surface, "heart").GetFloat("_Metallic"), 3);
            ClickIn(Row("Matte"), "asset-setting-tab__reset-button");
            app.Player.Wait(0.2);
            Assert.Equal(0.2f, ((SurfaceAssetSettingModel)surface.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting).Metallic, 3);
            Assert.Equal(0.2f, PartMaterial(surface, "heart").GetFloat("_Metallic"), 3);

            // Glossy is no longer active when it is deleted; its id must disappear from the
            // server's list.
            ClickIn(Row("Glossy"), "asset-setting-tab__delete-button");
            Assert.True(app.Player.WaitUntil(() => !((JArray)kit.ServerProject()["asset_settings"]).Any(s => (string)s["id"] == glossyId)),
                "the preset was not deleted:\n" + TheaterKit.Log());
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ResettingAVolumePresetPutsItsValuesBackAsSaved()
        {
            var kit = new TheaterKit(app).Project("volume.reset@heart.example", "Volume reset", "volumetric").LogIn().OpenTheater();
            var volume = kit.Asset("volumetric");
            kit.ClickAssetTab(volume);
            // The saved alpha is read before any edit so the reset can be compared against it.
            var alpha = ((VolumetricAssetSettingModel)volume.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting).Alpha;

            app.Do("slide volumetric-asset-setting__alpha-slider 0.4");
            Assert.True(volume.GetViewModel().ActiveAssetSettingViewModel.IsEdited);
            // Reset returns alpha to that value, and IsEdited clears because the setting again
            // equals the saved preset.
            UiDriver.Click(Object.FindObjectsOfType<AssetSettingComponentController>().Single().View.RootVisualElement.Q("asset-setting-tab__reset-button").Q<Button>());
            app.Player.Wait(0.2);
            Assert.Equal(alpha, ((VolumetricAssetSettingModel)volume.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting).Alpha, 3);
            Assert.False(volume.GetViewModel().ActiveAssetSettingViewModel.IsEdited);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void AnEditedPresetIsSavedByItselfWhenAnotherAssetIsChosen()
        {
            var kit = new TheaterKit(app).Project("autosave@heart.example", "Auto-save", "surface", "volumetric").LogIn().OpenTheater();
            var surface = kit.Asset("surface");
            kit.ClickAssetTab(surface);
            app.Do("slide surface-asset-setting__metallic-slider 0.25");

            // Choosing the volumetric asset while the surface's preset has unsaved changes saves
            // those changes by itself as a new preset.
            kit.ClickPane(kit.Asset("volumetric"));
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["asset_settings"]).Count == 1), "nothing was auto-saved:\n" + TheaterKit.Log());
            var saved = (JObject)((JArray)kit.ServerProject()["asset_settings"])[0];
            // The generated name is exactly fourteen digits, and the saved metallic is the 0.25
            // set above.
            Assert.Matches("^[0-9]{14}$", (string)saved["name"]);
            Assert.Equal(0.25f, (float)saved["metallic"], 3);
            // The auto-saved preset becomes the surface's active one.
            Assert.True(app.Player.WaitUntil(() => surface.GetViewModel().ActiveAssetSettingViewModel.Id == (string)saved["id"]));
            Assert.Empty(TheaterKit.Errors());
        }
    }
}
