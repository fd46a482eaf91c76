/*
 * Shows and edits the current user's account details. Init looks up named UI elements,
 * RegisterCallbacks wires their buttons and text events, and Display fills the fields and
 * workspace list from a user model. Clicking a field's edit icon makes its InputField editable.
 * Submitted text goes through UpdateUserInfo to the matching setter on AppSession.CurrentUser,
 * started as a coroutine. The avatar edit icon opens a file dialog; a picked file is copied into
 * the user's thumbnail file and an upload is started. RegisterCallbacks dereferences the fields
 * Init assigns, so they must be set before callbacks are wired.
 */
using Dravinor.Tasks;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Dravinor.Logger;

namespace Dravinor.Views
{
    public class AccountSettingView : View
    {
        /// <summary>
        /// Each constant is an element name passed to a Q lookup in Init, so the UI layout must use
        /// the same name for the lookup to find the element.
        /// </summary>
        private const string AVATAR_EDIT_ICON = "account-thumbnail-edit-icon";
        private const string AVATAR_THUMBNAIL = "avatar-thumbnail";
        private const string DISPLAY_NAME_VALUE = "display-name-value";
        private const string EMAIL_VALUE = "email-value";
        private const string PROFESSIONAL_VALUE = "professional-value";
        private const string INSTITUTION_VALUE = "institution-value";
        private const string WORKSPACE_SCROLL_VIEW = "workspace-scroll-view";
        private const string EDIT_DISPLAY_NAME_ICON = "edit-display-name-icon";
        private const string EDIT_EMAIL_ICON = "edit-email-icon";
        private const string EDIT_PROFESSIONAL_ICON = "edit-professional-icon";
        private const string EDIT_INSTITUTION_ICON = "edit-institution-icon";

        private CustomButton editUserThumbnail;
        private VisualElement avatarThumbnail;
        private ScrollView workspaceScrollView;

        private InputField displayNameLabel;
        private InputField emailLabel;
        private InputField professionalLabel;
        private InputField institutionLabel;

        private CustomButton editDisplayNameButton;
        private CustomButton editEmailButton;
        private CustomButton editProfessionalButton;
        private CustomButton editInstitutionButton;

        public AccountSettingView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) :
            base(uiDocument, rootVisualElementId, viewId) { }

