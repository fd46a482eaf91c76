/*
 * Controls a share dialog for one project. Init finds the dialog, dropdowns, buttons and status
 * labels, and RegisterCallbacks turns button clicks into events carrying the chosen workspace,
 * access level and stored project id. ShowPanel records that project id and, on the first opening
 * only, fills the workspace dropdown from the current user's workspaces; until it runs the id is
 * null. Whoever handles the events reports back through the message methods, which show a status
 * label for a fixed time in a coroutine, and through the loading setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class ShareProjectPanelView : View
    {
        private const string WORKSPACE_DROPDOWN        = "workspace-dropdown";
        private const string ACCESS_DROPDOWN           = "access-dropdown";
        private const string SHARE_BUTTON              = "share-panel__share-project-button";
        private const string COPY_STATUS_LABEL         = "share-panel__copy-status-label";
        private const string SHARE_PANEL               = "SharePanel";
        private const string COPY_EMBED_LINK_BUTTON    = "share-panel__copy-embed-link-button";
        private const string COPY_PORTAL_LINK_BUTTON   = "share-panel__copy-portal-link-button";
        private const string RED_TEXT_CLASS_NAME       = "text--red";
        private const string SHARE_STATUS_LABEL        = "share-panel__share-status-label";

        /// <summary>
        /// Seconds a status message stays visible before its label is hidden again.
        /// </summary>
        private const int TEMP_DISPLAY_SECONDS = 2;

        private DropdownField workspaceDropdown;
        private DropdownField accessDropdown;
        private Label copyStatusLabel;
        private CustomButton shareButton;
        private Dravinor.UIComponent.Dialog sharePanel;
        private CustomButton copyEmbedLinkButton;
        private CustomButton copyPortalLinkButton;
        private Label shareStatusLabel;

        /// <summary>
        /// Set once the workspace dropdown has been filled, so ShowPanel fills it only on the first
        /// opening of this view instance.
        /// </summary>
        private bool isWorkspaceChoicesPopulated;
        
        /// <summary>
        /// Project id from the latest ShowPanel call, read by the button handlers at click time.
        /// </summary>
        private string projectId;

        /// <summary>
        /// Arguments are, in order, the selected workspace name, the selected access value and the
        /// project id.
        /// </summary>
        public event Action<string, string, string> EvtShareProjectButtonClicked = (a, b, c) => { };
        public event Action<string> EvtCopyEmbedLinkClicked = (a) => { };
        public event Action<string> EvtCopyPortalLinkClicked = (a) => { };

        public ShareProjectPanelView( UIDocument uiDocument
                                    , string rootVisualElementId = null
                                    , string viewId = null
                                    ) : 
            base( uiDocument
                , rootVisualElementId
                , viewId
                )
        {
        }

        public ShareProjectPanelView( VisualElement rootVisualElement
                                    , string viewId = null
                                    ) : 
            base( rootVisualElement
                , viewId
                )
        {
        }

        public ShareProjectPanelView( VisualTreeAsset visualTreeAsset
                                    , string viewId = null
                                    ) : 
            base( visualTreeAsset
                , viewId
                )
        {
        }

        protected override void Init()
        {
            sharePanel = RootVisualElement.Q<Dialog>( SHARE_PANEL );
            workspaceDropdown = RootVisualElement.Q<DropdownField>( WORKSPACE_DROPDOWN );
            accessDropdown = RootVisualElement.Q<DropdownField>( ACCESS_DROPDOWN );
            shareButton = RootVisualElement.Q<CustomButton>( SHARE_BUTTON );
            copyStatusLabel = RootVisualElement.Q<Label>( COPY_STATUS_LABEL );
            // Both status labels start hidden and appear only while a message is shown.
            copyStatusLabel.Hide();
            shareStatusLabel = RootVisualElement.Q<Label>( SHARE_STATUS_LABEL );
            shareStatusLabel.Hide();
            // Access is limited to these two values, with read preselected.
            accessDropdown.choices = new List<string>{ "read", "write" };
            accessDropdown.value = "read";
            copyEmbedLinkButton = RootVisualElement.Q<CustomButton>( COPY_EMBED_LINK_BUTTON );
            copyPortalLinkButton = RootVisualElement.Q<CustomButton>( COPY_PORTAL_LINK_BUTTON );
        }

        protected override void RegisterCallbacks()
        {
            // The lambdas read the dropdown values and projectId when clicked, not when
            // registered, so they pick up later selections and the id from the latest ShowPanel.
            shareButton.Button.clicked += () => EvtShareProjectButtonClicked( workspaceDropdown.value, accessDropdown.value, projectId );
            copyEmbedLinkButton.Button.clicked += () => EvtCopyEmbedLinkClicked( projectId );
            copyPortalLinkButton.Button.clicked += () => EvtCopyPortalLinkClicked( projectId );
        }

        /// <summary>
        /// Left empty; this view is driven through ShowPanel and the message and loading methods.
        /// </summary>
        public override void Display( in object obj )
        {
        }

        public void DisplayCopyLabelMessage( string message )
        {
            // isError is left at false here, so the message is shown without the red text class.
            TempDisplayCopyStatusMessage( message )
                .StartAsCoroutine();
        }

        /// <summary>
        /// Sets or clears the red class from isError, shows the message, waits TEMP_DISPLAY_SECONDS
        /// and then hides the label; the class is set on every run so an earlier red style does not
        /// carry over.
        /// </summary>
        private IEnumerator TempDisplayCopyStatusMessage( string message
                                                        , bool isError = false
                                                        )
        {
            if ( isError )
            {
                copyStatusLabel.AddToClassList( RED_TEXT_CLASS_NAME );
            }
            else
            {
                copyStatusLabel.RemoveFromClassList( RED_TEXT_CLASS_NAME );
            }

            copyStatusLabel.Show();
            copyStatusLabel.text = message;
            yield return new WaitForSeconds( TEMP_DISPLAY_SECONDS );
            copyStatusLabel.Hide();
        }

        public void DisplayShareLabelMessage( string message )
        {
            // Same pattern as the copy message, applied to the share status label.
            TempDisplayShareStatusMessage( message )
                .StartAsCoroutine();
        }

        private IEnumerator TempDisplayShareStatusMessage( string message
                                                        , bool isError = false
                                                        )
        {
            if ( isError )
            {
                shareStatusLabel.AddToClassList( RED_TEXT_CLASS_NAME );
            }
            else
            {
                shareStatusLabel.RemoveFromClassList( RED_TEXT_CLASS_NAME );
            }

            shareStatusLabel.Show();
            shareStatusLabel.text = message;
            yield return new WaitForSeconds( TEMP_DISPLAY_SECONDS );
            shareStatusLabel.Hide();
        }

        public void PopulateWorkspaceList()
        {
            //setting the choices
            foreach( var workspace in AppSession.CurrentUser.WorkspaceList )
            {
                // Every workspace is logged, including those filtered out below.
                Dravinor.Logger.LogDebug( workspace.Name, workspace.Role );

                // Only workspaces where the user is owner or admin become share targets; their
                // names are appended to the dropdown's existing choices.
                if ( workspace.Role == "owner" || workspace.Role == "admin" ) 
                    workspaceDropdown.choices.Add( workspace.Name );
            }
            
            // The first entry is preselected; with no entries the value is left as it was.
            if ( workspaceDropdown.choices.Count > 0 )
                workspaceDropdown.value = workspaceDropdown.choices.ToArray()[ 0 ];
            // The flag is set even when no workspace qualified, so the list is not rebuilt on
            // later openings.
            isWorkspaceChoicesPopulated = true;
        }

        public void ShowPanel( string projectId )
        {
            sharePanel.ShowAndFocus();
            this.projectId = projectId;

            // Because of this guard, workspace changes in AppSession.CurrentUser after the first
            // opening do not reach the dropdown.
            if ( !isWorkspaceChoicesPopulated )
            {
                PopulateWorkspaceList();
            }
        }

        /// <summary>
        /// Each loading setter passes the flag straight to its button, letting the event handler
        /// mark a request as in progress.
        /// </summary>
        public void SetCopyEmbedButtonLoading( bool isLoading )
        {
            copyEmbedLinkButton.Loading = isLoading;
        }

        public void SetCopyPortalButtonLoading( bool isLoading )
        {
            copyPortalLinkButton.Loading = isLoading;
        }

        public void SetShareProjectButtonLoading( bool isLoading )
        {
            shareButton.Loading = isLoading;
        }
    }
}
