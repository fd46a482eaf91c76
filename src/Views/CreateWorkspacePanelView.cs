/*
 * Drives a drawer where the user names and creates a workspace. Init looks up the drawer, the name
 * input and both buttons by element name, and RegisterCallbacks uses those fields, so Init has to
 * have run first. Typing in the input turns the save button on or off. Save raises CreateWorkspace
 * with the typed name and then closes the drawer. Cancel only closes the drawer. ShowPanel is the
 * entry point that opens the drawer and moves focus to the input.
 */
using System;
using Dravinor.UIComponent;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class CreateWorkspacePanelView : View
    {
        // Constants
        private const string CREATE_WORKSPACE_DRAWER = "create-workspace-drawer";
        private const string WORKSPACE_NAME_INPUT = "workspace-name-input-field";
        private const string CREATE_WORKSPACE_CANCEL_BUTTON = "create-workspace-cancel";
        private const string CREATE_WORKSPACE_SAVE_BUTTON = "create-workspace-save";
        
        // Events
        public event Action<string> CreateWorkspace;
        
        // Properties
        private CustomButton cancelButton;
        private DrawerApp createWorkspaceDrawer;
        private CustomButton saveButton;
        private InputField workspaceNameInput;
        
        #region Constructors
        public CreateWorkspacePanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public CreateWorkspacePanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }
        
        public CreateWorkspacePanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset,
            viewId)
        {
        }
        #endregion


        protected override void Init()
        {
            createWorkspaceDrawer = RootVisualElement.Q<DrawerApp>(CREATE_WORKSPACE_DRAWER);
            cancelButton = RootVisualElement.Q<CustomButton>(CREATE_WORKSPACE_CANCEL_BUTTON);
            saveButton = RootVisualElement.Q<CustomButton>(CREATE_WORKSPACE_SAVE_BUTTON);
            workspaceNameInput = RootVisualElement.Q<InputField>(WORKSPACE_NAME_INPUT);

            
        }

        protected override void RegisterCallbacks()
        {
            // Save is enabled only while the name is non-empty, so deleting the last character
            // disables it again; until the first change, save keeps whatever enabled state the
            // tree gave it.
            workspaceNameInput.RegisterValueChangedCallback(evt =>
            {
                saveButton.SetEnabled(!string.IsNullOrEmpty(evt.newValue));
            });
            saveButton.Button.clicked += OnCreateWorkspaceButtonClicked;
            cancelButton.Button.clicked += () => { createWorkspaceDrawer.Dismiss(); };
        }
        
        public override void Display(in object obj)
        {
        }
        #region Events handler
        private void OnCreateWorkspaceButtonClicked()
        {
            // The name is read before the drawer is dismissed; with no subscribers the
            // null-conditional skips the event and the drawer still closes.
            CreateWorkspace?.Invoke(workspaceNameInput.value);
            createWorkspaceDrawer.Dismiss();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens the drawer, collapses the gallery through the shared AppSession scene data, then
        /// focuses the input so typing goes straight into the name field.
        /// </summary>
        public void ShowPanel()
        {
            createWorkspaceDrawer.Open();
            AppSession.GallerySceneData.SetCollapsed(true);
            workspaceNameInput.Focus();
        }
        #endregion
    }

}
