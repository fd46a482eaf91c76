/*
 * Backs the workspace information panel. It subscribes to the session's current workspace and, on
 * every change, subscribes again, so the panel follows a newly current workspace. The view is
 * built on the primary UIDocument and no view events are wired.
 */
using Dravinor.Views;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Dravinor.Models;
using Dravinor.Tasks;
using Button = UnityEngine.UIElements.Button;

namespace Dravinor.Controllers
{
    // Controller dedicated to the workspace information panel

    public class WorkspaceInfoController : Controller <WorkspaceInfoView>
    {
        WorkspaceModel workspace;

        protected override void Init()
        {
        }

        protected override void RegisterModels()
        {
            SubscribeTo(AppSession.CurrentWorkspace);
        }

        protected override WorkspaceInfoView InstantiateView()
        {
            return new WorkspaceInfoView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
        }

        protected override void UpdateOnChange()
        {
            // Without registering again here, the panel would stay on the workspace seen when it
            // was first registered.
            RegisterModels();
        }

        protected override void UpdatePerFrame()
        {
        }
    }
}
