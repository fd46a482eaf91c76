using System.Linq;
using Dravinor;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.ViewModels;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using UnityVolumeRendering;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Volumetric rendering values, the transfer-function editor, the window drag, the cutout box and the slices.
    /// </summary>
    [Collection("app")]
    public class TheaterVolumeTests
    {
        private readonly AppFixture app;

        public TheaterVolumeTests(AppFixture app)
        {
            this.app = app;
        }

        private static Material VolumeMaterial(AssetModel volume) => ((VolumetricAssetViewModel)volume.GetViewModel()).VolObj.meshRenderer.sharedMaterial;

        private static VolumetricAssetSettingModel Setting(AssetModel volume) =>
            (VolumetricAssetSettingModel)volume.GetViewModel().ActiveAssetSettingViewModel.EditedAssetSetting;

        [Fact]
        public void RenderingValuesAreAppliedSavedAsFilterAndReadBack()
        {
            var kit = new TheaterKit(app).Project("volume@heart.example", "Volume", "volumetric").LogIn().OpenTheater();
            var volume = kit.Asset("volumetric");
            kit.ClickAssetTab(volume);

            app.Do("slide volumetric-asset-setting__alpha-slider 0.4", "slide volumetric-asset-setting__gain-slider 1.5",
                "slide volumetric-asset-setting__contrast-slider 0.7", "select volumetric-asset-setting__visibility-slider 0.2:0.8",
                "select volumetric-asset-setting__rendermode-dropdown MIP", "toggle volumetric-asset-setting__camera-clipping-toggle",
                "slide volumetric-asset-setting__camera-clipping-distance-slider 0.5");
            var material = VolumeMaterial(volume);
            Assert.Equal(0.4f, material.GetFloat("_Alpha"), 3);
            Assert.Equal(1.5f, material.GetFloat("_Gain"), 3);
            Assert.Equal(0.7f, material.GetFloat("_Contrast"), 3);
            Assert.Equal(0.2f, material.GetFloat("_MinVal"), 3);
            Assert.Equal(0.8f, material.GetFloat("_MaxVal"), 3);
            Assert.True(material.IsKeywordEnabled("MODE_MIP"));
            Assert.Equal(0f, material.GetFloat("_CameraClipping"));
            Assert.Equal(0.5f, material.GetFloat("_CameraClippingDistance"), 3);
            var setting = Setting(volume);
            Assert.Equal((0.4f, 0.2f, 0.8f, RenderMode.MIP, false), (setting.Alpha, setting.MinVal, setting.MaxVal, setting.RenderModeValue, setting.CameraClipping));

            UiDriver.Click(Object.FindObjectsOfType<AssetSettingComponentController>().Single().View.RootVisualElement.Q("asset-setting-tab__save-button").Q<Button>());
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProject()["asset_settings"]).Count == 1), "the preset was not saved:\n" + TheaterKit.Log());
            var filter = (JObject)((JArray)kit.ServerProject()["asset_settings"])[0]["filter_"];
            Assert.Equal(0.4f, (float)filter["Alpha"], 3);
            Assert.Equal(0.8f, (float)filter["MaxVal"], 3);
            app.Do("click side-bar__project-setting-tab", "click project-setting-tab__save-button");
            Assert.True(app.Player.WaitUntil(() => ((JArray)kit.ServerProjectSetting(kit.DefaultSettingId)["asset_settings"]).Count == 1));

            kit.LogIn().OpenTheater();
            volume = kit.Asset("volumetric");
            setting = Setting(volume);
            Assert.Equal((0.4f, 1.5f, 0.2f, 0.8f, RenderMode.MIP, false), (setting.Alpha, setting.Gain, setting.MinVal, setting.MaxVal, setting.RenderModeValue, setting.CameraClipping));
            Assert.Equal(0.4f, VolumeMaterial(volume).GetFloat("_Alpha"), 3);
            Assert.True(VolumeMaterial(volume).IsKeywordEnabled("MODE_MIP"));
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void TheHistogramOpensTheTransferFunctionEditorAndARightDragMovesTheWindow()
        {
            var kit = new TheaterKit(app).Project("tf@heart.example", "Transfer", "volumetric").LogIn().OpenTheater();
            var volume = kit.Asset("volumetric");
            kit.ClickAssetTab(volume);

            UiDriver.Click(app.Find<VisualElement>("volumetric-asset-setting__histogram-container"));
            app.Player.Frame();
            Assert.NotNull(UiDriver.Find("transfer-function-editor"));
            Assert.NotNull(app.Find<VisualElement>("histogram").resolvedStyle.backgroundImage.renderTexture);

            // Dragging up with the right button raises the whole window.
            kit.DragInPane(volume, 1, 0f, 5f);
            var setting = Setting(volume);
            Assert.True(setting.MinVal > 0.05f, "the window did not move: " + setting.MinVal);
            Assert.Equal(setting.MinVal, VolumeMaterial(volume).GetFloat("_MinVal"), 3);
            Assert.True(volume.GetViewModel().ActiveAssetSettingViewModel.IsEdited);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void TheCutoutBoxAndTheSliceSlidersMoveTheirObjects()
        {
            var kit = new TheaterKit(app).Project("slices@heart.example", "Slices", "volumetric").LogIn().OpenTheater();
            var volume = kit.Asset("volumetric");
            var viewModel = (VolumetricAssetViewModel)volume.GetViewModel();
            kit.ClickAssetTab(volume);

            app.Do("select volumetric-asset-setting__cutoutboxx-range-slider -0.5:0.5");
            var setting = Setting(volume);
            Assert.Equal(-0.5f, setting.CutoutBoxMin.x, 3);
            Assert.Equal(0.5f, setting.CutoutBoxMax.x, 3);
            Assert.True(VolumeMaterial(volume).IsKeywordEnabled("CUTOUT_BOX_INCL"));

            // The slice sliders span the volume's extent along their axis.
            var xySlider = app.Find<Slider>("volumetric-asset-setting__xy-slider");
            app.Find<Slider>("volumetric-asset-setting__xy-slider").value = xySlider.highValue;
            Assert.Equal(xySlider.highValue, setting.XYPlanePosition, 3);
            Assert.True(viewModel.xyPlane.gameObject.activeSelf);
            var position = viewModel.xyPlane.transform.position;
            xySlider.value = xySlider.lowValue;
            Assert.NotEqual(position, viewModel.xyPlane.transform.position);

            app.Do("click xy-full-btn");
            var pane = TheaterKit.Pane(volume).SplitscreenViewModel;
            Assert.True(pane.IsShowingOrthoPreview);
            Assert.Same(viewModel.xyRenderTexture, pane.TargetRenderTexture);

            app.Do("click volumetric-asset-setting__hide-btn");
            Assert.False(viewModel.xyPlane.gameObject.activeSelf);
            Assert.Empty(TheaterKit.Errors());
        }
    }
}
