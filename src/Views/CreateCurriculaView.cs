/*
 * Runs a two-drawer form that creates a "curricula" collection from projects in the current
 * workspace. The first drawer collects a name and notes, and its Next button opens a second
 * drawer. That drawer lists the workspace's projects, filtered by the search text, with a toggle
 * on each. Done builds a CollectionModel from the form and raises EvtCreateCurricula. The form
 * state lives in name, notes, searchProject and selectedProjects. Almost every change goes through
 * UpdateUIWithModel, which writes the state back to the inputs, enables or disables the buttons,
 * and rebuilds the project list from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravinor;
using Dravinor.Models;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class CreateCurriculaView : View
    {
        /// <summary>
        /// Selects which validation rule CheckCreateProjectValid applies.
        /// </summary>
        enum STEP
        {
            BASIC_INFO,
            ADD_PROJECT
        }

        private const string CREATE_CURRICULA_BASIC_INFO_DRAWER = "create-curricula-info-drawer";
        private const string CREATE_CURRICULA_ADD_ASSET_DRAWER = "create-curricula-browse-to-project-drawer";
        private const string CREATE_CURRICULA_DISCARD_STEP_1_BUTTON = "create-curricula-discard";
        private const string CREATE_CURRICULA_NEXT_BUTTON = "create-curricula-next";
        private const string CREATE_CURRICULA_NAME = "curricula-name-input-field";
        private const string CREATE_CURRICULA_NOTE = "curricula-notes-input-field";
        private const string CREATE_CURRICULA_DONE_BUTTON = "create-curricula-done";
        private const string CREATE_CURRICULA_DISCARD_STEP_2_BUTTON = "create-curricula-discard-1";
        private const string CURRICULA_SEARCH_PROJECTS = "curricula-search-project";
        private const string CURRICULA_BACK_BUTTON = "curricula-browse-project-back-button";
        private const string CURRICULA_PROJECT_LIST_SCROLL_VIEW = "curricula-project-list-scroll-view";


        private const string PROJECT_ITEM_LIST_VIEW = "project-item-list-view";
        private const string PROJECT_ITEM_LABEL = "project-item-label";
        private const string PROJECT_ITEM_ICON_CHECK = "project-item-check";
        private const string PROJECT_ITEM = "project-item";
        private const string PROJECT_ITEM_INDEX = "project-item-index";

        /// <summary>
        /// Starts with an empty handler so CreateNewProject can raise the event without a null
        /// check.
        /// </summary>
        public event Action<CollectionModel> EvtCreateCurricula = (model) => { };

        private CustomButton createCurriculaDiscardStep1;
        private CustomButton createCurriculaDiscardStep2;
        private CustomButton createCurriculaNext;
        private CustomButton createCurriculaDone;
        private CustomButton createCurriculaBack;

        private DrawerApp createCurriculaDrawer;
        private DrawerApp createCurriculaAddProjectDrawer;
        private ScrollView addProjectListScrollView;

        private InputField searchProjects;
        private DropdownField createProjectWorkspace;
        private InputField createCurriculaName;
        private InputField createCurriculaNote;

        /// <summary>
        /// Cloned once for each matching project every time the list is rebuilt.
        /// </summary>
        private VisualTreeAsset projectListViewTemplate = Resources.Load<VisualTreeAsset>("Uxml/ProjectListView");
        private string searchProject = "";
        private string name = "";
        private string notes = "";
        /// <summary>
        /// Order matters: projects are appended as they are checked, and each row's number badge
        /// shows its position in this list.
        /// </summary>
        private List<ProjectModel> selectedProjects = new List<ProjectModel>();

        // constructors
        public CreateCurriculaView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public CreateCurriculaView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public CreateCurriculaView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            // basic info drawer
            createCurriculaDrawer = RootVisualElement.Q<DrawerApp>(CREATE_CURRICULA_BASIC_INFO_DRAWER);

            // add asset drawer
            createCurriculaAddProjectDrawer = RootVisualElement.Q<DrawerApp>(CREATE_CURRICULA_ADD_ASSET_DRAWER);
            createCurriculaDiscardStep1 = RootVisualElement.Q<CustomButton>(CREATE_CURRICULA_DISCARD_STEP_1_BUTTON);

            createCurriculaNext = RootVisualElement.Q<CustomButton>(CREATE_CURRICULA_NEXT_BUTTON);

            createCurriculaName = RootVisualElement.Q<InputField>(CREATE_CURRICULA_NAME);
            createCurriculaNote = RootVisualElement.Q<InputField>(CREATE_CURRICULA_NOTE);

            createCurriculaDiscardStep2 = RootVisualElement.Q<CustomButton>(CREATE_CURRICULA_DISCARD_STEP_2_BUTTON);
            createCurriculaDone = RootVisualElement.Q<CustomButton>(CREATE_CURRICULA_DONE_BUTTON);

            searchProjects = RootVisualElement.Q<InputField>(CURRICULA_SEARCH_PROJECTS);
            createCurriculaBack = RootVisualElement.Q<CustomButton>(CURRICULA_BACK_BUTTON);
            addProjectListScrollView = RootVisualElement.Q<ScrollView>(CURRICULA_PROJECT_LIST_SCROLL_VIEW);
        }

        protected override void RegisterCallbacks()
        {
            // basic info drawer
            createCurriculaDiscardStep1.Button.clicked += () =>
            {
                // Discard on the first step dismisses only the basic-info drawer. Discard on the
                // second step goes through ClosePanel and dismisses both drawers.
                createCurriculaDrawer.Dismiss(null, true, false);
            };

            // add asset drawer
            createCurriculaDiscardStep2.Button.clicked += () =>
            {
                ClosePanel();
            };

            createCurriculaNext.Button.clicked += () =>
            {
                OpenProjectListDrawer();
                // Rebuilds the list right after opening so the rows match the current selection
                // and search text.
                UpdateUIWithModel();
            };

            // Every open-state change of the basic-info drawer wipes the name, notes, selection
            // and search.
            createCurriculaDrawer.EvtOpenChanged += (_, __) =>
            {
                ResetForm();
            };

            // Each edit stores the text and reruns the full UI update, which includes rebuilding
            // the project list.
            createCurriculaName.TextField.RegisterValueChangedCallback((evt) =>
            {
                this.name = evt.newValue;
                UpdateUIWithModel();
            });

            createCurriculaNote.TextField.RegisterValueChangedCallback((evt) =>
            {
                this.notes = evt.newValue;
                UpdateUIWithModel();
            });

            createCurriculaBack.Button.RegisterCallback<ClickEvent>((evt) =>
            {
                CloseProjectListDrawer();
            });

            createCurriculaDone.Button.RegisterCallback<ClickEvent>((evt) =>
            {
                CreateNewProject();
            });

            searchProjects.TextField.RegisterValueChangedCallback((evt) =>
            {
                // Only the list is rebuilt here because the search text has no effect on button
                // state.
                searchProject = evt.newValue;
                PopulateProjectList();
            });
        }

        private void ResetForm()
        {
            name = "";
            notes = "";
            selectedProjects.Clear();
            searchProject = "";
            UpdateUIWithModel();
        }

        /// <summary>
        /// A name that is only whitespace still passes the basic-info step, because the check uses
        /// IsNullOrEmpty.
        /// </summary>
        private bool CheckCreateProjectValid(STEP step)
        {
            switch (step)
            {
                case STEP.BASIC_INFO:
                    return !string.IsNullOrEmpty(this.name);
                case STEP.ADD_PROJECT:
                    return this.selectedProjects.Count > 0;
            }

            // Reached only for values outside the two enum members.
            return false;
        }

        public void ClosePanel()
        {
            createCurriculaDrawer.Dismiss(null, true, true);
            createCurriculaAddProjectDrawer.Dismiss(null, true, true);
        }

        private void CloseProjectListDrawer()
        {
            // Clears the stored filter so the next rebuild lists every project again.
            searchProject = "";
            createCurriculaAddProjectDrawer.Dismiss(null, true, false);
        }

        private void OpenProjectListDrawer()
        {
            createCurriculaAddProjectDrawer.Open("0", DrawerApp.StateOpenVariants.KeepOthers, true, false);
        }

        private void CreateProjectListView(ProjectModel project, VisualElement parent)
        {
            // Called with a freshly cloned template as parent, so these lookups find that row's
            // own elements.
            var projectListView = parent.Q<VisualElement>(PROJECT_ITEM_LIST_VIEW);
            var projectItem = parent.Q<CustomToggle>(PROJECT_ITEM);
            var projectItemIndex = parent.Q<Label>(PROJECT_ITEM_INDEX);
            // Matching is by Id. For example, the third project selected gets index 2 and shows
            // the badge "3".
            int index = selectedProjects.FindIndex(item => item.Id == project.Id);
            bool isProjectChecked = index > -1;

            // Sets the toggle without notifying, so restoring the checked state does not fire the
            // callback below and add the project a second time.
            projectItem.SetValueWithoutNotify(isProjectChecked);
            if (isProjectChecked)
            {
                // setup the index
                projectItemIndex.text = (index + 1).ToString();
                projectItemIndex.Show();
            }
            else
            {
                // not selected, hide the index
                projectItemIndex.Hide();
            }
            
            // Checking a project appends it. Unchecking removes every entry with that Id. The
            // following UpdateUIWithModel clears the list and builds new rows, so this row and its
            // handler are discarded.
            projectItem.RegisterValueChangedCallback(evt =>
            {
                if (evt.newValue)
                {
                    selectedProjects.Add(project);
                }
                else
                {
                    selectedProjects.RemoveAll(item => item.Id == project.Id);
                }

                UpdateUIWithModel();
            });

            // A project with no name is shown as "-".
            projectItem.label = project.Name ?? "-";
            projectItem.icon.Variant = Icon.Variants.Small;

            addProjectListScrollView.Add(parent);
        }

        private void PopulateProjectList()
        {
            // Returns before Clear, so when there is no workspace or project list, the rows
            // already shown are left in place.
            if (AppSession.CurrentWorkspace == null ||  AppSession.CurrentWorkspace.ProjectList == null)
            {
                return;
            }

            addProjectListScrollView.Clear();
            foreach (var item in AppSession.CurrentWorkspace.ProjectList)
            {
                // Case-insensitive substring match. An empty search matches every project, and a
                // null name counts as empty. For example, "bio" matches "Intro Biology".
                if ((item.Name ?? "").ToLower().Contains(searchProject.ToLower()))
                {
                    var element = projectListViewTemplate.CloneTree();
                    CreateProjectListView(item, element);
                }
            }
        }
        
        private void UpdateCreateProjectForm()
        {
            // Writes the stored values back into the inputs so a reset also clears what the user
            // sees.
            this.createCurriculaName.value = this.name;
            this.createCurriculaNote.value = this.notes;
            
            var validBasicInfo = CheckCreateProjectValid(STEP.BASIC_INFO);
            var validAddProject = CheckCreateProjectValid(STEP.ADD_PROJECT);
            // For example, the name "Algebra" with no projects checked enables Next but leaves
            // Done disabled.
            this.createCurriculaNext.SetEnabled(validBasicInfo);
            this.createCurriculaDone.SetEnabled(validBasicInfo && validAddProject);

        }

        private void UpdateUIWithModel()
        {
            UpdateCreateProjectForm();
            PopulateProjectList();
        }

        private void CreateNewProject()
        {
            // Project ids are passed in selection order, and the collection is tagged with the
            // type "curricula".
            var projectModel = new CollectionModel(AppSession.CurrentWorkspace, name: name, note: notes, collectionType: "curricula", projectIds: selectedProjects.Select(p => p.Id).ToArray());
            EvtCreateCurricula(projectModel);
        }

        public override void Display(in object obj)
        {
            var userModel = obj as UserModel;
        }
    }
}
