/*
 * Backs the share panel: sharing a project of the current workspace with another workspace at a
 * chosen access level, and copying a portal or embed link for it to the system clipboard. Projects
 * are looked up by id in the current workspace, and an unknown id ends the action silently.
 * Sharing runs as a sequential task that wraps the request in the share button's loading state,
 * then shows success or the tracker's first error. Each copy asks for a shared token, builds the
 * link from it through PublicPortal, and writes it to the clipboard in the token request's
 * callback.
 */
using System.Collections.Generic;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using static UnityEngine.GUIUtility;
using static Dravinor.Networking.PublicPortal;

namespace Dravinor.Controllers
{
    public class ShareProjectPanelController : Controller<Views.ShareProjectPanelView>
    {
        protected override void Init()
        {

        }

        protected override void RegisterModels()
        {

        }

        protected override Views.ShareProjectPanelView InstantiateView()
        {
            return new Views.ShareProjectPanelView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
            View.EvtShareProjectButtonClicked += ShareProjectWithWorkspace;
            View.EvtCopyPortalLinkClicked += CopyPortalLinkToClipboard;
            View.EvtCopyEmbedLinkClicked += CopyEmbedLinkToClipboard;
        }

        protected override void UpdateOnChange() { }
        protected override void UpdatePerFrame() { }

        private void ShareProjectWithWorkspace(string workspaceName, string accessLevel, string projectId)
        {
            // The target is found by name among the user's workspaces and the project by id in the
            // current workspace; if either is missing, the call stops here with no message.
            var toWorkspaceModel = AppSession.CurrentUser.WorkspaceList.GetItemByName(workspaceName);
            var projectModel = AppSession.CurrentWorkspace.ProjectList.GetItemById(projectId);
            if (toWorkspaceModel == null || projectModel == null)
                return;

            // The order is loading on, share request, loading off, then the message, so the button
            // is restored before the outcome is shown.
            var seqTask = new SequentialTask
            (
                () => View.SetShareProjectButtonLoading(true),
                projectModel.ShareWithWorkspace(toWorkspaceModel.Id, accessLevel)
            ).Then(() => View.SetShareProjectButtonLoading(false))
            .Then(
                (ProgressTracker tracker) =>
                {
                    // On failure, the tracker's first error is shown as the message.
                    if (tracker.IsSuccessful)
                        View.DisplayShareLabelMessage("Project copied successfully");
                    else
                        View.DisplayShareLabelMessage(tracker.FirstError);
                }
            );

            seqTask.Start();
        }

        // Method to copy the embed link to clipboard
        private void CopyEmbedLinkToClipboard(string projectId)
        {
            // An id not in the current workspace ends the call before the button enters its
            // loading state.
            var projectModel = AppSession.CurrentWorkspace.ProjectList.Find(w => w.Id == projectId);
            if (projectModel == null)
                return;

            // The loading state is cleared only inside the callback, after the clipboard is
            // written.
            View.SetCopyEmbedButtonLoading(true);
            projectModel.GetSharedToken(webRequest =>
            {
                // The message is shown when the callback starts, before the token is read from the
                // response's data object.
                View.DisplayCopyLabelMessage("Embed link copied to clipboard");
                var data = webRequest.GetResultField<JObject>("data");

                // The token is looked up under the key "token" within the data object.
                var token = data.SearchField<string>(new List<string> { "token" });
                // systemCopyBuffer is GUIUtility's clipboard, imported statically; the embed URL
                // form is built here.
                systemCopyBuffer = PublicPortal.GetEmbeddedUrl(token);

                View.SetCopyEmbedButtonLoading(false);
            }).StartAsCoroutine();
        }

        // Method to copy the portal link to clipboard
        private void CopyPortalLinkToClipboard(string projectId)
        {
            var projectModel = AppSession.CurrentWorkspace.ProjectList.Find(w => w.Id == projectId);
            if (projectModel == null)
                return;

            View.SetCopyPortalButtonLoading(true);
            projectModel.GetSharedToken(webRequest =>
            {
                View.DisplayCopyLabelMessage("Portal link copied to clipboard");
                var data = webRequest.GetResultField<JObject>("data");

                var token = data.SearchField<string>(new List<string> { "token" });
                // Same flow as the embed copy, but this one builds the plain portal URL.
                systemCopyBuffer = PublicPortal.GetUrl(token);

                View.SetCopyPortalButtonLoading(false);
            }).StartAsCoroutine();
        }
        
    }
}
