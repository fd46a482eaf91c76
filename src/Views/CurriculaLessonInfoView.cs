/*
 * Shows a slide-out panel describing one collection (a lesson) and turns the user's actions in it
 * into events for subscribers. Display stores the collection id and calls
 * UpdateCollectionInfoFields, which fills the name, code list, thumbnails, notes, date, download
 * or launch state and role-based controls, then DisplayProjectList builds one draggable row per
 * project. A second drawer is a project picker: it copies the collection's projects into
 * selectedProjects, lets the user tick workspace projects filtered by a search string, and on Done
 * raises EvtUpdateProjectToCurricula with that list. The callbacks wired in RegisterCallbacks use
 * the elements that Init looks up by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Dravinor.Views
{
    /// <summary>
    /// All element lookups use the name constants below, so renaming an element in the UXML means
    /// updating the matching constant. The view keeps the current collectionId, the picker's
    /// selection and search text, and per-id expand state dictionaries.
    /// </summary>
    public class CurriculaLessonInfoView : View
    {
        /// <summary>
        /// Collapse icon for a project row whose asset section is hidden; ARROW_UP_PATH is used
        /// while it is shown.
        /// </summary>
        private const string ARROW_DOWN_PATH = "UI/Icons/Actions/chevron-down";
        private const string ARROW_UP_PATH = "UI/Icons/Actions/chevron-up";

        private const string PROJECT_ASSET_ITEM_TEMPLATE = "Uxml/ProjectAssetItem";
        /// <summary>
        /// Cloned once per project in DisplayProjectList to build each collapsible project row.
        /// </summary>
        private const string PROJECT_ITEM_TEMPLATE = "Uxml/ProjectItemCollapse";
        private const string COPY_ICON_PATH = "UI/Icons/Actions/copy";
        private const string COPIED_ICON_PATH = "UI/Icons/Actions/check-check";
        private const string SHARE_ICON_PATH = "UI/Icons/Actions/share";

        private const string CURRICULA_INFO_DRAWER = "curricula-info-drawer";

        /// <summary>
        /// These three names are looked up inside each cloned picker row, not in the root element.
        /// </summary>
        private const string PROJECT_ITEM_LIST_VIEW = "project-item-list-view";
        private const string PROJECT_ITEM = "project-item";
        private const string PROJECT_ITEM_INDEX = "project-item-index";

        private const string CURRICULA_INFO_ADD_PROJECT_DRAWER = "curricula-info-browse-to-project-drawer";
        private const string CURRICULA_INFO_DONE_BUTTON = "curricula-info-done";
        private const string CURRICULA_INFO_DISCARD_BUTTON = "curricula-info-discard";
        private const string CURRICULA_INFO_SEARCH_PROJECTS = "curricula-info-search-project";
        private const string CURRICULA_INFO_BACK_BUTTON = "curricula-info-browse-project-back-button";
        private const string CURRICULA_INFO_PROJECT_LIST_SCROLL_VIEW = "curricula-info-project-list-scroll-view";

        private const string CURRICULA_INFO_DELETE = "curricula-info-delete";
        private const string CURRICULA_INFO_CLOSE_ICON = "curricula-info-close-panel";
        private const string CURRICULA_INFO_THUMBNAILS = "curricula-thumbnails";
        private const string CURRICULA_EDIT_PROJECT_NAME_BUTTON = "curricula-edit-project-name";
        private const string CURRICULA_EDIT_PROJECT_NOTES_BUTTON = "curricula-edit-project-notes";
        private const string CURRICULA_LAUNCH_BUTTON = "curricula-info-launch";
        private const string CURRICULA_DOWNLOAD_BUTTON = "curricula-info-download";

        private const string CURRICULA_EDIT_NAME_FIELD = "curricula-edit-name-field";
        private const string CURRICULA_EDIT_NOTES_FIELD = "curricula-edit-notes-field";
        /// <summary>
        /// Used as a USS class name, not an element name, to find the text element inside the notes
        /// field.
        /// </summary>
        private const string EDIT_NOTES_TEXT_ELEMENT = "unity-text-element";
        private const string READ_MORE_DESCRIPTION = "curricula-read-more-description";
        private const string CURRICULA_EDIT_IPCCC_FIELD = "curricula-edit-ipccc-field";
        private const string CURRICULA_INFO_CREATED_DATE = "curricula-created-date";
        private const string CURRICULA_INFO_ADD_PROJECT_TO_LESSON = "add-project-to-curricula-lesson";

        private const string CURRICULA_PROJECT_INFO_ASSET_SECTION = "curricula-project-assets-section";

        
        
        private const string CURRICULA_INFO_ACTIONS = "curricula-actions";
        private const string CURRICULA_INFO_BASIC_INFO = "curricula-basic-info";

        private const string PROJECT_ASSET_ITEM_ICON = "project-asset-item-icon";
        private const string PROJECT_ASSET_ITEM_LABEL = "project-asset-item-label";
        private const string PROJECT_ASSET_ITEM_EDIT_BUTTON =  "project-asset-edit";        
        private const string PROJECT_ASSET_ITEM_DESCRIPTION_EDIT_BUTTON =  "project-asset-edit-description";
        private const string PROJECT_ASSET_ITEM_DELETE_BUTTON =  "project-asset-delete";
        private const string PROJECT_ASSET_ITEM_COLLAPSE_BUTTON = "project-asset-collapse";
        private const string PROJECT_ASSET_ITEM_DESCRIPTION_SECTION = "project-asset-item-description-section";
        private const string PROJECT_ASSET_ITEM_SETTINGS_SECTION = "project-asset-item-settings-section";
        private const string PROJECT_ASSET_ITEM_DESCRIPTION = "project-asset-item-description";

        /// <summary>
        /// These names are looked up inside each cloned project row, not in the root element.
        /// </summary>
        private const string PROJECT_ITEM_LABEL = "project-item-label";
        private const string PROJECT_ITEM_EDIT_BUTTON =  "project-item-edit";
        private const string PROJECT_ITEM_DELETE_BUTTON =  "project-item-delete";
        private const string PROJECT_ITEM_SEEN_BUTTON =  "project-item-seen";
        private const string PROJECT_ITEM_COLLAPSE_BUTTON = "project-item-collapse";
        private const string PROJECT_ITEM_EXPAND_SECTION = "project-item-expand-section";

        private DrawerApp curriculaSelectProjectDrawer;
        private CustomButton curriculaSelectProjectDone;
        private CustomButton curriculaSelectProjectDiscard;
        private InputField curriculaSelectProjectSearch;
        private CustomButton curriculaSelectProjectBack;
        private ScrollView curriculaSelectProjectScrollView;

        private DrawerApp curriculaLessonInfoDrawer;
        private CustomButton curriculaInfoDelete;
        private DragDropContainer curriculaProjectAndAssetsSection;
        private CustomButton curriculaInfoAddProjectToLesson;

        private Button curriculaInfoClose;
        private CustomLabel curriculaInfoDateCreation;
        private ImageSlider curriculaInfoThumbnails;

        private InputField editNameField;
        private InputField curriculaEditIPCCCField;
        private CustomButton curriculaNameEditButton;
        private CustomButton curriculaNotesEditButton;
        private CustomButton curriculaLaunchButton;
        private CustomButton curriculaDownloadButton;
        private InputField curriculaEditNotesField;
        private TextElement curriculaEditNotesTextElement;

        private CustomButton readMoreButton;
        
        private VisualElement surfaceAssetIcon;
        private VisualElement multimediaAssetIcon;
        private VisualElement labelIcon;
        private VisualElement volumetricAssetIcon;

        private VisualElement curriculaInfoActions;
        private VisualElement curriculaInfoBasicInfo;
        
        /// <summary>
        /// Expand state handed to ProjectInfoView.DisplayAssetList for the asset rows; Show
        /// replaces it with an empty dictionary, so asset expansion starts fresh each time the
        /// panel opens.
        /// </summary>
        private Dictionary<string, bool> assetLists = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by project id; the collapse handler in DisplayProjectList records true when a row
        /// is expanded and false when it is collapsed. Show does not reset it.
        /// </summary>
        private Dictionary<string, bool> projectLists = new Dictionary<string, bool>();
        /// <summary>
        /// Both templates are loaded from Resources once, when the view instance is created.
        /// </summary>
        private VisualTreeAsset assetItemTemplate = Resources.Load<VisualTreeAsset>(PROJECT_ASSET_ITEM_TEMPLATE);
        private VisualTreeAsset projectItemTemplate = Resources.Load<VisualTreeAsset>(PROJECT_ITEM_TEMPLATE);

        public int AssetTypeAndLabelCount { get; private set; }

        public CurriculaLessonInfoController Controller;
        /// <summary>
        /// Every event starts with an empty delegate, so the view can call Invoke without a null
        /// check even when nothing is subscribed.
        /// </summary>
        public event Action EvtCurriculaInfoDismiss = () => { };
        public event Action EvtLaunchCurricula = () => { };
        public event Action EvtDownloadCurricula = () => { };
        public event Action EvtDeleteCurricula = () => { };
        public event Action<int, int> EvtItemReordered = (a, b) => { };
        /// <summary>
        /// Set by Display and cleared when the info drawer closes. The add-project button uses it
        /// to find the current collection, and the transition-end event passes it on.
        /// </summary>
        public string collectionId;
        public event Action<string> EvtSaveNoteCurricula = (a) => { };
        public event Action<string> EvtSaveNameCurricula = (a) => { };
        public event Action<List<ProjectModel>> EvtUpdateProjectToCurricula = (a) => { };

        /// <summary>
        /// Passes the drawer's transition iteration count together with the current collectionId,
        /// which may be null once the drawer has closed.
        /// </summary>
        public event Action<int, string> EvtProjectInfoTransitionEnd = (a, b) => { };

        /// <summary>
        /// Only this constructor stores a controller; the other two leave Controller null.
        /// </summary>
        public CurriculaLessonInfoView(UIDocument uiDocument, CurriculaLessonInfoController controller, string rootVisualElementId = null, string viewId = null) :
        base(uiDocument, rootVisualElementId, viewId)
        {
            this.Controller = controller;
        }
        
        public CurriculaLessonInfoView(VisualElement rootVisualElement,  string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public CurriculaLessonInfoView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Resolves every named element from the root, so any name missing from the UXML leaves its
        /// field null and fails later when it is used.
        /// </summary>
        protected override void Init()
        {
            curriculaSelectProjectDrawer = RootVisualElement.Q<DrawerApp>(CURRICULA_INFO_ADD_PROJECT_DRAWER);
            curriculaSelectProjectDone = RootVisualElement.Q<CustomButton>(CURRICULA_INFO_DONE_BUTTON);
            curriculaSelectProjectDiscard = RootVisualElement.Q<CustomButton>(CURRICULA_INFO_DISCARD_BUTTON);
            curriculaSelectProjectSearch = RootVisualElement.Q<InputField>(CURRICULA_INFO_SEARCH_PROJECTS);
            curriculaSelectProjectBack = RootVisualElement.Q<CustomButton>(CURRICULA_INFO_BACK_BUTTON);
            curriculaSelectProjectScrollView = RootVisualElement.Q<ScrollView>(CURRICULA_INFO_PROJECT_LIST_SCROLL_VIEW);

            curriculaLessonInfoDrawer = RootVisualElement.Q<DrawerApp>(CURRICULA_INFO_DRAWER);
            curriculaInfoDelete = RootVisualElement.Q<CustomButton>(CURRICULA_INFO_DELETE);
            curriculaInfoClose = RootVisualElement.Q<Button>(CURRICULA_INFO_CLOSE_ICON);

            curriculaInfoThumbnails = RootVisualElement.Q<ImageSlider>(CURRICULA_INFO_THUMBNAILS);
            
            curriculaNameEditButton = RootVisualElement.Q<CustomButton>(CURRICULA_EDIT_PROJECT_NAME_BUTTON);
            curriculaNotesEditButton = RootVisualElement.Q<CustomButton>(CURRICULA_EDIT_PROJECT_NOTES_BUTTON);
            curriculaLaunchButton = RootVisualElement.Q<CustomButton>(CURRICULA_LAUNCH_BUTTON);
            curriculaDownloadButton = RootVisualElement.Q<CustomButton>(CURRICULA_DOWNLOAD_BUTTON);
            editNameField = RootVisualElement.Q<InputField>(CURRICULA_EDIT_NAME_FIELD);
            curriculaEditIPCCCField = RootVisualElement.Q<InputField>(CURRICULA_EDIT_IPCCC_FIELD);
            curriculaEditNotesField = RootVisualElement.Q<InputField>(CURRICULA_EDIT_NOTES_FIELD);
            // Searched inside the notes field rather than the root, so the text element belongs to
            // that field.
            curriculaEditNotesTextElement = curriculaEditNotesField.Q<TextElement>(className: EDIT_NOTES_TEXT_ELEMENT);
            readMoreButton = RootVisualElement.Q<CustomButton>(READ_MORE_DESCRIPTION);

            curriculaProjectAndAssetsSection = RootVisualElement.Q<DragDropContainer>(CURRICULA_PROJECT_INFO_ASSET_SECTION);

            curriculaInfoAddProjectToLesson = RootVisualElement.Q<CustomButton>(CURRICULA_INFO_ADD_PROJECT_TO_LESSON);

            curriculaInfoDateCreation = RootVisualElement.Q<CustomLabel>(CURRICULA_INFO_CREATED_DATE);


            curriculaInfoActions = RootVisualElement.Q<VisualElement>(CURRICULA_INFO_ACTIONS);
            curriculaInfoBasicInfo = RootVisualElement.Q<VisualElement>(CURRICULA_INFO_BASIC_INFO);
            
            // The info drawer starts dismissed; Show reopens it.
            curriculaLessonInfoDrawer.Dismiss(null, true);
            
            curriculaInfoActions.Show();
            
            curriculaInfoBasicInfo.Show();
        }

        /// <summary>
        /// 85 px is the cut-off: notes whose text is 100 px tall show the Read more button, and
        /// notes 60 px tall hide it.
        /// </summary>
        void ShowReadMoreButton(float height)
        {
            if (height > 85)
                readMoreButton.Show();
            else
                readMoreButton.Hide();
        }

        /// <summary>
        /// Removes the 120 px cap so the whole description shows, and relabels the button so the
        /// next click collapses it. Does nothing while the notes text element is hidden.
        /// </summary>
        void ReadLessDescriptionHeightContent()
        {
            if (!curriculaEditNotesTextElement.IsVisible())
                return;
            
            curriculaEditNotesField.style.maxHeight = StyleKeyword.Auto;
            readMoreButton.Text = "Read less";
        }

        /// <summary>
        /// Caps the notes field at 120 px and relabels the button. Show calls this, so each panel
        /// opening starts collapsed.
        /// </summary>
        void ReadMoreDescriptionHeightContent()
        {
            if (!curriculaEditNotesTextElement.IsVisible())
                return;
            
            curriculaEditNotesField.style.maxHeight = 120;
            readMoreButton.Text = "Read more";
        }
        
        /// <summary>
        /// The resolved max height tells which state the field is in. 120 means it is capped, so it
        /// expands. Any other value, such as auto, means it is expanded, so it is capped again.
        /// </summary>
        void ToggleDescriptionHeightContent()
        {
            if (curriculaEditNotesField.resolvedStyle.maxHeight == 120)
            {
                ReadLessDescriptionHeightContent();
                return;
            }

            ReadMoreDescriptionHeightContent();
        }

        protected override void RegisterCallbacks()
        {
            // Passes the drag-and-drop from and to indices of the project rows straight to
            // subscribers. The view does not reorder the collection itself.
            curriculaProjectAndAssetsSection.EvtItemReordered += (fromIndex, toIndex) =>
            {
                EvtItemReordered.Invoke(fromIndex, toIndex);
            };

            // The height check runs only while the notes field is readonly, so the Read more
            // button is not shown or hidden while the user is editing.
            curriculaEditNotesTextElement.RegisterCallback<GeometryChangedEvent>((e) =>
            {
                if (!curriculaEditNotesField.IsReadonly)
                    return;
                ShowReadMoreButton(e.newRect.height);
            });

            // Deleting goes through a warning-level confirmation dialog. DeleteProject only raises
            // EvtDeleteCurricula and leaves the deletion to subscribers.
            curriculaInfoDelete.RegisterButtonClickWithConfirmation(DeleteProject, true, UiManager.DialogLevel.Warning);
            
            // Disables the gallery scene data if there is any, then closes the drawer and clears
            // collectionId.
            curriculaInfoClose.clicked += () =>
            {
                AppSession.GallerySceneData?.SetEnabled(false);
                CloseProjectInfo();
            };

            // Runs however the drawer closes, so collectionId is null after any close, not only
            // after CloseProjectInfo.
            curriculaLessonInfoDrawer.EvtCloseChanged += () =>
            {
                EvtCurriculaInfoDismiss.Invoke();
                collectionId = null;
            };

            curriculaLessonInfoDrawer.EvtTransitionEnd += (iterations) =>
            {
                EvtProjectInfoTransitionEnd.Invoke(iterations, collectionId);
            };

            curriculaNameEditButton.Button.clicked += () =>
            {
                editNameField.MakeEditable();
            };

            // Also lifts the height cap so the whole description is visible while it is edited.
            curriculaNotesEditButton.Button.clicked += () =>
            {
                curriculaEditNotesField.MakeEditable();
                ReadLessDescriptionHeightContent();
            };
            
            curriculaLaunchButton.Button.clicked += LaunchCurricula;
            curriculaDownloadButton.Button.clicked += DownloadProject;
            
            //
            // Save on changes done
            //
            editNameField.EvtOnTextSubmitted += (newText) =>
            {
                // Goes back to readonly before saving. The value saved is read from the field, not
                // from newText.
                editNameField.MakeReadonly();
                OnProjectNameSave();
            };

            // Same pattern as the name field: readonly first, then EvtSaveNoteCurricula with the
            // field's current value.
            curriculaEditNotesField.EvtOnTextSubmitted += (newText) =>
            {
                curriculaEditNotesField.MakeReadonly();
                OnProjectNotesSave();
            };

            curriculaInfoAddProjectToLesson.Button.clicked += () =>
            {
                // Copies the collection's project list into a new list, so ticking and unticking
                // in the picker does not change the collection until Done sends the list. The info
                // drawer stays open under the picker.
                selectedProjects = new List<ProjectModel>(AppSession.CurrentWorkspace.GetCollectionById(collectionId).ProjectList);
                curriculaSelectProjectDrawer.Open("0",DrawerApp.StateOpenVariants.KeepOthers);
                PopulateProjectList();
            };

            readMoreButton.Button.RegisterCallback<ClickEvent>(e =>
            {
                ToggleDescriptionHeightContent();
            });

            // Discard and Back both close the picker and clear the stored search text. The
            // selection is not sent, and the next opening recopies it from the collection.
            curriculaSelectProjectDiscard.Button.clicked += () =>
            {
                CloseSelectProjectListDrawer();
            };

            curriculaSelectProjectBack.Button.RegisterCallback<ClickEvent>(evt =>
            {
                CloseSelectProjectListDrawer();
            });
            
            curriculaSelectProjectDone.Button.RegisterCallback<ClickEvent>(evt =>
            {
                AddNewProjectToCollection();
            });

            // Each change of the search text rebuilds the picker list using the new filter.
            curriculaSelectProjectSearch.TextField.RegisterValueChangedCallback(evt =>
            {
                searchProject = evt.newValue;
                PopulateProjectList();
            });
        }

        /// <summary>
        /// Template for one picker row, cloned per matching workspace project.
        /// </summary>
        private VisualTreeAsset projectListViewTemplate = Resources.Load<VisualTreeAsset>($"Uxml/ProjectListView");
        /// <summary>
        /// An empty string matches every project name, because Contains with an empty string is
        /// true.
        /// </summary>
        private string searchProject = "";
        /// <summary>
        /// Order matters: a project's position here is the number shown beside its ticked checkbox,
        /// and the list is sent as it stands on Done.
        /// </summary>
        List<ProjectModel> selectedProjects = new List<ProjectModel>();

        /// <summary>
        /// Sends the selectedProjects instance itself. The next opening of the picker assigns a new
        /// list, so a subscriber that keeps this one does not see later picker edits.
        /// </summary>
        void AddNewProjectToCollection()
        {
            EvtUpdateProjectToCurricula.Invoke(selectedProjects);
            curriculaSelectProjectDrawer.Dismiss(null, true);
        }

        /// <summary>
        /// Rebuilds the whole picker list. It lowercases the project name and the search text to
        /// match case-insensitively, so a search for "Heart" matches "Congenital heart". It returns
        /// without clearing the list when there is no workspace or project list.
        /// </summary>
        private void PopulateProjectList()
        {
            if (AppSession.CurrentWorkspace == null || AppSession.CurrentWorkspace.ProjectList == null)
                return;


            curriculaSelectProjectScrollView.Clear();
            foreach (var project in AppSession.CurrentWorkspace.ProjectList)
            {
                if(!project.Name.ToLower().Contains(searchProject?.ToLower()))
                    continue;
                
                var projectListViewRoot = projectListViewTemplate.CloneTree();
                CreateProjectListView(project, projectListViewRoot);

            }
        }

        private void CreateProjectListView(ProjectModel project, VisualElement parent)
        {
            var projectItem = parent.Q<VisualElement>(PROJECT_ITEM_LIST_VIEW);
            var projectCheckbox = parent.Q<CustomToggle>(PROJECT_ITEM);
            var projectIndex = parent.Q<Label>(PROJECT_ITEM_INDEX);

            // The position in selectedProjects, matched by Id, gives both the checked state and
            // the number; -1 means the project is not selected.
            var index = selectedProjects.FindIndex((ProjectModel item) => item.Id == project.Id);
            var isSelected = index > -1;
            // Sets the value without notifying, so restoring the state does not trigger the change
            // callback registered below.
            projectCheckbox.SetValueWithoutNotify(isSelected);

            if (isSelected)
            {
                // Numbers are 1-based: the third selected project shows "3".
                projectIndex.text = (index+1).ToString();
                projectIndex.Show();
            }else 
                projectIndex.Hide();

            // Ticking adds the project unless one with the same Id is already there. Unticking
            // removes every entry with that Id. The whole list is then rebuilt so that every row's
            // number matches the new order.
            projectCheckbox.RegisterValueChangedCallback(evt =>
            {
                if (evt.newValue)
                {
                    if (!selectedProjects.Exists((ProjectModel item) => item.Id == project.Id))
                    {
                        selectedProjects.Add(project);
                    }
                }
                else
                {
                    selectedProjects.RemoveAll((ProjectModel item) => item.Id == project.Id);
                }
                
                
                PopulateProjectList();
            });
            // A project with no name is shown as "-".
            projectCheckbox.label = project.Name ?? "-";
            projectCheckbox.icon.Variant = Icon.Variants.Small;

            curriculaSelectProjectScrollView.Add(parent);

        }

        /// <summary>
        /// Clears only the stored filter string before closing the picker.
        /// </summary>
        void CloseSelectProjectListDrawer()
        {
            searchProject = "";
            curriculaSelectProjectDrawer.Dismiss(null, true);
        }
        
        /// <summary>
        /// Waits half a second before loading the theater scene, so the launch event and the
        /// button's loading state take effect first.
        /// </summary>
        private IEnumerator LaunchCurriculaDelayTime()
        {
            yield return new WaitForSeconds(0.5f);
            SceneManager.LoadScene("DravinorTheater");
        }


        /// <summary>
        /// Raises the launch event before starting the delayed scene load, so subscribers run while
        /// this scene is still active.
        /// </summary>
        private void LaunchCurricula()
        {
            EvtLaunchCurricula.Invoke();
            curriculaLaunchButton.Loading = true;
            LaunchCurriculaDelayTime().StartAsCoroutine();
        }

        private void DownloadProject()
        {
            // Only raises the event; the download state shown on the button is refreshed in
            // UpdateCollectionInfoFields through the running FileSync task.
            EvtDownloadCurricula.Invoke();
        }


        private void DeleteProject()
        {
            EvtDeleteCurricula.Invoke();
        }

        private void OnProjectNameSave()
        {
            EvtSaveNameCurricula.Invoke(editNameField.value);
        }

        private void OnProjectNotesSave()
        {
            EvtSaveNoteCurricula.Invoke(curriculaEditNotesField.value);
        }

        /// <summary>
        /// Opens the info drawer and closes other drawers, starts the notes collapsed, resets asset
        /// expansion state and collapses the gallery scene data.
        /// </summary>
        public override void Show()
        {
            base.Show();
            curriculaLessonInfoDrawer.Open("0",DrawerApp.StateOpenVariants.CloseOthers);
            ReadMoreDescriptionHeightContent();
            assetLists = new Dictionary<string, bool>();
            AppSession.GallerySceneData.SetCollapsed(true);
        }

        /// <summary>
        /// Closes only the info drawer; ClosePanel also closes the project picker.
        /// </summary>
        public void CloseProjectInfo()
        {
            curriculaLessonInfoDrawer.Dismiss(null, true);
            collectionId = null;
        }

        public void ClosePanel()
        {
            curriculaLessonInfoDrawer.Dismiss(null, true);
            curriculaSelectProjectDrawer.Dismiss(null, true);
            collectionId = null;
        }
        

        /// <summary>
        /// Fills every field from the collection, then rebuilds the project rows. An empty name or
        /// description is shown as "-".
        /// </summary>
        private void UpdateCollectionInfoFields(CollectionModel collection)
        {
            editNameField.SetDefaultStringWithoutNotify(collection.Name != "" ? collection.Name : "-");
            string value = "";
            
            var allDownloadedProject = true;
            List<Texture2D> images = new List<Texture2D>();
            List<string> imageNotes = new List<string>();
            collection.ProjectList.ForEach((ProjectModel project) =>
            {
                // The code field joins the first code of each project with ", ". Projects coded
                // "A" and "B" give "A, B". A project with no codes adds an empty entry: "A" then
                // none gives "A, ".
                var ipcc = project.Ipccc_temp?[0] ?? "";
                value = value == "" ? ipcc : $"{value}, {ipcc}";
                if(!project.IsDownloaded)
                    allDownloadedProject = false;
                // Each asset of each project adds one slider image and uses the asset name as its
                // note. A missing thumbnail falls back to the default asset thumbnail.
                project.AssetList.ForEach((AssetModel asset) =>
                {
                    imageNotes.Add(asset.Name);
                    images.Add(asset.ThumbnailFile.Load<Texture2D>(AppResource.DefaultAssetThumbnail));
                });
            });
            curriculaInfoThumbnails.SetImages(images, imageNotes);
            curriculaEditIPCCCField.SetDefaultStringWithoutNotify(value);
            curriculaEditNotesField.SetDefaultStringWithoutNotify(collection.Description != "" ? collection.Description : "-");
            // An empty creation date shows "-"; otherwise the date is parsed and shown as
            // month/day/year.
            curriculaInfoDateCreation.value = 
                !string.IsNullOrEmpty(collection.CreatedAt) ? DateTime.Parse(collection.CreatedAt).ToString("MM/dd/yyyy") : "-";

            // Launch shows only when no project is undownloaded, which includes a collection with
            // no projects. Otherwise Download shows, disabled and loading while a FileSync task
            // for this collection is running.
            if (allDownloadedProject)
            {
                curriculaLaunchButton.Show();
                curriculaDownloadButton.Hide();
            }
            else
            {
                curriculaDownloadButton.Show();
                curriculaLaunchButton.Hide();
                if (TaskManager.GetRunningTask(collection, TaskType.FileSync) != null)
                {
                    curriculaDownloadButton.SetEnabled(false);
                    curriculaDownloadButton.Loading = true;
                }
                else
                {
                    curriculaDownloadButton.SetEnabled(true);
                    curriculaDownloadButton.Loading = false;
                }
            }

            // Only the admin and owner roles get delete, edit and add controls and can drag rows;
            // every other role gets a read-only panel.
            if (AppSession.CurrentWorkspace.Role == "admin" || AppSession.CurrentWorkspace.Role == "owner")
            {
                curriculaInfoDelete.Show();
                curriculaNameEditButton.Show();
                curriculaNotesEditButton.Show();
                curriculaInfoAddProjectToLesson.Show();
                curriculaProjectAndAssetsSection.Disable = false;
            }
            else
            {
                curriculaInfoDelete.Hide();
                curriculaNameEditButton.Hide();
                curriculaNotesEditButton.Hide();
                curriculaInfoAddProjectToLesson.Hide();
                curriculaProjectAndAssetsSection.Disable = true;
            }
            
            DisplayProjectList(collection);
        }
        
        /// <summary>
        /// Clears and rebuilds every row, so handlers from earlier rows are dropped with their
        /// elements.
        /// </summary>
        private void DisplayProjectList(CollectionModel collection)
        {
            curriculaProjectAndAssetsSection.Clear();
            
            foreach (var projectModel in collection.ProjectList)
            {
                var projectListViewRoot = projectItemTemplate.CloneTree();

                projectListViewRoot.style.flexGrow = 1f;
                var projectItemLabel = projectListViewRoot.Q<InputField>(PROJECT_ITEM_LABEL);
                projectItemLabel.DoesSendClickEventOnKeyboardDownEvent = false;
                
                var editProjectButton = projectListViewRoot.Q<CustomButton>(PROJECT_ITEM_EDIT_BUTTON);
                var deleteProjectButton = projectListViewRoot.Q<CustomButton>(PROJECT_ITEM_DELETE_BUTTON);
                var projectItemSeen = projectListViewRoot.Q<CustomButton>(PROJECT_ITEM_SEEN_BUTTON);
                var projectExpandSection = projectListViewRoot.Q<VisualElement>(PROJECT_ITEM_EXPAND_SECTION);
                var projectItemCollapseButton = projectListViewRoot.Q<CustomButton>(PROJECT_ITEM_COLLAPSE_BUTTON);

                // The seen marker is visible only for projects the user has already viewed.
                projectItemSeen.SetVisible(projectModel.UserViewed);

                if (AppSession.CurrentWorkspace.Role == "admin" ||
                    AppSession.CurrentWorkspace.Role == "owner")
                {
                    deleteProjectButton.Show();
                    editProjectButton.Show();
                    editProjectButton.Button.clicked += () =>
                    {
                        projectItemLabel.MakeEditable();
                    };
                    
                    deleteProjectButton.Button.clicked += () =>
                    {
                        // Removes the project from the collection model directly; this method does
                        // not rebuild the rows afterwards.
                        collection.RemoveProject(projectModel);
                    };
                }
                else
                {
                    deleteProjectButton.Hide();
                    editProjectButton.Hide();
                    editProjectButton.Hide();
                }

                // The row's current visibility decides the toggle, and the new state is recorded
                // in projectLists under the project id.
                projectItemCollapseButton.Button.clicked += () =>
                {
                    if (projectExpandSection.IsVisible())
                    {
                        projectExpandSection.Hide();
                        projectItemCollapseButton.IconPath = ARROW_DOWN_PATH;
                        projectLists[projectModel.Id] = false;
                    }
                    else
                    {
                        projectExpandSection.Show();
                        projectItemCollapseButton.IconPath = ARROW_UP_PATH;
                        projectLists[projectModel.Id] = true;
                    }
                };

                projectItemLabel.EvtOnTextSubmitted += (newText) =>
                {
                    // Renaming runs the model's ChangeName coroutine with the submitted text; no
                    // view event is raised.
                    projectModel.ChangeName(newText).StartAsCoroutine();
                };
        
                projectItemLabel.SetDefaultStringWithoutNotify(projectModel.Name);
                
                // Asset rows are built by ProjectInfoView with editing turned off and share the
                // assetLists expansion state.
                ProjectInfoView.DisplayAssetList(projectModel, projectExpandSection, false, assetLists);

                DragDropItem item = new DragDropItem();

                // Only the admin and owner roles may drag a project to another place.
                item.Disable = AppSession.CurrentWorkspace.Role != "admin" && AppSession.CurrentWorkspace.Role != "owner";
                
                item.Add(projectListViewRoot);
                curriculaProjectAndAssetsSection.AddItem(item);
                
            }
            
        }

        /// <summary>
        /// Only a CollectionModel sets collectionId and refreshes the fields; any other object only
        /// turns on the tooltips.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is CollectionModel collection)
            {
                collectionId = collection.Id;
                UpdateCollectionInfoFields(collection);
            }
            
            curriculaDownloadButton.EnableTooltip();
            curriculaLaunchButton.EnableTooltip();
            curriculaInfoDelete.EnableTooltip();
        }
    }
}
