/*
 * Builds and drives a UI Toolkit sidebar for a project. It looks up its elements by name, fills a
 * project dropdown from the active collection, and builds one tab per asset with a color and icon
 * chosen by asset type. Most user actions are forwarded as events: header clicks and the settings
 * and account buttons raise EvtTabSelected with an info dictionary, the eye button on an asset tab
 * raises EvtSetAssetVisibility, and the back button raises EvtGoBackToGalleryButtonClicked.
 * Picking another project in the dropdown instead switches the active project and reloads the
 * theater scene here. Collapse state lives in IsCollapsed and is pushed to every ICollapsible
 * descendant of the container, and each new asset tab copies it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.Data;
using System;
using Dravinor.ViewModels;
using Dravinor.UIComponent;
using System.Linq;
using Dravinor.Models;
using UnityEngine.SceneManagement;
using Dravinor.Tasks;
namespace Dravinor.Views
{
    public class SidebarView : View
    {
        #region Constants
        /// <summary>
        /// Element names passed to Q in Init; if a name is missing from the tree, Q returns null
        /// and the first use of that field throws.
        /// </summary>
        private const string SIDE_BAR_CONTAINER = "side-bar-container";
        private const string PROJECT_NAME_CONTAINER = "project-name-container";
        private const string PROJECT_TITLE = "project-title-label";
        private const string PROJECT_SELECTION = "project-selection";
        private const string GO_BACK_TO_GALLERY_BUTTON = "go-back-to-gallery-button";
        private const string COLLAPSE_SIDE_BAR_BUTTON = "theater__side-bar-collapse-button";
        /// <summary>
        /// These names are public; the two button names reach listeners as the "Name" value in the
        /// dictionary those buttons raise.
        /// </summary>
        public const string PROJECT_SETTING_TAB = "side-bar__project-setting-tab";
        public const string VIDEO_STUDIO_TAB = "side-bar__video-studio-tab";
        public const string PROJECT_INFORMATION_TAB = "side-bar__project-information-tab";
        public const string THEATER_SETTINGS_BUTTON = "theater__setting-button";
        public const string ACCOUNT_INFO_BUTTON = "theater__account-info-button";
        private const string SIDE_BAR_ASSET_LIST_TAB_VIEW = "side-bar__asset-list-tab-view";
        private const string COLLAPSE_SIDEBAR_BUTTON_CONTAINER = "theater__side-bar-collapse-button-container";
        private const string COLLAPSED_SIDE_BAR_CLASS_NAME = "side-bar-container--collapsed";
        private const string PROJECT_TAB_VIEW = "side-bar__project-tab-view";
        /// <summary>
        /// Paths under a Resources folder, loaded with Resources.Load; a missing asset gives a null
        /// texture rather than an error.
        /// </summary>
        private const string SURFACE_ASSET_ICON_PATH = "UI/Icons/Shapes/asset_heart";
        private const string SCULPTED_ICON_PATH = "UI/Icons/Shapes/sculpted";
        private const string SEGMENTED_ICON_PATH = "UI/Icons/Shapes/segmented";
        private const string VOLUMETRIC_ASSET_ICON_PATH = "UI/Icons/Shapes/cube";
        private const string VIDEO_ASSET_ICON_PATH = "UI/Icons/Shapes/asset_video";
        private const string IMAGE_ASSET_ICON_PATH = "UI/Icons/Shapes/asset_image";
        private const string UNKNOWN_ASSET_ICON_PATH = "UI/Icons/Shapes/question_mark";
        /// <summary>
        /// Handed to each asset tab's button: the eye while the asset is visible, the eye-off
        /// (alternate mode) while it is hidden.
        /// </summary>
        private const string EYE_ICON_PATH = "UI/Icons/Actions/eye";
        private const string EYE_OFF_ICON_PATH = "UI/Icons/Actions/eye-off";
        /// <summary>
        /// Shown on the video studio tab: the camera when idle, the circle while recording.
        /// </summary>
        private const string RECORD_ICON_PATH = "UI/Icons/Shapes/camera";
        private const string RECORDING_ICON_PATH = "UI/Icons/Shapes/circle-50";

        private CustomButton goBackToGalleryButton;
        private CustomButton projectTitle;
        private DropdownApp projectSelection;
        private CustomButton collapseSideBarButton;
        private VisualElement collapseSideBarButtonContainer;
        private VisualElement projectNameContainer;
        private TabView assetListTabView;
        private TabView projectTabView;
        private CustomTab projectSettingTab;
        private CustomTab videoStudioTab;
        private CustomTab projectInfoTab;
        private Texture2D surfaceAssetTypeIcon;
        private Texture2D sculptedAssetTypeIcon;
        private Texture2D segmentedAssetTypeIcon;
        private Texture2D volumetricAssetTypeIcon;
        private Texture2D videoAssetTypeIcon;
        private Texture2D imageAssetTypeIcon;
        private Texture2D unknownAssetTypeIcon;
        private VisualElement sidebarContainer;
        private CustomButton theaterSettingsButton;
        private CustomButton accountInfoButton;
        /// <summary>
        /// Set in Display from the project model; ShowChangeProjectUtilities reads it to decide
        /// whether the dropdown may be enabled.
        /// </summary>
        private bool isProjectInCollection;

        /// <summary>
        /// Collapse and UnCollapse keep this flag, the CSS class and the children's state in step,
        /// and CreateAssetTab copies it into each new tab.
        /// </summary>
        private bool IsCollapsed { get; set; }
        #endregion


        #region Events
        /// <summary>
        /// Each event starts with an empty delegate, so it can be invoked without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event Action EvtGoBackToGalleryButtonClicked = () => { };
        /// <summary>
        /// The bool is true for a click by the user and false when SetSelectedAssetTabByAssetId
        /// selects a tab from code.
        /// </summary>
        public event Action<Dictionary<string, string>, bool> EvtTabSelected = (a, b) => { };
        /// <summary>
        /// Carries the asset id and the requested visibility, where true means show.
        /// </summary>
        public event Action<string, bool> EvtSetAssetVisibility = (a, b) => { };

        /// <summary>
        /// Raised during a project switch through the dropdown, before the active project changes
        /// and the scene reloads.
        /// </summary>
        public event Action RefreshTheaterScene = () => { };
        #endregion
        public SidebarView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public SidebarView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public SidebarView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            goBackToGalleryButton = RootVisualElement.Q<CustomButton>(GO_BACK_TO_GALLERY_BUTTON);
            projectTitle = RootVisualElement.Q<CustomButton>(PROJECT_TITLE);
            projectSelection = RootVisualElement.Q<DropdownApp>(PROJECT_SELECTION);
            // The back button and the dropdown start disabled; ShowChangeProjectUtilities enables
            // them later, and the dropdown stays hidden until Display sees a project in a
            // collection.
            goBackToGalleryButton.SetEnabled(false);
            goBackToGalleryButton.EnableTooltip();
            projectSelection.Hide();
            projectSelection.SetEnabled(false);
            projectSelection.EnableTooltip();
            InitProjectSelection();
            // The title is for display only; ignoring picking keeps clicks off its inner button.
            projectTitle.Button.pickingMode = PickingMode.Ignore;
            collapseSideBarButton = RootVisualElement.Q<CustomButton>(COLLAPSE_SIDE_BAR_BUTTON);
            assetListTabView = RootVisualElement.Q<TabView>(SIDE_BAR_ASSET_LIST_TAB_VIEW);
            projectTabView = RootVisualElement.Q<TabView>(PROJECT_TAB_VIEW);
            projectSettingTab = RootVisualElement.Q<CustomTab>(PROJECT_SETTING_TAB);
            videoStudioTab = RootVisualElement.Q<CustomTab>(VIDEO_STUDIO_TAB);
            projectInfoTab = RootVisualElement.Q<CustomTab>(PROJECT_INFORMATION_TAB);
            sidebarContainer = RootVisualElement.Q<VisualElement>(SIDE_BAR_CONTAINER);
            theaterSettingsButton = RootVisualElement.Q<CustomButton>(THEATER_SETTINGS_BUTTON);
            accountInfoButton = RootVisualElement.Q<CustomButton>(ACCOUNT_INFO_BUTTON);
            collapseSideBarButtonContainer = RootVisualElement.Q<VisualElement>(COLLAPSE_SIDEBAR_BUTTON_CONTAINER);
            projectNameContainer = RootVisualElement.Q<VisualElement>(PROJECT_NAME_CONTAINER);
            InitializeAssetTypeIcons();
            // Without a local thumbnail file, the account button keeps whatever image the
            // stylesheet gives it.
            if (TryLoadUserThumbnail(out Texture2D texture))
            {
                accountInfoButton.IconButton.style.backgroundImage = texture;
            }
        }

        /// <summary>
        /// Leaves the dropdown untouched when no collection is active or the collection has no
        /// projects. Otherwise it clears the choices, sets the value to the active project's name
        /// and replaces the choices with every project name in list order.
        /// </summary>
        private void InitProjectSelection()
        {
            if (string.IsNullOrEmpty(AppSession.CurrentWorkspace.ActiveCollection?.Id))
            {
                return;
            }
            if (AppSession.CurrentWorkspace.ActiveCollection.ProjectList.Count > 0)
            {
                projectSelection.Dropdown.choices.Clear();
                var activeProject = AppSession.CurrentWorkspace.ActiveProject;
                projectSelection.Dropdown.value = activeProject.Name;
                projectSelection.Dropdown.choices = AppSession.CurrentWorkspace.ActiveCollection.ProjectList.Select(project => project.Name).ToList();
            }
        }

        /// <summary>
        /// Uses the thumbnail only when its file exists locally; its bytes are turned into a
        /// texture by ToTexture2D, and on false the out value stays null.
        /// </summary>
        private bool TryLoadUserThumbnail(out Texture2D thumbnailTexture)
        {
            thumbnailTexture = null;
            var currentUserThumbnail = AppSession.CurrentUser.ThumbnailFile;
            if (currentUserThumbnail != null && currentUserThumbnail.LocalFileExists)
            {
                thumbnailTexture = currentUserThumbnail.GetContentAsBytes().ToTexture2D();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Red tab with the circle icon while recording, blue with the camera otherwise; choosing
        /// the tab calls this with false, so opening the studio clears the recording look.
        /// </summary>
        public void EnableVideoStudioTabRecordingEffect(bool isRecording)
        {
            videoStudioTab.ColorCode = isRecording ? CustomTab.ColorCodeVariants.Red : CustomTab.ColorCodeVariants.Blue;
            videoStudioTab.iconImage = Resources.Load<Texture2D>(isRecording ? RECORDING_ICON_PATH : RECORD_ICON_PATH);
        }

        protected override void RegisterCallbacks()
        {
            // Opening the dropdown on a collapsed sidebar expands the sidebar first.
            projectSelection.EvtDropdownOpen += () =>
            {
                if (IsCollapsed)
                {
                    UnCollapse();
                }
            };
            projectSelection.Dropdown.RegisterValueChangedCallback(evt =>
            {
                // Choosing the project that is already active does nothing. Otherwise
                // RefreshTheaterScene fires first, the active project is switched by name, the
                // view-count update is started as a coroutine without being awaited, and the
                // theater scene is loaded by name.
                if (evt.newValue != AppSession.CurrentWorkspace.ActiveProject.Name)
                {
                    RefreshTheaterScene();
                    AppSession.CurrentWorkspace.SetActiveProjectByName(evt.newValue);
                    _ = AppSession.CurrentWorkspace.ActiveProject.UpdateViewCount().StartAsCoroutine();
                    SceneManager.LoadScene("DravinorTheater");
                }
            });
            goBackToGalleryButton.Button.clicked += () => EvtGoBackToGalleryButtonClicked();
            // One button toggles both ways, guided by IsCollapsed.
            collapseSideBarButton.Button.clicked += () =>
            {
                if (IsCollapsed)
                {
                    UnCollapse();
                    return;
                }
                Collapse();
            };
            // All three project tabs report their ExtraInfos as a user choice; only the video
            // studio tab also resets the recording effect.
            OnTabChosen(projectSettingTab, (tab) =>
            {
                EvtTabSelected(tab.ExtraInfos, true);
            });
            OnTabChosen(videoStudioTab, (tab) =>
            {
                EvtTabSelected(tab.ExtraInfos, true);
                EnableVideoStudioTabRecordingEffect(false);
            });
            OnTabChosen(projectInfoTab, (tab) =>
            {
                EvtTabSelected(tab.ExtraInfos, true);
            });
            // These buttons are not tabs, so each builds a one-entry dictionary whose "Name" is
            // its own element name and goes through the same event as the tabs.
            theaterSettingsButton.Button.clicked += () =>
            {
                EvtTabSelected(new Dictionary<string, string>() { { "Name", THEATER_SETTINGS_BUTTON } }, true);
            };
            accountInfoButton.Button.clicked += () =>
            {
                EvtTabSelected(new Dictionary<string, string>() { { "Name", ACCOUNT_INFO_BUTTON } }, true);
            };
        }

        /// <summary>
        /// Runs the handler each time the user clicks the tab's header. A tab's selected event
        /// fires only when its TabView changes the active tab, and a TabView makes its first tab
        /// active as it is added, so that event never reports the first tab, a tab chosen again
        /// or a tab that is still active after a tab of the other view was chosen. Clicks on the
        /// header's own button (the asset tab's eye) are left to that button.
        /// </summary>
        private static void OnTabChosen(CustomTab customTab, Action<CustomTab> handler)
        {
            customTab.tabHeader.RegisterCallback<ClickEvent>(evt =>
            {
                // Walks from the click target up to the header; a CustomButton anywhere on that
                // path means the click belonged to the header's own button.
                for (var element = evt.target as VisualElement; element != null && element != customTab.tabHeader; element = element.hierarchy.parent)
                {
                    if (element is CustomButton)
                    {
                        return;
                    }
                }
                handler(customTab);
            });
        }

        public override void Display(in object obj)
        {
            // Any object other than a ProjectViewModel is ignored and leaves isProjectInCollection
            // as it was. A project outside a collection does not hide a dropdown that was already
            // shown.
            if (obj is ProjectViewModel projectViewModel)
            {
                isProjectInCollection = projectViewModel.ProjectModel.InCollection;
                if (isProjectInCollection)
                {
                    projectSelection.Show();
                }
            }
        }

        /// <summary>
        /// Replaces every asset tab: the view is cleared, then one tab is added per asset in
        /// AssetList order, numbered from 0, so "TabIndex" matches the child position; the third
        /// asset, for example, gets "2".
        /// </summary>
        internal void ContructAssetTabs(ProjectViewModel projectViewModel)
        {
            projectTitle.Text = projectViewModel.ProjectModel.Name;
            assetListTabView.Clear();
            var index = 0;
            foreach (var asset in projectViewModel.ProjectModel.AssetList)
            {
                var assetTab = CreateAssetTab(asset.GetViewModel(), index);
                assetListTabView.Add(assetTab);
                index++;
            }
        }

        /// <summary>
        /// Matches tabs by their "AssetId" info, sets selectedTabIndex from the stored "TabIndex"
        /// and raises EvtTabSelected with false. An unknown id changes nothing; if two tabs share
        /// an id, each is selected in turn, the event fires for each, and the last one stays
        /// selected.
        /// </summary>
        public void SetSelectedAssetTabByAssetId(string assetId)
        {
            foreach (var tab in assetListTabView.Children())
            {
                if (tab is CustomTab customTab)
                {
                    if (customTab.ExtraInfos.TryGetValue("AssetId", out string assetIdVal) && assetIdVal == assetId && customTab.ExtraInfos.TryGetValue("TabIndex", out string tabIndex))
                    {
                        assetListTabView.selectedTabIndex = int.Parse(tabIndex);
                        EvtTabSelected(customTab.ExtraInfos, false);
                    }
                }
            }
        }

        /// <summary>
        /// Loaded once per Init and shared by every asset tab that CreateAssetTab builds.
        /// </summary>
        private void InitializeAssetTypeIcons()
        {
            surfaceAssetTypeIcon = Resources.Load<Texture2D>(SURFACE_ASSET_ICON_PATH);
            sculptedAssetTypeIcon = Resources.Load<Texture2D>(SCULPTED_ICON_PATH);
            segmentedAssetTypeIcon = Resources.Load<Texture2D>(SEGMENTED_ICON_PATH);
            volumetricAssetTypeIcon = Resources.Load<Texture2D>(VOLUMETRIC_ASSET_ICON_PATH);
            videoAssetTypeIcon = Resources.Load<Texture2D>(VIDEO_ASSET_ICON_PATH);
            imageAssetTypeIcon = Resources.Load<Texture2D>(IMAGE_ASSET_ICON_PATH);
            unknownAssetTypeIcon = Resources.Load<Texture2D>(UNKNOWN_ASSET_ICON_PATH);
        }

        private CustomTab CreateAssetTab(AssetViewModel assetViewModel, int tabIndex)
        {
            // A type outside the four listed throws ArgumentOutOfRangeException, both here and in
            // the icon switch below.
            CustomTab.ColorCodeVariants colorCode = assetViewModel.Type switch
            {
                AssetType.Volumetric => CustomTab.ColorCodeVariants.Green,
                AssetType.Surface => CustomTab.ColorCodeVariants.Purple,
                AssetType.Multimedia => CustomTab.ColorCodeVariants.Blue,
                AssetType.None => CustomTab.ColorCodeVariants.Gray,
                _ => throw new ArgumentOutOfRangeException(nameof(assetViewModel)),
            };

            // Stays null for Volumetric and None, whose icons are picked in the next switch.
            Texture2D assetTypeImage = null;
            switch (assetViewModel.Type)
            {
                case AssetType.Surface:
                    // The cast depends on Type matching the view model's class; a mismatch throws
                    // InvalidCastException. A surface subtype not listed gets a null icon, while
                    // an unlisted multimedia subtype falls back to the video icon.
                    assetTypeImage = ((SurfaceAssetViewModel)assetViewModel).SubType switch
                    {
                        Models.SurfaceAssetModel.AssetSubType.Photogrammetry => surfaceAssetTypeIcon,
                        Models.SurfaceAssetModel.AssetSubType.Sculpted => sculptedAssetTypeIcon,
                        Models.SurfaceAssetModel.AssetSubType.Segmented => segmentedAssetTypeIcon,
                        _ => null,
                    };
                    break;
                case AssetType.Multimedia:
                    assetTypeImage = ((MultimediaAssetViewModel)assetViewModel).SubType switch
                    {
                        Models.MultimediaAssetModel.AssetSubType.Video => videoAssetTypeIcon,
                        Models.MultimediaAssetModel.AssetSubType.Image => imageAssetTypeIcon,
                        _ => videoAssetTypeIcon,
                    };
                    break;
                default:
                    break;
            }
            var icon = assetViewModel.Type switch
            {
                AssetType.Volumetric => volumetricAssetTypeIcon,
                AssetType.Surface => assetTypeImage,
                AssetType.Multimedia => assetTypeImage,
                AssetType.None => unknownAssetTypeIcon,
                _ => throw new ArgumentOutOfRangeException(nameof(assetViewModel))
            };
            // Volumetric and None tabs are labelled with the asset name, while Surface and
            // Multimedia tabs get a fixed type word; the asset name still goes to the CustomTab
            // constructor.
            var assetTypeName = assetViewModel.AssetModel.Name;
            if (assetViewModel.Type == AssetType.Surface)
            {
                assetTypeName = "Surface";
            }
            else if (assetViewModel.Type == AssetType.Multimedia)
            {
                assetTypeName = "Multimedia";
            }
            var templateAssetTab = new CustomTab(assetViewModel.AssetModel.Name)
            {
                label = assetTypeName,
                iconImage = new Background()
                {
                    texture = icon
                },
                ColorCode = colorCode,
                IsCollapsed = IsCollapsed,
                ButtonVariant = CustomButton.ButtonVariants.GHOST,
                ButtonIconPath = EYE_ICON_PATH,
                AltButtonIconPath = EYE_OFF_ICON_PATH,
                IsButtonInAlternateMode = !assetViewModel.Visibility
            };
            // These entries are what SetSelectedAssetTabByAssetId and
            // AssetTabButtonClickEventHandler read back; the index is stored as a string and
            // parsed again when selecting.
            templateAssetTab.ExtraInfos.Add("AssetId", assetViewModel.Id);
            templateAssetTab.ExtraInfos.Add("TabIndex", tabIndex.ToString());
            templateAssetTab.EvtButtonClicked += AssetTabButtonClickEventHandler;
            // Choosing the tab in the sidebar is a user selection of the asset.
            OnTabChosen(templateAssetTab, (tab) => EvtTabSelected(tab.ExtraInfos, true));
            return templateAssetTab;
        }

        /// <summary>
        /// isAltMode true means the button now shows the eye-off icon, so the asset is asked to be
        /// hidden (visibility false). A tab without an "AssetId" only logs a warning and raises
        /// nothing.
        /// </summary>
        private void AssetTabButtonClickEventHandler(CustomTab customTab, bool isAltMode)
        {
            if (customTab.ExtraInfos.TryGetValue("AssetId", out var assetId))
            {
                EvtSetAssetVisibility(assetId, !isAltMode);
            }
            else
            {
                Logger.LogWarning($"Cannot query ID from this custom tab");
            }
        }

        /// <summary>
        /// Goes depth-first through the whole subtree, setting every ICollapsible element it meets.
        /// It also descends into collapsible elements, so nested ones follow the same state.
        /// </summary>
        private static void CollapseChildren(VisualElement parentVisualElement, bool isCollapse = true)
        {
            foreach (var childElement in parentVisualElement.Children())
            {
                if (childElement is ICollapsible collapsibleElement)
                {
                    collapsibleElement.IsCollapsed = isCollapse;
                }
                if (childElement.childCount > 0)
                {
                    CollapseChildren(childElement, isCollapse);
                }
            }
        }

        public void Collapse()
        {
            // The guard makes repeated calls do nothing, so the class is added once and the tree
            // is not walked again.
            if (IsCollapsed) return;
            IsCollapsed = true;
            CollapseChildren(sidebarContainer);
            sidebarContainer.AddToClassList(COLLAPSED_SIDE_BAR_CLASS_NAME);
        }

        public void UnCollapse()
        {
            // Mirrors Collapse: a sidebar that is already expanded is left alone.
            if (!IsCollapsed) return;
            IsCollapsed = false;
            CollapseChildren(sidebarContainer, false);
            sidebarContainer.RemoveFromClassList(COLLAPSED_SIDE_BAR_CLASS_NAME);
        }

        /// <summary>
        /// The back button is always enabled here, the dropdown only when Display saw a project in
        /// a collection; before any Display call the flag is false and the dropdown stays disabled.
        /// </summary>
        public void ShowChangeProjectUtilities()
        {
            goBackToGalleryButton.SetEnabled(true);
            if (isProjectInCollection)
            {
                projectSelection.SetEnabled(true);
            }
        }
    }
}
