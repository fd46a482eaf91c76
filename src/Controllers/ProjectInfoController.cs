/*
 * Shows the details of one project and lets the user share it with another of their workspaces.
 * The project comes from the session's current project on first registration, or from
 * ResubsribeToProject, which swaps in a new project and redraws the panel at once. Sharing runs as
 * a sequential task: it puts the share button into a loading state, runs the share request with
 * write access, clears the loading state and reports success. Failures are reported by the
 * request's error callback.
 */
using Dravinor.Networking;
using Dravinor.Models;
using UnityEngine;
using Dravinor.Views;
using Dravinor.Collections;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Dravinor.Controllers;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using FileMode = System.IO.FileMode;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Controller supporting the project information panel, including sharing the project with another workspace.
    /// </summary>
    public class ProjectInfoController : Controller<ProjectInfoView>
    {
        private ProjectModel project;

        protected override void Init()
        {
        }

        protected override void RegisterModels()
        {
            // Filled only when unset, so a project chosen through ResubsribeToProject survives
            // later registration passes.
            if (project == null)
                project = AppSession.CurrentProject;
            
            if (project != null)
                SubscribeTo(project);

            SubscribeTo(AppSession.CurrentUser);
        }

        private void ShareProjectWithWorkspace(string selectedShareWorkspaceName)
        {
            // The target workspace is matched by name among the current user's workspaces; an
            // unknown name, or no project, ends the call with no message.
            var toWorkspaceModel = AppSession.CurrentUser.WorkspaceList.GetItemByName(selectedShareWorkspaceName);
            var projectModel = project;
            if (toWorkspaceModel == null || projectModel == null)
                return;

            // Access is always "write" here. On a failed request, the callback shows the
            // response's detail field, or a generic failure text when that field is absent.
            var copyTask = projectModel.ShareWithWorkspace(toWorkspaceModel.Id, "write", (WebRequest webRequestArgs) => 
            {
                var responseText = webRequestArgs.GetResultField<string>("detail");
                View.DisplayShareLabelMessage(responseText ?? "Project shared failed", false);
            });

            var seqTask = new SequentialTask
            (
                () => View.SetShareProjectButtonLoading(true),
                copyTask
            ).Then(() => View.SetShareProjectButtonLoading(false))
            .Then(
                (ProgressTracker tracker) =>
                {
                    // Only success is shown here, because a failure was already reported by the
                    // error callback above.
                    if (tracker.IsSuccessful)
                        View.DisplayShareLabelMessage("Project shared successfully", true);
                }
            );

            seqTask.Start();
        }

        public void ResubsribeToProject(string projectId)
        {
            // An empty id or no current workspace is ignored. An id that is not found yields null,
            // which the overload below also ignores.
            if (string.IsNullOrEmpty(projectId) || AppSession.CurrentWorkspace == null)
                return;
            
            var newProject = AppSession.CurrentWorkspace.GetProjectById(projectId);
            ResubsribeToProject(newProject);
        }

        public void ResubsribeToProject(ProjectModel project)
        {
            if (project != null)
            {
                this.project = project;
                SubscribeTo(this.project);
                // The share section starts hidden each time a project is opened.
                View.DisplayShareSection(false);
                View.Show();
                // Show hides the role-gated controls until the project is displayed; the project
                // is displayed at once, since opening the project already shown raises no change.
                View.Display(this.project);
            }
        }

        protected override ProjectInfoView InstantiateView()
        {
            // The view receives this controller as well as the document.
            return new ProjectInfoView(primaryUIDocument, this);
        }

        protected override void RegisterViewEvents()
        {
            View.EvtShareProjectWithWorkspace += ShareProjectWithWorkspace;
        }

        protected override void UpdateOnChange()
        {

        }

        protected override void UpdatePerFrame()
        {
        }
    }
}
