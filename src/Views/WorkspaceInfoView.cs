/*
 * Drives the workspace settings drawer in the gallery. Init binds named UXML elements and starts
 * with the drawer dismissed. RegisterCallbacks wires buttons to opening and closing the drawer,
 * renaming, thumbnail upload, adding members, leaving and deleting the workspace. Display fills in
 * the name, thumbnail, permissions and member list for a WorkspaceModel. Server actions run on
 * AppSession.CurrentWorkspace as tasks chained with Then and started with Start, and most report
 * through the shared addMemberResult label: green on success, red otherwise, with the tracker's
 * description. Editing rights come from roles, so Init must run before RegisterCallbacks and
 * Display, which use the fields it sets.
 */
using System.Collections;
using Dravinor.Collections;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UIElements;
using static Dravinor.Tasks.ProgressTracker;

namespace Dravinor.Views
{
    /// <summary>
    /// This class handles operations for the workspace information panel in the gallery view.
    /// </summary>
    public class WorkspaceInfoView : View
    {
        // Buttons
        const string WORKSPACE_SETTING                  = "workspace-setting";
        const string WORKSPACE_INFO_DRAWER              = "workspace-info-drawer";
        const string WORKSPACE_INFO_PANEL_CLOSE         = "workspace-info-panel-close";

        // Workspace info panel
        const string WORKSPACE_EDIT_MEMBERS_SECTION = "workspace-edit-members-section";
        const string WORKSPACE_ADD_MEMBER_SECTION   = "workspace-add-member-section";
        const string WORKSPACE_ADD_USER_EMAIL       = "workspace-add-user-email";
        const string WORKSPACE_ADD_USER             = "workspace-add-user";
        const string WORKSPACE_DELETION_SECTION     = "workspace-deletion-section";
        const string WORKSPACE_LEAVE                = "workspace-leave";
        const string WORKSPACE_DELETE               = "workspace-delete";

        const string WORKSPACE_NAME             = "workspace-name";
        const string EDIT_WORKSPACE_NAME        = "edit-workspace-name-icon";

        // Workspace Thumbnail
        const string WORKSPACE_THUMBNAIL        = "workspace-thumbnail";
        const string WORKSPACE_THUMBNAIL_EDIT_ICON = "avatar-edit-icon";
        /// <summary>
        /// Added to the thumbnail edit button to hide it for users who are neither admin nor owner,
        /// and removed to show it again. Hiding here depends on the style sheet, not on Hide().
        /// </summary>
        const string HIDE_EDIT_WORKSPACE_THUMBNAIL_USS_CLASSNAME = "hide-edit-workspace-thumbnail";
        

        // Workspace members
        const string WORKSPACE_MEMBER_LIST              = "workspace-member-list";

        /// <summary>
        /// A single result label shared by add-member, leave and role-change outcomes, so each new
        /// result overwrites the previous one.
        /// </summary>
        const string WORKSPACE_ADD_MEMBER_RESULT           = "workspace-add-member-result";

        CustomButton workspaceSetting;
        CustomButton workspaceInfoPanelClose;

        DrawerApp workspaceInfoDrawer;
        InputField workspaceName;
        CustomButton editWorkspaceNameButton;
        VisualElement workspaceThumbnail;
        CustomButton editWorkspaceThumbnail;
        VisualElement editMembersSection;
        VisualElement addMemberSection;
        InputField addMemberEmail;
        CustomButton addMemberButton;
        VisualElement deletionSection;
        CustomButton deletionButton;
        CustomButton leaveButton;
        /// <summary>
        /// Reset to empty each time the drawer opens; its colour is set together with its text by
        /// each action's continuation.
        /// </summary>
        CustomLabel addMemberResult;
        /// <summary>
        /// Cleared and refilled by PopulateMembers on every Display call.
        /// </summary>
        ScrollView memberList;

