/*
 * Drives the gallery page: it builds one card controller per project of the current user's active
 * workspace and owns the side panels as sub-controllers. Init creates the panels once. On each
 * model change, UpdateOnChange subscribes again to the current user and active workspace, loading
 * any newly seen one, toggles the spinner and rebuilds all project cards. Cards are built only
 * once the workspace has loaded, and a workspace whose name contains '@' gets an inquiry panel
 * instead. Choosing another workspace in the view sets it active on the user model, and the next
 * RegisterModels pass picks that up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dravinor.Base;
using Dravinor.Collections;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Controller dedicated to user-customizable project gallery page. It is meant to orchestrate model
    /// and view for gallery with active Workspace. Users can edit, select or create new workspaces, and
    /// projects are  displayed in same gallery.
    /// </summary>
    public class GalleryWorkspaceController : Controller <GalleryWorkspaceView>, ISceneController
    {
        /// <summary>
        /// Its visual tree is the template each ProjectCardController clones for its card.
        /// </summary>
        [SerializeField]
        private UIDocument projectButtonUIDocument;

        [SerializeField]
        public UIDocument curriculaCardUIDocument;

        [SerializeField]
        public UIDocument curriculaProjectCardUIDocument;

        // A dictionary to associate each tab button with its corresponding UI Document
        private readonly Dictionary<string, UIDocument> uIDocumentReferences = new Dictionary<string, UIDocument>();
        public Dictionary<string, UIDocument> UiDocumentReferences { get => uIDocumentReferences; }

        /// <summary>
        /// Last user and workspace seen by RegisterModels; comparing against them means a model is
        /// subscribed and loaded only when the session's instance changes.
        /// </summary>
        UserModel userModel;
        WorkspaceModel currentWorkspace;

        protected override void Init()
        {
            // Sub-controllers are created once here; EditWorkspace later finds the edit panel
            // among them.
            CreateSubControllers();
        }

        protected override void UpdateOnChange()
        {
            // Registering again first lets a newly chosen user or active workspace be subscribed
            // before the cards are rebuilt from it.
            RegisterModels();
            if (ModelDataIsLoading) View.ShowSpinner();
            else View.HideSpinner();
            // Cards are rebuilt from scratch on every change, not patched.
            SetUpProjectCards();
        }

        protected override GalleryWorkspaceView InstantiateView()
        {
            return new GalleryWorkspaceView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
            // Only sets the user's active workspace; the subscription switches when RegisterModels
            // next runs and sees a different ActiveWorkspace.
            View.EvtSelectedWorkspaceChanged += (workspaceName) =>
            {
                userModel.SetActiveWorkspaceByName(workspaceName); 
            };
            View.EvtWorkspaceEditingRequested += EditWorkspace;
            View.EvtSubmitStudioInquiry += SubmitStudioInquiry;
            View.EvtReloadWorkspace += ReloadWorkspace;
        }

        protected override void RegisterModels()
        {
            // This is a reference comparison: a different CurrentUser instance is subscribed and
            // loaded, while the same instance is left alone. Load is skipped when the user is
            // null.
            if (userModel != AppSession.CurrentUser)
            {
                userModel = AppSession.CurrentUser;
                SubscribeTo(userModel);
                userModel?.Load();
            }

            if (currentWorkspace != userModel?.ActiveWorkspace)
            {
                currentWorkspace = userModel?.ActiveWorkspace;
                // The workspace is loaded only when SubscribeTo returns true and the workspace is
                // not already loading, so a load in progress is not restarted.
                if (SubscribeTo(currentWorkspace) && currentWorkspace.LoadStatus != LoadStatus.Loading)
                    currentWorkspace?.Load();
            }
        }

        private void SetUpProjectCards()
        {
            // The inquiry panel is hidden first, so it stays visible only when the '@' branch
            // below shows it again.
            View.HideInquiryPanel();
            // Cleanup
            foreach (var projectCardController in GetSubcontrollersOfType<ProjectCardController>())
                projectCardController.View.Cleanup();
            // Card views are cleaned up before their controllers are destroyed.
            DestroySubcontrollers<ProjectCardController>();

            // Creation
            var currentWorkspace = this.GetSubscribed<WorkspaceModel>();
            // Reads the subscribed workspace, shadowing the field. While it is missing or still
            // loading, the gallery is left with no cards.
            if (currentWorkspace != null && currentWorkspace.IsLoaded)
            {
                // Example: a workspace named 'a@b' shows the inquiry panel and gets no cards,
                // while a name without '@' gets one card per entry in ProjectList, each observing
                // its project.
                if (!currentWorkspace.Name.ToLower().Contains("@"))
                {
                    View.ClearProjectCards();
                    foreach (var project in currentWorkspace.ProjectList)
                        Create<ProjectCardController>(parentController: this, primaryUIDocument: projectButtonUIDocument, observable: project);
                }
                else
                {
                    View.ShowInquiryPanel();
                }
            }
        }

        void EditWorkspace()
        {
            // Only EditWorkspacePanelController sub-controllers that already exist are shown; with
            // none, nothing happens.
            foreach (var editWorkspacePanel in GetSubcontrollersOfType<EditWorkspacePanelController>())
                editWorkspacePanel.View.ShowPanel();
        }

        // Method to refresh incrementally project card order
        public void RefreshProjectCardSortOrder()
        {
            // Called by each ProjectCardController when its view finishes loading, so the order is
            // refreshed as cards arrive.
            View.IncrementalCheckIfAllSubviewLoaded();
        }

        public void ReloadWorkspace()
        {
            var currentWorkspace = GetSubscribed<WorkspaceModel>();
            // forceReload: true fetches again even when the workspace is already loaded.
            currentWorkspace?.Load(forceReload: true);
        }
        
        // Method to send an HTML email through the SMTP server
           public void SendEmail(string toEmail, string subject, string body)
        {
            // The sender and its app password are settings, so the client holds no password.
            string fromEmail = System.Environment.GetEnvironmentVariable("OBVANEX_SMTP_SENDER") ?? "sender@mailer.example";
            // Either setting may be unset: the sender falls back to a fixed address and the host
            // below to a fixed server, while the password stays null.
            string appPassword = System.Environment.GetEnvironmentVariable("OBVANEX_SMTP_PASSWORD");


            // Create SMTP client
            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(System.Environment.GetEnvironmentVariable("OBVANEX_SMTP_HOST") ?? "smtp.gmail.com")
            {
                Port = 587,
                Credentials = new System.Net.NetworkCredential(fromEmail, appPassword),
                EnableSsl = true
            };

            // Create mail message
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage
            {
                From = new System.Net.Mail.MailAddress(fromEmail),
                Subject = subject,
                Body = body,
                IsBodyHtml = true
            };
            // The message goes to a single recipient.
            mail.To.Add(toEmail);

            // Only SmtpException is caught and logged. Send is synchronous, so the caller waits
            // for the server exchange to finish.
            try
            {
                // Send email
                smtp.Send(mail);
                Debug.Log("Email sent successfully!");
            }
            catch (System.Net.Mail.SmtpException ex)
            {
                Debug.LogError("Failed to send email: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates eleven panels, all sharing this page's UIDocument and created without an
        /// observable list.
        /// </summary>
        private void CreateSubControllers()
        {
            Create <ShareProjectPanelController> (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <ProjectInfoController>       (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <CurriculaLessonInfoController>(parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <WorkspaceInfoController>     (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <CreateProjectController>     (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <CurriculaController>         (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <CreateCurriculaController>   (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <AddAssetPanelController>     (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <EditWorkspacePanelController>(parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <CreateWorkspacePanelController>(parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
            Create <LicensePanelController>      (parentController: this, primaryUIDocument: primaryUIDocument, observableList: null);
        }
        /// <summary>
        /// Raised by the view's submit action: it sends the notification email, then opens a web
        /// page in the browser.
        /// </summary>
        public void SubmitStudioInquiry()
        {
            // The user's name is HTML-encoded because SendEmail sends the body as HTML.
            SendEmail("contact@company.example", "Obvanex Studio Inquiry", "Obvanex Studio inquiry submitted by user with email: " + System.Net.WebUtility.HtmlEncode(AppSession.CurrentUser.Name));
            Application.OpenURL("https://www.product.example/");
        }
    }
}
