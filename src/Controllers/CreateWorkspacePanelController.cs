/*
 * Creates a workspace from a name typed in the panel. A new WorkspaceModel is built and uploaded
 * with a request to make it active. The controller follows the current user.
 */
using Dravinor.Models;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Views;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class CreateWorkspacePanelController : Controller<CreateWorkspacePanelView>
	{
		/// <summary>
		/// Captured once in Init, so RegisterModels keeps following this user even if
		/// AppSession.CurrentUser is replaced.
		/// </summary>
		private UserModel userModel;
		private GalleryWorkspaceController galleryWorkspaceParentController;

		protected override void Init()
		{
			this.userModel = AppSession.CurrentUser;
			this.galleryWorkspaceParentController = this.ParentController as GalleryWorkspaceController;
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(this.userModel);
		}

		protected override CreateWorkspacePanelView InstantiateView()
		{
			return new CreateWorkspacePanelView(this.primaryUIDocument);
		}

		protected override void RegisterViewEvents()
		{
			this.View.CreateWorkspace += this.CreateWorkspace;
		}

		protected override void UpdateOnChange()
		{
		}

		protected override void UpdatePerFrame()
		{
		}

		private void CreateWorkspace(string name)
		{
			// The workspace is not added to any local list here. The upload is asked to make it
			// active, and no result is shown in the panel.
			WorkspaceModel newWorkspace = new WorkspaceModel(name);
			newWorkspace.UploadTask(makeWorkspaceActive: true).StartAsCoroutine();
		}
	}
}