        /// <summary>
        /// Constructor that takes a UIDocument as a parameter.
        /// </summary>
        /// <param name="uiDocument">The UIDocument of the View.</param>
        /// <param name="viewId">The viewId of the View. Default to null (auto-generate unique id)</param>
        /// <param name="rootVisualElementId">The name of the element to start traveling the UIToolkit visual element hierarchy.</param>
        public WorkspaceInfoView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        /// <summary>
        /// Constructor that takes a VisualElement as a parameter.
        /// </summary>
        /// <param name="rootVisualElement">The root VisualElement of a GameObject to create the UIDocument from.</param>
        /// <param name="viewId">The viewId of the View. Default to null (auto-generate unique id)</param>
        public WorkspaceInfoView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        /// <summary>
        /// Constructor that takes a VisualTreeAsset as a parameter.
        /// </summary>
        /// <param name="visualTreeAsset">The VisualTreeAsset of an UXML for the View.</param>
        /// <param name="viewId">The viewId of the View. Default to null (auto-generate unique id)</param>
        public WorkspaceInfoView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }
        
        /// <summary>
        /// Initialize the controller.
        /// </summary>
        protected override void Init()
        {
            workspaceSetting        = RootVisualElement.Q<CustomButton>(WORKSPACE_SETTING);
            workspaceInfoPanelClose = RootVisualElement.Q<CustomButton>(WORKSPACE_INFO_PANEL_CLOSE);

            workspaceInfoDrawer     = RootVisualElement.Q<DrawerApp>(WORKSPACE_INFO_DRAWER);

            editMembersSection      = RootVisualElement.Q<VisualElement>(WORKSPACE_EDIT_MEMBERS_SECTION);
            addMemberSection        = RootVisualElement.Q<VisualElement>(WORKSPACE_ADD_MEMBER_SECTION);
            addMemberEmail          = RootVisualElement.Q<InputField>(WORKSPACE_ADD_USER_EMAIL);
            addMemberButton         = RootVisualElement.Q<CustomButton>(WORKSPACE_ADD_USER);
            deletionSection         = RootVisualElement.Q<VisualElement>(WORKSPACE_DELETION_SECTION);
            deletionButton          = RootVisualElement.Q<CustomButton>(WORKSPACE_DELETE);

            leaveButton             = RootVisualElement.Q<CustomButton>(WORKSPACE_LEAVE);
            // Leaving starts disabled; PopulateMembers decides on each Display whether the current
            // user may leave.
            leaveButton.Enable      = false;

            workspaceName           = RootVisualElement.Q<InputField>(WORKSPACE_NAME);
            editWorkspaceNameButton = RootVisualElement.Q<CustomButton>(EDIT_WORKSPACE_NAME);

            workspaceThumbnail      = RootVisualElement.Q<VisualElement>(WORKSPACE_THUMBNAIL);
            editWorkspaceThumbnail  = RootVisualElement.Q<CustomButton>(WORKSPACE_THUMBNAIL_EDIT_ICON);

            memberList              = RootVisualElement.Q<ScrollView>(WORKSPACE_MEMBER_LIST);
            addMemberResult         = RootVisualElement.Q<CustomLabel>(WORKSPACE_ADD_MEMBER_RESULT);

            // The drawer begins closed and opens only from the settings button's click handler.
            DismissWorkspaceInfoPanel();
        }

        /// <summary>
        /// Show Workspace Info Panel
        /// </summary>
        void ShowWorkspaceInfoPanel()
        {
            // Clears any earlier result message so a reopened panel does not show a stale success
            // or error.
            addMemberResult.Text = "";
            // Opens the drawer with CloseOthers, so other drawers are closed when this one opens.
            workspaceInfoDrawer.Open("0",DrawerApp.StateOpenVariants.CloseOthers, true);
            // Marks the gallery scene data as collapsed while the settings drawer is shown.
            AppSession.GallerySceneData.SetCollapsed(true);
        }

        /// <summary>
        /// Dismiss Workspace Info Panel
        /// </summary>
        void DismissWorkspaceInfoPanel()
        {
            workspaceInfoDrawer.Dismiss(null, true);
        }

