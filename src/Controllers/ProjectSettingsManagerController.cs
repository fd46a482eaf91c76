/*
 * Shows one ProjectSettingComponentController button per project setting and handles what those
 * buttons report. Loading, deleting and setting the default act directly on the project view model
 * and model, while saves, new settings and resets are passed upward as events. A new setting is
 * copied from the active setting's edited values and gets its button at once. Button controllers
 * are created from a separate UI document found by name during Init.
 */
using System;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;
using Dravinor.Tasks;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class ProjectSettingsManagerController : Controller<ProjectSettingsManagerView>
    {
        public event Action<ProjectSettingModel> EvtSaveProjectSetting = (_) => { };
        public event Action<ProjectSettingModel> EvtSaveNewProjectSetting = (_) => { };
        public event Action EvtProjectSettingReset = () => { };
        private const string PROJECT_SETTING_BUTTON_UI_DOCUMENT_NAME = "ProjectSettingButtonUIDocument-container";
        private UIDocument? projectSettingButtonUIDocument;
        private ProjectViewModel? projectViewModel;
        protected override void Init()
        {
            projectViewModel = GetSubscribed<ProjectViewModel>();
            TryGetUIDocumentByName(PROJECT_SETTING_BUTTON_UI_DOCUMENT_NAME, out projectSettingButtonUIDocument);
            SetUpProjectSettingButtons();
        }

        protected override ProjectSettingsManagerView InstantiateView()
        {
            var projectSettingsManagerInstance = primaryUIDocument.visualTreeAsset.Instantiate();
            var projectSettingManagerView = new ProjectSettingsManagerView(projectSettingsManagerInstance);

            return projectSettingManagerView;
        }

        protected override void RegisterViewEvents()
        {
            // The entered text becomes the new setting's name.
            View.EvtCreateProjectSettingButtonClicked += (textValue) =>
            {
                CreateProjectSetting(textValue);
            };
        }

        protected override void RegisterModels() { }

        protected void SetUpProjectSettingButtons()
        {
            // Existing buttons are destroyed first, so calling this again rebuilds the list
            // instead of adding duplicates.
            DestroySubcontrollers<ProjectSettingComponentController>();

            // With no subscribed project view model, the list stays empty.
            if (projectViewModel is not null)
            {
                foreach (var projectSetting in projectViewModel.ProjectModel.ProjectSettingList)
                {
                    Controller.Create<ProjectSettingComponentController>(this, projectSettingButtonUIDocument, projectSetting.GetViewModel());
                }
            }
        }

        private void CreateProjectSetting(string newProjectSettingName)
        {
            // Copies the active setting's edited values, so unsaved edits carry into the new
            // setting.
            var newProjectSetting = projectViewModel.ActiveProjectSettingViewModel.EditedProjectSetting.ShallowCopy(true);
            var newProjectSettingViewModel = newProjectSetting.GetViewModel();
            newProjectSetting.Name = newProjectSettingName;
            // The button appears at once; this method does not add the setting to
            // ProjectSettingList.
            Controller.Create<ProjectSettingComponentController>(this, projectSettingButtonUIDocument, newProjectSettingViewModel);

            // Let save manager handle asynchronous calls to externals like file management
            EvtSaveNewProjectSetting(newProjectSetting);
        }

        protected override void RegisterSubControllerEvents(Controller controller)
        {
            if (controller is ProjectSettingComponentController projectSettingController)
            {
                projectSettingController.EvtSetDefaultProjectSetting += SetDefaultProjectSetting;
                projectSettingController.EvtLoadProjectSetting += LoadProjectSetting;
                projectSettingController.EvtDeleteProjectSetting += DeleteProjectSetting;
                projectSettingController.EvtSaveProjectSetting += (projectSettingModel) =>
                {
                    // Let save manager handle asynchronous calls to externals like file management
                    EvtSaveProjectSetting(projectSettingModel);
                };
                projectSettingController.EvtProjectSettingReset += () =>
                {
                    EvtProjectSettingReset();
                };
            }
        }

        private void DeleteProjectSetting(ProjectSettingComponentController projectSettingButtonController)
        {
            // The setting is removed from the project model before its button is destroyed.
            projectViewModel.ProjectModel.DeleteProjectSetting(projectSettingButtonController.ProjectSettingViewModel.OriginalProjectSetting);
            DestroySubcontroller(projectSettingButtonController);
        }

        private void LoadProjectSetting(ProjectSettingViewModel projectSettingViewModel)
        {
            // Looks the setting up by Id first. If that fails, it tries the edited name, and the
            // result of that second attempt is ignored.
            if (!projectViewModel.TrySetActiveProjectSettingById(projectSettingViewModel.Id))
            {
                projectViewModel.TrySetActiveProjectSettingByName(projectSettingViewModel.EditedProjectSetting.Name);
            }
        }

        private void SetDefaultProjectSetting(ProjectSettingViewModel projectSettingViewModel)
        {
            // The default is set on the view model at once, while saving it on the project model
            // runs as a coroutine whose result is discarded.
            projectViewModel.DefaultProjectSettingViewModel = projectSettingViewModel;
            _ = projectViewModel.ProjectModel.SetDefaultProjectSetting(projectSettingViewModel.Id).StartAsCoroutine();
        }
    }
}
