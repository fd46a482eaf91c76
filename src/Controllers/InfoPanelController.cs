/*
 * Fills an info panel view with the subscribed project's name, owner name, notes and Ipccc_temp
 * value. This happens once in Init, and no change handler is overridden, so later edits to the
 * project are not pushed to the view.
 */
using Dravinor.ViewModels;
using Dravinor.Views;

namespace Dravinor.Controllers
{
    public class InfoPanelController : Controller<InfoPanelView>
    {
        private Models.ProjectModel? projectModel;

        protected override void Init()
        {
            projectModel = GetSubscribed<ProjectViewModel>()?.ProjectModel;
            View.SetProjectName(projectModel.Name);
            View.SetOwnerName(projectModel.Owner.Name);
            View.SetProjectNotes(projectModel.Notes);
            View.SetIPCCCCode(projectModel.Ipccc_temp);
        }

        protected override void RegisterModels() { }

        protected override InfoPanelView InstantiateView()
        {
            return new InfoPanelView(primaryUIDocument);
        }

        protected override void RegisterViewEvents() { }
    }
}
