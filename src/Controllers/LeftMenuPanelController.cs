/*
 * Keeps the left menu view subscribed to the gallery scene data, the current user and that user's
 * active workspace. It wires no view events.
 */
using UnityEngine;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Views;

namespace Dravinor.Controllers
{
    public class LeftMenuPanelController : Controller<LeftMenuPanelView>
    {
        protected override void Init()
        {
        }

        protected override void RegisterModels()
        {
            SubscribeTo(AppSession.GallerySceneData);
            SubscribeTo(AppSession.CurrentUser);
            // Dereferences CurrentUser, so a current user must exist whenever models are
            // registered.
            SubscribeTo(AppSession.CurrentUser.ActiveWorkspace);
        }

        protected override LeftMenuPanelView InstantiateView()
        {
            return new LeftMenuPanelView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
        }

        /// <summary>
        /// Subscribes again on each change, so the menu follows a newly selected workspace.
        /// </summary>
        protected override void UpdateOnChange()
        {
            RegisterModels();
        }
    }
}
