/*
 * Drives the running app through player commands and checks each outcome against the server's JSON
 * API or the app's session state. The areas covered are workspace listing, creation and switching,
 * members and roles, account profile edits, the left menu, the licence dialog and the inquiry
 * panel. Setup goes straight to the API first: helpers sign up accounts, create workspaces and add
 * members with an owner's token, so the gallery opens on data the server already holds. LogIn
 * starts the app and waits for the gallery scene. OpenGallery then agrees to the licence and waits
 * for a loaded workspace, which most tests need before their first click.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dravinor;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// The gallery's workspace side, from the player: workspaces and members, account settings, the
    /// left menu, the licence panel and the studio inquiry panel.
    /// </summary>
    [Collection("app")]
    public class GalleryWorkspaceTests
    {
        /// <summary>
        /// Base64 image bytes that ImageFile writes to disk for the thumbnail and avatar uploads.
        /// The uploaded file's server checksum is compared with the SHA-256 of these same bytes.
        /// </summary>
        private const string PNG_BASE64 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

        /// <summary>
        /// Shared by every test in the "app" collection, so session statics and server accounts
        /// outlive a test. That is why each test signs up its own distinct email addresses.
        /// </summary>
        private readonly AppFixture app;

        public GalleryWorkspaceTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Signs up an account; returns its token for setup and checks through the server.
        /// </summary>
        private string SignUp(string email)
        {
            app.SignUpAccount(email);
            return app.ApiToken(email);
        }

        /// <summary>
        /// Creates the workspace on the server under the token's account and returns
        /// data.workspace_id. Tests call it before the gallery opens, so the workspace is already
        /// listed when the gallery loads.
        /// </summary>
        private string NewWorkspace(string name, string token) =>
            (string)app.Api("POST", "workspaces", new { name }, token)["data"]["workspace_id"];

        /// <summary>
        /// Reads data.active_workspace_id from the user record. ChangeAMembersRole and
        /// RemoveAMember add their member to this workspace, and the gallery then opens on it
        /// without a dropdown switch.
        /// </summary>
        private string PersonalWorkspace(string token) => (string)app.Api("GET", "users", token: token)["data"]["active_workspace_id"];

        /// <summary>
        /// Signs up the account and makes it a member of the workspace through the server; returns
        /// the workspace's id.
        /// </summary>
        private string AddMember(string workspaceId, string email, string role, string ownerToken)
        {
            SignUp(email);
            // The role string goes to the server as given, such as "member" or "admin". Returning
            // the id lets a call wrap NewWorkspace directly.
            app.Api("POST", $"workspaces/{workspaceId}/members", new { email, role }, ownerToken);
            return workspaceId;
        }

        /// <summary>
        /// Starts the app and logs in up to the gallery, where the licence panel shows.
        /// </summary>
        private void LogIn(string email, bool rememberMe = false, bool clearPrefs = true)
        {
            // clearPrefs is false only on the licence test's second login, so what the first run
            // stored is kept and the licence panel does not return.
            app.Start(clearPrefs);
            if (rememberMe)
                app.Do("toggle cache-toggle");
            app.Do($"type login-email-input {email}", "type login-password-input secret-pass-1", "click login-button");
            // A false result fails the test with this message instead of letting later lookups
            // fail on the wrong scene.
            Assert.True(app.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorGallery"), "the gallery did not open");
            app.Player.Wait(0.1);
        }

        /// <summary>
        /// Logs in up to the gallery and agrees to the licence in its panel, as a user does.
        /// </summary>
        private void OpenGallery(string email, bool rememberMe = false)
        {
            LogIn(email, rememberMe);
            // Agreeing dismisses the licence panel, whose background otherwise blocks clicks on
            // the gallery, as TheLicenceStaysUntilTheUserAgrees shows.
            app.AgreeToLicence();
            Assert.True(WorkspaceLoaded());
        }

        /// <summary>
        /// Without a name, this waits for any loaded workspace. With a name, it waits until that
        /// workspace is the loaded one, which is how a dropdown switch is confirmed.
        /// </summary>
        private bool WorkspaceLoaded(string name = null) => app.Player.WaitUntil(() =>
            AppSession.CurrentWorkspace is { IsLoaded: true } workspace && (name == null || workspace.Name == name));

        /// <summary>
        /// Reads the app's session, so it is only valid after a workspace has loaded. With no
        /// current workspace, the member access throws.
        /// </summary>
        private static string WorkspaceId => AppSession.CurrentWorkspace.Id;

        private JObject Workspace(string id, string token) => (JObject)app.Api("GET", "workspaces/" + id, token: token)["data"];

        /// <summary>
        /// SingleOrDefault gives null when the token's account lists no workspace of that name; the
        /// leave and delete tests assert exactly this. Two workspaces with the same name would
        /// throw instead.
        /// </summary>
        private JObject WorkspaceNamed(string name, string token) =>
            app.Api("GET", "workspaces", token: token)["data"].OfType<JObject>().SingleOrDefault(w => (string)w["name"] == name);

        private string RoleOf(string workspaceId, string email, string ownerToken)
        {
            var details = Workspace(workspaceId, ownerToken);
            // Maps the email to a user id through the workspace's users list. An email that is not
            // there leaves userId null.
            var userId = (string)details["users"].SingleOrDefault(u => (string)u["email"] == email)?["user_id"];
            // Looks up that user id's membership role. The result is null when the email has no
            // membership, which RemoveAMember polls for.
            return (string)details["memberships"].SingleOrDefault(m => (string)m["user_id"] == userId)?["role"];
        }

        /// <summary>
        /// Waits until the workspace panel's result line (a CustomLabel) starts with the text.
        /// </summary>
        private bool ResultShows(string text) =>
            app.Player.WaitUntil(() => UiDriver.Find("workspace-add-member-result")?.Q<Label>()?.text?.StartsWith(text) == true);

        private string ImageFile(string name)
        {
            var path = Path.Combine(AppFixture.WorkDir, name);
            // Writes into the fixture's work directory and overwrites any earlier file of the same
            // name.
            File.WriteAllBytes(path, Convert.FromBase64String(PNG_BASE64));
            return path;
        }

        /// <summary>
        /// Lowercase hex SHA-256 of the file, in the form compared with the server's "checksum"
        /// field.
        /// </summary>
        private static string Checksum(string path) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant();

        private void OpenWorkspaceInfo()
        {
            app.Do("click workspace-info-item");
            // The panel's close button only exists while the panel is open, so finding it confirms
            // that the click opened the panel.
            Assert.NotNull(UiDriver.Find("workspace-info-panel-close"));
        }

        [Fact]
        public void WorkspacesAreListedAndSwitched()
        {
            var token = SignUp("ws.switch.user@heart.example");
            NewWorkspace("Second Lab", token);
            OpenGallery("ws.switch.user@heart.example");

            var dropdown = app.Find<DropdownField>("gallery-workspace-dropdown");
            Assert.Contains("Second Lab", dropdown.choices);
            // Besides the created workspace, the list holds the account's own workspace, whose
            // name ends in "'s workspace".
            Assert.Contains(dropdown.choices, name => name.EndsWith("'s workspace"));

            app.Do("select gallery-workspace-dropdown Second Lab");
            Assert.True(WorkspaceLoaded("Second Lab"));
        }

        [Fact]
        public void CreateWorkspaceFromTheWorkspaceMenu()
        {
            var token = SignUp("ws.create.user@heart.example");
            OpenGallery("ws.create.user@heart.example");

            // The short wait lets the dropdown open before its util button is clicked.
            app.Do("click gallery-workspace-dropdown", "wait 0.1", "click dropdown-app__util-button",
                "type workspace-name-input-field Echo Lab", "click create-workspace-save");

            Assert.True(WorkspaceLoaded("Echo Lab"));
            // The server lists the creating account as "owner" of the new workspace.
            Assert.Equal("owner", (string)WorkspaceNamed("Echo Lab", token)["role"]);
            Assert.Equal("Echo Lab", app.Value("gallery-workspace-dropdown"));
        }

        [Fact]
        public void RefreshShowsMembersAddedElsewhere()
        {
            var token = SignUp("ws.refresh.owner@heart.example");
            OpenGallery("ws.refresh.owner@heart.example");
            // The member is added after the gallery loaded, so the app only learns of it through
            // the refresh. The count of 2 is the owner plus the new member.
            AddMember(WorkspaceId, "ws.refresh.member@heart.example", "member", token);

            app.Do("click workspace-refresh");
            Assert.True(app.Player.WaitUntil(() => AppSession.CurrentWorkspace.Members.Count == 2));
            OpenWorkspaceInfo();
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("workspace-member-list").Query<Label>().ToList().Any(l => l.text == "ws.refresh.member@heart.example")));
        }

        [Fact]
        public void RenameWorkspaceInItsInfoPanel()
        {
            var token = SignUp("ws.rename.user@heart.example");
            OpenGallery("ws.rename.user@heart.example");
            OpenWorkspaceInfo();

            // No save click follows the typing, and the test polls the server until the new name
            // is stored there.
            app.Do("click edit-workspace-name-icon", "type workspace-name Fetal Echo Lab");

            Assert.True(app.Player.WaitUntil(() => (string)Workspace(WorkspaceId, token)["name"] == "Fetal Echo Lab"));
        }

        [Fact]
        public void WorkspaceThumbnailIsUploaded()
        {
            var token = SignUp("ws.thumb.user@heart.example");
            OpenGallery("ws.thumb.user@heart.example");
            OpenWorkspaceInfo();
            var image = ImageFile("workspace.png");

            app.Do("click avatar-edit-icon");
            // An empty reply from "pick" means the player fed the file to the picker the edit icon
            // opened. Failures reply with text, such as the "error" seen in the licence test.
            Assert.Equal("", app.Player.Execute($"pick \"{image}\""));

            // Waits until the workspace has a non-empty thumbnail file id. It then checks that the
            // stored file's checksum matches the local image.
            Assert.True(app.Player.WaitUntil(() => (string)Workspace(WorkspaceId, token)["thumbnail_file"] is { Length: > 0 } id &&
                (string)app.Api("GET", "files/" + id, token: token)["file"]["checksum"] == Checksum(image)));
        }

        [Fact]
        public void AddMemberByEmail()
        {
            var token = SignUp("ws.add.owner@heart.example");
            SignUp("ws.add.member@heart.example");
            OpenGallery("ws.add.owner@heart.example");
            OpenWorkspaceInfo();

            app.Do("type workspace-add-user-email ws.add.member@heart.example", "click workspace-add-user");

            Assert.True(ResultShows("User added successfully."));
            // No role was chosen in the panel, and the server records the added account as
            // "member".
            Assert.Equal("member", RoleOf(WorkspaceId, "ws.add.member@heart.example", token));
        }

        [Fact]
        public void ChangeAMembersRole()
        {
            var token = SignUp("ws.role.owner@heart.example");
            var workspaceId = AddMember(PersonalWorkspace(token), "ws.role.member@heart.example", "member", token);
            OpenGallery("ws.role.owner@heart.example");
            OpenWorkspaceInfo();

            // The dropdown shows "Admin", while the server stores the role as lower-case "admin".
            app.Do("select workspace-member-role-dropdown Admin");

            Assert.True(ResultShows("User role edited successfully."));
            Assert.Equal("admin", RoleOf(workspaceId, "ws.role.member@heart.example", token));
        }

        [Fact]
        public void RemoveAMember()
        {
            var token = SignUp("ws.remove.owner@heart.example");
            var workspaceId = AddMember(PersonalWorkspace(token), "ws.remove.member@heart.example", "member", token);
            OpenGallery("ws.remove.owner@heart.example");
            OpenWorkspaceInfo();

            app.Do("click workspace-member__remove-member-button");

            Assert.True(app.Player.WaitUntil(() => RoleOf(workspaceId, "ws.remove.member@heart.example", token) == null));
        }

        [Fact]
        public void AnAdminLeavesAWorkspace()
        {
            var ownerToken = SignUp("ws.leave.owner@heart.example");
            // The owner creates "Shared Lab" and adds the second account as admin. That admin then
            // logs in and switches to the workspace.
            AddMember(NewWorkspace("Shared Lab", ownerToken), "ws.leave.admin@heart.example", "admin", ownerToken);
            OpenGallery("ws.leave.admin@heart.example");
            app.Do("select gallery-workspace-dropdown Shared Lab");
            Assert.True(WorkspaceLoaded("Shared Lab"));
            OpenWorkspaceInfo();

            app.Do("click workspace-leave");

            Assert.True(ResultShows("Removed self from workspace successfully."));
            // Checks with the admin's own token that the workspace is no longer listed for that
            // account.
            Assert.Null(WorkspaceNamed("Shared Lab", app.ApiToken("ws.leave.admin@heart.example")));
        }

        [Fact]
        public void TheOwnerDeletesAWorkspace()
        {
            var token = SignUp("ws.delete.owner@heart.example");
            NewWorkspace("Doomed Lab", token);
            OpenGallery("ws.delete.owner@heart.example");
            app.Do("select gallery-workspace-dropdown Doomed Lab");
            Assert.True(WorkspaceLoaded("Doomed Lab"));
            OpenWorkspaceInfo();

            app.Do("click workspace-delete");

            // After the delete, the dropdown drops the entry and some other workspace is loaded.
            // The server check below confirms the workspace itself is gone.
            Assert.True(app.Player.WaitUntil(() => !app.Find<DropdownField>("gallery-workspace-dropdown").choices.Contains("Doomed Lab")));
            Assert.True(WorkspaceLoaded());
            Assert.Null(WorkspaceNamed("Doomed Lab", token));
        }

        [Fact]
        public void OnlyOwnersAndAdminsSeeTheWorkspaceControls()
        {
            var ownerToken = SignUp("ws.rules.owner@heart.example");
            AddMember(NewWorkspace("Members Lab", ownerToken), "ws.rules.member@heart.example", "member", ownerToken);
            OpenGallery("ws.rules.member@heart.example");

            app.Do("select gallery-workspace-dropdown Members Lab");
            Assert.True(WorkspaceLoaded("Members Lab"));
            // A fixed pause is used because the test asserts absence, and polling cannot show that
            // an element never appears.
            app.Player.Wait(0.2);
            Assert.Null(UiDriver.Find("workspace-info-item"));
            Assert.Null(UiDriver.Find("workspace-setting"));

            // Switches to any workspace other than "Members Lab", where this account has the
            // controls. That shows the rules depend on the role in each workspace, not on the
            // account.
            app.Do("select gallery-workspace-dropdown " + app.Find<DropdownField>("gallery-workspace-dropdown").choices.First(c => c != "Members Lab"));
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("workspace-setting") != null));
            app.Do("click workspace-setting");
            Assert.NotNull(UiDriver.Find("workspace-delete"));
            Assert.NotNull(UiDriver.Find("workspace-add-user"));
        }

        [Fact]
        public void EditWorkspacePanelAddsAMemberWithARole()
        {
            var token = SignUp("ws.edit.owner@heart.example");
            SignUp("ws.edit.admin@heart.example");
            OpenGallery("ws.edit.owner@heart.example");

            // This panel's role dropdown takes the lower-case "admin", unlike the info panel's
            // "Admin".
            app.Do("click workspace-edit-button", "type member-email-field ws.edit.admin@heart.example",
                "select role-dropdown admin", "click add-member-button");

            Assert.True(app.Player.WaitUntil(() => RoleOf(WorkspaceId, "ws.edit.admin@heart.example", token) == "admin"));
        }

        [Fact]
        public void AccountSettingsChangeTheProfileAndPicture()
        {
            var token = SignUp("ws.account.user@heart.example");
            OpenGallery("ws.account.user@heart.example");
            var image = ImageFile("avatar.png");
            // The gallery's document lies above the account panel: its spinner covers the panel until the cards are loaded.
            app.Player.Wait(0.1);

            // Each field is unlocked by clicking its edit icon before typing, and the thumbnail
            // icon opens the file picker used next.
            app.Do("click edit-display-name-icon", "type display-name-value Dr Ada Lee",
                "click edit-email-icon", "type email-value ws.account.renamed@heart.example",
                "click edit-professional-icon", "type professional-value Cardiologist",
                "click edit-institution-icon", "type institution-value Heart Centre",
                "click account-thumbnail-edit-icon");
            Assert.Equal("", app.Player.Execute($"pick \"{image}\""));

            // A single poll waits until every edited field and the new picture are on the server
            // together. The picture is checked by its file's checksum.
            Assert.True(app.Player.WaitUntil(() => app.Api("GET", "users", token: token)["data"] is var user &&
                (string)user["display_name"] == "Dr Ada Lee" && (string)user["email"] == "ws.account.renamed@heart.example" &&
                (string)user["professional_title"] == "Cardiologist" &&
                (string)user["institution"] == "Heart Centre" &&
                (string)user["thumbnail_file"] is { Length: > 0 } fileId &&
                (string)app.Api("GET", "files/" + fileId, token: token)["file"]["checksum"] == Checksum(image)));
            // The account now logs in with its new email.
            Assert.NotNull(app.ApiToken("ws.account.renamed@heart.example"));
        }

        [Fact]
        public void LeftMenuSwitchesSectionsAndLogsOut()
        {
            SignUp("ws.menu.user@heart.example");
            OpenGallery("ws.menu.user@heart.example", rememberMe: true);
            try
            {
                app.Do("click curricula-item");
                Assert.NotNull(UiDriver.Find("gallery-curricula-section"));
                Assert.Null(UiDriver.Find("gallery-projects-section"));
                app.Do("click projects-item");
                Assert.NotNull(UiDriver.Find("gallery-projects-section"));
                Assert.Null(UiDriver.Find("gallery-curricula-section"));
                app.Do("click left-menu-collapse-button");
                // The collapse state is kept in the session's gallery scene data, not only in the
                // view.
                Assert.True(AppSession.GallerySceneData.isCollapsed);

                app.Do("click logout-item");

                Assert.True(app.Player.WaitUntil(() => SceneManager.GetActiveScene().name == "DravinorLogin"), string.Join("\n", EngineLoop.Log));
                Assert.Null(AppSession.CurrentUser);
                // With remember-me on, logging out clears the session's user but leaves the stored
                // access token set.
                Assert.NotEqual("", AppPreferences.User.Login.AuthAccessToken.Get());
                // After a second, the app is still on the login scene, so the kept token does not
                // log the account straight back in.
                app.Player.Wait(1);
                Assert.Equal("DravinorLogin", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // A new launch starts with the flag down; this process lives on for the next tests.
                AppSession.IsLoggedOutFromGallery = false;
            }
        }

        [Fact]
        public void TheLicenceStaysUntilTheUserAgrees()
        {
            SignUp("ws.licence.user@heart.example");
            LogIn("ws.licence.user@heart.example");
            // The Yes button cannot be found before the agreement toggle is switched on.
            Assert.Null(UiDriver.Find("YesButton"));
            // The dialog's background covers the gallery and its account panel: a click there reaches nothing.
            Assert.StartsWith("error", app.Player.Execute("click workspace-info-item"));
            Assert.Contains("covered by", app.Player.Execute("click edit-display-name-icon"));
            Assert.Null(UiDriver.Find("workspace-info-panel-close"));

            // Agreeing takes both steps, the toggle and then the Yes button, after which the panel
            // is removed.
            app.Do("toggle license-agreement-toggle", "click YesButton");
            Assert.Null(UiDriver.Find("LicensePanel"));
            OpenWorkspaceInfo();

            // Logs in again, keeping stored preferences, to show that the agreement persists and
            // the panel stays away.
            LogIn("ws.licence.user@heart.example", clearPrefs: false);
            Assert.True(WorkspaceLoaded());
            Assert.Null(UiDriver.Find("LicensePanel"));
        }

        [Fact]
        public void DecliningTheLicenceQuitsTheApp()
        {
            SignUp("ws.decline.user@heart.example");
            LogIn("ws.decline.user@heart.example");

            app.Do("click NoButton");

            // Declining asks the player to quit. The panel stays in place meanwhile, and the
            // gallery is never reached.
            Assert.True(app.Player.WaitUntil(() => app.Player.QuitRequested));
            Assert.NotNull(UiDriver.Find("LicensePanel"));
        }

        [Fact]
        public void TheLicenceIsDownloadedToTheDownloadsFolder()
        {
            SignUp("ws.download.user@heart.example");
            LogIn("ws.download.user@heart.example");
            var pdf = Path.Combine(AppFixture.WorkDir, "Downloads", "Obvanex-EULA-v0.1.pdf");
            // An earlier copy is removed so that the wait below proves this click wrote the file.
            if (File.Exists(pdf))
                File.Delete(pdf);

            app.Do("click license-download-button");

            Assert.True(app.Player.WaitUntil(() => File.Exists(pdf)));
            // A PDF file begins with the "%PDF" header.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            Assert.NotNull(UiDriver.Find("LicensePanel"));
        }

        [Fact]
        public void AWorkspaceNamedWithAnAtShowsTheStudioInquiry()
        {
            var token = SignUp("ws.studio.user@heart.example");
            NewWorkspace("studio@obvanex", token);
            OpenGallery("ws.studio.user@heart.example");
            // The inquiry panel is absent while the account's own workspace is loaded.
            Assert.Null(UiDriver.Find("submit-studio-inquiry"));

            app.Do("select gallery-workspace-dropdown studio@obvanex");
            Assert.True(WorkspaceLoaded("studio@obvanex"));
            // The panel only appears once the workspace whose name contains "@" is loaded.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("submit-studio-inquiry") != null));

            app.Do("click submit-studio-inquiry");
            // Clicking submit opens a web address, which the engine loop records in OpenedUrls
            // instead of launching a browser.
            Assert.Contains("https://www.product.example/", EngineLoop.OpenedUrls);
        }
    }
}
