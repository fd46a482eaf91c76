/*
 * Drives a workspace-settings dialog: it looks up its controls by name, turns button clicks into
 * AddMember, DeleteWorkspace and UpdateThumbnail events for a listener to handle, and shows a
 * colored status line. Adding a member and picking a thumbnail are checked against the active
 * workspace role in AppSession before their events fire, while delete is raised without a check.
 * The thumbnail path runs through a file-browser coroutine that passes the chosen file on to that
 * role check. ShowPanel reruns Init, so each opening clears the status label.
 */
using System;
using System.Collections;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using SimpleFileBrowser;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class EditWorkspacePanelView : View
    {
        /// <summary>
        /// Element names passed to Q; each must match an element in the loaded visual tree,
        /// otherwise the field stays null and the first call on it throws.
        /// </summary>
        private const string PANEL = "EditWorkspacePanel";
        private const string MEMBER_EMAIL_FIELD = "member-email-field";
        private const string ADD_MEMBER_BUTTON = "add-member-button";
        private const string UPDATE_THUMBNAIL_BUTTON = "update-workspace-thumbnail-button";
        private const string DELETE_WORKSPACE_BUTTON = "delete-workspace-button";
        private const string ROLE_DROPDOWN = "role-dropdown";
        private const string EDIT_WORKSPACE_RESULT = "edit-workspace-result";


        /// <summary>
        /// USS classes toggled on the status label to color it.
        /// </summary>
        private const string textGreenClassName = "text--green";
        private const string textRedClassName = "text__red";

        private Dialog panel;

        private Button addMemberButton;
        private Button updateTHumbnailButton;
        private Button deleteWorkspaceButton;
        private InputField memberEmailField;
        private DropdownField roleDropdownField;
        private Label editWorkspaceResult;
        /// <summary>
        /// Raised with the typed email and the selected role, in that order; the view does not
        /// validate the email.
        /// </summary>
        public event Action<string, string> AddMember;
        public event Action DeleteWorkspace;
        public event Action<string> UpdateThumbnail;


        public EditWorkspacePanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null)
            : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public EditWorkspacePanelView(VisualElement rootVisualElement, string viewId = null)
            : base(rootVisualElement, viewId)
        {
        }
        public EditWorkspacePanelView(VisualTreeAsset visualTreeAsset, string viewId = null)
        : base(visualTreeAsset, viewId)
        {

        }


        /// <summary>
        /// Resolves every control from RootVisualElement and resets the status label to empty and
        /// hidden.
        /// </summary>
        protected override void Init()
        {
            panel = RootVisualElement.Q<Dialog>(PANEL);
            memberEmailField = RootVisualElement.Q<InputField>(MEMBER_EMAIL_FIELD);
            addMemberButton = RootVisualElement.Q<Button>(ADD_MEMBER_BUTTON);
            deleteWorkspaceButton = RootVisualElement.Q<Button>(DELETE_WORKSPACE_BUTTON);
            updateTHumbnailButton = RootVisualElement.Q<Button>(UPDATE_THUMBNAIL_BUTTON);
            roleDropdownField = RootVisualElement.Q<DropdownField>(ROLE_DROPDOWN);
            editWorkspaceResult = RootVisualElement.Q<Label>(EDIT_WORKSPACE_RESULT);
            editWorkspaceResult.text = "";
            editWorkspaceResult.Hide();
        }

        /// <summary>
        /// The thumbnail button does not raise an event itself; it starts the file-browser
        /// coroutine, and UpdateThumbnail fires later from OnThumbnailFileSelected.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            addMemberButton.clicked += OnAddMemberButtonClicked;
            deleteWorkspaceButton.clicked += OnDeleteWorkspaceButtonClicked;
            updateTHumbnailButton.clicked += () => ShowLoadDialogCoroutine().StartAsCoroutine();
        }

        public override void Display(in object obj)
        {
        }

        private void OnAddMemberButtonClicked()
        {
            // For roles other than admin and owner nothing is checked here before the event.
            // Example: an admin enters their own email with "member" selected and gets the blocked
            // message with no event, but with "admin" selected the event fires.
            if (AppSession.CurrentUser.ActiveWorkspace.Role == "admin" || AppSession.CurrentUser.ActiveWorkspace.Role == "owner")
            {
                // Self-demotion: the typed email is the current user's own; any role other than
                // "member" passes through.
                if (roleDropdownField.value == "member" && memberEmailField.value == AppSession.CurrentUser.Email)
                {
                    SetResultString("Operation Blocked: Admin or owner cannot degrade their own privileges.");
                    return;
                }
            }
            AddMember?.Invoke(memberEmailField.value, roleDropdownField.value);
        }
        private void OnThumbnailFileSelected(string[] filepaths)
        {
            // Reached only after a file is picked. A role that is neither admin nor owner gets a
            // red message and no event, and only the first selected path is forwarded.
            if (AppSession.CurrentUser.ActiveWorkspace.Role != "admin" && AppSession.CurrentUser.ActiveWorkspace.Role != "owner")
            {
                SetResultString("Operation Blocked: Admin or owner privileges required.");
                return;
            }
            UpdateThumbnail?.Invoke(filepaths[0]);
        }

        private void OnDeleteWorkspaceButtonClicked()
        {
            // No role check is made here, unlike the other two actions.
            DeleteWorkspace?.Invoke();
        }

        public void HidePanel()
        {
            Dravinor.Logger.LogDebug("Hide Edit Workspace Panel");

            editWorkspaceResult.text = "";
            editWorkspaceResult.Hide();

            panel.Hide();
        }

        /// <summary>
        /// isSuccessful defaults to false, so a call with only a message shows it in red.
        /// </summary>
        public void SetResultString(string result, bool isSuccessful = false)
        {
            Dravinor.Logger.LogDebug("Set Result String: " + result);

            editWorkspaceResult.text = result;
            SetStringStatusColor(isSuccessful);
            editWorkspaceResult.Show();
        }
        /// <summary>
        /// Removing both classes first leaves exactly one color class, so a green result after a
        /// red one does not carry both.
        /// </summary>
        private void SetStringStatusColor(bool isSuccessful)
        {
            editWorkspaceResult.RemoveFromClassList(textRedClassName);
            editWorkspaceResult.RemoveFromClassList(textGreenClassName);
            if (isSuccessful)
            {
                editWorkspaceResult.AddToClassList(textGreenClassName);
            }
            else
            {
                editWorkspaceResult?.AddToClassList(textRedClassName);
            }
        }

        public void ShowPanel()
        {
            Dravinor.Logger.LogDebug("Show Edit Workspace Panel");

            // Calling Init again reassigns the same fields and hides any status left from a
            // previous opening.
            Init();
            panel.ShowAndFocus();
        }
        
        /// <summary>
        /// Yields until the dialog closes; FileBrowser.Success is false when the user cancels, and
        /// then nothing further happens.
        /// </summary>
        private IEnumerator ShowLoadDialogCoroutine()
        {
            // Show a load file dialog and wait for a response from user
            // Load file/folder: file, Initial path: default, Title: "Select JPG File", submit button text: "Select"
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, "Select JPG File", "Select");

            // Dialog is closed
            if (FileBrowser.Success)
            {
                OnThumbnailFileSelected(FileBrowser.Result);
            }
        }
    }
}
