using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.UIComponent;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    /// <summary>
    /// The gallery's left menu. Its Projects, Curricula and Assessment items set
    /// GallerySceneData.ActiveMenu, and the section of the active menu is the one shown. It
    /// collapses with GallerySceneData.isCollapsed, opens the create-project and create-curriculum
    /// drawers and the workspace info drawer, and logs the user out.
    /// </summary>
    public class LeftMenuPanelView : View
    {
        private const string LEFT_MENU_PANEL = "left-menu-panel";
        private const string COLLAPSE_BUTTON = "left-menu-collapse-button";

        // Menu items
        private const string PROJECTS_ITEM = "projects-item";
        private const string CURRICULA_ITEM = "curricula-item";
        private const string ASSESSMENT_ITEM = "assessment-item";
        private const string CREATE_PROJECT_ITEM = "create-project-item";
        private const string CREATE_CURRICULA_ITEM = "create-curricula-item";
        private const string WORKSPACE_INFO_ITEM = "workspace-info-item";
        private const string LOGOUT_ITEM = "logout-item";
        private const string USER_NAME_LABEL = "left-menu-user-name";

        // The gallery section shown for each menu
        private const string PROJECTS_SECTION = "gallery-projects-section";
        private const string CURRICULA_SECTION = "gallery-curricula-section";
        private const string ASSESSMENT_SECTION = "gallery-assessment-section";

        // Drawers of other gallery panels that the menu opens
        private const string CREATE_PROJECT_DRAWER = "create-project-basic-info-drawer";
        private const string CREATE_CURRICULA_DRAWER = "create-curricula-info-drawer";
        private const string WORKSPACE_INFO_DRAWER = "workspace-info-drawer";

        private const string COLLAPSED_CLASS_NAME = "left-menu-panel--collapsed";
        private const string SELECTED_ITEM_CLASS_NAME = "left-menu-panel__item--selected";

        private const int LOGIN_SCENE_BUILD_INDEX = 0;

        private VisualElement leftMenuPanel;
        private CustomButton collapseButton;
        private CustomButton createProjectItem;
        private CustomButton createCurriculaItem;
        private CustomButton workspaceInfoItem;
        private CustomButton logoutItem;
        private CustomLabel userNameLabel;

        private DrawerApp createProjectDrawer;
        private DrawerApp createCurriculaDrawer;
        private DrawerApp workspaceInfoDrawer;

        private readonly Dictionary<GallerySceneData.Menus, CustomButton> menuItems = new();
        private readonly Dictionary<GallerySceneData.Menus, VisualElement> menuSections = new();

        public LeftMenuPanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public LeftMenuPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public LeftMenuPanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            leftMenuPanel = RootVisualElement.Q<VisualElement>(LEFT_MENU_PANEL);
            collapseButton = RootVisualElement.Q<CustomButton>(COLLAPSE_BUTTON);

            menuItems[GallerySceneData.Menus.PROJECTS] = RootVisualElement.Q<CustomButton>(PROJECTS_ITEM);
            menuItems[GallerySceneData.Menus.CURRICULA] = RootVisualElement.Q<CustomButton>(CURRICULA_ITEM);
            menuItems[GallerySceneData.Menus.ASSESSMENT] = RootVisualElement.Q<CustomButton>(ASSESSMENT_ITEM);

            menuSections[GallerySceneData.Menus.PROJECTS] = RootVisualElement.Q<VisualElement>(PROJECTS_SECTION);
            menuSections[GallerySceneData.Menus.CURRICULA] = RootVisualElement.Q<VisualElement>(CURRICULA_SECTION);
            menuSections[GallerySceneData.Menus.ASSESSMENT] = RootVisualElement.Q<VisualElement>(ASSESSMENT_SECTION);

            createProjectItem = RootVisualElement.Q<CustomButton>(CREATE_PROJECT_ITEM);
            createCurriculaItem = RootVisualElement.Q<CustomButton>(CREATE_CURRICULA_ITEM);
            workspaceInfoItem = RootVisualElement.Q<CustomButton>(WORKSPACE_INFO_ITEM);
            logoutItem = RootVisualElement.Q<CustomButton>(LOGOUT_ITEM);
            userNameLabel = RootVisualElement.Q<CustomLabel>(USER_NAME_LABEL);

            createProjectDrawer = RootVisualElement.Q<DrawerApp>(CREATE_PROJECT_DRAWER);
            createCurriculaDrawer = RootVisualElement.Q<DrawerApp>(CREATE_CURRICULA_DRAWER);
            workspaceInfoDrawer = RootVisualElement.Q<DrawerApp>(WORKSPACE_INFO_DRAWER);
        }

        protected override void RegisterCallbacks()
        {
            foreach (var (menu, item) in menuItems)
            {
                item.Button.clicked += () => AppSession.GallerySceneData.ActiveMenu = menu;
            }

            collapseButton.Button.clicked += () => AppSession.GallerySceneData.ToggleCollapsed();

            // Each drawer resets its own form when it opens, and the menu collapses to make room
            // for it, as the gallery's other panels do.
            createProjectItem.Button.clicked += () => OpenDrawer(createProjectDrawer);
            createCurriculaItem.Button.clicked += () => OpenDrawer(createCurriculaDrawer);
            workspaceInfoItem.Button.clicked += () => OpenDrawer(workspaceInfoDrawer);

            logoutItem.Button.clicked += LogOut;
        }

        public override void Display(in object obj)
        {
            switch (obj)
            {
                case GallerySceneData sceneData:
                    DisplayActiveMenu(sceneData.ActiveMenu);
                    DisplayCollapsed(sceneData.isCollapsed);
                    break;
                case UserModel user:
                    userNameLabel.Text = string.IsNullOrEmpty(user.DisplayName) ? user.Name : user.DisplayName;
                    break;
                case WorkspaceModel workspace:
                    // Members cannot manage the workspace, so its info panel is offered to owners
                    // and admins only, as WorkspaceInfoView does.
                    workspaceInfoItem.SetVisible(workspace.Role != "member");
                    break;
            }
        }

        private void DisplayActiveMenu(GallerySceneData.Menus activeMenu)
        {
            foreach (var (menu, section) in menuSections)
            {
                section.SetVisible(menu == activeMenu);
            }

            foreach (var (menu, item) in menuItems)
            {
                if (menu == activeMenu)
                    item.AddToClassList(SELECTED_ITEM_CLASS_NAME);
                else
                    item.RemoveFromClassList(SELECTED_ITEM_CLASS_NAME);
            }
        }

        private void DisplayCollapsed(bool isCollapsed)
        {
            if (isCollapsed)
                leftMenuPanel.AddToClassList(COLLAPSED_CLASS_NAME);
            else
                leftMenuPanel.RemoveFromClassList(COLLAPSED_CLASS_NAME);

            CollapseChildren(leftMenuPanel, isCollapsed);
        }

        /// <summary>
        /// Sets every collapsible control in the menu, however deeply nested.
        /// </summary>
        private static void CollapseChildren(VisualElement parentVisualElement, bool isCollapsed)
        {
            foreach (var childElement in parentVisualElement.Children())
            {
                if (childElement is ICollapsible collapsibleElement)
                {
                    collapsibleElement.IsCollapsed = isCollapsed;
                }
                if (childElement.childCount > 0)
                {
                    CollapseChildren(childElement, isCollapsed);
                }
            }
        }

        private static void OpenDrawer(DrawerApp drawer)
        {
            drawer.Open("0", DrawerApp.StateOpenVariants.CloseOthers, true);
            AppSession.GallerySceneData.SetCollapsed(true);
        }

        /// <summary>
        /// Returns to the login scene. The stored login stays; the flag keeps the login scene from
        /// signing the same user in again at once.
        /// </summary>
        private static void LogOut()
        {
            AppSession.IsLoggedOutFromGallery = true;
            // The gallery reads the session until the scene change destroys it, so the session is
            // cleared once the login scene is active.
            SceneManager.activeSceneChanged += ClearSession;
            SceneManager.LoadScene(LOGIN_SCENE_BUILD_INDEX);
        }

        private static void ClearSession(Scene previousScene, Scene loginScene)
        {
            SceneManager.activeSceneChanged -= ClearSession;
            AppSession.Instance.Clear();
        }
    }
}
