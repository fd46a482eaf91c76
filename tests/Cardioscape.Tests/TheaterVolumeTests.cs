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
    /// Volumetric rendering values, the transfer-function editor, the window drag, the cutout box and the slices: lines, region
    /// growing and the custom plane in the full-pane slice view.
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

        /// <summary>Where a world point of the slice shows in the full-pane overlay (the slice image fitted into it), in panel coordinates.</summary>
        private static Vector2 OnSlice(VisualElement overlay, Camera camera, Vector3 world)
        {
            var viewport = camera.WorldToViewportPoint(world);
            var texture = camera.targetTexture;
            float width = overlay.layout.width, height = overlay.layout.height, fit = Mathf.Min(width / texture.width, height / texture.height);
            float imageWidth = texture.width * fit, imageHeight = texture.height * fit;
            return overlay.LocalToWorld(new Vector2((width - imageWidth) / 2 + viewport.x * imageWidth, (height - imageHeight) / 2 + (1 - viewport.y) * imageHeight));
        }

        /// <summary>The player's name of the full-pane overlay and where a panel point lies in it, as fractions of its box.</summary>
        private static string OnOverlay(VisualElement overlay, Vector2 point)
        {
            var box = overlay.worldBound;
            return System.FormattableString.Invariant($"{overlay.name} {(point.x - box.x) / box.width} {(point.y - box.y) / box.height}");
        }

        /// <summary>A right drag on the full-pane slice between two points of the plane, in its own space; returns the line's length label.</summary>
        private string DrawLine(Camera camera, Transform plane, Vector3 from, Vector3 to)
        {
            var overlay = app.Find<VisualElement>("fullscreen-drawing-overlay");
            var end = OnOverlay(overlay, OnSlice(overlay, camera, plane.TransformPoint(to)));
            app.Do($"press {OnOverlay(overlay, OnSlice(overlay, camera, plane.TransformPoint(from)))} 1", $"move {end}", $"release {end}");
            return app.Find<Label>("line-length-label").text;
        }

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
            var kit = new TheaterKit(app).Project("tf@heart.example", "Transfer", "volumetric", "surface").LogIn().OpenTheater();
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

            // With the volume shown in the surface's pane too, a right drag there, where the surface is the active asset,
            // leaves the window where it is.
            var surface = kit.Asset("surface");
            var minVal = setting.MinVal;
            UiDriver.Click(TheaterKit.Pane(surface).View.RootVisualElement.Q("add-asset-button").Q<Button>());
            UiDriver.Toggle(TheaterKit.Pane(surface).View.RootVisualElement.Q(volume.Id));
            kit.DragInPane(surface, 1, 0f, 1f);
            Assert.Equal(minVal, Setting(volume).MinVal);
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

        // With a surface, the volume's pane is the splitter's fixed pane, half the viewport high; as the
        // second of two volumes, its pane is not the first one found.
        [Theory]
        [InlineData("lines@heart.example", "volumetric", "surface")]
        [InlineData("lines2@heart.example", "block", "volumetric")]
        public void ALineDrawnOnTheFullPaneSliceBecomesA3DLineLabelledWithItsLengthInMillimetres(string email, params string[] kinds)
        {
            var kit = new TheaterKit(app).Project(email, "Lines", kinds).LogIn().OpenTheater();
            var volume = kit.Asset("volumetric");
            var viewModel = (VolumetricAssetViewModel)volume.GetViewModel();
            kit.ClickAssetTab(volume);

            // A right drag across the middle of each slice, of 4, 3 and 2 of its 8 voxels of 1 mm (a volume thin enough that
            // its slice camera once sat within its near clip plane of the slice, and every line read 0.00 mm). The XZ and YZ
            // cameras look at their planes through the volume's mirroring scale, the YZ one at its plane's back.
            foreach (var (name, plane, camera, voxels) in new[] { ("xy", viewModel.xyPlane, viewModel.xyCamera, 4), ("xz", viewModel.xzPlane, viewModel.xzCamera, 3), ("yz", viewModel.yzPlane, viewModel.yzCamera, 2) })
            {
                app.Do($"click {name}-full-btn", "click drawing-mode-toggle-button");
                Assert.Equal("Mode: Line", app.Find<Button>("drawing-mode-toggle-button").text);
                Assert.Equal($"L: {voxels}.00 mm", DrawLine(camera, plane.transform, new Vector3(-voxels * 0.625f, 0f, 0f), new Vector3(voxels * 0.625f, 0f, 0f)));
            }

            // The last line drawn is added.
            app.Do("click add-lines-button");
            var line = viewModel.GameObject.transform.Find("DrawnLines").Find("Line_0").GetComponent<LineRenderer>();
            Assert.Equal(0.02f, Vector3.Distance(line.GetPosition(0), line.GetPosition(1)), 3);
            Assert.NotNull(line.GetComponent<MeshCollider>());
            Assert.Equal("L: 2.00 mm", Setting(volume).LabelList.Single().Name);
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ThreeDotsAtTheRotationCentreMakeACustomSlicingPlaneWithItsOwnView()
        {
            // The block is the second of two volumes, so its pane is not the first one found.
            var kit = new TheaterKit(app).Project("plane@heart.example", "Plane", "volumetric", "block").LogIn().OpenTheater();
            var volume = kit.Asset("block");
            var viewModel = (VolumetricAssetViewModel)volume.GetViewModel();
            var pane = TheaterKit.Pane(volume);
            kit.ClickAssetTab(volume);

            // Each double click on the volume's front face sets the rotation centre, where the dot button puts a dot.
            foreach (var (dx, dy) in new[] { (-40f, -40f), (-70f, -40f), (-40f, -70f) })
            {
                kit.DoubleClickPane(volume, dx, dy);
                app.Do("click volumetric-asset-setting__dot-btn");
                Assert.Equal(pane.SplitscreenViewModel.RotationPoint.transform.position, pane.GetGreenDots().Last().transform.position);
            }
            var dots = pane.GetGreenDots().Select(dot => dot.transform.position).ToArray();
            Assert.Equal(3, dots.Distinct().Count());
            Assert.All(dots, dot => Assert.Equal(dots[0].z, dot.z, 4));

            // The plane goes through the dots' centroid, across the face they lie on; its camera looks at it along its normal.
            app.Do("click volumetric-asset-setting__plane-btn");
            // The view is made for this volume's own plane, not the first volume's.
            Assert.Same(viewModel.VolObj, viewModel.customPlane.targetObject);
            var custom = viewModel.customPlane.transform;
            Assert.Equal((dots[0] + dots[1] + dots[2]) / 3f, custom.position);
            Assert.Equal(1f, Mathf.Abs(custom.up.z), 3);
            Assert.Equal(LayerMask.NameToLayer("CustomSlicingPlane"), custom.gameObject.layer);
            Assert.Equal(1f, Vector3.Dot(viewModel.customOrthoCamera.transform.forward, custom.up), 3);

            app.Do("slide volumetric-asset-setting__plane-slider 0.5");
            Assert.Equal(0.5f, Vector3.Dot(custom.position - (dots[0] + dots[1] + dots[2]) / 3f, custom.up), 4);
            // A right drag moves a dot with the pointer, less its first step (30 px, then 1 px); a second drag, past the
            // double click's time, starts afresh from where the first left it. A double right click on a dot deletes it.
            var dot = pane.GetGreenDots()[0].transform;
            kit.DragInPane(volume, 1, 3f, 0f, 2, TheaterKit.PanePoint(volume, dot.position));
            var from = TheaterKit.PanePoint(volume, dot.position);
            app.Player.Wait(0.3);
            kit.DragInPane(volume, 1, 0.1f, 0f, 5, from);
            Assert.InRange(Vector2.Distance(from + new Vector2(4f, 0f), TheaterKit.PanePoint(volume, dot.position)), 0f, 0.5f);
            kit.ClickPaneAt(volume, TheaterKit.PanePoint(volume, dot.position), 1);
            kit.ClickPaneAt(volume, TheaterKit.PanePoint(volume, dot.position), 1);
            Assert.Equal(2, pane.GetGreenDots().Count);
            app.Do("click custom-full-btn");
            Assert.Same(viewModel.customOrthoRenderTexture, pane.SplitscreenViewModel.TargetRenderTexture);
            Assert.Equal("custom", pane.View.currentFullScreenPlane);
            // A line across the middle half of the plane (10 units at a scale of 0.2): 1 unit, 100 mm.
            app.Do("click drawing-mode-toggle-button");
            Assert.Equal("L: 100.00 mm", DrawLine(viewModel.customOrthoCamera, custom, new Vector3(-2.5f, 0f, 0f), new Vector3(2.5f, 0f, 0f)));
            Assert.Empty(TheaterKit.Errors());
        }

        [Fact]
        public void ARightClickInABrightSquareOfTheSliceGrowsItsRegionWithCircumferenceAndArea()
        {
            var kit = new TheaterKit(app).Project("region@heart.example", "Region", "block").LogIn().OpenTheater();
            var volume = kit.Asset("block");
            var viewModel = (VolumetricAssetViewModel)volume.GetViewModel();
            kit.ClickAssetTab(volume);
            app.Do("click xy-full-btn");
            Assert.Equal("Mode: Region", app.Find<Button>("drawing-mode-toggle-button").text);

            // The engine draws nothing, so the slice's picture is painted here, bright where a shape holds of a pixel's distances
            // across and down from the centre, in units of 16 mm: first a square 32 mm wide.
            var texture = viewModel.xyRenderTexture;
            var corner = viewModel.xyCamera.WorldToViewportPoint(viewModel.xyPlane.transform.TransformPoint(new Vector3(2.5f, 0f, 2.5f)));
            float half = Mathf.Abs(corner.x - 0.5f) * texture.width;
            void Paint(System.Func<float, float, bool> bright)
            {
                var picture = new Texture2D(texture.width, texture.height);
                for (int y = 0; y < texture.height; y++)
                    for (int x = 0; x < texture.width; x++)
                        picture.SetPixel(x, y, bright(Mathf.Abs(x + 0.5f - texture.width / 2f) / half, Mathf.Abs(y + 0.5f - texture.height / 2f) / half) ? Color.white : Color.black);
                picture.Apply();
                Graphics.Blit(picture, texture);
            }
            Paint((x, y) => x < 1f && y < 1f);

            var overlay = app.Find<VisualElement>("fullscreen-drawing-overlay");
            var seed = OnOverlay(overlay, OnSlice(overlay, viewModel.xyCamera, viewModel.xyPlane.transform.position));
            app.Do($"press {seed} 1", $"release {seed}");
            string circumference = app.Find<Label>("region-circumference-label").text, area = app.Find<Label>("region-area-label").text;
            float side = Mathf.Sqrt(float.Parse(area.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture));
            Assert.InRange(side, 31f, 33f);
            // A square's circumference, its corners a little rounded by the contour's smoothing.
            Assert.InRange(float.Parse(circumference.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture) / (4 * side), 0.97f, 1.01f);

            // Then an H, the square less two notches 16 mm wide and 12 mm deep: 640 mm², not the whole square that the fan of
            // its outline from its centre covers.
            Paint((x, y) => x < 1f && y < 1f && (x >= 0.5f || y < 0.25f));
            app.Do($"press {seed} 1", $"release {seed}");
            Assert.InRange(float.Parse(app.Find<Label>("region-area-label").text.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture), 590f, 690f);

            app.Do("click region-grow-button");
            Assert.Equal("T: 6.0", app.Find<Label>("tolerance-label").text);
            circumference = app.Find<Label>("region-circumference-label").text;
            area = app.Find<Label>("region-area-label").text;
            app.Do("click add-lines-button");
            var ring = viewModel.GameObject.transform.Find("DrawnLines").Find("Path_0").GetComponent<LineRenderer>();
            Assert.True(ring.loop && ring.positionCount > 4);
            Assert.Equal(circumference + "\n" + area, Setting(volume).LabelList.Single().Name);
            Assert.Empty(TheaterKit.Errors());
        }
    }
}
