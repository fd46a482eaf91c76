/*
 * Drives the player through the gallery's project view and checks each action against both the
 * screen and the server: cards, list view and CSV export, filtering, sorting, search, editing,
 * deletion, sharing, asset rows, download, launch, project creation, adding assets and role-based
 * controls. GalleryLab holds one signed-up account. Its server-side helpers seed assets, projects
 * and lessons through the API, and its screen helpers find, click and type into the player's UI,
 * polling because views rebuild. GalleryFiles writes tiny files of each uploaded kind into fresh
 * folders, so no two uses share a path. A test seeds data on the server, calls OpenGallery with
 * the expected card count, then acts and waits for the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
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
    /// The projects of the gallery, from the player: cards and list, details, editing, sharing,
    /// assets, download, launch, create project and add asset.
    /// </summary>
    [Collection("app")]
    public class GalleryProjectTests
    {
        /// <summary>
        /// Same shared player as the curricula tests; each test signs up its own email, so
        /// workspaces stay separate.
        /// </summary>
        private readonly AppFixture app;

        public GalleryProjectTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void CardsShowTheProjectsAndOpenTheirDetails()
        {
            var lab = GalleryLab.SignUp(app, "cards.user@gallery-projects.example");
            var mesh = lab.Asset("surface", "Segmented", "Left ventricle", GalleryFiles.Obj);
            var image = lab.Asset("multimedia", "Image", "Photo", GalleryFiles.Png);
            // The notes hold a specimen code, which the card is expected to show upper-cased in
            // its capture id label.
            lab.Project("Aortic arch", "Specimen ach12 from the arch", mesh, image);
            lab.Project("Valve", "No assets yet");
            // Two cards, one per seeded project.
            lab.OpenGallery(2);

            var arch = lab.Card("Aortic arch");
            Assert.Equal("ACH12", arch.Q("capture-id-label").Q<Label>().text);
            // Icons follow the asset types: the mesh is surface and the PNG multimedia, there is
            // no volumetric asset, and Valve has no assets, so it shows no icon.
            Assert.True(UiDriver.IsShown(arch.Q("surface-asset-icon")));
            Assert.True(UiDriver.IsShown(arch.Q("multimedia-asset-icon")));
            Assert.False(UiDriver.IsShown(arch.Q("volumetric-asset-icon")));
            Assert.False(UiDriver.IsShown(lab.Card("Valve").Q("surface-asset-icon")));

            // Clicking the name opens the details drawer, whose fields and asset rows are read
            // back below, the rows in the order the assets were given.
            lab.Click(arch.Q("project-name"));
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-info-drawer") != null));
            Assert.Equal("Aortic arch", app.Value("edit-name-field"));
            Assert.Equal("Specimen ach12 from the arch", app.Value("edit-notes-field"));
            Assert.Equal(new[] { "Left ventricle", "Photo" }, lab.Shown("project-asset-item-label").Select(row => GalleryLab.FieldText(row)));
        }

        [Fact]
        public void ListViewShowsTheProjectsAndExportsThemAsCsv()
        {
            var lab = GalleryLab.SignUp(app, "list.user@gallery-projects.example");
            lab.Project("Heart one", "Specimen CHLA123", lab.Asset("surface", "Sculpted", "Heart", GalleryFiles.Ply));
            lab.Project("Heart two", "");
            lab.OpenGallery(2);

            app.Do("click workspace-list-view-button");
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("gallery-project-listview") != null));
            // Card also finds hidden cards, so this checks that the card view is no longer shown.
            Assert.False(UiDriver.IsShown(lab.Card("Heart one")));
            // The header's Name button sorts the rows, and a second click reverses them.
            app.Do("click Name");
            // On these two rows, the Name click yields Heart two above Heart one.
            Assert.True(app.Player.WaitUntil(() => lab.Shown("list-row-name").Select(row => ((Label)row).text).SequenceEqual(new[] { "Heart two", "Heart one" })));

            // Any earlier export is deleted first, so the wait below passes only on a file written
            // by this click.
            var csv = Path.Combine(AppFixture.WorkDir, "Downloads", "gallery-list.csv");
            if (File.Exists(csv)) File.Delete(csv);
            app.Do("click workspace-export-csv-button");
            Assert.True(app.Player.WaitUntil(() => File.Exists(csv)));
            var lines = File.ReadAllLines(csv);
            // The row for Heart one carries the name, the code from its notes and its asset type.
            Assert.Contains(lines, line => line.Contains("Heart one") && line.Contains("CHLA123") && line.Contains("Surface"));
            Assert.Contains(lines, line => line.Contains("Heart two"));

            app.Do("click workspace-card-view-button");
            // Switching back to the card view must show the card again.
            Assert.True(app.Player.WaitUntil(() => UiDriver.IsShown(lab.Card("Heart one"))));
        }

        [Fact]
        public void FilterShowsOnlyProjectsWithTheChosenAssetType()
        {
            var lab = GalleryLab.SignUp(app, "filter.user@gallery-projects.example");
            lab.Project("Mesh project", "", lab.Asset("surface", "Segmented", "Mesh", GalleryFiles.Stl));
            lab.Project("Video project", "", lab.Asset("multimedia", "Video", "Clip", GalleryFiles.Mp4));
            lab.Project("Carved project", "", lab.Asset("surface", "Sculpted", "Carving", GalleryFiles.Ply));
            lab.OpenGallery(3);

            app.Do("click workspace-filter-button", "select filter__asset-type-group Multimedia");
            // Multimedia leaves only the video project, and both surface projects are hidden.
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Video project" })));

            app.Do("click filter__clear-all-button");
            // Clearing the filter restores all three cards.
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().Count() == 3));

            // In the list, a subtype choice still holds when a sort rebuilds the rows.
            app.Do("click workspace-filter-button", "click workspace-list-view-button", "click workspace-filter-button",
                "select filter__asset-type-group Surface", "select filter__surface-subtype-group Sculpted", "click workspace-filter-button");
            Assert.True(app.Player.WaitUntil(() => lab.Shown("list-row-name").Select(row => ((Label)row).text).SequenceEqual(new[] { "Carved project" })));
            app.Do("click Name");
            // A fixed wait rather than polling, because the check is that nothing changes and a
            // poll would pass at once.
            app.Player.Wait(0.2);
            Assert.Equal(new[] { "Carved project" }, lab.Shown("list-row-name").Select(row => ((Label)row).text));
        }

        [Fact]
        public void SortOrdersTheCardsByNameOrAssetTypeCount()
        {
            var lab = GalleryLab.SignUp(app, "sort.user@gallery-projects.example");
            lab.Project("Beta heart", "", lab.Asset("surface", "Segmented", "Mesh", GalleryFiles.Obj), lab.Asset("multimedia", "Image", "Photo", GalleryFiles.Png));
            lab.Project("Alpha heart", "");
            lab.Project("Gamma heart", "", lab.Asset("surface", "Segmented", "Mesh", GalleryFiles.Obj));
            lab.OpenGallery(3);

            // Turns the name sort on and orders descending, then ascending below.
            app.Do("click workspace-sort-button", "select name-sort__toggle true", "click name-sort__button--descending");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Gamma heart", "Beta heart", "Alpha heart" })));
            app.Do("click name-sort__button--ascending");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Alpha heart", "Beta heart", "Gamma heart" })));
            // The type sort counts asset types: Alpha has none, Gamma one (surface) and Beta two
            // (surface and multimedia), so ascending is Alpha, Gamma, Beta.
            app.Do("select type-sort__toggle true", "click type-sort__button--ascending");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Alpha heart", "Gamma heart", "Beta heart" })));
            app.Do("click type-sort__button--descending");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Beta heart", "Gamma heart", "Alpha heart" })));
            // With no sort on, the cards stand in the order the projects were made.
            app.Do("select type-sort__toggle false");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Beta heart", "Alpha heart", "Gamma heart" })));
        }

        [Fact]
        public void SearchFindsProjectsByTextAndIpcccCode()
        {
            var lab = GalleryLab.SignUp(app, "search.user@gallery-projects.example");
            // An asset whose stored code list holds a null.
            var uncoded = (string)app.Api("POST", $"workspace/{lab.Workspace}/assets",
                new { asset_type = "surface", asset_subtype = "Segmented", name = "Unknown", files = new string[0], ipccc = new string[] { null } }, lab.Token)["data"]["id"];
            lab.Project("Uncoded heart", "", uncoded);
            // The last Asset argument is the asset's code.
            lab.Project("Fallot specimen", "", lab.Asset("surface", "Segmented", "Fallot", GalleryFiles.Obj, "01.01.01"));
            lab.Project("Septal defect", "", lab.Asset("surface", "Segmented", "VSD", GalleryFiles.Obj, "07.10.01"));
            lab.OpenGallery(3);

            // A code finds the projects filed under it or under its sub-codes.
            app.Do("select search-field 07.10.00 - Ventricular septal defect");
            // 07.10.01 falls under 07.10.00, while 01.01.01 and the null code do not.
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Septal defect" })));
            // Show All drops the code choice, so all three cards return.
            app.Do("select search-field Show All");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().Count() == 3));

            // Keys typed into the open list search the names, notes and codes.
            app.Do("click search-field", "wait 0.1", "key unity-base-dropdown F", "wait 0.05", "key unity-base-dropdown A");
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Fallot specimen" })));

            // A picked code still holds when the list view rebuilds its rows.
            app.Do("key unity-base-dropdown Escape", "select search-field 07.10.00 - Ventricular septal defect", "click workspace-list-view-button");
            // The code picked in the card view still filters after the switch to the list.
            Assert.True(app.Player.WaitUntil(() => lab.Shown("list-row-name").Select(row => ((Label)row).text).SequenceEqual(new[] { "Septal defect" })));
        }

        [Fact]
        public void DetailsEditTheNameNotesAndIpccc()
        {
            var lab = GalleryLab.SignUp(app, "edit.user@gallery-projects.example");
            var asset = lab.Asset("surface", "Segmented", "Ventricle", GalleryFiles.Obj);
            var project = lab.Project("Old name", "Old notes", asset);
            lab.OpenGallery(1);
            lab.Click(lab.Card("Old name").Q("project-name"));
            // Each edit button makes its field editable before typing; the code edited here is
            // stored on the project's asset.
            app.Do("click edit-project-name", "type edit-name-field New name",
                "click edit-project-notes", "type edit-notes-field New notes",
                "click edit-project-ipccc", "type edit-ipccc-field 09.29.11");

            // One condition covers all three saves; the code is read from the asset's ipccc list,
            // not from the project.
            Assert.True(app.Player.WaitUntil(() =>
                (string)lab.ProjectOnServer(project)["name"] == "New name" &&
                (string)lab.ProjectOnServer(project)["notes"] == "New notes" &&
                lab.AssetOnServer(asset)["ipccc"].ToObject<string[]>().SequenceEqual(new[] { "09.29.11" })));
            // The card is looked up by its new name, so finding it already shows the rename
            // reached the card.
            Assert.Equal("New name", lab.Card("New name").Q<Label>("project-name").text);
        }

        [Fact]
        public void DeleteRemovesTheProjectAfterConfirmation()
        {
            var lab = GalleryLab.SignUp(app, "delete.user@gallery-projects.example");
            var project = lab.Project("Doomed heart", "");
            lab.Project("Kept heart", "");
            lab.OpenGallery(2);
            lab.Click(lab.Card("Doomed heart").Q("project-name"));

            // YesButton confirms the delete dialog.
            app.Do("click project-info-delete", "click YesButton");
            // The project must be gone from the server's list and its card from the screen,
            // leaving only Kept heart.
            Assert.True(app.Player.WaitUntil(() => lab.Details()["projects"].All(p => (string)p["id"] != project)));
            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().SequenceEqual(new[] { "Kept heart" })));
        }

        [Fact]
        public void ShareCopiesTheProjectIntoAnotherWorkspace()
        {
            var lab = GalleryLab.SignUp(app, "share.user@gallery-projects.example");
            // Two more workspaces owned by the account, plus a second account made admin of both,
            // so the two workspaces differ only in how the project is shared into them.
            var teaching = (string)app.Api("POST", "workspaces", new { name = "Teaching" }, lab.Token)["data"]["workspace_id"];
            var ward = (string)app.Api("POST", "workspaces", new { name = "Ward" }, lab.Token)["data"]["workspace_id"];
            app.SignUpAccount("share.admin@gallery-projects.example");
            foreach (var workspace in new[] { teaching, ward })
                app.Api("POST", $"workspaces/{workspace}/members", new { email = "share.admin@gallery-projects.example", role = "admin" }, lab.Token);
            var project = lab.Project("Shared heart", "");
            lab.OpenGallery(1);
            lab.Click(lab.Card("Shared heart").Q("project-name"));

            // The details' share button copies the project into Teaching.
            app.Do("click project-info-share", "select share-workspace-dropdown Teaching", "click share-workspace-btn");
            Assert.True(app.Player.WaitUntil(() => GalleryLab.Text("share-status") == "Project shared successfully"));
            // Checked through the API: Teaching now lists the project's id.
            Assert.Contains(app.Api("GET", $"workspaces/{teaching}", token: lab.Token)["data"]["projects"], p => (string)p["id"] == project);

            // The share dialog shares at "read" by default: Ward's admin may not change the project there;
            // in Teaching, shared to write, the admin may.
            app.Do("select workspace-dropdown Ward", "click share-panel__share-project-button");
            Assert.True(app.Player.WaitUntil(() => GalleryLab.Text("share-panel__share-status-label") == "Project copied successfully"));
            // The admin's own token, so the rename runs with the admin's rights rather than the
            // owner's.
            var adminToken = app.ApiToken("share.admin@gallery-projects.example");
            // Sends a PATCH with a new name straight to the core API and returns the status code;
            // a refused request comes back as a status rather than an exception.
            System.Net.HttpStatusCode RenameAsAdmin(string workspace)
            {
                using var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Patch, $"{app.Server.CoreApiUrl}/workspace/{workspace}/projects/{project}")
                    { Content = new StringContent("{\"name\":\"Renamed heart\"}", Encoding.UTF8, "application/json") };
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", adminToken);
                return client.Send(request).StatusCode;
            }
            // Forbidden in Ward, OK in Teaching.
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, RenameAsAdmin(ward));
            Assert.Equal(System.Net.HttpStatusCode.OK, RenameAsAdmin(teaching));
        }

        [Fact]
        public void ShareCopiesTheEmbedAndPortalLinks()
        {
            var lab = GalleryLab.SignUp(app, "links.user@gallery-projects.example");
            var project = lab.Project("Linked heart", "");
            var gone = lab.Project("Gone heart", "");
            lab.OpenGallery(2);

            // A token request that fails (the project is gone from the server) leaves the button usable.
            app.Api("DELETE", $"workspace/{lab.Workspace}/projects/{gone}", token: lab.Token);
            lab.Click(lab.Card("Gone heart").Q("project-name"));
            app.Do("click project-info-share", "click generate-embed-btn");
            // The button must be enabled again after the failed request.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("generate-embed-btn").Q<Button>().enabledSelf));
            // Closes the details so the next card can be opened.
            app.Do("click project-info-close-panel");

            lab.Click(lab.Card("Linked heart").Q("project-name"));
            app.Do("click project-info-share", "click generate-embed-btn");
            // The expected token is fetched from the server to compare with the one the panel
            // shows.
            var token = (string)app.Api("GET", $"workspace/{lab.Workspace}/projects/{project}/shared-token", token: lab.Token)["data"]["token"];
            Assert.True(app.Player.WaitUntil(() => GalleryLab.Text("embed-link") == token));
            // A second click on the same button puts the embed link, made of the embed base and
            // the token, on the clipboard.
            app.Do("click generate-embed-btn");
            Assert.Equal("https://embed.service.example?t=" + token, GUIUtility.systemCopyBuffer);

            // The portal and embed copy buttons each replace the clipboard with their own link,
            // and each result is awaited before the next click.
            app.Do("click share-panel__copy-portal-link-button");
            Assert.True(app.Player.WaitUntil(() => GUIUtility.systemCopyBuffer == "https://portal.service.example?t=" + token));
            app.Do("click share-panel__copy-embed-link-button");
            Assert.True(app.Player.WaitUntil(() => GUIUtility.systemCopyBuffer == "https://embed.service.example?t=" + token));
        }

        [Fact]
        public void SocialLinksAreSavedAndOpenFromTheCard()
        {
            var lab = GalleryLab.SignUp(app, "social.user@gallery-projects.example");
            var project = lab.Project("Social heart", "");
            lab.OpenGallery(1);
            lab.Click(lab.Card("Social heart").Q("project-name"));

            // Picks the site, types its URL and accepts; the server must then hold a link with
            // both values.
            app.Do("click add-social-link", "select edit-mode__website-dropdown-field Github",
                "type edit-mode__input-field https://github.example/heart", "click edit-mode__accept-button");
            Assert.True(app.Player.WaitUntil(() =>
                lab.ProjectOnServer(project)["social_links"].Any(l => (string)l["website"] == "Github" && (string)l["url"] == "https://github.example/heart")));

            // After the details close, the card's button for that site must open the saved URL,
            // which the engine loop records.
            app.Do("click project-info-close-panel", "click github-button");
            Assert.Contains("https://github.example/heart", EngineLoop.OpenedUrls);
        }

        [Fact]
        public void AssetRowsRenameDescribeAndRemoveAssets()
        {
            var lab = GalleryLab.SignUp(app, "rows.user@gallery-projects.example");
            var kept = lab.Asset("surface", "Segmented", "Ventricle", GalleryFiles.Obj);
            var removed = lab.Asset("multimedia", "Image", "Sketch", GalleryFiles.Png);
            var project = lab.Project("Rows heart", "", kept, removed);
            lab.OpenGallery(1);
            lab.Click(lab.Card("Rows heart").Q("project-name"));

            // Row is looked up again before each action because each change rebuilds the rows, and
            // after the rename the row must be found by its new name.
            lab.Click(lab.Row("Ventricle").Q("project-asset-edit"));
            lab.Type(lab.Row("Ventricle").Q("project-asset-item-label"), "Left ventricle");
            Assert.True(app.Player.WaitUntil(() => (string)lab.AssetOnServer(kept)["name"] == "Left ventricle"));
            // The save goes on with the asset's thumbnail; each change rebuilds the rows.
            app.Player.Wait(1);

            // Expanding the row shows the asset's settings, such as the mesh optimisation option.
            lab.Click(lab.Row("Left ventricle").Q("project-asset-collapse"));
            Assert.True(UiDriver.IsShown(lab.Row("Left ventricle").Q("asset-setting__optimize-mesh")));
            // The description field is edited the same way as the name and saved to the asset's
            // metadata.
            lab.Click(lab.Row("Left ventricle").Q("project-asset-edit-description"));
            lab.Type(lab.Row("Left ventricle").Q("project-asset-item-description"), "Cut along the septum");
            Assert.True(app.Player.WaitUntil(() => (string)lab.AssetOnServer(kept)["metadata"]["description"] == "Cut along the septum"));

            // Removing Sketch leaves the kept asset as the project's only asset.
            lab.Click(lab.Row("Sketch").Q("project-asset-delete"));
            Assert.True(app.Player.WaitUntil(() => lab.ProjectOnServer(project)["assets"].Select(a => (string)a).SequenceEqual(new[] { kept })));
        }

        [Fact]
        public void DownloadShowsItsProgressAndFetchesTheFiles()
        {
            var lab = GalleryLab.SignUp(app, "download.user@gallery-projects.example");
            // The OBJ is five 8-byte lines, 40 bytes in all, so the card's size label should read
            // "/ 40 bytes".
            var mesh = GalleryFiles.Obj;
            lab.Project("Download heart", "", lab.Asset("surface", "Segmented", "Mesh", mesh));
            lab.OpenGallery(1);

            app.Do("click download-button");
            // The launch button taking the place of download marks the end of the download.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("launch-button") != null));
            Assert.Equal($"/ {mesh.Bytes.Length} bytes", lab.Card("Download heart").Q("download-total-size").Q<Label>().text);
            // The first asset of the only project is the surface mesh, and its local OBJ must hold
            // exactly the uploaded bytes.
            var asset = (Dravinor.Models.SurfaceAssetModel)Dravinor.AppSession.CurrentWorkspace.ProjectList[0].AssetList[0];
            Assert.Equal(mesh.Bytes, File.ReadAllBytes(asset.ObjFile.LocalPath));
        }

        [Fact]
        public void LaunchCountsTheViewAndOpensTheTheater()
        {
            var lab = GalleryLab.SignUp(app, "launch.user@gallery-projects.example");
            var project = lab.Project("Theater heart", "", lab.Asset("surface", "Segmented", "Mesh", GalleryFiles.Obj));
            lab.OpenGallery(1);
            app.Do("click download-button");
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("launch-button") != null));

            app.Do("click launch-button");
            Assert.True(GalleryLab.TheaterOpened(app));
            // The theater opens with this project as the current one.
            Assert.Equal(project, Dravinor.AppSession.CurrentProject.Id);
            // The launch is counted on the server, so the view count reaches 1.
            Assert.True(app.Player.WaitUntil(() => (int)lab.ProjectOnServer(project)["view_count"] == 1));
        }

        [Fact]
        public void CreateProjectUploadsImageVideoAndSurfaceAssets()
        {
            var lab = GalleryLab.SignUp(app, "create.user@gallery-projects.example");
            // No cards, because the account has no projects yet.
            lab.OpenGallery(0);
            // Files named in upper case are taken as their lower-case kinds.
            var image = GalleryFiles.Upper(GalleryFiles.Png);
            var video = GalleryFiles.Mp4;
            var obj = GalleryFiles.Obj;
            var texture = GalleryFiles.Png;
            var stl = GalleryFiles.Upper(GalleryFiles.Stl);
            var ply = GalleryFiles.Ply;

            // Name and notes first, then Next leads to the asset sections.
            app.Do("click create-project-item", "type project-name-input-field Teaching heart", "type project-notes-input-field Five assets", "click create-project-next");
            // Each later section is added before it is filled; AssetSection waits until the
            // section at that index exists.
            lab.AssetSection(0, "Multimedia", "Image", image);
            app.Do("click create-project-add-another-asset");
            lab.AssetSection(1, "Multimedia", "Video", video);
            app.Do("click create-project-add-another-asset");
            // Photogrammetry takes two files, the mesh and its texture, picked together.
            lab.AssetSection(2, "Surface", "Photogrammetry", obj, texture);
            app.Do("click create-project-add-another-asset");
            lab.AssetSection(3, "Surface", "Segmented", stl);
            app.Do("click create-project-add-another-asset");
            lab.AssetSection(4, "Surface", "Sculpted", ply);
            app.Do("click create-project-done");

            Assert.True(app.Player.WaitUntil(() => lab.VisibleCards().Contains("Teaching heart")));
            JObject project = null;
            // Waits up to 60 seconds for the project and all five of its assets, since the card
            // can show before the uploads finish.
            Assert.True(app.Player.WaitUntil(() => (project = lab.ProjectNamed("Teaching heart")) != null && project["assets"].Count() == 5, 60));
            // Each asset is fetched by id and matched to its file by subtype; AssertStored then
            // checks the stored bytes, including those of the upper-case names.
            var assets = project["assets"].Select(id => lab.AssetOnServer((string)id)).ToList();
            lab.AssertStored(assets.Single(a => (string)a["asset_subtype"] == "Image"), image);
            lab.AssertStored(assets.Single(a => (string)a["asset_subtype"] == "Video"), video);
            lab.AssertStored(assets.Single(a => (string)a["asset_subtype"] == "Photogrammetry"), obj, texture);
            lab.AssertStored(assets.Single(a => (string)a["asset_subtype"] == "Segmented"), stl);
            lab.AssertStored(assets.Single(a => (string)a["asset_subtype"] == "Sculpted"), ply);
            Assert.Equal("Five assets", (string)project["notes"]);
        }

        [Fact]
        public void CreateProjectImportsADicomSeriesFromAFolder()
        {
            var lab = GalleryLab.SignUp(app, "dicom.user@gallery-projects.example");
            lab.OpenGallery(0);
            // Two series: a three-slice axial series and a one-slice scout.
            var study = GalleryFiles.DicomStudy(("Axial heart", 3), ("Scout", 1));

            // A folder without DICOM files is picked first: nothing fails and the folder can be picked again.
            app.Do("click create-project-item", "type project-name-input-field Scanned heart", "type project-notes-input-field CT study", "click create-project-next",
                "select create-project-asset-type Volumetric", "click create-project-upload-asset", $"pick {GalleryFiles.DicomStudy()}", "wait 0.2");
            // No exception line may appear in the log after the empty pick.
            Assert.DoesNotContain(EngineLoop.Log, line => line.StartsWith("[Exception]"));
            app.Do("click create-project-upload-asset", $"pick {study}");
            // Both series are offered once the real study is picked.
            Assert.True(app.Player.WaitUntil(() => app.Find<DropdownField>("series-dropdown").choices.Count == 2));
            app.Do("select series-dropdown Axial heart");
            // The metadata shows rows by columns by slices: 5 x 4 x 3.
            Assert.Contains("5 x 4 x 3", app.Text("series-metadata"));
            app.Do("click create-project-done");

            JObject asset = null;
            // Waits for the single asset and for every one of its files to be marked complete, and
            // keeps the asset for the checks below.
            Assert.True(app.Player.WaitUntil(() => lab.ProjectNamed("Scanned heart")?["assets"].Count() == 1 &&
                (asset = lab.AssetOnServer((string)lab.ProjectNamed("Scanned heart")["assets"][0]))["asset_files"].All(f => (bool)f["upload_complete"]), 60));
            // The test expects asset type id 1 and the series description as the asset name.
            Assert.Equal(1, (int)asset["asset_type_id"]);
            Assert.Equal("Axial heart", (string)asset["name"]);
            // Each slice is 4 columns (width) by 5 rows (height).
            Assert.Equal(new[] { 4, 5, 3 }, new[] { (int)asset["image_width"], (int)asset["image_height"], (int)asset["num_slices"] });
            // Only a floor: the stored file must exceed 60 bytes, one per voxel; the 16-bit pixel
            // data alone is 120 bytes.
            Assert.True((long)asset["asset_files"][0]["size"] > 4 * 5 * 3);
        }

        [Fact]
        public void CreateProjectOffersEachSeriesOfASharedDescription()
        {
            var lab = GalleryLab.SignUp(app, "dicom.twins@gallery-projects.example");
            lab.OpenGallery(0);
            // Both series are described as Axial heart but have different series UIDs and slice
            // counts, 3 and 2.
            var study = GalleryFiles.DicomStudy(("Axial heart", 3), ("Axial heart", 2));

            app.Do("click create-project-item", "type project-name-input-field Twin series", "type project-notes-input-field CT study", "click create-project-next",
                "select create-project-asset-type Volumetric", "click create-project-upload-asset", $"pick {study}");
            // They still appear as two separate choices.
            Assert.True(app.Player.WaitUntil(() => app.Find<DropdownField>("series-dropdown").choices.Count == 2));
            // The choices are copied with ToList so the loop runs over a fixed list; Select is
            // lazy, so each selection and metadata read runs when OrderBy is enumerated inside
            // Assert.Equal.
            var dimensions = app.Find<DropdownField>("series-dropdown").choices.ToList().Select(choice =>
            {
                app.Do($"select series-dropdown {choice}");
                // The second line of the metadata text holds the dimensions.
                return app.Text("series-metadata").Split('\n')[1];
            });
            // Sorted because the order of the choices is not fixed; the two series differ only in
            // slice count.
            Assert.Equal(new[] { "Dimensions:\t5 x 4 x 2", "Dimensions:\t5 x 4 x 3" }, dimensions.OrderBy(d => d));
        }

        [Fact]
        public void QuittingDuringAnUploadAsksFirstAndKeepsRunning()
        {
            var lab = GalleryLab.SignUp(app, "quit.user@gallery-projects.example");
            lab.OpenGallery(0);

            app.Do("click create-project-item", "type project-name-input-field Unsynced heart", "type project-notes-input-field Still uploading", "click create-project-next");
            // A video section, so an upload is still running when quit is sent.
            lab.AssetSection(0, "Multimedia", "Video", GalleryFiles.Mp4);
            // Run aside, so a player that hangs on quitting fails the test instead of stalling the run.
            var quit = System.Threading.Tasks.Task.Run(() =>
            {
                app.Do("click create-project-done", "quit");
                return app.Player.WaitUntil(() => app.Player.Execute("screen").Contains("Your data may be lost"));
            });
            // Fails if the task has not returned within 30 seconds.
            Assert.True(quit.Wait(TimeSpan.FromSeconds(30)), "the player hung on quitting");
            Assert.True(quit.Result);

            // Declining the prompt must keep the player running, and the pending upload must then
            // complete.
            app.Do("click NoButton");
            Assert.False(app.Player.QuitRequested);
            Assert.True(app.Player.WaitUntil(() => lab.ProjectNamed("Unsynced heart")?["assets"].Count() == 1 &&
                lab.AssetOnServer((string)lab.ProjectNamed("Unsynced heart")["assets"][0])["asset_files"].All(f => (bool)f["upload_complete"]), 60));
        }

        [Fact]
        public void CreateProjectWithAnExistingAssetLinksIt()
        {
            var lab = GalleryLab.SignUp(app, "existing.user@gallery-projects.example");
            var asset = lab.Asset("surface", "Segmented", "Library mesh", GalleryFiles.Obj);
            lab.Project("Library", "", asset);
            lab.OpenGallery(1);

            // Browse opens the existing-asset list; the one-second wait lets it fill before the
            // search and the click on the single match.
            app.Do("click create-project-item", "type project-name-input-field Reuse", "type project-notes-input-field From the library", "click create-project-next",
                "click create-project-browse-asset", "wait 1", "type search-asset Library mesh", "click asset-item-list-view", "click create-project-done");

            // The new project holds the existing asset's id.
            Assert.True(app.Player.WaitUntil(() => lab.ProjectNamed("Reuse")?["assets"].Select(a => (string)a).SequenceEqual(new[] { asset }) == true));
            // The workspace still has one asset, so linking made no copy.
            Assert.Single(lab.Details()["assets"]);
        }

        [Fact]
        public void AddAssetUploadsNiftiAndNrrdVolumesToAProject()
        {
            var lab = GalleryLab.SignUp(app, "volumes.user@gallery-projects.example");
            // The project starts with no assets; each pass below adds one.
            var project = lab.Project("Volume heart", "");
            lab.OpenGallery(1);

            foreach (var (name, file) in new[] { ("NIfTI volume", GalleryFiles.Upper(GalleryFiles.Nifti)), ("NRRD volume", GalleryFiles.Nrrd) })
            {
                // The add-asset drawer takes the place of the details, so they are opened each time.
                lab.Click(lab.Card("Volume heart").Q("project-name"));
                // Picks the single volume file, names the asset and submits.
                app.Do("click add-asset-to-project", "select project-asset-type Volumetric", "click upload-volumetric-file", $"pick {file.Path}",
                    $"type project-default-file-name {name}", "click submit-add-asset-to-project");
                // Waits for an asset with that name whose files are all uploaded, then for the
                // drawer to close.
                Assert.True(app.Player.WaitUntil(() => lab.ProjectOnServer(project)["assets"].Select(id => lab.AssetOnServer((string)id))
                    .Any(a => (string)a["name"] == name && a["asset_files"].All(f => (bool)f["upload_complete"])), 60));
                Assert.True(app.Player.WaitUntil(() => UiDriver.Find("submit-add-asset-to-project") == null));
            }
            var volumes = lab.ProjectOnServer(project)["assets"].Select(id => lab.AssetOnServer((string)id)).ToList();
            // Both volumes are 2 x 3 x 4; the three values are sorted, so the check holds
            // whichever axis the app reports as width, height or slices.
            Assert.All(volumes, v => Assert.Equal(new[] { 2, 3, 4 }, new[] { (int)v["image_width"], (int)v["image_height"], (int)v["num_slices"] }.OrderBy(n => n)));

            // Two DICOM folders one after the other, whose series have fewer files (1 to 3) than a single file's four slots;
            // the second's series are offered, and its Axial heart is taken though the first's was too.
            foreach (var (name, series) in new[] { ("DICOM volume", new[] { ("Scout", 1), ("Axial heart", 3) }),
                ("Second DICOM volume", new[] { ("Scout", 1), ("Sagittal heart", 2), ("Axial heart", 3) }) })
            {
                lab.Click(lab.Card("Volume heart").Q("project-name"));
                // A folder without DICOM files first leaves the upload options as they were.
                app.Do("click add-asset-to-project", "select project-asset-type Volumetric", "click upload-volumetric-folder", $"pick {GalleryFiles.DicomStudy()}", "wait 0.2");
                // No exception line may appear in the log after the empty pick.
                Assert.DoesNotContain(EngineLoop.Log, line => line.StartsWith("[Exception]"));
                // The upload options still show, and no volume metadata panel appears.
                Assert.NotNull(UiDriver.Find("vol-file-upload-options-container"));
                Assert.Null(UiDriver.Find("create-project-volumetric-metadata"));
                // Picks the real study; the dropdown must list one choice per series description,
                // in the order the series were written.
                app.Do("click upload-volumetric-folder", $"pick {GalleryFiles.DicomStudy(series)}");
                Assert.Equal(series.Select(s => s.Item1), app.Find<DropdownField>("series-dropdown").choices);
                // Axial heart has three slices, which the server must record as num_slices.
                app.Do("select series-dropdown Axial heart", $"type project-default-file-name {name}", "click submit-add-asset-to-project");
                Assert.True(app.Player.WaitUntil(() => lab.ProjectOnServer(project)["assets"].Select(id => lab.AssetOnServer((string)id))
                    .Any(a => (string)a["name"] == name && (int)a["num_slices"] == 3 && a["asset_files"].All(f => (bool)f["upload_complete"])), 60));
                Assert.True(app.Player.WaitUntil(() => UiDriver.Find("submit-add-asset-to-project") == null));
            }
        }

        [Fact]
        public void ProjectControlsFollowTheRoleOfTheViewer()
        {
            var owner = GalleryLab.SignUp(app, "role.owner@gallery-projects.example");
            // The member's own workspace is named Member home, so the gallery opens on it with no
            // cards.
            var member = GalleryLab.SignUp(app, "role.member@gallery-projects.example", "Member home");
            // The member joins the owner's workspace with the member role.
            app.Api("POST", $"workspaces/{owner.Workspace}/members", new { email = member.Email, role = "member" }, owner.Token);
            owner.Project("Owner heart", "", owner.Asset("surface", "Segmented", "Owner mesh", GalleryFiles.Obj));
            // The member makes an asset and a project inside the owner's workspace, so that
            // workspace holds one project by each account.
            var own = member.Asset("surface", "Segmented", "Member mesh", GalleryFiles.Obj, workspace: owner.Workspace);
            member.Project("Member heart", "", new[] { own }, owner.Workspace);
            member.OpenGallery(0);
            // Switches to the owner's workspace, Heart Lab, which shows both projects.
            app.Do("select gallery-workspace-dropdown Heart Lab");
            Assert.True(app.Player.WaitUntil(() => member.VisibleCards().Count() == 2));

            // Controls that change a project: expected absent on the owner's project and present
            // on the member's own.
            string[] gated = { "project-info-delete", "edit-project-name", "edit-project-notes", "edit-project-ipccc", "project-info-share", "add-asset-to-project", "project-asset-edit", "project-asset-delete" };
            member.Click(member.Card("Owner heart").Q("project-name"));
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-info-drawer") != null));
            Assert.All(gated, name => Assert.Null(UiDriver.Find(name)));

            member.Click(member.Card("Member heart").Q("project-name"));
            // Waits until the member's asset row shows, so the drawer has switched projects before
            // the controls are checked.
            Assert.True(app.Player.WaitUntil(() => member.Shown("project-asset-item-label").Any(row => GalleryLab.FieldText(row) == "Member mesh")));
            Assert.All(gated, name => Assert.NotNull(UiDriver.Find(name)));
        }

        [Fact]
        public void CreateProjectSendsTheChosenIpcccCode()
        {
            var lab = GalleryLab.SignUp(app, "ipccc.user@gallery-projects.example");
            lab.OpenGallery(0);
            var clip = GalleryFiles.Mp4;

            app.Do("click create-project-item", "type project-name-input-field Coarctation", "type project-notes-input-field Arch specimen");
            // A keyword typed into the open list offers the sub-code with a search term starting with it.
            app.Do("click create-project-ipccc-code", "wait 0.1");
            // Each letter goes in as its own key with a short wait, as if typed.
            foreach (var key in "PERIM")
                app.Do($"key unity-base-dropdown {key}", "wait 0.05");
            // Only shown labels count, and exactly one option, 07.10.01, must remain.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("unity-base-dropdown").Query<Label>(className: "unity-base-dropdown__label").ToList()
                .Where(UiDriver.IsShown).Select(l => l.text.Trim()).SequenceEqual(new[] { "07.10.01 - Perimembranous central ventricular septal defect" })));
            // Escape closes the list; a full option is then picked by the text containing its
            // code.
            app.Do("key unity-base-dropdown Escape");
            var choice = app.Find<DropdownField>("create-project-ipccc-code").choices.First(c => c.Contains("09.29.11"));
            app.Do($"select create-project-ipccc-code {choice}", "click create-project-next");
            lab.AssetSection(0, "Multimedia", "Video", clip);
            app.Do("click create-project-done");

            // The project record holds the code as a single string.
            Assert.True(app.Player.WaitUntil(() => (string)lab.ProjectNamed("Coarctation")?["ipccc"] == "09.29.11"));
        }
    }

    /// <summary>
    /// A small file made by a test, with the bytes it holds.
    /// </summary>
    internal sealed class GalleryFile
    {
        /// <summary>
        /// Full path of the written file; Name is the file name alone, which uploads and matching
        /// use.
        /// </summary>
        public string Path { get; init; }
        public byte[] Bytes { get; init; }
        public string Name => System.IO.Path.GetFileName(Path);
    }

    /// <summary>
    /// Tiny files of each kind the gallery uploads, written fresh for each use.
    /// </summary>
    internal static class GalleryFiles
    {
        /// <summary>
        /// A new folder under the work directory, named by a fresh GUID, so each file gets a path
        /// of its own.
        /// </summary>
        private static string NewDir()
        {
            var dir = Path.Combine(AppFixture.WorkDir, "files", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Returns the bytes with the path so tests can compare uploaded or downloaded copies
        /// against them.
        /// </summary>
        private static GalleryFile Write(string name, byte[] bytes)
        {
            var path = Path.Combine(NewDir(), name);
            File.WriteAllBytes(path, bytes);
            return new GalleryFile { Path = path, Bytes = bytes };
        }

        /// <summary>The same file renamed in upper case ("PHOTO.PNG").</summary>
        public static GalleryFile Upper(GalleryFile file)
        {
            var path = Path.Combine(Path.GetDirectoryName(file.Path), file.Name.ToUpperInvariant());
            // Moves rather than copies, so the file passed in no longer exists at its old path.
            File.Move(file.Path, path);
            return new GalleryFile { Path = path, Bytes = file.Bytes };
        }

        /// <summary>
        /// Each property read writes a new file; this OBJ holds one triangle and is 40 bytes.
        /// </summary>
        public static GalleryFile Obj => Write("heart.obj", Encoding.ASCII.GetBytes("o heart\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n"));

        /// <summary>
        /// ASCII STL with a single facet.
        /// </summary>
        public static GalleryFile Stl => Write("septum.stl", Encoding.ASCII.GetBytes(
            "solid septum\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid septum\n"));

        /// <summary>
        /// ASCII PLY with three vertices and one triangular face.
        /// </summary>
        public static GalleryFile Ply => Write("valve.ply", Encoding.ASCII.GetBytes(
            "ply\nformat ascii 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\nelement face 1\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n1 0 0\n0 1 0\n3 0 1 2\n"));

        /// <summary>A 1x1 PNG.</summary>
        public static GalleryFile Png => Write("photo.png", Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));

        /// <summary>An MP4 holding only its file type box.</summary>
        public static GalleryFile Mp4 => Write("clip.mp4", new byte[] { 0, 0, 0, 24 }.Concat(Encoding.ASCII.GetBytes("ftypisom")).Concat(new byte[] { 0, 0, 2, 0 })
            .Concat(Encoding.ASCII.GetBytes("isommp41")).ToArray());

        /// <summary>A 2 x 3 x 4 single-byte NIfTI-1 volume.</summary>
        public static GalleryFile Nifti
        {
            get
            {
                // The 348-byte header plus 4 extension bytes puts the voxels at offset 352; 24
                // voxels follow, 2 x 3 x 4 at one byte each.
                var bytes = new byte[352 + 24];
                // sizeof_hdr, 348 for NIfTI-1.
                BitConverter.GetBytes(348).CopyTo(bytes, 0);
                // dim[0] = 3 dimensions, then sizes 2, 3 and 4 with unused 1s, written as 16-bit
                // values from offset 40.
                short[] dim = { 3, 2, 3, 4, 1, 1, 1, 1 };
                for (int i = 0; i < dim.Length; i++) BitConverter.GetBytes(dim[i]).CopyTo(bytes, 40 + 2 * i);
                // Datatype 2 (unsigned byte) at 70 and bitpix 8 at 72.
                BitConverter.GetBytes((short)2).CopyTo(bytes, 70);
                BitConverter.GetBytes((short)8).CopyTo(bytes, 72);
                // pixdim[0] to pixdim[3] set to 1, from offset 76.
                for (int i = 0; i < 4; i++) BitConverter.GetBytes(1f).CopyTo(bytes, 76 + 4 * i);
                // vox_offset 352 as a float, matching where the data is written.
                BitConverter.GetBytes(352f).CopyTo(bytes, 108);
                // scl_slope 1, so stored values are read unscaled.
                BitConverter.GetBytes(1f).CopyTo(bytes, 112);
                // xyzt_units: 2 selects millimetres.
                bytes[123] = 2;
                // The magic for a single-file NIfTI-1.
                Encoding.ASCII.GetBytes("n+1\0").CopyTo(bytes, 344);
                // Voxel values 0, 10, ..., 230 all fit in a byte.
                for (int i = 0; i < 24; i++) bytes[352 + i] = (byte)(i * 10);
                return Write("brain.nii", bytes);
            }
        }

        /// <summary>A 2 x 3 x 4 single-byte NRRD volume with its data inline.</summary>
        public static GalleryFile Nrrd => Write("chest.nrrd", Encoding.ASCII.GetBytes(
            "NRRD0004\ntype: uchar\ndimension: 3\nsizes: 2 3 4\nspacings: 1 1 1\nencoding: raw\n\n").Concat(Enumerable.Range(0, 24).Select(i => (byte)(i * 10))).ToArray());

        /// <summary>
        /// A study folder of uncompressed DICOM files (explicit VR little endian): per series its
        /// description and slice count, each slice 4 columns by 5 rows of 16-bit pixels.
        /// </summary>
        public static string DicomStudy(params (string Description, int Slices)[] series)
        {
            // With no series given, an empty folder is returned, which the tests use as a folder
            // without DICOM files.
            var dir = NewDir();
            int seriesNumber = 0;
            foreach (var (description, slices) in series)
            {
                // Series are numbered from 1, and the number also ends the series UID, so series
                // with equal descriptions stay distinct.
                seriesNumber++;
                // Files are named series{n}-slice{k}.dcm, with k counting from 1.
                for (int slice = 0; slice < slices; slice++)
                    File.WriteAllBytes(Path.Combine(dir, $"series{seriesNumber}-slice{slice + 1}.dcm"), DicomSlice(description, $"1.2.826.0.1.3680043.2.{seriesNumber}", slice));
            }
            return dir;
        }

        private static byte[] DicomSlice(string description, string seriesUid, int slice)
        {
            var file = new MemoryStream();
            // Part 10 layout: a 128-byte zero preamble, then the DICM prefix.
            file.Write(new byte[128]);
            file.Write(Encoding.ASCII.GetBytes("DICM"));
            // (0002,0010) transfer syntax UID, the only file meta element written.
            Element(file, 0x0002, 0x0010, "UI", Text("1.2.840.10008.1.2.1", '\0'));
            // (0008,103E) series description, which the series dropdown shows.
            Element(file, 0x0008, 0x103E, "LO", Text(description, ' '));
            // (0018,0050) slice thickness 2, matching the 2-unit z step in the image position
            // below.
            Element(file, 0x0018, 0x0050, "DS", Text("2", ' '));
            // (0020,000E) series instance UID, which groups slices into a series.
            Element(file, 0x0020, 0x000E, "UI", Text(seriesUid, '\0'));
            // (0020,0013) instance number, 1-based.
            Element(file, 0x0020, 0x0013, "IS", Text((slice + 1).ToString(), ' '));
            // (0020,0032) image position with z = slice * 2, so slices 0, 1, 2 sit at 0, 2, 4.
            Element(file, 0x0020, 0x0032, "DS", Text($"0\\0\\{slice * 2}", ' '));
            // (0028,0002) samples per pixel: one, for a grey image.
            Element(file, 0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)1));
            // (0028,0010) rows = 5 and (0028,0011) columns = 4, so the width is 4 and the height
            // 5.
            Element(file, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)5));
            Element(file, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)4));
            // (0028,0030) pixel spacing of 0.5 in both directions.
            Element(file, 0x0028, 0x0030, "DS", Text("0.5\\0.5", ' '));
            // Bits allocated, then bits stored, both 16, then pixel representation 0 for unsigned.
            Element(file, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)16));
            Element(file, 0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)16));
            Element(file, 0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)0));
            // (7FE0,0010) pixel data: 20 values of 2 bytes, 40 bytes, each i * 100 + slice, at
            // most 1900 plus the slice index.
            Element(file, 0x7FE0, 0x0010, "OW", Enumerable.Range(0, 4 * 5).SelectMany(i => BitConverter.GetBytes((ushort)(i * 100 + slice))).ToArray());
            return file.ToArray();
        }

        /// <summary>
        /// DICOM values must have even length, so odd ones get one pad: "2" becomes "2 ", and UIDs
        /// are padded with NUL.
        /// </summary>
        private static byte[] Text(string value, char pad) => Encoding.ASCII.GetBytes(value.Length % 2 == 0 ? value : value + pad);

        /// <summary>
        /// Writes one explicit-VR element: group, element, the two-letter VR, the length, then the
        /// value; BitConverter uses host byte order, which is little endian on little-endian hosts.
        /// </summary>
        private static void Element(Stream file, ushort group, ushort element, string vr, byte[] value)
        {
            file.Write(BitConverter.GetBytes(group));
            file.Write(BitConverter.GetBytes(element));
            file.Write(Encoding.ASCII.GetBytes(vr));
            // OB and OW take the long form, two reserved zero bytes then a 32-bit length; other
            // VRs take a 16-bit length.
            if (vr is "OB" or "OW")
            {
                file.Write(new byte[2]);
                file.Write(BitConverter.GetBytes((uint)value.Length));
            }
            else
            {
                file.Write(BitConverter.GetBytes((ushort)value.Length));
            }
            file.Write(value);
        }
    }

    /// <summary>
    /// One account with its own workspace ("Heart Lab"), set up and checked through the server
    /// stand-in, and the gallery as the player shows it to that account.
    /// </summary>
    internal sealed class GalleryLab
    {
        private readonly AppFixture app;
        public string Email { get; }
        /// <summary>
        /// Bearer token for the account, passed to every server call made through this object.
        /// </summary>
        public string Token { get; }
        /// <summary>
        /// Id of the account's first listed workspace, which SignUp renames.
        /// </summary>
        public string Workspace { get; }

        private GalleryLab(AppFixture app, string email, string token, string workspace)
        {
            this.app = app;
            Email = email;
            Token = token;
            Workspace = workspace;
        }

        /// <summary>
        /// A new account; its own workspace is renamed, since a name with "@" (the sign-up's
        /// display name is the email) shows the studio inquiry instead of the projects.
        /// </summary>
        public static GalleryLab SignUp(AppFixture app, string email, string workspaceName = "Heart Lab")
        {
            app.SignUpAccount(email);
            var token = app.ApiToken(email);
            // The first workspace the server lists for the new account.
            var workspace = (string)app.Api("GET", "workspaces", token: token)["data"][0]["workspace_id"];
            app.Api("PATCH", $"workspaces/{workspace}", new { name = workspaceName }, token);
            return new GalleryLab(app, email, token, workspace);
        }

        /// <summary>
        /// Logs in through the login screen and waits for the gallery to show this many cards.
        /// </summary>
        public void OpenGallery(int cards)
        {
            // Starts the player, then logs in through the login screen's fields.
            app.Start();
            app.Do($"type login-email-input {Email}", "type login-password-input secret-pass-1", "click login-button");
            // Fails with a message if the gallery scene never becomes active.
            Assert.True(app.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorGallery"), "the gallery did not open");
            app.AgreeToLicence();
            // Waits for the workspace to finish loading and for exactly this many cards, so tests
            // begin on a settled gallery.
            Assert.True(app.Player.WaitUntil(() => Dravinor.AppSession.CurrentWorkspace?.IsLoaded == true && VisibleCards().Count() == cards), "the cards did not show");
        }

        /// <summary>
        /// True when the theater scene is active or the log names it; either counts as the launch
        /// having reached the theater.
        /// </summary>
        public static bool TheaterOpened(AppFixture app) => app.Player.WaitUntil(() =>
            SceneManager.GetActiveScene().name == "DravinorTheater" || EngineLoop.Log.Any(line => line.Contains("'DravinorTheater'")));

        // ---- server side
        public string Asset(string type, string subtype, string name, GalleryFile file, string ipccc = null, string workspace = null) =>
            Asset(type, subtype, name, new[] { file }, ipccc, workspace ?? Workspace);

        /// <summary>
        /// An asset with its files uploaded as the app does: create, put the bytes, complete.
        /// </summary>
        public string Asset(string type, string subtype, string name, GalleryFile[] files, string ipccc, string workspace)
        {
            // Creates the asset with its file names; the reply holds one asset_files entry per
            // file.
            var data = app.Api("POST", $"workspace/{workspace}/assets", new
            {
                asset_type = type, asset_subtype = subtype, name, files = files.Select(f => f.Name).ToArray(),
                ipccc = ipccc == null ? new string[0] : new[] { ipccc },
            }, Token)["data"];
            // Each stored entry is matched back to its file by original name, and that file's
            // bytes are uploaded under the entry's file id.
            foreach (var stored in data["asset_files"])
                app.UploadFile((string)stored["file_id"], files.First(f => f.Name == (string)stored["original_file_name"]).Bytes, Token);
            return (string)data["id"];
        }

        /// <summary>
        /// Seeds into the account's own workspace.
        /// </summary>
        public string Project(string name, string notes, params string[] assetIds) => Project(name, notes, assetIds, Workspace);

        public string Project(string name, string notes, string[] assetIds, string workspace)
        {
            var id = (string)app.Api("POST", $"workspace/{workspace}/projects", new { name, notes }, Token)["data"]["id"];
            // As the app does for a new project: a default project setting.
            var setting = (string)app.Api("POST", $"workspace/{workspace}/projects/{id}/settings", new { name = "Default" }, Token)["data"]["id"];
            app.Api("PATCH", $"workspace/{workspace}/projects/{id}", new { default_project_setting_id = setting }, Token);
            // Each asset is linked to the project with its own POST.
            foreach (var asset in assetIds)
                app.Api("POST", $"workspace/{workspace}/projects/{id}/asset/{asset}", token: Token);
            return id;
        }

        /// <summary>
        /// Posts a lesson with list_type curriculum and its projects in the given order, and
        /// returns the new list's id.
        /// </summary>
        public string Collection(string name, string description, params string[] projectIds) =>
            (string)app.Api("POST", $"workspace/{Workspace}/projects/list", new { name, description, list_type = "curriculum", project_ids = projectIds }, Token)["data"]["id"];

        /// <summary>
        /// The workspace's full record; the lookups below search its projects and project_lists.
        /// </summary>
        public JObject Details() => (JObject)app.Api("GET", $"workspaces/{Workspace}", token: Token)["data"];

        /// <summary>
        /// Null when no project has this id.
        /// </summary>
        public JObject ProjectOnServer(string id) => (JObject)Details()["projects"].FirstOrDefault(p => (string)p["id"] == id);

        /// <summary>
        /// First project with this name, or null before one exists; the create tests poll on it.
        /// </summary>
        public JObject ProjectNamed(string name) => (JObject)Details()["projects"].FirstOrDefault(p => (string)p["name"] == name);

        /// <summary>
        /// Assets come one by one from their own endpoint.
        /// </summary>
        public JObject AssetOnServer(string id) => (JObject)app.Api("GET", $"workspace/{Workspace}/assets/{id}", token: Token)["data"];

        /// <summary>
        /// Null when no list has this id, as after a lesson is deleted.
        /// </summary>
        public JObject CollectionOnServer(string id) => (JObject)Details()["project_lists"].FirstOrDefault(l => (string)l["id"] == id);

        /// <summary>
        /// The asset's stored files hold exactly these files' bytes, fully uploaded.
        /// </summary>
        public void AssertStored(JObject asset, params GalleryFile[] files)
        {
            // The counts must match, so an extra stored file fails the check.
            var stored = asset["asset_files"].ToList();
            Assert.Equal(files.Length, stored.Count);
            using var client = new HttpClient();
            foreach (var file in files)
            {
                // Matched by lower-cased extension, so PHOTO.PNG matches a stored png; two files
                // sharing an extension would make Single throw.
                var match = stored.Single(s => (string)s["file_type"] == System.IO.Path.GetExtension(file.Name).TrimStart('.').ToLowerInvariant());
                Assert.True((bool)match["upload_complete"]);
                // Downloads the stored copy through its presigned URL and compares it byte for
                // byte.
                Assert.Equal(file.Bytes, client.GetByteArrayAsync((string)match["presigned_url"]).Result);
            }
        }

        // ---- the player's screen
        /// <summary>
        /// The text of one of the app's input fields (its inner TextField).
        /// </summary>
        public static string FieldText(VisualElement field) => field.Q<TextField>()?.value;

        /// <summary>
        /// The text of the shown label, or of the label inside the shown element, of this name.
        /// </summary>
        public static string Text(string name) => UiDriver.Find(name) is VisualElement e ? (e as Label ?? e.Q<Label>())?.text : null;

        /// <summary>
        /// Searches every UI root and keeps only shown elements, in tree order within each root.
        /// </summary>
        private static IEnumerable<VisualElement> All(string name) =>
            UiDriver.Roots.SelectMany(root => root.Query<VisualElement>(name).ToList()).Where(UiDriver.IsShown);

        /// <summary>
        /// The shown elements of this name, in tree order.
        /// </summary>
        public IEnumerable<VisualElement> Shown(string name) => All(name);

        /// <summary>
        /// Names of the project cards shown, in their order on the screen.
        /// </summary>
        public IEnumerable<string> VisibleCards() => All("project-card").Select(card => card.Q<Label>("project-name").text).ToList();

        /// <summary>
        /// Unlike VisibleCards, also finds hidden cards, so a test can assert that a card is not
        /// shown; polls until a card with the name exists.
        /// </summary>
        public VisualElement Card(string projectName)
        {
            VisualElement card = null;
            Assert.True(app.Player.WaitUntil(() => (card = UiDriver.Roots.SelectMany(root => root.Query<VisualElement>("project-card").ToList())
                .FirstOrDefault(c => c.Q<Label>("project-name").text == projectName)) != null), $"no card for {projectName}");
            return card;
        }

        /// <summary>
        /// The shown asset row of the project details whose name field holds this name.
        /// </summary>
        public VisualElement Row(string assetName)
        {
            VisualElement row = null;
            Assert.True(app.Player.WaitUntil(() => (row = All("project-asset-item").FirstOrDefault(r => FieldText(r.Q("project-asset-item-label")) == assetName)) != null),
                $"no asset row {assetName}");
            return row;
        }

        public void Click(VisualElement element)
        {
            // Refuses to click a hidden or disabled element, so a test fails at the step where a
            // control is missing.
            Assert.True(UiDriver.IsShown(element) && element.enabledInHierarchy, $"{element.name} is not shown");
            UiDriver.Click(element);
            // A short wait after each click and each type lets the UI react before the next step.
            app.Player.Wait(0.1);
        }

        public void Type(VisualElement element, string text)
        {
            UiDriver.Type(element, text);
            app.Player.Wait(0.1);
        }

        /// <summary>
        /// Fills asset section N of the Create Project form: type, subtype, then the files picked
        /// in its upload dialog.
        /// </summary>
        public void AssetSection(int index, string type, string subtype, params GalleryFile[] files)
        {
            // Looked up again on each use rather than held, so each step acts on the section
            // currently shown.
            VisualElement Section() => All("create-project-asset-item").ElementAt(index);
            // Waits until a section exists at this index; index 2, for example, needs three
            // sections.
            Assert.True(app.Player.WaitUntil(() => All("create-project-asset-item").Count() > index));
            // Type, then subtype, each followed by a short wait.
            UiDriver.Select(Section().Q("create-project-asset-type"), type);
            app.Player.Wait(0.1);
            UiDriver.Select(Section().Q("create-project-asset-sub-type"), subtype);
            app.Player.Wait(0.1);
            Click(Section().Q("create-project-upload-asset"));
            // All files go in one pick, their paths joined by spaces.
            app.Do("pick " + string.Join(" ", files.Select(f => f.Path)));
            app.Player.Wait(0.1);
        }
    }
}