        public AccountSettingView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement,
            viewId)
        {
        }

        public AccountSettingView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Q returns null when no element of that name and type exists. A renamed or missing
        /// element therefore shows up later as a null reference in RegisterCallbacks or Display,
        /// not here.
        /// </summary>
        protected override void Init()
        {
            editUserThumbnail = RootVisualElement.Q<CustomButton>(AVATAR_EDIT_ICON);
            avatarThumbnail = RootVisualElement.Q<VisualElement>(AVATAR_THUMBNAIL);

            displayNameLabel = RootVisualElement.Q<InputField>(DISPLAY_NAME_VALUE);
            emailLabel = RootVisualElement.Q<InputField>(EMAIL_VALUE);
            professionalLabel = RootVisualElement.Q<InputField>(PROFESSIONAL_VALUE);
            institutionLabel = RootVisualElement.Q<InputField>(INSTITUTION_VALUE);

            editDisplayNameButton = RootVisualElement.Q<CustomButton>(EDIT_DISPLAY_NAME_ICON);
            editEmailButton = RootVisualElement.Q<CustomButton>(EDIT_EMAIL_ICON);
            editProfessionalButton = RootVisualElement.Q<CustomButton>(EDIT_PROFESSIONAL_ICON);
            editInstitutionButton = RootVisualElement.Q<CustomButton>(EDIT_INSTITUTION_ICON);

            workspaceScrollView = RootVisualElement.Q<ScrollView>(WORKSPACE_SCROLL_VIEW);
        }

        protected override void RegisterCallbacks()
        {
            // Each click starts a new dialog coroutine.
            editUserThumbnail.Button.RegisterCallback<ClickEvent>(
                evt => { ShowLoadDialogCoroutine().StartAsCoroutine(); });
            
            editDisplayNameButton.Button.RegisterCallback<ClickEvent>(
                evt => { displayNameLabel.MakeEditable(true); });
            // The key passed here must match a case label in UpdateUserInfo; otherwise the
            // submission is only logged and nothing is saved.
            displayNameLabel.EvtOnTextSubmitted += newText => { UpdateUserInfo("display_name", newText); };
            
            editEmailButton.Button.RegisterCallback<ClickEvent>(evt => { emailLabel.MakeEditable(true); });
            emailLabel.EvtOnTextSubmitted += newText => { UpdateUserInfo("email", newText); };
            
            editProfessionalButton.Button.RegisterCallback<ClickEvent>(evt => { professionalLabel.MakeEditable(true); });
            professionalLabel.EvtOnTextSubmitted += newText => { UpdateUserInfo("professional", newText); };
            
            editInstitutionButton.Button.RegisterCallback<ClickEvent>(evt => { institutionLabel.MakeEditable(true); });
            institutionLabel.EvtOnTextSubmitted += newText => { UpdateUserInfo("institution", newText); };
        }

        /// <summary>
        /// Copies the file at filepath into the user's thumbnail file, logs the resulting local
        /// path, then starts the server save. A failed copy throws before the save is started.
        /// </summary>
        public void SaveThumbnailToServer(string filepath)
        {
            AppSession.CurrentUser.ThumbnailFile.CopyDataFrom(filepath, true);
            Logger.LogDebug($"Thumbnail saved to {AppSession.CurrentUser.ThumbnailFile.LocalPath}");
            AppSession.CurrentUser.SaveThumbnailToServer().Start();
        }

        private System.Collections.IEnumerator ShowLoadDialogCoroutine()
        {
            // The false argument turns off multi-selection, so at most one path comes back; the
            // two nulls leave the initial path and file name unset.
            yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(
                SimpleFileBrowser.FileBrowser.PickMode.Files,
                false, null, null, "Select JPG File", "Select");

            // A cancelled dialog leaves Success false, so nothing is saved; when a file is picked,
            // only the first entry of Result is used.
            if (SimpleFileBrowser.FileBrowser.Success && SimpleFileBrowser.FileBrowser.Result.Length > 0)
            {
                SaveThumbnailToServer(SimpleFileBrowser.FileBrowser.Result[0]);
            }
        }

        /// <summary>
        /// The keys come from the submission handlers in RegisterCallbacks. A key with no matching
        /// case falls through the switch after the log line and changes nothing.
        /// </summary>
        private void UpdateUserInfo(string fieldName, string value)
        {
            Logger.LogDebug("Updating user info: " + fieldName + " = " + value);

            switch (fieldName)
            {
                case "display_name":
                    AppSession.CurrentUser.SetName(value).StartAsCoroutine();
                    break;
                case "email":
                    AppSession.CurrentUser.SetEmail(value).StartAsCoroutine();
                    break;
                case "professional":
                    AppSession.CurrentUser.SetProfessionalTitle(value).StartAsCoroutine();
                    break;
                case "institution":
                    AppSession.CurrentUser.SetInstitution(value).StartAsCoroutine();
                    break;
            }
        }

        /// <summary>
        /// The thumbnail is loaded with AppResource.DefaultUserThumbnail as the fallback argument.
        /// The four text fields show "-" whenever the model value is null.
        /// </summary>
        private void DisplayUserInfo(Models.UserModel user)
        {
            if (user.ThumbnailFile != null)
            {
                avatarThumbnail.style.backgroundImage = user.ThumbnailFile.Load<Texture2D>(AppResource.DefaultUserThumbnail);
                // ThumbnailFile is already known to be non-null here, so this pattern is true
                // exactly when LocalFileExists is false. In that case the avatar edit icon is made
                // fully transparent.
                if (user.ThumbnailFile is not { LocalFileExists: true })
                {
                    editUserThumbnail.style.opacity = 0;
                }
            }

            displayNameLabel.SetDefaultStringWithoutNotify(user.DisplayName ?? "-");
            emailLabel.SetDefaultStringWithoutNotify(user.Email ?? "-");
            professionalLabel.SetDefaultStringWithoutNotify(user.ProfessionalTitle ?? "-");
            institutionLabel.SetDefaultStringWithoutNotify(user.Institution ?? "-");
        }

        /// <summary>
        /// Clearing first means repeated Display calls rebuild the list rather than append
        /// duplicate labels. Each workspace gets one small regular-weight label with its name, a
        /// fixed grey color and an empty IconPath.
        /// </summary>
        private void DisplayWorkspace(Collections.SelectionList<Models.WorkspaceModel> workspaces)
        {
            workspaceScrollView.Clear();
            workspaces.ForEach(workspace =>
            {
                CustomLabel workspaceName = new()
                {
                    Text = workspace.Name,
                    TextColor = new Color(122 / 255f, 122 / 255f, 127 / 255f),
                    FontWeight = CustomLabel.FontWeightVariants.Regular,
                    style =
                    {
                        marginRight = 2,
                        marginTop = 2
                    },
                    Variant = CustomLabel.Variants.Small,
                    IconPath = string.Empty
                };

                workspaceScrollView.Add(workspaceName);
            });
        }

        /// <summary>
        /// Any object that is not a UserModel is ignored and the view keeps its current content.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is Models.UserModel user)
            {
                DisplayUserInfo(user);
                DisplayWorkspace(user.WorkspaceList);
            }
        }
    }
}