        /// <summary>
        /// Register events for elements. 
        /// </summary>
        protected override void RegisterCallbacks()
        {
            //Register workspace thumbnail update
            editWorkspaceThumbnail.Button.RegisterCallback<ClickEvent>(
                evt => //Thumbnail edit icon clicked
            {
                // The file dialog waits for the user, so it runs as a coroutine and the click
                // handler returns at once.
                ShowLoadDialogCoroutine().StartAsCoroutine();
            });
            workspaceSetting.Button.RegisterCallback<ClickEvent>(
                evt =>
                {
                    ShowWorkspaceInfoPanel();
                }
            );
            workspaceInfoPanelClose.Button.RegisterCallback<ClickEvent>(
                evt =>
                {
                    DismissWorkspaceInfoPanel();
                }
            );
            // Clicking the pencil only unlocks the field; the rename happens when text is
            // submitted, through the EvtOnTextSubmitted handler subscribed below.
            editWorkspaceNameButton.Button.RegisterCallback<ClickEvent>(
                 evt =>
                 {
                     workspaceName.MakeEditable(true);
                 }
             );
            workspaceName.EvtOnTextSubmitted += UpdateWorkspaceName;
            deletionButton.Button.RegisterCallback<ClickEvent>(
                evt =>
                {
                    // A fresh tracker is created for the delete task; the drawer closes in the
                    // continuation, which runs after the delete task.
                    AppSession.CurrentWorkspace.Delete(new ProgressTracker()).Then(
                        () =>
                        {
                            DismissWorkspaceInfoPanel();
                        }
                    ).Start();
                }
            );
            
            addMemberButton.Button.RegisterCallback<ClickEvent>(
                evt =>
                {
                    // The same tracker goes to the task and to the continuation, so the
                    // continuation can read Status and Description after the request finishes.
                    var tracker = new ProgressTracker();
                    AppSession.CurrentWorkspace.AddMember(tracker, addMemberEmail.value).Then(
                        () =>
                        {
                            // The email box is emptied whether the add succeeded or failed; the
                            // outcome is shown only in the result label.
                            addMemberEmail.value = "";
                            if (tracker.Status == TaskStatus.Successful)
                                addMemberResult.TextColor = new Color(0, 1, 0);
                            else
                                addMemberResult.TextColor = new Color(1, 0, 0);
                            addMemberResult.Text = tracker.Description;
                        }
                    ).Start();
                }
            );
            // Removes the current user by Id from the current workspace and reports through the
            // shared label, like adding a member. This button is hooked with clicked, not a
            // ClickEvent callback.
            leaveButton.Button.clicked += () => 
            {
                var tracker = new ProgressTracker();
                AppSession.CurrentWorkspace.RemoveMember(AppSession.CurrentUser.Id, tracker).Then(
                    () =>
                    {
                        if (tracker.Status == TaskStatus.Successful)
                            addMemberResult.TextColor = new Color(0, 1, 0);
                        else
                            addMemberResult.TextColor = new Color(1, 0, 0);
                        addMemberResult.Text = tracker.Description;
                    }
                ).Start();
            };
        }

        /// <summary>
        /// Update workspace name received from UI. 
        /// </summary>
        void UpdateWorkspaceName(string name)
        {
            // The local model is renamed first, so the update task started next sends the new name
            // to the server.
            AppSession.CurrentWorkspace.UpdateName(name);
            AppSession.CurrentWorkspace.UpdateToServerTask().Start();
        }

        /// <summary>
        /// Show edit, add, delete functionality if the user is an authoritative member of the current workspace
        /// </summary>
        void ShowEditIconThumbnail()
        {
            // Controls are restricted only when an active workspace exists and its role is neither
            // admin nor owner. With no active workspace, the else branch shows every control.
            if (AppSession.CurrentUser.ActiveWorkspace != null && AppSession.CurrentUser.ActiveWorkspace.Role != "admin" && AppSession.CurrentUser.ActiveWorkspace.Role != "owner")
            {
                // The member-edit, add-member and deletion sections and the rename button are
                // hidden as a group, so a plain member sees a read-only panel.
                editMembersSection.Hide();
                addMemberSection.Hide();
                deletionSection.Hide();
                editWorkspaceNameButton.Hide();
                editWorkspaceThumbnail.AddToClassList(HIDE_EDIT_WORKSPACE_THUMBNAIL_USS_CLASSNAME);
            }
            else
            {
                editMembersSection.Show();
                addMemberSection.Show();
                deletionSection.Show();
                editWorkspaceNameButton.Show();
                // Removing the hide class brings the thumbnail edit button back for admins and
                // owners.
                editWorkspaceThumbnail.RemoveFromClassList(HIDE_EDIT_WORKSPACE_THUMBNAIL_USS_CLASSNAME);
            }
        }

