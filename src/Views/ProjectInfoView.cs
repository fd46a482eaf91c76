/*
 * Shows one project's details in a drawer and lets permitted users edit them. The drawer covers
 * the name, IPCCC and notes fields, the people and workspace behind the project, its assets with
 * per-type load settings, its social links, and a share section with an embed link. Init looks up
 * every element by name and starts with the drawer dismissed. RegisterCallbacks wires the
 * handlers, and they use the fields Init assigns, so Init has to run first. Show opens the drawer
 * with the owner-only controls hidden. Display then takes a ProjectModel, which sets the static
 * ProjectId and fills the fields, or a UserModel, which fills the share dropdown. Every handler
 * looks the project up again in AppSession.CurrentWorkspace by ProjectId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Collections;
using Dravinor.Controllers;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;


namespace Dravinor.Views
{
    /// <summary>
    /// The element references are filled once by Init. ProjectId is static, so all instances and
    /// every social-link item they create read the same current project id.
    /// </summary>
    public class ProjectInfoView : View
    {
        // Elements to be used for the markup
        public const string ARROW_DOWN_PATH = "UI/Icons/Actions/chevron-down";
        /// <summary>
        /// The collapse button of an asset item shows the down chevron while its sections are
        /// closed and the up chevron while they are open.
        /// </summary>
        public const string ARROW_UP_PATH = "UI/Icons/Actions/chevron-up";
        /// <summary>
        /// These are Resources paths without a file extension, and they are loaded once into the
        /// static template fields below.
        /// </summary>
        public const string PROJECT_ASSET_ITEM_TEMPLATE = "Uxml/ProjectAssetItem";
        public const string SOCIAL_ITEM_TEMPLATE = "Uxml/SocialLinkItem";
        /// <summary>
        /// The embed button shows the share icon in generate mode and the copy icon once a token
        /// exists. After a copy it shows the check icon for two seconds.
        /// </summary>
        public const string COPY_ICON_PATH = "UI/Icons/Actions/copy";
        public const string COPIED_ICON_PATH = "UI/Icons/Actions/check-check";
        public const string SHARE_ICON_PATH = "UI/Icons/Actions/share";
        /// <summary>
        /// Each social website has its own icon path. GetWebsiteFromIconPath maps a path back to
        /// its website, so two websites must never share a path.
        /// </summary>
        public const string FACEBOOK_ICON_PATH = "UI/Icons/Social/facebook-50";
        public const string GITHUB_ICON_PATH = "UI/Icons/Social/github-50";
        public const string INSTAGRAM_ICON_PATH = "UI/Icons/Social/instagram-50";
        public const string LINKEDIN_ICON_PATH = "UI/Icons/Social/linkedin-50";
        public const string TIKTOK_ICON_PATH = "UI/Icons/Social/tiktok-50";
        public const string X_ICON_PATH = "UI/Icons/Social/x-50";
        public const string YOUTUBE_ICON_PATH = "UI/Icons/Social/youtube-50";
        /// <summary>
        /// The globe icon is used for the Custom website and also as the dropdown's fallback icon
        /// for choices without an entry in websiteIcons.
        /// </summary>
        public const string GLOBE_ICON_PATH = "UI/Icons/Shapes/globe";

        // project information
        private const string PROJECT_INFO_DRAWER = "project-info-drawer";
        /// <summary>
        /// These names must match the element names in the UXML. If one does not, Q returns null
        /// and the first call on that field throws.
        /// </summary>
        private const string PROJECT_INFO_DELETE = "project-info-delete";
        private const string PROJECT_INFO_CLOSE_ICON = "project-info-close-panel";
        private const string PROJECT_INFO_THUMBNAIL = "project-info-thumbnail";
        private const string PROJECT_INFO_CREATOR = "project-info-creator";
        private const string PROJECT_INFO_CREATOR_AREA = "creator-area";
        private const string CREATOR_THUMBNAIL = "creator-thumbnail";
        private const string PROJECT_INFO_OWNER = "project-info-owner";
        private const string OWNER_THUMBNAIL = "owner-thumbnail";
        private const string PROJECT_INFO_ORIGINAL_WORKSPACE = "project-info-original-workspace";
        private const string ORIGINAL_WORKSPACE_THUMBNAIL = "original-workspace-thumbnail";
        private const string PROJECT_SHARE_BUTTON = "project-info-share";

        // project editing
        private const string EDIT_PROJECT_NAME_BUTTON = "edit-project-name";
        private const string EDIT_PROJECT_NOTES_BUTTON = "edit-project-notes";
        private const string PROJECT_LAUNCH_BUTTON = "project-info-launch";
        private const string PROJECT_DOWNLOAD_BUTTON = "project-info-download";
        private const string EDIT_PROJECT_IPCCC_BUTTON = "edit-project-ipccc";

        /// <summary>
        /// The text-edit field names below are queried from the root. EDIT_NOTES_TEXT_ELEMENT is a
        /// USS class name rather than an element name, and it is looked up inside the notes field.
        /// </summary>
        private const string EDIT_NAME_FIELD = "edit-name-field";
        private const string EDIT_NOTES_FIELD = "edit-notes-field";
        private const string EDIT_NOTES_TEXT_ELEMENT = "unity-text-element";
        private const string READ_MORE_DESCRIPTION = "read-more-description";
        private const string EDIT_IPCCC_FIELD = "edit-ipccc-field"; 
        /// <summary>
        /// Date, add-asset button and assets section elements; the section is cleared and rebuilt
        /// on every project display.
        /// </summary>
        private const string PROJECT_INFO_CREATED_DATE = "created-date";
        private const string PROJECT_INFO_ADD_ASSET = "add-asset-to-project";
        private const string PROJECT_INFO_ASSET_SECTION = "project-assets-section";

        // project user gallery title
        private const string PROJECT_INFO_VIEW_NUMBER = "view-number";
        
        /// <summary>
        /// These elements belong to the two panel modes. DisplayShareSection swaps the action and
        /// basic-info parts for the share title and content.
        /// </summary>
        private const string PROJECT_INFO_ACTIONS = "project-actions";
        private const string PROJECT_INFO_SHARE_TITLE = "share-title";
        private const string PROJECT_INFO_SHARE_CONTENT = "share-content";
        private const string PROJECT_INFO_BASIC_INFO = "basic-info";
        private const string PROJECT_INFO_SHARE_BACK_ICON = "project-share-back-icon";

        /// <summary>
        /// Controls of the share section: workspace dropdown, share button, embed-link button and
        /// label, and the status label for share results.
        /// </summary>
        private const string SHARE_WORKSPACE_APP = "share-workspace-dropdown-app";
        private const string SHARE_WORKSPACE_BUTTON = "share-workspace-btn";
        private const string GENERATE_EBED_LINK_BTN = "generate-embed-btn";
        private const string EBED_LINK_INPPUT = "embed-link";
        private const string SHARE_STATUS = "share-status";

        /// <summary>
        /// Button and container for the social link items; each item is a clone of the social link
        /// template.
        /// </summary>
        private const string SOCIAL_LINK_ADD_BUTTON = "add-social-link";
        private const string SOCIAL_LINK_CONTAINER = "social-link-container";

        /// <summary>
        /// These names are queried inside each cloned asset item, not from the root, so every item
        /// gets its own set of controls.
        /// </summary>
        private const string PROJECT_ASSET_ITEM_ICON = "project-asset-item-icon";
        private const string PROJECT_ASSET_ITEM_LABEL = "project-asset-item-label";
        private const string PROJECT_ASSET_ITEM_EDIT_BUTTON = "project-asset-edit";
        private const string PROJECT_ASSET_ITEM_DESCRIPTION_EDIT_BUTTON = "project-asset-edit-description";
        private const string PROJECT_ASSET_ITEM_DELETE_BUTTON = "project-asset-delete";
        private const string PROJECT_ASSET_ITEM_COLLAPSE_BUTTON = "project-asset-collapse";
        private const string PROJECT_ASSET_ITEM_DESCRIPTION_SECTION = "project-asset-item-description-section";
        private const string PROJECT_ASSET_ITEM_SETTINGS_SECTION = "project-asset-item-settings-section";
        private const string PROJECT_ASSET_ITEM_DESCRIPTION = "project-asset-item-description";

        /// <summary>
        /// The templates are loaded once when the type is first used and are shared by all
        /// instances. If a path fails to load, the field is null and CloneTree throws.
        /// </summary>
        private static VisualTreeAsset socialLinkItemTemplate = Resources.Load<VisualTreeAsset>(SOCIAL_ITEM_TEMPLATE);
        private static VisualTreeAsset assetItemTemplate = Resources.Load<VisualTreeAsset>(PROJECT_ASSET_ITEM_TEMPLATE);
        /// <summary>
        /// The keys are the SocialWebsite member names, which are the same strings as the dropdown
        /// choices, so the dropdown can pick an icon per choice.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> websiteIcons = new()
        {
            {"Youtube", Resources.Load<Texture2D>(YOUTUBE_ICON_PATH)},
            {"Facebook", Resources.Load<Texture2D>(FACEBOOK_ICON_PATH)},
            {"Instagram", Resources.Load<Texture2D>(INSTAGRAM_ICON_PATH)},
            {"X", Resources.Load<Texture2D>(X_ICON_PATH)},
            {"Github", Resources.Load<Texture2D>(GITHUB_ICON_PATH)},
            {"Tiktok", Resources.Load<Texture2D>(TIKTOK_ICON_PATH)},
            {"LinkedIn", Resources.Load<Texture2D>(LINKEDIN_ICON_PATH)},
            {"Custom", Resources.Load<Texture2D>(GLOBE_ICON_PATH)}
        };

        /// <summary>
        /// The choices are enum member names in this order, separated by commas. The accept handler
        /// parses the selected one back with Enum.Parse, and the edit handler finds its index with
        /// IndexOf on the same names.
        /// </summary>
        private static readonly string websiteChoices =
            $"{ProjectModel.SocialWebsite.Youtube},{ProjectModel.SocialWebsite.Facebook},{ProjectModel.SocialWebsite.Instagram},{ProjectModel.SocialWebsite.X},{ProjectModel.SocialWebsite.Github},{ProjectModel.SocialWebsite.Tiktok},{ProjectModel.SocialWebsite.LinkedIn},{ProjectModel.SocialWebsite.Custom},";

        /// <summary>
        /// Only the first constructor assigns the controller; the other two leave it null.
        /// </summary>
        public ProjectInfoController Controller;
        /// <summary>
        /// Set by Display before the fields are filled. Handlers read it when they fire, so they
        /// always act on the project displayed most recently.
        /// </summary>
        public static string ProjectId;

        /// <summary>
        /// Each event starts with an empty handler, so invoking it with no subscribers does not
        /// throw.
        /// </summary>
        public event Action EvtProjectInfoDismiss = () => { };
        /// <summary>
        /// Receives selectedShareWorkspaceName, which is empty until the user picks a workspace
        /// after the share section opens.
        /// </summary>
        public event Action<string> EvtShareProjectWithWorkspace = (name) => { };
        /// <summary>
        /// Carries the drawer's opacity from its transition-end event together with the ProjectId
        /// current at that moment.
        /// </summary>
        public event Action<int, string> EvtProjectInfoTransitionEnd = (opacity, id) => { };
        
        
        /// <summary>
        /// An empty token means no embed link exists yet, and the embed button requests one. A
        /// non-empty token switches the button to copying the link.
        /// </summary>
        private string tokenGenerateEmbedLink { get; set; } = "";
        /// <summary>
        /// Updated by the dropdown's change callback and reset to empty each time the share section
        /// opens.
        /// </summary>
        private string selectedShareWorkspaceName { get; set; } = "";

        // Each asset has its own state. Save the state of each asset in the dictionary. The control in visual element is baded on this dictionary.
        private Dictionary<string, bool> assetLists = new Dictionary<string, bool>();
        /// <summary>
        /// The drawer that holds the whole panel. Show opens it, and Init and CloseProjectInfo
        /// dismiss it.
        /// </summary>
        private DrawerApp projectInfo;
        private CustomButton projectInfoDelete;
        private VisualElement projectInfoAssetsSection;
        private CustomButton projectInfoAddAsset;
        private Button projectInfoClose;

        private CustomLabel projectInfoViewCount;
        
        private CustomLabel projectInfoCreator;
        private VisualElement projectCreatorArea;
        private VisualElement projectInfoCreatorThumbnail;

        private CustomLabel projectInfoOwner;
        private VisualElement projectInfoOwnerThumbnail;

        private CustomLabel projectInfoOriginalWorkspace;
        private VisualElement projectInfoOriginalWorkspaceThumbnail;

        private CustomLabel projectInfoDateCreation;
        
        private VisualElement projectInfoThumbnail;
        private InputField editNameField;
        private InputField editIPCCCField;

        private CustomButton projectNameEditButton;
        private CustomButton projectIPCCCEditButton;
        private CustomButton projectNotesEditButton;
        private CustomButton projectLaunchButton;
        private CustomButton projectDownloadButton;

        private InputField editNotesField;
        private TextElement editNotesTextElement;
        private CustomButton readMoreButton;
        private CustomButton shareProjectButton;

        private VisualElement surfaceAssetIcon;
        private VisualElement multimediaAssetIcon;
        private VisualElement labelIcon;
        private VisualElement volumetricAssetIcon;
        
        private VisualElement projectInfoActions;
        private CustomButton projectInfoShareBackIcon;
        private VisualElement projectInfoShareSection;
        private VisualElement projectInfoShareContent;
        private VisualElement projectInfoBasicInfo;
        private DropdownApp workspaceDropdownApp;
        private CustomButton shareWorkspaceButton;
        private CustomButton generateEmbedLinkButton;
        private CustomLabel embedLinkInput;
        private CustomLabel shareStatus;

        private CustomButton addSocialLinkButton;
        private VisualElement socialLinkContainer;

        /// <summary>
        /// The only constructor that keeps a controller; all three pass their arguments through to
        /// the base View.
        /// </summary>
        public ProjectInfoView(UIDocument uiDocument, ProjectInfoController controller, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
            Controller = controller;
        }

        public ProjectInfoView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public ProjectInfoView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Caches every element by name. It then sets the start state: drawer dismissed, share
        /// section hidden, embed button in generate mode.
        /// </summary>
        protected override void Init()
        {
            // project information
            projectInfo = RootVisualElement.Q<DrawerApp>(PROJECT_INFO_DRAWER);
            projectInfoDelete = RootVisualElement.Q<CustomButton>(PROJECT_INFO_DELETE);
            projectInfoClose = RootVisualElement.Q<Button>(PROJECT_INFO_CLOSE_ICON);

            projectInfoViewCount = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_VIEW_NUMBER);

            projectCreatorArea = RootVisualElement.Q<VisualElement>(PROJECT_INFO_CREATOR_AREA);
            projectInfoCreator = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_CREATOR);
            projectInfoCreatorThumbnail = RootVisualElement.Q<VisualElement>(CREATOR_THUMBNAIL);

            projectInfoOwner = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_OWNER);
            projectInfoOwnerThumbnail = RootVisualElement.Q<VisualElement>(OWNER_THUMBNAIL);

            projectInfoOriginalWorkspace = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_ORIGINAL_WORKSPACE);
            projectInfoOriginalWorkspaceThumbnail = RootVisualElement.Q<VisualElement>(ORIGINAL_WORKSPACE_THUMBNAIL);

            projectInfoThumbnail = RootVisualElement.Q<VisualElement>(PROJECT_INFO_THUMBNAIL);
            shareProjectButton = RootVisualElement.Q<CustomButton>(PROJECT_SHARE_BUTTON);

            projectNameEditButton = RootVisualElement.Q<CustomButton>(EDIT_PROJECT_NAME_BUTTON);
            projectIPCCCEditButton = RootVisualElement.Q<CustomButton>(EDIT_PROJECT_IPCCC_BUTTON);
            projectNotesEditButton = RootVisualElement.Q<CustomButton>(EDIT_PROJECT_NOTES_BUTTON);
            projectLaunchButton = RootVisualElement.Q<CustomButton>(PROJECT_LAUNCH_BUTTON);
            projectDownloadButton = RootVisualElement.Q<CustomButton>(PROJECT_DOWNLOAD_BUTTON);

            editNameField = RootVisualElement.Q<InputField>(EDIT_NAME_FIELD);
            editIPCCCField = RootVisualElement.Q<InputField>(EDIT_IPCCC_FIELD);
            editNotesField = RootVisualElement.Q<InputField>(EDIT_NOTES_FIELD);
            // Passing null as the name and a class as the second argument finds the first
            // TextElement with that class inside the notes field. Its geometry drives the
            // read-more logic.
            editNotesTextElement = editNotesField.Q<TextElement>(null, EDIT_NOTES_TEXT_ELEMENT);
            readMoreButton = RootVisualElement.Q<CustomButton>(READ_MORE_DESCRIPTION);

            projectInfoAssetsSection = RootVisualElement.Q<VisualElement>(PROJECT_INFO_ASSET_SECTION);
            projectInfoAddAsset = RootVisualElement.Q<CustomButton>(PROJECT_INFO_ADD_ASSET);
            projectInfoDateCreation = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_CREATED_DATE);

            projectInfoActions = RootVisualElement.Q<VisualElement>(PROJECT_INFO_ACTIONS);
            projectInfoShareSection = RootVisualElement.Q<VisualElement>(PROJECT_INFO_SHARE_TITLE);
            projectInfoShareContent = RootVisualElement.Q<VisualElement>(PROJECT_INFO_SHARE_CONTENT);
            projectInfoBasicInfo = RootVisualElement.Q<VisualElement>(PROJECT_INFO_BASIC_INFO);
            projectInfoShareBackIcon = RootVisualElement.Q<CustomButton>(PROJECT_INFO_SHARE_BACK_ICON);
            workspaceDropdownApp = RootVisualElement.Q<DropdownApp>(SHARE_WORKSPACE_APP);
            // The share dropdown is configured without its utility button.
            workspaceDropdownApp.HasUtilButton = false;
            shareWorkspaceButton = RootVisualElement.Q<CustomButton>(SHARE_WORKSPACE_BUTTON);
            generateEmbedLinkButton = RootVisualElement.Q<CustomButton>(GENERATE_EBED_LINK_BTN);
            embedLinkInput = RootVisualElement.Q<CustomLabel>(EBED_LINK_INPPUT);
            shareStatus = RootVisualElement.Q<CustomLabel>(SHARE_STATUS);

            socialLinkContainer = RootVisualElement.Q<VisualElement>(SOCIAL_LINK_CONTAINER);
            addSocialLinkButton = RootVisualElement.Q<CustomButton>(SOCIAL_LINK_ADD_BUTTON);
            // Tooltips are enabled here once. Display enables tooltips for the launch, download
            // and delete buttons.
            addSocialLinkButton.EnableTooltip();
            
            // Resets the panel in this order so a fresh view shows the actions instead of the
            // share controls, with no leftover token.
            projectInfo.Dismiss(null, true, false);
            DisplayShareSection(false);
            DisplayCopyEmbedLink(false);
        }

        /// <summary>
        /// Called with the notes text height while the field is read-only. For example, a height of
        /// 100 is above 85, so the read-more button is shown; a height of 60 hides it.
        /// </summary>
        private void ShowReadMoreButton(float height)
        {
            var editNotesOriginalHeight = 85f;

            if (height > editNotesOriginalHeight)
            {
                readMoreButton.Show();
            }
            else
            {
                readMoreButton.Hide();
            }
        }
        
        /// <summary>
        /// Fills the share dropdown with the user's workspaces other than the current one. For
        /// example, a user in A, B and C whose current workspace is B gets the choices A and C.
        /// With no current workspace it returns before clearing, so the old choices stay.
        /// </summary>
        private void SetupWorkspaceList(in UserModel user)
        {
            if (AppSession.CurrentWorkspace == null)
            {
                return;
            }
            
            var choices = new List<string>();
            // The choices and icons are cleared together so that icons from a previous user cannot
            // attach to new names.
            workspaceDropdownApp.Dropdown.choices.Clear();
            workspaceDropdownApp.ChoicesIcons.Clear();
            var activeWorkspace = AppSession.CurrentWorkspace.Name;
            choices = user.ListWorkspaceNames().FindAll(workspace => workspace != activeWorkspace);
            foreach (var choice in choices)
            {
                workspaceDropdownApp.Dropdown.choices.Add(choice);
                // An icon is added only when the workspace is found and its thumbnail loads.
                // TryAdd keeps the first icon if a name appears twice.
                var texture = user.FindWorkspaceByName(choice)?.ThumbnailFile.Load<Texture2D>();
                if (texture != null)
                {
                    workspaceDropdownApp.ChoicesIcons.TryAdd(choice, texture);
                }
            }
        }

        /// <summary>
        /// true switches to the share layout and clears the previous selection and status message.
        /// false restores the actions and basic info.
        /// </summary>
        public void DisplayShareSection(bool status)
        {
            if (status)
            {
                projectInfoActions.Hide();
                projectInfoShareSection.Show();
                projectInfoShareContent.Show();
                projectInfoBasicInfo.Hide();
                
                // reset value
                selectedShareWorkspaceName = "";
                // Clearing the dropdown value also clears the workspace that a later share click
                // would send.
                workspaceDropdownApp.Dropdown.value = "";
                shareStatus.Hide();
            }
            else
            {
                projectInfoActions.Show();
                projectInfoShareSection.Hide();
                projectInfoBasicInfo.Show();
                projectInfoShareContent.Hide();
            }
        }

        /// <summary>
        /// true puts the button into copy mode. false returns it to generate mode and clears the
        /// token, so the next click requests a new link instead of copying an old one.
        /// </summary>
        public void DisplayCopyEmbedLink(bool status)
        {
            if (status)
            {
                generateEmbedLinkButton.Text = "Copy Link";
                generateEmbedLinkButton.IconPath = COPY_ICON_PATH;
            }
            else
            {
                generateEmbedLinkButton.Text = "Generate";
                generateEmbedLinkButton.IconPath = SHARE_ICON_PATH;
                tokenGenerateEmbedLink = "";
                // This is placeholder text in the link label until a token arrives.
                embedLinkInput.Text = "https://.....";
            }
        }

        public void SetShareProjectButtonLoading(bool status)
        {
            // Shows the share button's loading state while a share request started by an
            // EvtShareProjectWithWorkspace subscriber is in progress.
            shareWorkspaceButton.Loading = status;
        }

        /// <summary>
        /// Success text is green. Failure text uses RGB 191, 38, 0 over 255, the same reddish color
        /// the embed button's icon returns to after a copy.
        /// </summary>
        public void DisplayShareLabelMessage(string text, bool isSuccess)
        {
            shareStatus.Show();
            shareStatus.Text = text;
            if (isSuccess)
            {
                shareStatus.TextColor = Color.green;
            }
            else
            {
                shareStatus.TextColor = new Color(191f / 255f, 38f / 255f, 0f);
            }
        }

        /// <summary>
        /// Removes the height limit so the notes field grows to fit all its text. It does nothing
        /// while the text element is hidden.
        /// </summary>
        private void ReadLessDescriptionHeightContent()
        {
       
            if (!editNotesTextElement.IsVisible())
            {
                return;
            }

            editNotesField.style.maxHeight = StyleKeyword.Auto;
            readMoreButton.Text = "Read less";
        }

        /// <summary>
        /// Clamps the notes field back to 120 pixels and relabels the button. Like ReadLess, it
        /// does nothing while the text element is hidden.
        /// </summary>
        private void ReadMoreDescriptionHeightContent()
        {
            if (!editNotesTextElement.IsVisible())
            {
                return;
            }

            var editNotesOriginalHeight = 120f;

            editNotesField.style.maxHeight = editNotesOriginalHeight;
            readMoreButton.Text = "Read more";
        }

        /// <summary>
        /// The resolved max height decides the direction. After ReadMore sets 120 the value reads
        /// 120, so the next click expands; after ReadLess sets Auto it no longer reads 120, so the
        /// next click clamps. The 120 here must match ReadMoreDescriptionHeightContent.
        /// </summary>
        private void ToggleDescriptionHeightContent()
        {
            if (editNotesField.resolvedStyle.maxHeight == 120)
            {
                // has 120 max height -> show read less
                ReadLessDescriptionHeightContent();
            }
            else
            {
                // no 120 max height -> show read more
                ReadMoreDescriptionHeightContent();
            }
        }

        /// <summary>
        /// Wires every handler once, using the elements cached by Init. Handlers that need the
        /// project read the static ProjectId when they fire.
        /// </summary>
        protected override void RegisterCallbacks()
        {

            // The browser textfield can adjust its height to the height of the content. Show read more based on the height.

            editNotesTextElement.RegisterCallback<GeometryChangedEvent>((e) =>
            {
                // The read-more button is updated only in read-only mode. While the notes are
                // being edited, its visibility is left as it was.
                if (editNotesField.IsReadonly)
                {
                    ShowReadMoreButton(e.newRect.height);
                }
            });

            // Deletion runs only after the user confirms.
            projectInfoDelete.RegisterButtonClickWithConfirmation(DeleteProject, true);

            // share page button
            shareWorkspaceButton.Button.clicked += () => { EvtShareProjectWithWorkspace(selectedShareWorkspaceName); };
            // With a token, copies the full embedded URL built from it to the system clipboard and
            // shows a green check. Without a token, it requests one through CreateWebLink.
            generateEmbedLinkButton.Button.clicked += () =>
            {
                if (!string.IsNullOrEmpty(tokenGenerateEmbedLink))
                {
                    GUIUtility.systemCopyBuffer = PublicPortal.GetEmbeddedUrl(tokenGenerateEmbedLink);
                    generateEmbedLinkButton.IconPath = COPIED_ICON_PATH;
                    generateEmbedLinkButton.IconColor = Color.green;
                    // After 2000 ms the copy icon returns in the reddish color. Each click
                    // schedules its own revert.
                    generateEmbedLinkButton.schedule.Execute(() =>
                    {
                        generateEmbedLinkButton.IconPath = COPY_ICON_PATH;
                        generateEmbedLinkButton.IconColor = new Color(191f / 255f, 38f / 255f, 0f);
                    }).StartingIn(2 * 1000);
                }
                else
                {
                    CreateWebLink();
                }
            };
            
            // when the user changes the selected workspace, hides the share status label
            workspaceDropdownApp.Dropdown.RegisterValueChangedCallback(evt =>
            {
                // Stores the chosen workspace for the share button and hides any result message
                // that belonged to the previous choice.
                Logger.LogDebug("Selected Workspace Changed: " + evt.newValue);
                selectedShareWorkspaceName = evt.newValue;
                shareStatus.Hide();
            });

            // back share page button
            projectInfoShareBackIcon.Button.clicked += () =>
            {
                // reset button
                DisplayShareSection(false);
                DisplayCopyEmbedLink(false);
            };

            projectInfoClose.clicked += () =>
            {
                // The null-conditional operator lets the close button work when no gallery scene
                // data exists.
                AppSession.GallerySceneData?.SetEnabled(false);
                CloseProjectInfo();
            };
            // Any close of the drawer, whether by button, delete or dismiss, is forwarded as
            // EvtProjectInfoDismiss.
            projectInfo.EvtCloseChanged += () => { EvtProjectInfoDismiss(); };
            // ProjectId is read when the transition ends, not when the handler was registered.
            projectInfo.EvtTransitionEnd += (opacity) => { EvtProjectInfoTransitionEnd(opacity, ProjectId); };
            projectNameEditButton.Button.clicked += () => { editNameField.MakeEditable(); };
            projectIPCCCEditButton.Button.clicked += () => { editIPCCCField.MakeEditable(); };
            projectNotesEditButton.Button.clicked += () =>
            {
                // Editing the notes also lifts the height limit so the whole text can be edited.
                editNotesField.MakeEditable();
                ReadLessDescriptionHeightContent();
            };

            projectLaunchButton.Button.clicked += LaunchProject;
            projectDownloadButton.Button.clicked += DownloadProject;
            // Opens the share section fresh, then also opens the separate share panel of the
            // parent view for this project.
            shareProjectButton.Button.clicked += () =>
            {
                DisplayShareSection(true);
                DisplayCopyEmbedLink(false);
                ShowShareProjectPanel();
            };
            
            // Each field goes read-only before saving, and the save method reads the field's value
            // after that. The same pattern is used for IPCCC and notes.
            editNameField.EvtOnTextSubmitted += (newText) =>
            {
                editNameField.MakeReadonly();
                OnProjectNameSave();
            };
            editIPCCCField.EvtOnTextSubmitted += (newText) =>
            {
                editIPCCCField.MakeReadonly();
                OnProjectIPCCCSave();
            };
            editNotesField.EvtOnTextSubmitted += (newText) =>
            {
                editNotesField.MakeReadonly();
                OnProjectNotesSave();
            };
            // Registered as a ClickEvent callback instead of the clicked action used by the other
            // buttons.
            readMoreButton.Button.RegisterCallback<ClickEvent>(e =>
            {
                ToggleDescriptionHeightContent();
            });

            // Adds an empty item that starts in edit mode. With fromExistingSocialLink false,
            // cancelling removes it and accepting adds a new link instead of updating one.
            addSocialLinkButton.Button.clicked += () =>
            {
                CreateSocialLinkItem(socialLinkContainer, "", ProjectModel.SocialWebsite.Facebook, false);
            };
        }

        /// <summary>
        /// Opens the share dialog (read or write access, embed and portal links) of the view that
        /// holds this panel, for the project shown here.
        /// </summary>
        private void ShowShareProjectPanel()
        {
            // Takes the first subview of that type. Nothing happens when there is no parent view
            // or no such subview.
            var shareProjectPanelView = ParentView?.SubviewList.Find(view => view is ShareProjectPanelView) as ShareProjectPanelView;
            shareProjectPanelView?.ShowPanel(ProjectId);
        }

        /// <summary>
        /// Waits half a second after the button enters its loading state, then replaces the scene
        /// by name. The scene must be listed in the build settings for LoadScene to find it.
        /// </summary>
        private IEnumerator LaunchProjectDelayTime()
        {
            yield return new WaitForSeconds(0.5f);
            SceneManager.LoadScene("DravinorTheater");
        }
        
        private void LaunchProject()
        {
            // The project is made active on the current workspace before the scene load starts.
            // The button's loading state is not reset here because the scene is replaced.
            AppSession.CurrentWorkspace.SetActiveProjectById(ProjectId);
            projectLaunchButton.Loading = true;
            LaunchProjectDelayTime().StartAsCoroutine();
        }

        private void DownloadProject()
        {
            // The project is looked up by the static id each time the handler fires.
            var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
            if (project == null)
            {
                // This should never be displayed.
                return;
            }

            Logger.LogDebug($"Downloading project {project.Name}...");
            // Queues the download as a FileDownload task for this project. UpdateProjectInfoFields
            // checks for that running task to keep the download button disabled and loading.
            project.DownloadAssetsTask().Queue(project, TaskType.FileDownload, $"Download project {project.Name}");
        }
        
        private void CreateWebLink()
        {
            // Returns without entering the loading state when the project is no longer in the
            // current workspace.
            var selectedProject =
                AppSession.CurrentWorkspace.ProjectList.GetItemById(ProjectId);
                
            if (selectedProject == null) return;

            generateEmbedLinkButton.Loading = true;
            // The callback stores the token and shows it in the link label. Then ends the loading
            // state and decides the button state: on success it switches to copy mode, and on
            // failure it resets to generate mode with an empty token.
            new SequentialTask(selectedProject.GetSharedToken(webRequest =>
                    {
                        // The token is read from the "token" key inside the "data" object of the
                        // response. The label shows the raw token, and the full URL is built only
                        // when the link is copied.
                        var data = webRequest.GetResultField<JObject>("data");
                        var token = data.SearchField<string>(new List<string>{"token"});
                        tokenGenerateEmbedLink = token;
                        embedLinkInput.Text = token;
                    })
                ).Then((tracker) =>
                {
                    // Both branches end the loading state. Only success keeps the token and
                    // switches the button to copy mode.
                    if (tracker.IsSuccessful)
                    {
                        generateEmbedLinkButton.Loading = false;
                        DisplayCopyEmbedLink(true);
                    }
                    else
                    {
                        generateEmbedLinkButton.Loading = false;
                        DisplayCopyEmbedLink(false);
                        tokenGenerateEmbedLink = "";
                        Logger.LogDebug("web link creation failed");
                    }
                })
                .Start();
        }
        /// <summary>
        /// Deletes the project, disables the gallery scene data and dismisses the drawer. Unlike
        /// the close button, this path does not null-check the gallery scene data.
        /// </summary>
        private void DeleteProject()
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
            if (project == null)
            {
                // This should never be displayed.
                return;
            }

            Logger.LogDebug($"Deleting project {project.Name}...");
            project.Delete();
            AppSession.GallerySceneData.SetEnabled(false);
            CloseProjectInfo();
        }

        private void OnProjectNameSave()
        {
            // Does nothing when the project is gone. The name change runs as a coroutine, and the
            // notes change does the same.
            var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
            if (project == null) return;

            project.ChangeName(editNameField.value).StartAsCoroutine();
        }

        private void OnProjectIPCCCSave()
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
            if (project == null) return;

            // The IPCCC change is called directly rather than started as a coroutine.
            project.ChangeIpccc(editIPCCCField.value);
        }

        private void OnProjectNotesSave()
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
            if (project == null) return;

            project.ChangeNotes(editNotesField.value).StartAsCoroutine();
        }

        /// <summary>
        /// Opens the drawer and closes other drawers. It hides every owner-only control until
        /// UpdateProjectInfoFields decides, clamps the notes, and collapses the gallery scene data.
        /// </summary>
        public override void Show()
        {
            base.Show();
            projectInfo.Open("0", DrawerApp.StateOpenVariants.CloseOthers, true, false);
            projectInfoDelete.Hide();
            projectNameEditButton.Hide();
            projectIPCCCEditButton.Hide();
            projectNotesEditButton.Hide();
            projectInfoAddAsset.Hide();
            shareProjectButton.Hide();
            ReadMoreDescriptionHeightContent();
            // A new dictionary means every asset starts collapsed each time the panel is shown.
            // The expansion state survives only between redisplays while the panel stays open.
            this.assetLists = new Dictionary<string, bool>();
            AppSession.GallerySceneData.SetCollapsed(true);
        }

        public void CloseProjectInfo()
        {
            // Dismissing raises the drawer's close event, which becomes EvtProjectInfoDismiss.
            projectInfo.Dismiss(null, true, false);
        }

        /// <summary>
        /// Maps "creator", "owner" or "original workspace" to its thumbnail element. Any other
        /// string logs an error and changes nothing.
        /// </summary>
        private void LoadThumbnailPerAccountType(string type, SyncableFile thumbnailFile)
        {
            VisualElement thumbnail;

            switch (type)
            {
                case "creator":
                    thumbnail = projectInfoCreatorThumbnail;
                    break;

                case "owner":
                    thumbnail = projectInfoOwnerThumbnail;
                    break;

                case "original workspace":
                    thumbnail = projectInfoOriginalWorkspaceThumbnail;
                    break;
                default:
                    Logger.LogError("invalid thumbnail type");
                    return;
            }

            if (thumbnail != null)
            {
                // A thumbnail is drawn only when the file is non-null and present locally.
                // Otherwise the element is cleared to a flat gray of 97 over 255 per channel.
                if (thumbnailFile is {LocalFileExists: true})
                {
                    thumbnail.style.backgroundImage = thumbnailFile.GetContentAsBytes().ToTexture2D();
                }
                else
                {
                    thumbnail.style.backgroundImage = StyleKeyword.Null;
                    thumbnail.style.backgroundColor = new Color(97f / 255f, 97f / 255f, 97f / 255f);
                }
            }
        }

        /// <summary>
        /// Fills every field from the model, then decides the launch or download state, owner
        /// rights, creator visibility, thumbnail, assets and social links.
        /// </summary>
        private void UpdateProjectInfoFields(ProjectModel project)
        {
            // An empty string is shown as "-". A null name is not equal to "", so it is passed
            // through as it is.
            editNameField.SetDefaultStringWithoutNotify(project.Name != "" ? project.Name : "-");
            // Only the first IPCCC entry is shown, so the list must hold at least one element.
            editIPCCCField.SetDefaultStringWithoutNotify(project.Ipccc_temp[0] != "" ? project.Ipccc_temp[0] : "-");
            editNotesField.SetDefaultStringWithoutNotify(project.Notes != "" ? project.Notes : "-");
            // The timestamp is parsed with DateTime.Parse in the current culture and shown as
            // month/day/year. A value it cannot parse throws FormatException.
            projectInfoDateCreation.value = !string.IsNullOrEmpty(project.CreationTimeStamp)
                ? DateTime.Parse(project.CreationTimeStamp).ToString("MM/dd/yyyy")
                : "-";

            projectInfoCreator.value = (project.Creator.Name != "") ? project.Creator.Name : "-";
            LoadThumbnailPerAccountType("creator", project.Creator.ThumbnailFile);

            projectInfoOwner.value = (project.Owner.Name != "") ? project.Owner.Name : "-";
            LoadThumbnailPerAccountType("owner", project.Owner.ThumbnailFile);

            // Falls back to the project's own workspace when no original workspace is set.
            var originWorkspace = project.OriginalWorkspace ?? project.Workspace;
            projectInfoOriginalWorkspace.value = string.IsNullOrEmpty(originWorkspace.Name)
                ? "-"
                : originWorkspace.Name;
            LoadThumbnailPerAccountType("original workspace", originWorkspace.ThumbnailFile);

            // A negative count is shown as "0"; for example, -1 becomes "0".
            projectInfoViewCount.Text =
                project.ViewCount >= 0 ? project.ViewCount.ToString() : "0";

            // A downloaded project offers Launch. Otherwise Download is offered, and it is
            // disabled and shown loading while a download or upload task for this project is
            // running.
            if (project.IsDownloaded)
            {
                projectLaunchButton.Show();
                projectDownloadButton.Hide();
            }
            else
            {
                projectDownloadButton.Show();
                projectLaunchButton.Hide();

                if (TaskManager.GetRunningTask(project, TaskType.FileDownload) != null)
                {
                    projectDownloadButton.SetEnabled(false);
                    projectDownloadButton.Loading = true;
                }
                else if (TaskManager.GetRunningTask(project, TaskType.FileUpload) != null)
                {
                    projectDownloadButton.SetEnabled(false);
                    projectDownloadButton.Loading = true;
                }
                else
                {
                    projectDownloadButton.SetEnabled(true);
                    projectDownloadButton.Loading = false;
                }
            }

            // Editing controls appear when the current user owns or created the project, or has
            // the workspace role "admin" or "owner".
            if (project.Owner.Id == AppSession.CurrentUser.Id || project.Creator.Id == AppSession.CurrentUser.Id ||
                AppSession.CurrentWorkspace.Role == "admin" ||
                AppSession.CurrentWorkspace.Role == "owner")
            {
                projectInfoDelete.Show();
                projectNameEditButton.Show();
                projectIPCCCEditButton.Show();
                projectNotesEditButton.Show();
                projectInfoAddAsset.Show();
                shareProjectButton.Show();
            }
            else
            {
                Logger.LogDebug("Project Owner:", project.Owner);
                Logger.LogDebug("Project Owner Id:", project.Owner.Id);

                projectInfoDelete.Hide();
                projectNameEditButton.Hide();
                projectIPCCCEditButton.Hide();
                projectNotesEditButton.Hide();
                projectInfoAddAsset.Hide();
                shareProjectButton.Hide();
            }

            // When the owner is also the creator, the creator row is hidden because the owner row
            // already names that person.
            if (project.Owner.Id == project.Creator.Id)
            {
                projectCreatorArea.Hide();
            }
            else
            {
                projectCreatorArea.Show();
            }

            // Uses the default project thumbnail when the file cannot supply one. A null
            // ThumbnailFile yields null instead.
            projectInfoThumbnail.style.backgroundImage = project.ThumbnailFile?.Load<Texture2D>(AppResource.DefaultProjectThumbnail);

            // Passes true for the creator check and the shared expansion dictionary, so items
            // reopen as they were on the last rebuild.
            DisplayAssetList(project, projectInfoAssetsSection, true, assetLists);
            DisplaySocialLinks(project, socialLinkContainer);
        }

        /// <summary>
        /// Rebuilds the link list from the model. Entries that lack "website", have a name that is
        /// not a SocialWebsite member, or have an empty "url" are logged and skipped. Enum.TryParse
        /// here is case-sensitive.
        /// </summary>
        private void DisplaySocialLinks(ProjectModel project, VisualElement container)
        {
            container.Clear();
            foreach (var socialLink in project.SocialLinks)
            {
                if (!socialLink.TryGetValue("website", out var websiteString))
                {
                    Logger.LogError($"Could not fetch data for social link with {socialLink}");
                    continue;
                }
                
                if (!Enum.TryParse(websiteString, out ProjectModel.SocialWebsite website))
                {
                    Logger.LogError($"Social website {websiteString} is not supported!");
                    continue;
                }

                if (!socialLink.TryGetValue("url", out var socialUrl) || string.IsNullOrEmpty(socialUrl))
                {
                    Logger.LogError($"Cannot query social url for {websiteString}");
                    continue;
                }

                CreateSocialLinkItem(container, socialUrl, website);
            }
        }

        /// <summary>
        /// Builds one link row with a normal mode and an edit mode. The row's website lives only in
        /// the label's icon path and is read back with GetWebsiteFromIconPath. The handlers capture
        /// fromExistingSocialLink, so later clicks see updates to it.
        /// </summary>
        private void CreateSocialLinkItem(VisualElement container, string socialUrl = "",
            ProjectModel.SocialWebsite socialWebsite = ProjectModel.SocialWebsite.Facebook, bool fromExistingSocialLink = true)
        {
            var item = socialLinkItemTemplate.CloneTree();
            container.Add(item);
            
            var normalModeContainer = item.Q<VisualElement>("social-link-normal-mode");
            var normalModeLabel = item.Q<CustomLabel>("normal-mode__label");
            var editButton = item.Q<CustomButton>("normal-mode__edit-button");
            editButton.EnableTooltip();
            var removeButton = item.Q<CustomButton>("normal-mode__remove-button");
            removeButton.EnableTooltip();

            var editModeContainer = item.Q<VisualElement>("social-link-edit-mode");
            var editModeDropdown = item.Q<DropdownApp>("edit-mode__website-dropdown");
            var editModeInputField = item.Q<InputField>("edit-mode__input-field");
            var acceptButton = item.Q<CustomButton>("edit-mode__accept-button");
            acceptButton.EnableTooltip();
            var cancelButton = item.Q<CustomButton>("edit-mode__cancel-button");
            cancelButton.EnableTooltip();

            normalModeLabel.Text = socialUrl;
            normalModeLabel.IconPath = GetIconPathFromWebsite(socialWebsite);

            // Every row's dropdown gets the same choice list and icon map, with index 0 as its
            // default choice.
            editModeDropdown.Choices = websiteChoices;
            editModeDropdown.ChoicesIcons = websiteIcons;
            editModeDropdown.ChoiceFallbackIconPath = GLOBE_ICON_PATH;
            editModeDropdown.DefaultChoiceIndex = 0;

            // New rows skip normal mode and open straight into edit mode.
            if (!fromExistingSocialLink)
            {
                // When adding new social link, no longer display the editButton and remove button
                normalModeContainer.Hide();

                editModeContainer.Show();
                editModeInputField.MakeEditable(false);
            }

            // Copies the URL into the input and selects the row's current website. If that name is
            // not among the choices, IndexOf gives -1.
            editButton.Button.clicked += () =>
            {
                normalModeContainer.Hide();
                editModeContainer.Show();
                editModeInputField.SetDefaultStringWithoutNotify(normalModeLabel.value);
                var currentWebsite = GetWebsiteFromIconPath(normalModeLabel.IconPath);
                editModeDropdown.Dropdown.index = editModeDropdown.Dropdown.choices.IndexOf(currentWebsite.ToString());
                editModeInputField.MakeEditable();
            };

            // Remove social link
            removeButton.Button.clicked += () =>
            {
                // The row is removed from the tree first, then the link for the row's website is
                // removed from the project.
                item.parent.Remove(item);
                var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
                project.RemoveSocialLink(GetWebsiteFromIconPath(normalModeLabel.IconPath));
            };

            // Accept button
            acceptButton.Button.clicked += () =>
            {
                // The URL and the website are both read from the edit controls at the moment of
                // the click.
                var socialLinkUrl = editModeInputField.value;
                // Enum.Parse throws if the dropdown value is not a member name, for example when
                // it is empty.
                var selectedSocialWebsite = Enum.Parse<ProjectModel.SocialWebsite>(editModeDropdown.Dropdown.value);

                var currentSocialWebsite = GetWebsiteFromIconPath(normalModeLabel.IconPath);

                var project = AppSession.CurrentWorkspace.GetProjectById(ProjectId);
                bool success;
                string failureMessage;
                if (fromExistingSocialLink)
                {
                    (success, failureMessage) =
                        project.TryUpdateSocialLink(currentSocialWebsite, selectedSocialWebsite, socialLinkUrl);
                }
                else
                {
                    (success, failureMessage) = project.TryAddSocialLink(selectedSocialWebsite, socialLinkUrl);
                    // After a successful add, the row counts as existing. Later accepts then
                    // update it, and cancel returns to normal mode instead of deleting the row. A
                    // failed add leaves it false.
                    fromExistingSocialLink = success;
                }

                // On failure an error dialog shows the model's message and the row stays in edit
                // mode.
                if (!success)
                {
                    UiManager.PromptDialogWithMessage("Update Social Link error", failureMessage, null, UiManager.DialogLevel.Error);
                    return;
                }
                
                // Normal mode takes on the saved URL and website icon, and that icon becomes the
                // website the next update or remove refers to.
                normalModeLabel.Text = socialLinkUrl;
                normalModeLabel.IconPath = GetIconPathFromWebsite(selectedSocialWebsite);
                
                // make edit mode hidden
                normalModeContainer.Show();
                editModeContainer.Hide();
            };
            
            // Cancel editing
            cancelButton.Button.clicked += () =>
            {
                // Existing rows return to normal mode and keep their old values. A row that was
                // never added is removed.
                if (fromExistingSocialLink)
                {
                    normalModeContainer.Show();
                    editModeContainer.Hide();
                }
                else
                {
                    item.parent.Remove(item);
                }    
            };
        }

        /// <summary>
        /// Together with GetWebsiteFromIconPath, this forms a one-to-one mapping that both methods
        /// must keep in step. Any value outside the eight members throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetIconPathFromWebsite (ProjectModel.SocialWebsite website)
        {
            return website switch
            {
                ProjectModel.SocialWebsite.Facebook => FACEBOOK_ICON_PATH,
                ProjectModel.SocialWebsite.Youtube => YOUTUBE_ICON_PATH,
                ProjectModel.SocialWebsite.X => X_ICON_PATH,
                ProjectModel.SocialWebsite.Instagram => INSTAGRAM_ICON_PATH,
                ProjectModel.SocialWebsite.Github => GITHUB_ICON_PATH,
                ProjectModel.SocialWebsite.Tiktok => TIKTOK_ICON_PATH,
                ProjectModel.SocialWebsite.LinkedIn => LINKEDIN_ICON_PATH,
                ProjectModel.SocialWebsite.Custom => GLOBE_ICON_PATH,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// The inverse of GetIconPathFromWebsite. A label icon path not in the table throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static ProjectModel.SocialWebsite GetWebsiteFromIconPath(string iconPath)
        {
            return iconPath switch
            {
                FACEBOOK_ICON_PATH => ProjectModel.SocialWebsite.Facebook,
                YOUTUBE_ICON_PATH => ProjectModel.SocialWebsite.Youtube,
                X_ICON_PATH => ProjectModel.SocialWebsite.X,
                INSTAGRAM_ICON_PATH => ProjectModel.SocialWebsite.Instagram,
                GITHUB_ICON_PATH => ProjectModel.SocialWebsite.Github,
                TIKTOK_ICON_PATH => ProjectModel.SocialWebsite.Tiktok,
                LINKEDIN_ICON_PATH => ProjectModel.SocialWebsite.LinkedIn,
                GLOBE_ICON_PATH => ProjectModel.SocialWebsite.Custom,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Rebuilds one foldable item per asset. Each item gets an icon by type, settings toggles
        /// for volumetric and surface assets, and edit and delete controls depending on rights. The
        /// assetLists dictionary, keyed by asset id, holds which items are open.
        /// </summary>
        public static void DisplayAssetList(ProjectModel project, VisualElement container, bool isCheckCreator, Dictionary<string, bool> assetLists)
        {
            container.Clear();
            foreach (var asset in project.AssetList)
            {
                // item contains the body of all foldable section
                var item = assetItemTemplate.CloneTree();
                var projectAssetItemIcon = item.Q<Icon>(PROJECT_ASSET_ITEM_ICON);
                var projectAssetItemLabel = item.Q<InputField>(PROJECT_ASSET_ITEM_LABEL);
                var projectAssetItemEditButton = item.Q<CustomButton>(PROJECT_ASSET_ITEM_EDIT_BUTTON);
                var projectAssetItemEditDescription = item.Q<CustomButton>(PROJECT_ASSET_ITEM_DESCRIPTION_EDIT_BUTTON);
                var projectAssetItemDeleteButton = item.Q<CustomButton>(PROJECT_ASSET_ITEM_DELETE_BUTTON);
                var projectAssetItemCollapseButton = item.Q<CustomButton>(PROJECT_ASSET_ITEM_COLLAPSE_BUTTON);
                var projectAssetItemDescriptionSection = item.Q<VisualElement>(PROJECT_ASSET_ITEM_DESCRIPTION_SECTION);
                var projectAssetItemDescription = item.Q<InputField>(PROJECT_ASSET_ITEM_DESCRIPTION);
                var projectAssetItemSettingsSection = item.Q<VisualElement>(PROJECT_ASSET_ITEM_SETTINGS_SECTION);
                // Only volumetric and surface assets set this, and the collapse logic uses it to
                // decide whether to hide the settings section as well.
                bool hasSettings = false;

                switch (asset.Type)
                {
                    case AssetType.Volumetric:
                        hasSettings = true;
                        // The settings toggles read their starting values from this view model and
                        // write changes straight back to it.
                        var volumetricAssetModel = asset.GetViewModel() as VolumetricAssetViewModel;
                        projectAssetItemIcon.Path = "UI/Icons/Actions/volumetric";
                        projectAssetItemIcon.Width = "18";
                        projectAssetItemIcon.Height = "20";
                        
                        //settings section
                        var use1dTransferFunctionField =  new CustomToggle()
                        {
                            Variant = CustomToggle.Variants.Checkbox,
                            value = volumetricAssetModel.Use1dTransferFunction,
                            label = "Use 1D transfer function",
                            name = "asset-setting__use-1d-transfer-function"
                        };
                        projectAssetItemSettingsSection.Add( use1dTransferFunctionField ); 
                        // Each toggle change goes straight into the view model; nothing is sent to
                        // the server here.
                        use1dTransferFunctionField.RegisterValueChangedCallback(evt =>
                        {
                            volumetricAssetModel.Use1dTransferFunction = evt.newValue;
                        });
                        
                        var loadInRASField =  new CustomToggle()
                        {
                            Variant = CustomToggle.Variants.Checkbox,
                            value = volumetricAssetModel.LoadInRASCoordinateSystem,
                            label = "Load in RAS coordinate system",
                            name = "asset-setting__load-in-ras-coordinate-system"
                        };
                        projectAssetItemSettingsSection.Add( loadInRASField ); 
                        loadInRASField.RegisterValueChangedCallback(evt =>
                        {
                            volumetricAssetModel.LoadInRASCoordinateSystem = evt.newValue;
                        });
                       

                        break;

                    // The generic multimedia icon is set first and replaced when the subtype is
                    // Image.
                    case AssetType.Multimedia:
                        projectAssetItemIcon.Path = "UI/Icons/Actions/multimedia";
                        projectAssetItemIcon.Width = "24";
                        projectAssetItemIcon.Height = "24";

                        var multimediaAssetModel = asset as MultimediaAssetModel;
                        if (multimediaAssetModel.SubType == MultimediaAssetModel.AssetSubType.Image)
                        {
                            projectAssetItemIcon.Path = "UI/Icons/Actions/image";
                            projectAssetItemIcon.Width = "26";
                            projectAssetItemIcon.Height = "26";
                        }
                        break;

                    case AssetType.Surface:
                        var surfaceAssetViewModel = asset.GetViewModel() as SurfaceAssetViewModel;
                        // The subtype decides both the extra vertex-color toggle and the icon
                        // further down.
                        var subType = (asset as SurfaceAssetModel).SubType;
                        hasSettings = true;
                        var optimizeMeshField =  new CustomToggle()
                        {
                            Variant = CustomToggle.Variants.Checkbox,
                            value = surfaceAssetViewModel.DoesOptimizeMesh,
                            label = "Optimize mesh on load",
                            name = "asset-setting__optimize-mesh"
                        };
                        projectAssetItemSettingsSection.Add( optimizeMeshField ); 
                        optimizeMeshField.RegisterValueChangedCallback(evt =>
                        {
                            surfaceAssetViewModel.DoesOptimizeMesh = evt.newValue;
                        });
                        
                        var centerModelField =  new CustomToggle()
                        {
                            Variant = CustomToggle.Variants.Checkbox,
                            value = surfaceAssetViewModel.CenterModel,
                            label = "Center model to Viewport",
                            name = "asset-setting__center-model"
                        };
                        projectAssetItemSettingsSection.Add( centerModelField ); 
                        centerModelField.RegisterValueChangedCallback(evt =>
                        {
                            surfaceAssetViewModel.CenterModel = evt.newValue;
                        });        
                        
                        var useLineRendererField =  new CustomToggle()
                        {
                            Variant = CustomToggle.Variants.Checkbox,
                            value = surfaceAssetViewModel.UseLineRenderer,
                            label = "Use line renderer",
                            name = "asset-setting__use-line-renderer"
                        };
                        projectAssetItemSettingsSection.Add( useLineRendererField ); 
                        useLineRendererField.RegisterValueChangedCallback(evt =>
                        {
                            surfaceAssetViewModel.UseLineRenderer = evt.newValue;
                        });     
                        
                        // The vertex-color option is added only for the Sculpted and Segmented
                        // subtypes.
                        if (subType is SurfaceAssetModel.AssetSubType.Sculpted or SurfaceAssetModel.AssetSubType.Segmented)
                        {
                            var importVertexColorField =  new CustomToggle()
                            {
                                Variant = CustomToggle.Variants.Checkbox,
                                value = surfaceAssetViewModel.ImportVertexColor,
                                label = "Import vertex color",
                                name = "asset-setting__import-vertex-color"
                            };
                            projectAssetItemSettingsSection.Add( importVertexColorField ); 
                            importVertexColorField.RegisterValueChangedCallback(evt =>
                            {
                                surfaceAssetViewModel.ImportVertexColor = evt.newValue;
                            });     
                        }
                        
                        switch (subType)
                        {
                            case SurfaceAssetModel.AssetSubType.Sculpted:
                                projectAssetItemIcon.Path = "UI/Icons/Shapes/sculpted";
                                projectAssetItemIcon.Width = "26";
                                projectAssetItemIcon.Height = "26";
                                break;

                            case SurfaceAssetModel.AssetSubType.Segmented:
                                projectAssetItemIcon.Path = "UI/Icons/Shapes/segmented";
                                projectAssetItemIcon.Width = "26";
                                projectAssetItemIcon.Height = "26";
                                break;

                            // Photogrammetry and any other subtype share the generic surface icon.
                            case SurfaceAssetModel.AssetSubType.Photogrammetry:
                            default:
                                projectAssetItemIcon.Path = "UI/Icons/Actions/surface";
                                projectAssetItemIcon.Width = "19";
                                projectAssetItemIcon.Height = "24";
                                break;
                        }

                        break;
                }

                // Because && binds tighter than ||, the admin or owner role always shows the
                // buttons, while owner or creator rights count only when isCheckCreator is true.
                // For example, the role "admin" with isCheckCreator false still shows them.
                if (isCheckCreator && (project.Owner.Id == AppSession.CurrentUser.Id ||
                                       project.Creator.Id == AppSession.CurrentUser.Id)
                                   || (AppSession.CurrentWorkspace.Role == "admin" ||
                                       AppSession.CurrentWorkspace.Role == "owner"))
                {
                    projectAssetItemDeleteButton.Show();
                    projectAssetItemEditButton.Show();
                    projectAssetItemEditDescription.Show();

                    projectAssetItemEditButton.Button.clicked += () => { projectAssetItemLabel.MakeEditable(); };
                    projectAssetItemEditDescription.Button.clicked += () => { projectAssetItemDescription.MakeEditable(); };
                    // Removes the asset from the model; the displayed list is not rebuilt by this
                    // handler.
                    projectAssetItemDeleteButton.Button.clicked += () => { project.RemoveAsset(asset); };
                }
                else
                {
                    projectAssetItemDeleteButton.Hide();
                    projectAssetItemEditButton.Hide();
                    projectAssetItemEditDescription.Hide();
                }

               

                // Collapsing hides both the description and, for asset types that have settings,
                // the settings section; expanding shows them again.
                projectAssetItemCollapseButton.Button.clicked += () =>
                {
                    // The visibility of the description section is the open-or-closed state of the
                    // item.
                    if (projectAssetItemDescriptionSection.IsVisible())
                    {
                        // Hide
                        projectAssetItemDescriptionSection.Hide();

                        if (hasSettings)
                        {
                            projectAssetItemSettingsSection.Hide();
                        }

                        projectAssetItemCollapseButton.IconPath = ARROW_DOWN_PATH;
                        // The state is written into the caller's dictionary, so the next rebuild
                        // reopens the same items.
                        assetLists[asset.Id] = false;
                    }
                    else
                    {
                        // Show
                        projectAssetItemDescriptionSection.Show();

                        if (hasSettings)
                        {
                            projectAssetItemSettingsSection.Show();
                        }

                        projectAssetItemCollapseButton.IconPath = ARROW_UP_PATH;
                        assetLists[asset.Id] = true;
                    }
                };

                // Ids that are missing leave displayed false, so new assets start collapsed.
                assetLists.TryGetValue(asset.Id, out var displayed);
                if (displayed)
                {
                    // Open
                    projectAssetItemDescriptionSection.Show();
                    projectAssetItemCollapseButton.IconPath = ARROW_UP_PATH;
                }
                else
                {
                    // Close
                    projectAssetItemDescriptionSection.Hide();
                    if (hasSettings)
                    {
                        projectAssetItemSettingsSection.Hide();
                    }

                    projectAssetItemCollapseButton.IconPath = ARROW_DOWN_PATH;
                }

                // A submitted name updates the model and then starts a server update task.
                projectAssetItemLabel.EvtOnTextSubmitted += (newText) =>
                {
                    asset.UpdateName(newText);
                    asset.UpdateToServerTask().Start();
                };

                projectAssetItemDescription.EvtOnTextSubmitted += (newText) =>
                {
                    // The description is stored under the "description" metadata key, the same key
                    // read below to fill the field.
                    asset.GetData();
                    asset.SetMetadataValue("description", newText);
                    asset.UpdateToServerTask().Start();
                };


                projectAssetItemLabel.SetDefaultStringWithoutNotify(asset.Name);
                // A missing description is shown as "-".
                projectAssetItemDescription.SetDefaultStringWithoutNotify(asset.GetMetadataValue("description") ?? "-");
                // The item is added to the container only after all its handlers are attached.
                container.Add(item);
            }
        }

        private void HideMultimediaAssetIcon()
        {
            multimediaAssetIcon.Hide();
        }

        private void ShowLabelIcon()
        {
            labelIcon.Show();
        }

        private void HideLabelIcon()
        {
            labelIcon.Hide();
        }

        /// <summary>
        /// Only a ProjectModel or a UserModel changes the panel. Any other object only enables the
        /// tooltips.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is ProjectModel project)
            {
                // The id is stored before the fields are filled, so the handlers created during
                // the fill act on this project.
                ProjectId = project.Id;
                UpdateProjectInfoFields(project);
            }

            if (obj is UserModel user)
            {
                SetupWorkspaceList(user);
            }
            
            projectDownloadButton.EnableTooltip();
            projectLaunchButton.EnableTooltip();
            projectInfoDelete.EnableTooltip();
         }
    }
}
