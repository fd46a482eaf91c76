/*
 * Shows the signed-in user's profile in a read-only account panel. Init looks up the avatar, four
 * InputFields and a workspace ScrollView by their UXML names, then fills them straight from
 * AppSession.CurrentUser. DisplayUserInfo writes the profile fields, and DisplayWorkspace rebuilds
 * the list of workspace names as small labels. Data flows one way, from the session into the UI.
 * No callbacks are registered and Display does nothing, so the panel shows the user as they were
 * when Init ran.
 */
using Dravinor.Models;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.Collections;
using SimpleFileBrowser;
namespace Dravinor.Views
{
    /// <summary>
    /// This class handles operations for the account panel.
    /// </summary>
    public class AccountInfoPanelView: View
    {
        // Avatar
        const string AVATAR_THUMBNAIL           = "avatar-thumbnail";
        
        // User info
        const string DISPLAY_NAME_VALUE         = "display-name-value";
        /// <summary>
        /// Like the other name constants, this must match an element name in the panel's UXML, or
        /// the Q lookup in Init returns null and DisplayUserInfo throws when it writes the value.
        /// </summary>
        const string EMAIL_VALUE                = "email-value";
        const string PROFESSIONAL_VALUE         = "professional-value";
        const string INSTITUTION_VALUE          = "institution-value";

        // Tab list
        const string WORKSPACE_SCROLL_VIEW      = "workspace-scroll-view";

        /// <summary>
        /// Its background image is replaced only when the user has a thumbnail file.
        /// </summary>
        VisualElement avatarThumbnail;
        /// <summary>
        /// Rebuilt from scratch by DisplayWorkspace, so it holds only labels created there.
        /// </summary>
        ScrollView workspaceScrollView;

        /// <summary>
        /// The four profile fields are filled once from the session user and have no submit
        /// handlers here.
        /// </summary>
        InputField displayNameInput;
        InputField emailInput;
        InputField professionInput;
        InputField institutionInput;

        public event System.Action EvtUploadAvatar              = delegate { };

        /// <summary>
        /// Event for updating user information
        /// </summary>
        public event System.Action<string, string> EvtUpdateUserInfo    = delegate { };

        /// <summary>
        /// Constructor that takes a UIDocument as a parameter.
        /// </summary>
        /// <param name="uiDocument">The UIDocument of the View.</param>
        /// /// <param name="viewId">The viewId of the View. Default to null (auto-generate unique id)</param>
        /// /// <param name="rootVisualElementId">The name of the element to start traveling the UIToolkit visual element hierarchy.</param>
        public AccountInfoPanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        /// <summary>
        /// Constructor that takes a VisualElement as a parameter.
        /// </summary>
        /// <param name="rootVisualElement">The root VisualElement of a GameObject to create the UIDocument from.</param>
        /// <param name="viewId">The viewId of the View. Default to null (auto-generate unique id)</param>
        public AccountInfoPanelView(VisualElement rootVisualElement, string viewId = null): base(rootVisualElement, viewId)
        {
        }
        
        /// <summary>
        /// Constructor that takes a VisualTreeAsset as a parameter.
        /// </summary>
        /// <param name="visualTreeAsset">The VisualTreeAsset of an UXML for the View.</param>
        /// <param name="viewId">The viewId of the View. Default to null (auto-generate unique id)</param>
        public AccountInfoPanelView(VisualTreeAsset visualTreeAsset, string viewId = null): base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Initialize the controller.
        /// </summary>
        protected override void Init()
        {
            // Every lookup must succeed before the two Display calls below, which dereference
            // these fields without null checks.
            avatarThumbnail     = RootVisualElement.Q<VisualElement>(AVATAR_THUMBNAIL);
            displayNameInput    = RootVisualElement.Q<InputField>(DISPLAY_NAME_VALUE);
            emailInput          = RootVisualElement.Q<InputField>(EMAIL_VALUE);
            professionInput     = RootVisualElement.Q<InputField>(PROFESSIONAL_VALUE);
            institutionInput    = RootVisualElement.Q<InputField>(INSTITUTION_VALUE);

            // Looked up last among the elements, but before DisplayWorkspace, which clears and
            // fills it.
            workspaceScrollView = RootVisualElement.Q<ScrollView>(WORKSPACE_SCROLL_VIEW);
            
            // AppSession.CurrentUser must already be set when Init runs, since both calls read it
            // and its WorkspaceList.
            DisplayUserInfo(AppSession.CurrentUser);
            DisplayWorkspace(AppSession.CurrentUser.WorkspaceList);
        }

        /// <summary>
        /// Register events for elements. 
        /// </summary>
        protected override void RegisterCallbacks()
        {
        }

        /// <summary>
        /// Show account information in the dashboard header account popup window
        /// </summary>
        /// <param name="user">Current user information</param>
        void DisplayUserInfo(UserModel user)
        {
            // Without a thumbnail file the avatar keeps whatever background the UXML gives it.
            // Otherwise Load is called with the default user thumbnail as its argument.
            if(user.ThumbnailFile != null)
                avatarThumbnail.style.backgroundImage = user.ThumbnailFile.Load<Texture2D>(AppResource.DefaultUserThumbnail);

            // A null profile value is shown as "-", so an unset field displays a placeholder
            // instead of an empty box.
            displayNameInput.SetDefaultStringWithoutNotify(user.DisplayName ?? "-");
            emailInput.SetDefaultStringWithoutNotify(user.Email ?? "-");
            professionInput.SetDefaultStringWithoutNotify(user.ProfessionalTitle ?? "-");
            institutionInput.SetDefaultStringWithoutNotify(user.Institution ?? "-");
        }
        
        /// <summary>
        /// Display the list of workspaces of the current user belongs to (including the owned workspace)
        /// </summary>
        /// <param name="workspaces">List of workspaces that current user belongs to (including the owned workspace)</param>
        void DisplayWorkspace(SelectionList<WorkspaceModel> workspaces)
        {
            // Clearing first means repeated calls replace the list instead of appending duplicate
            // labels.
            workspaceScrollView.Clear();
            // One label per workspace, in the list's own order. An empty list leaves the scroll
            // view empty.
            workspaces.ForEach(
                workspace =>
                {
                    // Every entry gets the same fixed grey, opaque text in regular weight,
                    // whatever its workspace.
                    CustomLabel element = new CustomLabel
                    {
                        Text = workspace.Name,
                        TextColor = new Color(122f/255f,122f/255f,127f/255f, 1),
                        FontWeight = CustomLabel.FontWeightVariants.Regular,
                    };
                    // Small right and top margins keep neighbouring labels from touching.
                    element.style.marginRight = 2f;
                    element.style.marginTop = 2f;
                    element.Variant = CustomLabel.Variants.Small;
                    // The icon path is set to an empty string, so the label is given only its
                    // text.
                    element.IconPath = string.Empty;
                    workspaceScrollView.Add(element);
                }
            );
        }
        
        /// <summary>
        /// Display UserModel in AccountInfoView
        /// </summary>
        /// <param name="obj">UserModel</param>
        public override void Display(in object obj) {}
    }
}
