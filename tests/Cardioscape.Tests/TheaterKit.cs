using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Dravinor;
using Dravinor.Collections;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// Helpers for the theater tests: a project with assets of each kind built on the server stand-in through its file
    /// flow (A1 allocates, files/{id} gives the PUT URL, PATCH completes), a log-in through the login screen, the way
    /// into the theater through the gallery's project or curriculum card, and the panes, tabs and mouse in the theater.
    /// </summary>
    public sealed class TheaterKit
    {
        public readonly AppFixture App;
        public string Email { get; private set; }
        public string Token { get; private set; }
        public string WorkspaceId { get; private set; }
        public string ProjectId { get; private set; }
        public string DefaultSettingId { get; private set; }
        public readonly Dictionary<string, string> AssetIds = new Dictionary<string, string>();

        public TheaterKit(AppFixture app)
        {
            App = app;
        }

        public static readonly string CubeObj = string.Join("\n",
            "o heart", "v -0.5 -0.5 -0.5", "v 0.5 -0.5 -0.5", "v 0.5 0.5 -0.5", "v -0.5 0.5 -0.5",
            "v -0.5 -0.5 0.5", "v 0.5 -0.5 0.5", "v 0.5 0.5 0.5", "v -0.5 0.5 0.5",
            "f 1 2 3", "f 1 3 4", "f 5 7 6", "f 5 8 7", "f 1 5 6", "f 1 6 2", "f 2 6 7", "f 2 7 3", "f 3 7 8", "f 3 8 4", "f 4 8 5", "f 4 5 1", "");

        /// <summary>A heart of two parts (OBJ objects "Aorta", a cube, and "Valves"), so the surface has submeshes.</summary>
        public static readonly string PartsObj = CubeObj.Replace("o heart", "o Aorta") + string.Join("\n",
            "o Valves", "v 0.6 0.6 0.6", "v 0.9 0.6 0.6", "v 0.6 0.9 0.6", "f 9 10 11", "");

        /// <summary>The app's own volume file (VolumetricAssetModel.SerializeTexture3D): an 8x8x8 R8 gradient.</summary>
        public static byte[] VolumeFile() => VolumeFile(8, i => (byte)(i * 255 / 511));

        /// <summary>A 32x32x32 volume, dark but for a bright 16-voxel cube at its centre (voxels 8 to 23 on each axis).</summary>
        public static byte[] BlockVolumeFile() => VolumeFile(32, i => (byte)(new[] { i % 32, i / 32 % 32, i / 1024 }.All(v => v >= 8 && v < 24) ? 255 : 0));

        private static byte[] VolumeFile(int n, Func<int, byte> voxel)
        {
            var data = new byte[n * n * n];
            for (int i = 0; i < data.Length; i++) data[i] = voxel(i);
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(n); writer.Write(n); writer.Write(n);
                writer.Write((int)TextureFormat.R8);
                writer.Write(false);
                writer.Write(data.Length);
                writer.Write(data);
            }
            return stream.ToArray();
        }

        public static byte[] PngFile()
        {
            var texture = new Texture2D(4, 4);
            for (int x = 0; x < 4; x++) for (int y = 0; y < 4; y++) texture.SetPixel(x, y, new Color(x / 3f, y / 3f, 0.5f));
            texture.Apply();
            return texture.EncodeToPNG();
        }

        /// <summary>An MP4 of its file type box and a movie header (mvhd) of 10 s: timescale 1, duration 10.</summary>
        public static byte[] Mp4File() => Encoding.ASCII.GetBytes("\0\0\0\u0018ftypmp42\0\0\0\0mp42isom\0\0\0\u0024moov\0\0\0\u001cmvhd" + new string('\0', 15) + "\u0001\0\0\0\n");

        /// <summary>
        /// Signs up, creates a project holding one asset of each named kind ("surface", "volumetric", "block", "image", "video")
        /// and uploads their files, all on the server.
        /// </summary>
        public TheaterKit Project(string email, string projectName, params string[] kinds)
        {
            Email = email;
            App.SignUpAccount(email);
            Token = App.ApiToken(email);
            WorkspaceId = (string)App.Api("GET", "workspaces", token: Token)["data"][0]["workspace_id"];
            App.Api("PATCH", $"workspaces/{WorkspaceId}", new { name = "Heart Lab" }, Token);
            (ProjectId, DefaultSettingId) = NewProject(projectName);
            AddAssets(ProjectId, kinds);
            return this;
        }

        /// <summary>Another project of the same account, with its own assets of the named kinds; returns its id.</summary>
        public string AnotherProject(string projectName, params string[] kinds)
        {
            var (id, _) = NewProject(projectName);
            AddAssets(id, kinds);
            return id;
        }

        private (string project, string setting) NewProject(string projectName)
        {
            var project = (string)App.Api("POST", $"workspace/{WorkspaceId}/projects", new { name = projectName, notes = "Theater notes" }, Token)["project"]["id"];
            // As the app's project creation does: one default project setting, made the project's default.
            var setting = (string)App.Api("POST", $"workspace/{WorkspaceId}/projects/{project}/settings", new { name = "Default Project Setting", eye = "{}" }, Token)["data"]["id"];
            App.Api("PATCH", $"workspace/{WorkspaceId}/projects/{project}", new { default_project_setting_id = setting }, Token);
            return (project, setting);
        }

        private void AddAssets(string projectId, string[] kinds)
        {
            foreach (var kind in kinds)
            {
                string id = kind switch
                {
                    "surface" => Asset("surface", "Segmented", "Heart surface", "heart.obj", Encoding.ASCII.GetBytes(CubeObj), null),
                    "parts" => Asset("surface", "Segmented", "Heart parts", "parts.obj", Encoding.ASCII.GetBytes(PartsObj), null),
                    "volumetric" => Asset("image", "CT", "Heart CT", "bintex.dat", VolumeFile(),
                        new { voxel_size_x = 1f, voxel_size_y = 1f, voxel_size_z = 1f, image_width = 8, image_height = 8, num_slices = 8 }),
                    "block" => Asset("image", "CT", "Heart block", "bintex.dat", BlockVolumeFile(),
                        new { voxel_size_x = 2f, voxel_size_y = 2f, voxel_size_z = 2f, image_width = 32, image_height = 32, num_slices = 32 }),
                    "image" => Asset("multimedia", "Image", "Heart image", "heart.png", PngFile(), null),
                    "video" => Asset("multimedia", "Video", "Heart video", "heart.mp4", Mp4File(), null),
                    _ => throw new ArgumentException(kind),
                };
                if (projectId == ProjectId) AssetIds[kind] = id;
                App.Api("POST", $"workspace/{WorkspaceId}/projects/{projectId}/asset/{id}", null, Token);
            }
        }

        /// <summary>
        /// An asset setting (preset) of the asset, saved on the server with the given fields (as the app sends them);
        /// linked to the default project setting when active.
        /// </summary>
        public string Preset(string kind, string name, object fields = null, bool active = true)
        {
            var body = fields != null ? JObject.FromObject(fields) : new JObject();
            body["name"] = name;
            var id = (string)App.Api("POST", $"workspace/{WorkspaceId}/assets/{AssetIds[kind]}/projects/{ProjectId}/asset-settings", body, Token)["data"]["id"];
            if (active)
                App.Api("POST", $"workspace/{WorkspaceId}/projects/{ProjectId}/settings/{DefaultSettingId}/asset-setting/{id}", null, Token);
            return id;
        }

        /// <summary>A label as the app writes it in a setting's "labels" JSON text.</summary>
        public static string LabelsJson(params (string name, bool visible)[] labels) => new JArray(labels.Select(label => new JObject
        {
            ["Name"] = label.name, ["Visibility"] = label.visible,
            ["StartPos"] = new JObject { ["X"] = 0f, ["Y"] = 0f, ["Z"] = -0.5f },
            ["EndPos"] = new JObject { ["X"] = 0f, ["Y"] = 0.2f, ["Z"] = -0.6f },
        })).ToString(Newtonsoft.Json.Formatting.None);

        public JObject ServerProject() => (JObject)((JArray)App.Api("GET", $"workspaces/{WorkspaceId}?include=details", token: Token)["data"]["projects"])
            .Single(p => (string)p["id"] == ProjectId);

        public JObject ServerAssetSetting(string id) => (JObject)((JArray)ServerProject()["asset_settings"]).Single(s => (string)s["id"] == id);

        public JObject ServerProjectSetting(string id) => (JObject)((JArray)ServerProject()["project_settings"]).Single(s => (string)s["id"] == id);

        private string Asset(string type, string subtype, string name, string fileName, byte[] bytes, object extra)
        {
            var body = extra != null ? JObject.FromObject(extra) : new JObject();
            body["asset_type"] = type;
            body["asset_subtype"] = subtype;
            body["name"] = name;
            body["metadata"] = "{}";
            body["files"] = new JArray(fileName);
            var asset = (JObject)App.Api("POST", $"workspace/{WorkspaceId}/assets", body, Token)["data"];
            var fileId = (string)asset["asset_files"][0]["file_id"];
            Upload(fileId, bytes);
            App.Api("PATCH", $"workspace/{WorkspaceId}/assets/{asset["id"]}", new { upload_complete = true }, Token);
            return (string)asset["id"];
        }

        public void Upload(string fileId, byte[] bytes) => App.UploadFile(fileId, bytes, Token);

        /// <summary>Logs in through the login screen, agrees to the licence and waits for the gallery and its project list.</summary>
        public TheaterKit LogIn()
        {
            App.Start();
            App.Do($"type login-email-input {Email}", "type login-password-input secret-pass-1", "click login-button");
            Assert.True(App.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorGallery"), "the gallery did not open");
            App.AgreeToLicence();
            Assert.True(App.Player.WaitUntil(() => AppSession.CurrentWorkspace?.ProjectList.GetItemById(ProjectId) != null), "the project did not load");
            return this;
        }

        public ProjectModel ProjectModel => AppSession.CurrentWorkspace.ProjectList.GetItemById(ProjectId);

        /// <summary>
        /// Opens the project in the theater from its card in the gallery (download, then launch), as a user does; with
        /// fromCurriculum, from the card of the curriculum that starts with it in the gallery's Curricula menu (the
        /// lesson downloaded, then launched). Then waits until every pane reports loaded.
        /// </summary>
        public TheaterKit OpenTheater(bool fromCurriculum = false)
        {
            Launch(fromCurriculum);
            Assert.True(App.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorTheater"), "the theater did not open");
            Assert.Equal(ProjectId, AppSession.CurrentProject.Id);
            Assert.True(App.Player.WaitUntil(() => Controller<SidebarController>() != null && UiDriver.Find("go-back-to-gallery-button") != null), "the panes did not load:\n" + Log());
            App.Player.Wait(0.2);
            return this;
        }

        /// <summary>Downloads the project from its card if needed and clicks launch, without waiting for the theater.</summary>
        public TheaterKit Launch(bool fromCurriculum = false)
        {
            string download = fromCurriculum ? "lesson-download-btn" : "download-button", launch = fromCurriculum ? "lesson-launch-btn" : "launch-button";
            if (fromCurriculum)
                App.Do("click curricula-item");
            Assert.True(App.Player.WaitUntil(() => UiDriver.Find(launch) != null || UiDriver.Find(download) != null), "no card:\n" + App.Player.Execute("screen"));
            if (UiDriver.Find(launch) == null)
                App.Do("click " + download);
            Assert.True(App.Player.WaitUntil(() => UiDriver.Find(launch) != null), "the project did not download");
            App.Do("click " + launch);
            return this;
        }

        public ProjectViewModel ViewModel => ProjectModel.GetViewModel();

        /// <summary>
        /// Waits until no upload the app queued is still running (the task queues outlive a restart of the player, so
        /// an upload cut off by the next test's start would be taken for one still going).
        /// </summary>
        public void WaitForUploads() =>
            Assert.True(App.Player.WaitUntil(() => !TaskManager.HasIncompletedTask(TaskType.Upload)), "an upload did not finish:\n" + Log());

        public AssetModel Asset(string kind) => ProjectModel.AssetList.GetItemById(AssetIds[kind]);

        /// <summary>The pane (splitscreen component) that shows the asset first.</summary>
        public static SplitscreenComponentController Pane(AssetModel asset) =>
            UnityEngine.Object.FindObjectsOfType<SplitscreenComponentController>().Single(pane => pane.SplitscreenViewModel.FindFirstAssetViewModel()?.Id == asset.Id);

        /// <summary>A left click at the centre of the pane's picture, with the player's mouse.</summary>
        public void ClickPane(AssetModel asset) => ClickPaneAt(asset, Picture(asset).worldBound.center);

        /// <summary>
        /// With the player's mouse: presses a button at the centre of the pane's picture (or at a given point), moves by
        /// the given mouse axis amounts (10 pixels an axis unit) for a few frames, and releases it there.
        /// </summary>
        public void DragInPane(AssetModel asset, int button, float axisX, float axisY, int frames = 5, Vector2? from = null)
        {
            var position = from ?? Picture(asset).worldBound.center;
            App.Do($"press {InPane(asset, position)} {button}");
            for (int i = 0; i < frames; i++)
            {
                position += new Vector2(axisX * 10f, -axisY * 10f);
                App.Do($"move {InPane(asset, position)}");
            }
            App.Do($"release {InPane(asset, position)}");
        }

        private static VisualElement Picture(AssetModel asset) => Pane(asset).View.RootVisualElement.Q<Dravinor.UIComponent.AspectRatioPanel>();

        /// <summary>The player's name of the asset's pane picture (.aspect-ratio-panel#N) and where a point of the panel lies in it, as fractions of its box.</summary>
        private static string InPane(AssetModel asset, Vector2 point)
        {
            var picture = Picture(asset);
            var box = picture.worldBound;
            int index = UiDriver.FindAll(".aspect-ratio-panel").ToList().IndexOf(picture) + 1;
            return FormattableString.Invariant($".aspect-ratio-panel#{index} {(point.x - box.x) / box.width} {(point.y - box.y) / box.height}");
        }

        /// <summary>Where a point of the scene shows in the asset's pane picture (panel coordinates), through the pane's camera.</summary>
        public static Vector2 PanePoint(AssetModel asset, Vector3 world)
        {
            var picture = Picture(asset).contentContainer;
            var viewport = Pane(asset).SplitscreenViewModel.ViewCameraComponent.WorldToViewportPoint(world);
            var rect = picture.contentRect;
            return picture.LocalToWorld(new Vector2(rect.x + viewport.x * rect.width, rect.y + (1f - viewport.y) * rect.height));
        }

        /// <summary>A click (left, or the given button) at a point of the pane's picture.</summary>
        public void ClickPaneAt(AssetModel asset, Vector2 point, int button = 0)
        {
            var at = InPane(asset, point);
            App.Do($"press {at} {button}", $"release {at}");
        }

        /// <summary>The mouse, no button pressed, moved to a point of the pane's picture.</summary>
        public void MoveInPane(AssetModel asset, Vector2 point) => App.Do($"move {InPane(asset, point)}");

        /// <summary>A double click in the pane's picture, the given distance from its centre (in panel units, y down).</summary>
        public void DoubleClickPane(AssetModel asset, float dx, float dy)
        {
            var at = InPane(asset, Picture(asset).worldBound.center + new Vector2(dx, dy));
            App.Do($"press {at} 0 1", $"release {at}", $"press {at} 0 2", $"release {at}");
        }

        /// <summary>A right click at the pane's centre (a press and a release that does not move).</summary>
        public void RightClickPane(AssetModel asset) => ClickPaneAt(asset, Picture(asset).worldBound.center, 1);

        /// <summary>Chooses the asset's tab in the sidebar (its header, as a click on it).</summary>
        public void ClickAssetTab(AssetModel asset)
        {
            App.Do("click " + Quote(asset.Name));
            App.Player.Wait(0.1);
        }

        public static string Quote(string name) => "\"" + name + "\"";

        public static T Controller<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        public static string Log() => string.Join("\n", EngineLoop.Log.Where(l => !l.StartsWith("[Info]")).TakeLast(60));

        /// <summary>The log's errors and exceptions, less the failed send of the licence agreement's mail (the tests' mail host has no server).</summary>
        public static IEnumerable<string> Errors() =>
            EngineLoop.Log.Where(l => (l.StartsWith("[Exception]") || l.StartsWith("[Error]")) && !l.StartsWith("[Error] Failed to send email"));
    }
}
