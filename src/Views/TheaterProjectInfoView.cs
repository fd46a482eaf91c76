/*
 * Fills a project info panel for the project a ProjectViewModel identifies. The panel covers the
 * name, IPCCC and notes fields, creation date, author, view count, owner and project thumbnails,
 * asset-type icons and per-type counts. The edit buttons are shown only when the current user owns
 * the project. Clicking one makes its field editable, and submitting the field saves its value to
 * the project. Each save looks the project up again by the projectId that Display stored, so a
 * save only reaches a project after Display has loaded one. The capture button is visible only for
 * the admin and owner workspace roles; clicking it raises EvtOnThumbnailCaptureRequested and shows
 * a two-second loading state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class TheaterProjectInfoView : View
    {
        /// <summary>
        /// These names must match elements in the UI tree; Init resolves each one with Q, which
        /// gives null for a missing name.
        /// </summary>
        private const string PROJECT_INFO_AUTHOR = "project-info-author";
        private const string PROJECT_INFO_THUMBNAIL = "project-info-thumbnail";
        private const string OWNER_THUMBNAIL = "owner-thumbnail";
        private const string SURFACE_ASSET_ICON = "surface-asset-icon";
        private const string MULTIMEDIA_ASSET_ICON = "multimedia-asset-icon";
        private const string VOLUMETRIC_ASSET_ICON = "volumetric-asset-icon";
        private const string LABEL_ICON = "label-asset-icon";
        private const string SURFACE_ASSET_COUNT = "surface-asset-count";
        private const string MULTIMEDIA_ASSET_COUNT = "multimedia-asset-count";
        private const string VOLUMETRIC_ASSET_COUNT = "volumetric-asset-count";

        private const string PROJECT_CAPTURE_THUMBNAIL_BUTTON = "project-info-panel__capture-btn";
        private const string EDIT_PROJECT_NAME_BUTTON = "edit-project-name";
        private const string EDIT_PROJECT_NOTES_BUTTON = "edit-project-notes";
        private const string EDIT_PROJECT_IPCCC_BUTTON = "edit-project-ipccc";
        private const string EDIT_NAME_FIELD = "edit-name-field";
        private const string EDIT_NOTES_FIELD = "edit-notes-field";
        private const string EDIT_IPCCC_FIELD = "edit-ipccc-field";
        private const string PROJECT_INFO_CREATED_DATE = "created-date";
        private const string PROJECT_INFO_VIEW_NUMBER = "view-number";
        
        private CustomLabel projectInfoAuthor;
        private CustomLabel projectInfoViewCount;
        private VisualElement projectInfoOwnerThumbnail;
        private CustomLabel projectInfoDateCreation;
        private VisualElement projectInfoThumbnail;
        private InputField editNameField;
        private InputField editIPCCCField;
        private CustomButton projectNameEditButton;
        private CustomButton projectIPCCCEditButton;
        private CustomButton projectNotesEditButton;
        private InputField editNotesField;
        private CustomButton captureProjectThumbnailButton;
        private VisualElement surfaceAssetIcon;
        private VisualElement multimediaAssetIcon;
        private VisualElement labelIcon;
        private VisualElement volumetricAssetIcon;
        private CustomLabel surfaceAssetCount;
        private CustomLabel multimediaAssetCount;
        private CustomLabel volumetricAssetCount;
        /// <summary>
        /// This field is set only after a successful lookup in UpdateProjectInfoFields. The save
        /// handlers use it to fetch the project again at submit time instead of holding the model.
        /// </summary>
        private string projectId;

        public int AssetTypeAndLabelCount { get; private set; }


        /// <summary>
        /// The empty delegate lets Invoke run with no subscribers.
        /// </summary>
        public event Action EvtOnThumbnailCaptureRequested = delegate { };

        public TheaterProjectInfoView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) :
            base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public TheaterProjectInfoView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement,
            viewId)
        {
        }

        public TheaterProjectInfoView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset,
            viewId)
        {
        }

        protected override void Init()
        {
            projectInfoAuthor = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_AUTHOR);
            projectInfoViewCount = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_VIEW_NUMBER);
            projectInfoOwnerThumbnail = RootVisualElement.Q<VisualElement>(OWNER_THUMBNAIL);
            projectInfoThumbnail = RootVisualElement.Q<VisualElement>(PROJECT_INFO_THUMBNAIL);
            surfaceAssetIcon = RootVisualElement.Q<VisualElement>(SURFACE_ASSET_ICON);
            multimediaAssetIcon = RootVisualElement.Q<VisualElement>(MULTIMEDIA_ASSET_ICON);
            labelIcon = RootVisualElement.Q<VisualElement>(LABEL_ICON);
            volumetricAssetIcon = RootVisualElement.Q<VisualElement>(VOLUMETRIC_ASSET_ICON);
            surfaceAssetCount = RootVisualElement.Q<CustomLabel>(SURFACE_ASSET_COUNT);
            multimediaAssetCount = RootVisualElement.Q<CustomLabel>(MULTIMEDIA_ASSET_COUNT);
            volumetricAssetCount = RootVisualElement.Q<CustomLabel>(VOLUMETRIC_ASSET_COUNT);
            
            captureProjectThumbnailButton = RootVisualElement.Q<CustomButton>(PROJECT_CAPTURE_THUMBNAIL_BUTTON);
            captureProjectThumbnailButton.EnableTooltip();
            
            projectNameEditButton = RootVisualElement.Q<CustomButton>(EDIT_PROJECT_NAME_BUTTON);
            projectIPCCCEditButton = RootVisualElement.Q<CustomButton>(EDIT_PROJECT_IPCCC_BUTTON);
            projectNotesEditButton = RootVisualElement.Q<CustomButton>(EDIT_PROJECT_NOTES_BUTTON);
            
            editNameField = RootVisualElement.Q<InputField>(EDIT_NAME_FIELD);
            editIPCCCField = RootVisualElement.Q<InputField>(EDIT_IPCCC_FIELD);
            editNotesField = RootVisualElement.Q<InputField>(EDIT_NOTES_FIELD);
            projectInfoDateCreation = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_CREATED_DATE);
        }

        protected override void RegisterCallbacks()
        {
            // Each edit button only unlocks its field; the value is saved later, when text is
            // submitted.
            projectNameEditButton.Button.clicked += () =>
            {
                editNameField.MakeEditable(true);
            };
            
            projectIPCCCEditButton.Button.clicked += () =>
            {
                editIPCCCField.MakeEditable(true);
            };
            
            projectNotesEditButton.Button.clicked += () =>
            {
                editNotesField.MakeEditable(true);
            };

            // The request event is raised first. The loading state then runs on a fixed timer, not
            // on completion of the capture.
            captureProjectThumbnailButton.Button.clicked += () =>
            {
                EvtOnThumbnailCaptureRequested.Invoke();
                ShowLoadingCaptureAsset().StartAsCoroutine();
            };

            // The submitted text argument is ignored; each save handler reads the field's value
            // property instead.
            editNameField.EvtOnTextSubmitted += (newText) =>
            {
                OnProjectNameSave();
            };

            editIPCCCField.EvtOnTextSubmitted += (newText) =>
            {
                OnProjectIPCCCSave();
            };

            editNotesField.EvtOnTextSubmitted += (newText) =>
            {
                OnProjectNotesSave();
            };
        }

        /// <summary>
        /// WaitForSeconds uses scaled game time, so the loading state stays on longer when
        /// Time.timeScale is lowered, and indefinitely at zero.
        /// </summary>
        IEnumerator ShowLoadingCaptureAsset()
        {
            captureProjectThumbnailButton.Loading = true;
            yield return new WaitForSeconds(2f);
            captureProjectThumbnailButton.Loading = false;
        }

        /// <summary>
        /// If the project is no longer in the current workspace, the save is skipped silently.
        /// ChangeName returns an enumerator, and StartAsCoroutine runs it.
        /// </summary>
        private void OnProjectNameSave()
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(projectId);

            if (project is null) return;

            project.ChangeName(editNameField.value).StartAsCoroutine();
        }

        /// <summary>
        /// This follows the same lookup-then-write pattern as the name save, calling ChangeIpccc on
        /// the found project.
        /// </summary>
        private void OnProjectIPCCCSave()
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(projectId);

            if (project is null) return;

            project.ChangeIpccc(editIPCCCField.value);
        }

        /// <summary>
        /// This follows the same pattern as the name save; ChangeNotes is also run as a coroutine.
        /// </summary>
        private void OnProjectNotesSave()
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(projectId);

            if (project is null) return;

            project.ChangeNotes(editNotesField.value).StartAsCoroutine();
        }

        /// <summary>
        /// The parameter shadows the field. On a failed lookup, the error is logged and the
        /// previously stored id and displayed values stay unchanged.
        /// </summary>
        private void UpdateProjectInfoFields(string projectId)
        {
            var project = AppSession.CurrentWorkspace.GetProjectById(projectId);
            if (project is null)
            {
                Logger.LogError($"Project id: {projectId} not found");
                return;
            }

            this.projectId = projectId;

            // Empty name, IPCCC and notes strings are shown as "-". For IPCCC, only the first
            // entry of Ipccc_temp is displayed.
            editNameField.SetDefaultStringWithoutNotify(project.Name != "" ? project.Name : "-");
            editIPCCCField.SetDefaultStringWithoutNotify(project.Ipccc_temp[0] != "" ? project.Ipccc_temp[0] : "-");
            editNotesField.SetDefaultStringWithoutNotify(project.Notes != "" ? project.Notes : "-");
            // The timestamp is parsed with the current culture and written month first, with
            // two-digit month and day and a four-digit year. The "/" in the format becomes the
            // culture's date separator.
            projectInfoDateCreation.value = !string.IsNullOrEmpty(project.CreationTimeStamp)
                ? DateTime.Parse(project.CreationTimeStamp).ToString("MM/dd/yyyy")
                : "-";

            // With no creator, the author label keeps whatever it showed before. The owner
            // thumbnail below behaves the same way with no owner.
            if (project.Creator != null)
            {
                projectInfoAuthor.value = project.Creator.Name != "" ? project.Creator.Name : "-";
            }

            if (project.Owner != null)
            {
                projectInfoOwnerThumbnail.style.backgroundImage =
                    project.Owner.ThumbnailFile.Load<Texture2D>(AppResource.DefaultUserThumbnail);
            }

            
            // Negative counts are shown as "0"; for example, -1 gives "0".
            projectInfoViewCount.Text = project.ViewCount >= 0 ? project.ViewCount.ToString() : "0";
            
            // Ownership needs a non-null owner and a non-empty owner id equal to the current
            // user's id, so two empty ids never count as a match.
            if (project.Owner != null && !string.IsNullOrEmpty(project.Owner.Id) &&
                project.Owner.Id == AppSession.CurrentUser.Id)
            {
                projectNameEditButton.Show();
                projectIPCCCEditButton.Show();
                projectNotesEditButton.Show();
            }
            else
            {
                projectNameEditButton.Hide();
                projectIPCCCEditButton.Hide();
                projectNotesEditButton.Hide();
            }


            projectInfoThumbnail.style.backgroundImage =
                project.ThumbnailFile.Load<Texture2D>(AppResource.DefaultProjectThumbnail);

            // Icons come first, then counts; both read from the same project model.
            DisplayAssetTypeIcons(project);
            DisplayAssetCount(project);
        }

        /// <summary>
        /// Tallies assets by type, then writes a parenthesised count for the three displayed types.
        /// For example, Surface, Surface, Volumetric gives {Surface: 2, Volumetric: 1}, which
        /// displays "(2)" and "(1)". A type with no assets gets no entry, so its label is left
        /// unchanged, and types other than these three are counted but never shown.
        /// </summary>
        private void DisplayAssetCount(ProjectModel project)
        {
            Dictionary<AssetType, int> assetTypeCounts = new Dictionary<AssetType, int>();
            foreach (var asset in project.AssetList)
            {
                var assetType = asset.Type;

                // The first asset of a type creates the entry at 1, and later assets of that type
                // increment it.
                if (!assetTypeCounts.ContainsKey(assetType))
                {
                    assetTypeCounts[assetType] = 1;
                }
                else
                {
                    assetTypeCounts[assetType]++;
                }
            }

            foreach (var kvp in assetTypeCounts)
            {
                var type = kvp.Key;
                var count = kvp.Value;

                if (type == AssetType.Surface)
                {
                    surfaceAssetCount.Text = "(" + count + ")";
                }
                else if (type == AssetType.Multimedia)
                {
                    multimediaAssetCount.Text = "(" + count + ")";
                }
                else if (type == AssetType.Volumetric)
                {
                    volumetricAssetCount.Text = "(" + count + ")";
                }
            }
        }

        /// <summary>
        /// All four icons are hidden first, so nothing from a previously displayed project remains.
        /// Each type present then shows its icon, and repeated types only show it again.
        /// </summary>
        private void DisplayAssetTypeIcons(in ProjectModel project)
        {
            HideVolumetricIcon();
            HideMultimediaAssetIcon();
            HideSurfaceAssetIcon();
            HideLabelIcon();

            foreach (var type in project.AssetTypes)
            {
                switch (type)
                {
                    case AssetType.Volumetric:
                        ShowVolumetricIcon();
                        break;
                    case AssetType.Multimedia:
                        ShowMultimediaAssetIcon();
                        break;
                    case AssetType.Surface:
                        ShowSurfaceAssetIcon();
                        break;
                }
            }

            // The label icon depends on HasAssetSettingLabel rather than on the asset types listed
            // above.
            if (project.HasAssetSettingLabel)
            {
                ShowLabelIcon();
            }
        }

        /// <summary>
        /// These small helpers each show or hide one icon element.
        /// </summary>
        private void ShowVolumetricIcon()
        {
            volumetricAssetIcon.Show();
        }

        private void HideVolumetricIcon()
        {
            volumetricAssetIcon.Hide();
        }

        private void ShowSurfaceAssetIcon()
        {
            surfaceAssetIcon.Show();
        }

        private void HideSurfaceAssetIcon()
        {
            surfaceAssetIcon.Hide();
        }

        private void ShowMultimediaAssetIcon()
        {
            multimediaAssetIcon.Show();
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
        /// Any object other than a ProjectViewModel is ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is ProjectViewModel viewModel)
            {
                UpdateProjectInfoFields(viewModel.Id);

                // The role check runs even when the project lookup above failed. The comparison is
                // exact and case-sensitive, so only "admin" or "owner" shows the capture button.
                var userRole = viewModel.ProjectModel.Workspace.Role;
                captureProjectThumbnailButton.SetVisible(userRole == "admin" ||
                                                         userRole == "owner");
            }
        }
    }
}