        /// <summary>
        /// Display the current workspace information
        /// </summary>
        /// <param name="workspace">Current Workspace</param>
        void DisplayWorkspaceInfo(WorkspaceModel workspace)
        {
            // Shows the model's name in the name field.
            workspaceName.SetDefaultStringWithoutNotify(workspace.Name);
            
            // Without a thumbnail file the element keeps its current background. That can be the
            // previous workspace's image, since nothing resets it here.
            if(workspace.ThumbnailFile != null)
                workspaceThumbnail.style.backgroundImage = workspace.ThumbnailFile.Load<Texture2D>(AppResource.DefaultWorkspaceThumbnail);
            // Permissions are recomputed on every Display, so switching to a workspace with a
            // different role updates the visible controls.
            ShowEditIconThumbnail();
        }

        string UppercaseFirstWord(string value)
        {
            // Capitalises the first character and lower-cases the rest: "ADMIN" gives "Admin",
            // "owner" gives "Owner". The value must be non-empty, because value[0] is read.
            return char.ToUpper(value[0]) + value.Substring(1).ToLower();
        }

        /// <summary>
        /// Display a list of workspace members
        /// </summary>
        void PopulateMembers(WorkspaceModel workspace)
        {
            memberList.Clear();

            // The member row template is loaded from Resources at "Uxml/WorkspaceMember" on each
            // call and cloned once per member below.
            var memberTemplate = Resources.Load<VisualTreeAsset>("Uxml/WorkspaceMember");
            
            var currentUserWorkspaceMemberEmail = AppSession.CurrentUser.Email;
            // The role defaults to "member" when no entry in Members has the current user's email,
            // which makes every row read-only.
            var currentUserRole = "member";
            foreach (var user in workspace.Members)
            {
                // Members are matched to the current user by email, not by object or Id.
                if (user.Key.Email == currentUserWorkspaceMemberEmail)
                {
                    currentUserRole = user.Value;
                    if(!currentUserRole.Equals("owner"))
                        leaveButton.Enable = true;
                }
            }
            // This pass builds the rows. The leave button is reset to disabled here, and its final
            // state is set only by the hasOwner check after the loop.
            bool hasOwner = false;
            leaveButton.Enable = false;
            foreach (var member in workspace.Members)
            {
                // Each member gets its own clone of the template, so element lookups below only
                // find that member's row.
                var memberValuesTree = memberTemplate.CloneTree();
                var name = memberValuesTree.Q<CustomLabel>("workspace-member-display-name");
                var email = memberValuesTree.Q<CustomLabel>("workspace-member-email");
                var role = memberValuesTree.Q<CustomLabel>("workspace-member-role");
                var dropdown = memberValuesTree.Q<DropdownApp>("workspace-member-role-dropdown");
                var avatar = memberValuesTree.Q<VisualElement>("workspace-member-avatar");
                var removeUserButton = memberValuesTree.Q<CustomButton>("workspace-member__remove-member-button");
                // The remove button gets a tooltip when present; whether it is shown is decided by
                // isEditable further down.
                if (removeUserButton != null)
                    removeUserButton.EnableTooltip();

                var type = member.Value;
                // hasOwner becomes true when a member other than the current user holds the owner
                // role, so an owner would remain if the current user left.
                if (member.Key != AppSession.CurrentUser && (type == "owner"))
                {
                    hasOwner = true;
                }
                if (name != null)
                {
                    // Name and email are also set as tooltips, so long values can be read in full.
                    name.Text = member.Key.Name;
                    name.EnableTooltip();
                    name.tooltip = member.Key.Name;
                }
                if (email != null)
                {
                    email.Text = member.Key.Email;
                    email.EnableTooltip();
                    email.tooltip = member.Key.Email;
                }
                
                //current user role || member role 
                bool isEditable = currentUserRole switch
                {
                    "owner"    => type != "owner",
                    "admin"    => type != "owner" && type != "admin",
                    _                  => false
                };
                // The switch above sets the rights. An owner may edit anyone who is not an owner;
                // an admin may edit only plain members; any other role edits nobody. For example,
                // an admin viewing another admin's row gets false and sees plain text.
                if (!isEditable)
                {
                    role.Show();
                    dropdown.Hide();
                    // Read-only rows show the role as capitalised text in place of the dropdown.
                    role.Text = UppercaseFirstWord(type);
                    removeUserButton.Hide();
                }
                else
                {
                    role.Hide();
                    dropdown.Show();
                    // The dropdown is preselected with the capitalised role, so its choices must
                    // use the same casing, for example "Admin".
                    dropdown.Dropdown.value = UppercaseFirstWord(type);
                    removeUserButton.Show();
                }
                // Load is called with the default user thumbnail as its argument.
                if(avatar != null)
                    avatar.style.backgroundImage = member.Key.ThumbnailFile.Load<Texture2D>(AppResource.DefaultUserThumbnail);
                
                // Rows are appended in the order the Members collection enumerates them.
                memberList.Add(memberValuesTree);
                
                //Role Change Event
                dropdown.RegisterCallback<ChangeEvent<string>>(
                    evt =>
                    {
                        var tracker = new ProgressTracker();
                        // The chosen value is lower-cased back to the role form the model uses, so
                        // "Admin" is sent as "admin" for this member's Id.
                        AppSession.CurrentWorkspace.EditRole(tracker, member.Key.Id, evt.newValue.ToLower()).Then(
                            () =>
                            {
                                if (tracker.Status == TaskStatus.Successful)
                                    addMemberResult.TextColor = new Color(0, 1, 0);
                                else
                                    addMemberResult.TextColor = new Color(1, 0, 0);
                                addMemberResult.Text = tracker.Description;
                            }
                        ).Start();
                    }
                );
                // A remove handler is attached only to rows the current user may edit, and only
                // when the row has a remove button.
                if (removeUserButton != null && isEditable)
                {
                    //Remove user from the workspace
                    removeUserButton.Button.clicked += () => 
                    {
                        // This removal runs as a coroutine without a tracker, so it writes nothing
                        // to the result label.
                        AppSession.CurrentWorkspace.RemoveMember(member.Key.Id).StartAsCoroutine(); 
                    };
                };
            }

            // The leave button is enabled only when some other member holds the owner role.
            if (hasOwner)
            {
                leaveButton.Enable = true;
            }
        }

