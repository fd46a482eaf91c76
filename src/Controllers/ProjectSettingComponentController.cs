/*
 * Backs one project setting button. It holds the setting's view model and turns the view's click,
 * delete, default, reset and save events into its own events. Reset and save first act on the view
 * model's edited values, and the parent decides what loading, deleting, setting the default and
 * saving do.
 */
using System;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;

namespace Dravinor.Controllers
{
    public class ProjectSettingComponentController : Controller<ProjectSettingComponentView>
    {
        public event Action<ProjectSettingViewModel> EvtLoadProjectSetting = (_) => { };
        public event Action<ProjectSettingComponentController> EvtDeleteProjectSetting = (_) => { };
        public event Action<ProjectSettingViewModel> EvtSetDefaultProjectSetting = (_) => { };
        public event Action<ProjectSettingModel> EvtSaveProjectSetting = (_) => { };
        public event Action EvtProjectSettingReset = () => { };
        public ProjectSettingViewModel ProjectSettingViewModel { get; private set; }

        protected override void Init()
        {
            if (ProjectSettingViewModel is null)
            {
                ProjectSettingViewModel = GetSubscribed<ProjectSettingViewModel>();
            }
        }

        protected override void RegisterModels() { }

        protected override ProjectSettingComponentView InstantiateView()
        {
            var newProjectSettingButtonController = primaryUIDocument.visualTreeAsset.Instantiate();
            // The setting's Id is passed to the view along with the instantiated template.
            var projectSettingComponentView = new ProjectSettingComponentView(newProjectSettingButtonController, ProjectSettingViewModel.Id);

            return projectSettingComponentView;
        }

        protected override void RegisterViewEvents()
        {
            View.EvtProjectSettingClicked += () =>
            {
                EvtLoadProjectSetting(ProjectSettingViewModel);
            };
            View.EvtProjectSettingDeleteButtonClicked += () =>
            {
                // Sends the controller itself, so the parent can remove this button.
                EvtDeleteProjectSetting(this);
            };
            View.EvtProjectSettingDefaultButtonClicked += () =>
            {
                EvtSetDefaultProjectSetting(ProjectSettingViewModel);
            };
            View.EvtProjectSettingResetButtonClicked += () =>
            {
                // Edited values are discarded before listeners hear of the reset.
                ProjectSettingViewModel.ResetEditedValues();
                EvtProjectSettingReset();
            };
            View.EvtProjectSettingSaveButtonClicked += () =>
            {
                // Edits are applied to the original first, so the model passed to listeners
                // already holds them.
                ProjectSettingViewModel.ApplyEditedValues();
                EvtSaveProjectSetting(ProjectSettingViewModel.OriginalProjectSetting);
            };
        }
    }
}
