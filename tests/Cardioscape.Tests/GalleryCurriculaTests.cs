/*
 * Drives the player through the curricula tab of the gallery and checks each lesson action against
 * both the screen and the server's record. Every test starts from the Lesson helper. It signs up a
 * fresh account, seeds three projects with one asset each and a lesson holding only the first two,
 * then logs in and opens the curricula tab. The third project stays out of the lesson so tests can
 * add it later. Server state is read back through GalleryLab, and any check that depends on the
 * app catching up polls with WaitUntil instead of asserting once.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// The curricula of the gallery, from the player: lesson cards, create, rename, notes, the
    /// projects of a lesson, download, launch and delete.
    /// </summary>
    [Collection("app")]
    public class GalleryCurriculaTests
    {
        /// <summary>
        /// One running player, injected by xUnit and shared by every class in the "app" collection,
        /// whose tests run one at a time against it; each test therefore uses its own sign-up email
        /// to keep accounts and workspaces apart.
        /// </summary>
        private readonly AppFixture app;

        public GalleryCurriculaTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// An account with three projects (a mesh, a photo, a video) and a lesson holding the
        /// first two, looking at the curricula.
        /// </summary>
        private (GalleryLab Lab, string Lesson, string[] Projects) Lesson(string email)
        {
            // A new email gives a new account with its own workspace, so projects seeded by other
            // tests are not in it.
            var lab = GalleryLab.SignUp(app, email);
            string[] projects =
            {
                lab.Project("Atrium", "", lab.Asset("surface", "Segmented", "Atrium mesh", GalleryFiles.Obj)),
                lab.Project("Ventricle", "", lab.Asset("multimedia", "Image", "Ventricle photo", GalleryFiles.Png)),
                lab.Project("Valve", "", lab.Asset("multimedia", "Video", "Valve clip", GalleryFiles.Mp4)),
            };
            // The lesson lists Atrium then Ventricle, and that order is what the project_ids
            // checks below compare against.
            var lesson = lab.Collection("Chambers", "The four chambers", projects[0], projects[1]);
            // Three cards, because all three projects show in the project view before the tab is
            // switched.
            lab.OpenGallery(3);
            app.Do("click curricula-item");
            // Waiting on the lesson title confirms the tab switched and the one lesson rendered
            // before any lesson button is clicked.
            Assert.True(app.Player.WaitUntil(() => GalleryLab.Text("curricula-title") == "Chambers"));
            return (lab, lesson, projects);
        }

        /// <summary>
        /// Ids in the order the server stores them, so SequenceEqual checks the order as well as
        /// which projects are in the lesson.
        /// </summary>
        private string[] LessonProjects(GalleryLab lab, string lesson) =>
            lab.CollectionOnServer(lesson)["project_ids"].Select(id => (string)id).ToArray();

        /// <summary>
        /// The shown project row of the lesson details whose name field holds this name.
        /// </summary>
        private VisualElement ProjectRow(GalleryLab lab, string projectName)
        {
            VisualElement row = null;
            // Polled because the details panel rebuilds its rows after each change; the matching
            // row is captured inside the lambda, and the wait fails with the project name if no
            // row appears.
            Assert.True(app.Player.WaitUntil(() => (row = lab.Shown("curricula-project-item")
                .FirstOrDefault(r => GalleryLab.FieldText(r.Q("project-item-label")) == projectName)) != null), $"no project row {projectName}");
            return row;
        }

        [Fact]
        public void LessonCardsShowTheLessonAndOpenItsProjects()
        {
            var (lab, _, _) = Lesson("lesson.cards@gallery-curricula.example");

            Assert.Equal("The four chambers", GalleryLab.Text("curricula-description"));
            // Only the two lesson projects are listed, in lesson order; Valve is not in the
            // lesson.
            Assert.Equal(new[] { "Atrium", "Ventricle" }, lab.Shown("curricula-project-name").Select(n => n.Q<Label>().text));
            // The card shows one icon per asset type present: Atrium's mesh gives surface,
            // Ventricle's photo gives multimedia, and no lesson project has a volumetric asset.
            Assert.True(UiDriver.IsShown(lab.Shown("curricula-lesson-card").Single().Q("curricula-surface-icon")));
            Assert.True(UiDriver.IsShown(lab.Shown("curricula-lesson-card").Single().Q("curricula-multimedia-icon")));
            Assert.False(UiDriver.IsShown(lab.Shown("curricula-lesson-card").Single().Q("curricula-volumetric-icon")));
            // One lesson, holding two projects.
            Assert.Equal("1", GalleryLab.Text("total-lesson-label"));
            Assert.Equal("2", GalleryLab.Text("total-project-label"));

            // Index 1 is the second listed project, Ventricle, so the drawer that opens must carry
            // that name.
            lab.Click(lab.Shown("curricula-wrapper").ElementAt(1));
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("project-info-drawer") != null && app.Value("edit-name-field") == "Ventricle"));
        }

        [Fact]
        public void CreateCurriculumSendsItsTypeAndProjectOrder()
        {
            var (lab, _, projects) = Lesson("lesson.create@gallery-curricula.example");

            // Each search narrows the picker to one project before it is toggled, so toggling
            // Valve then Atrium sets the lesson's project order.
            app.Do("click create-curricula-item", "type curricula-name-input-field Valves", "type curricula-notes-input-field Inflow and outflow",
                "click create-curricula-next",
                "type curricula-search-project Valve", "toggle project-item",
                "type curricula-search-project Atrium", "toggle project-item",
                "click create-curricula-done");

            JToken created = null;
            // Polls the workspace details until a list named Valves exists and keeps it for the
            // checks below.
            Assert.True(app.Player.WaitUntil(() => (created = lab.Details()["project_lists"].FirstOrDefault(l => (string)l["name"] == "Valves")) != null));
            Assert.Equal("Inflow and outflow", (string)created["description"]);
            Assert.Equal("curricula", (string)created["list_type"]);
            // Valve was toggled first, so it leads: the third project, then the first.
            Assert.Equal(new[] { projects[2], projects[0] }, created["project_ids"].Select(id => (string)id));
            Assert.True(app.Player.WaitUntil(() => lab.Shown("curricula-title").Any(t => ((Label)t).text == "Valves")));
            // The app's copy of the new lesson ends saved, under the server's id.
            var valves = Dravinor.AppSession.CurrentWorkspace.CollectionList.Single(c => c.Name == "Valves");
            // Polled because the save can finish after the title shows; only a saved copy is
            // expected to carry the server's id.
            Assert.True(app.Player.WaitUntil(() => valves.SaveStatus == Dravinor.Models.SaveStatus.SavedToServer));
            Assert.Equal((string)created["id"], valves.Id);
        }

        [Fact]
        public void LessonDetailsRenameAndDescribeTheLesson()
        {
            var (lab, lesson, _) = Lesson("lesson.rename@gallery-curricula.example");

            // Opens the lesson details and edits name and notes in turn; no save button is
            // pressed, so the edits must reach the server on their own.
            app.Do("click lesson-open-btn",
                "click curricula-edit-project-name", "type curricula-edit-name-field Heart chambers",
                "click curricula-edit-project-notes", "type curricula-edit-notes-field Atria and ventricles");

            // Both fields are read in one condition, so the wait ends only once both edits have
            // reached the server.
            Assert.True(app.Player.WaitUntil(() =>
                (string)lab.CollectionOnServer(lesson)["name"] == "Heart chambers" &&
                (string)lab.CollectionOnServer(lesson)["description"] == "Atria and ventricles"));
            Assert.True(app.Player.WaitUntil(() => GalleryLab.Text("curricula-title") == "Heart chambers"));
        }

        [Fact]
        public void LessonDetailsAddRemoveAndReorderProjects()
        {
            var (lab, lesson, projects) = Lesson("lesson.projects@gallery-curricula.example");

            // Adds the one project not yet in the lesson through the details' search.
            app.Do("click lesson-open-btn", "click add-project-to-curricula-lesson",
                "type curricula-info-search-project Valve", "toggle project-item", "click curricula-info-done");
            // Valve is appended, giving Atrium, Ventricle, Valve, which is the projects array in
            // order.
            Assert.True(app.Player.WaitUntil(() => LessonProjects(lab, lesson).SequenceEqual(projects)));

            // Opens the details again to reach the lesson's project rows.
            app.Do("click lesson-open-btn");
            // Deleting Ventricle's row leaves the first and third projects.
            lab.Click(ProjectRow(lab, "Ventricle").Q("project-item-delete"));
            Assert.True(app.Player.WaitUntil(() => LessonProjects(lab, lesson).SequenceEqual(new[] { projects[0], projects[2] })));

            // Dragging Valve's row onto Atrium's moves Valve ahead, so the server order and the
            // shown names both become Valve, Atrium.
            UiDriver.Drag(ProjectRow(lab, "Valve"), ProjectRow(lab, "Atrium"));
            Assert.True(app.Player.WaitUntil(() => LessonProjects(lab, lesson).SequenceEqual(new[] { projects[2], projects[0] })));
            Assert.True(app.Player.WaitUntil(() => lab.Shown("curricula-project-name").Select(n => n.Q<Label>().text).SequenceEqual(new[] { "Valve", "Atrium" })));
        }

        [Fact]
        public void DownloadFetchesEveryProjectOfTheLesson()
        {
            // Only the download's effect on the app's models is checked, so the returned tuple is
            // dropped.
            Lesson("lesson.download@gallery-curricula.example");

            app.Do("click lesson-download-btn");
            // The launch button appears once the download is done, so its presence marks
            // completion.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("lesson-launch-btn") != null));
            var lesson = Dravinor.AppSession.CurrentWorkspace.CollectionList.Single();
            // Atrium and Ventricle are in the lesson and must be downloaded; Valve, outside it,
            // must not be.
            Assert.All(lesson.ProjectList, project => Assert.True(project.IsDownloaded));
            Assert.All(Dravinor.AppSession.CurrentWorkspace.ProjectList.Where(p => !lesson.ProjectList.Contains(p)), project => Assert.False(project.IsDownloaded));
        }

        [Fact]
        public void LaunchOpensTheFirstProjectOfTheLessonInTheTheater()
        {
            // The lesson's projects are downloaded first, since launching is offered only once the
            // launch button exists.
            var (lab, lesson, projects) = Lesson("lesson.launch@gallery-curricula.example");
            app.Do("click lesson-download-btn");
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("lesson-launch-btn") != null));

            app.Do("click lesson-launch-btn");
            Assert.True(GalleryLab.TheaterOpened(app));
            // Launching sets the current collection to the lesson and the current project to its
            // first entry, Atrium.
            Assert.Equal(lesson, Dravinor.AppSession.CurrentCollection.Id);
            Assert.Equal(projects[0], Dravinor.AppSession.CurrentProject.Id);
            // The launched project's view count reaches 1 on the server.
            Assert.True(app.Player.WaitUntil(() => (int)lab.ProjectOnServer(projects[0])["view_count"] == 1));
        }

        [Fact]
        public void DeleteOnTheCardRemovesTheLesson()
        {
            var (lab, lesson, _) = Lesson("lesson.delete@gallery-curricula.example");

            // No confirmation is clicked here; the lesson must vanish from the server's
            // project_lists and its title from the screen.
            app.Do("click lesson-delete-btn");
            Assert.True(app.Player.WaitUntil(() => lab.CollectionOnServer(lesson) == null));
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("curricula-title") == null));
        }
    }
}