        /// <summary>
        /// Save a workspace thumbnail to the server
        /// </summary>
        /// <param name="filepath">filepath of the thumbnail</param>
        public void SaveThumbnailToServer(string filepath)
        {
            // The picked file is copied into the current workspace's thumbnail file first, so the
            // upload below sends its local copy.
            AppSession.CurrentWorkspace.ThumbnailFile.CopyDataFrom(filepath);
            Logger.LogDebug("Thumbnail saved to " + AppSession.CurrentWorkspace.ThumbnailFile.LocalPath);
            // The upload task is started and not awaited; nothing here updates the thumbnail
            // element afterwards.
            AppSession.CurrentWorkspace.SaveThumbnailToServer().Start();
        }
        
        /// <summary>
        /// Click Event for thumbnail file selection
        /// </summary>
        /// <returns>IEnumerator</returns>
        IEnumerator ShowLoadDialogCoroutine()
        {
            // Show a load file dialog and wait for a response from user
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, "Select JPG File", "Select" );
            
            // FileBrowser.Success is false when the dialog is cancelled, in which case nothing is
            // uploaded.
            if (FileBrowser.Success)
            {
                if (FileBrowser.Result.Length > 0)
                {
                    // The dialog is opened without multi-select, so only the first result is used.
                    SaveThumbnailToServer(FileBrowser.Result[0]);
                }
            }
        }

        /// <summary>
        /// Display WorkspaceModel In WorkspaceInfoView
        /// </summary>
        /// <param name="obj">WorkspaceModel</param>
        public override void Display(in object obj)
        {
            // Only a WorkspaceModel refreshes the panel's contents; other objects fall through to
            // the role check alone.
            switch (obj)
            {
                case WorkspaceModel wm:
                    DisplayWorkspaceInfo(wm);
                    PopulateMembers(wm);
                    break;
            }

            // Members do not manage the workspace: its info panel is for owners and admins.
            if (AppSession.CurrentWorkspace.Role == "member")
            {
                // Besides hiding the settings button, any open drawer is closed, so a plain member
                // cannot keep the panel open.
                workspaceSetting.Hide();
                DismissWorkspaceInfoPanel();
            }
            else
            {
                // Admins and owners see the settings button again after switching back from a
                // workspace where they were plain members.
                workspaceSetting.Show();
            }
        }
    }
}
