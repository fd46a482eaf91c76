/*
 * Creates a project from the creation panel: the project is added to the current workspace, the
 * panel closes, and a save to the server is queued as a FileUpload task owned by the project.
 */
using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class CreateProjectController : Controller<CreateProjectView>
	{
		protected override void Init()
		{
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(AppSession.CurrentUser);
		}

		protected override CreateProjectView InstantiateView()
		{
			return new CreateProjectView(this.primaryUIDocument);
		}

		private void CreateNewProject(ProjectModel newProject)
		{
			WorkspaceModel workspace = AppSession.CurrentWorkspace;
			// The static flag is set before AddProject, so anything the workspace change triggers
			// in the gallery already sees it.
			GalleryWorkspaceView.DoesForceShowProjectCardContainer = true;
			workspace.AddProject(newProject);
			this.View.ClosePanel();
			// The upload is queued only after the panel has closed, so the panel does not wait for
			// the server.
			new SequentialTask(newProject.SaveToServerTask())
				.Queue(newProject, TaskType.FileUpload);
		}

		protected override void RegisterViewEvents()
		{
			this.View.EvtCreateProject += this.CreateNewProject;
		}
		protected override void UpdateOnChange()
		{
			
		}

		protected override void UpdatePerFrame()
		{
		}
	}
}
