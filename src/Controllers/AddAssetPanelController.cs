/*
 * Adds assets to a project from the add-asset panel. The view raises one event for a new asset,
 * built from selected files and a type name, and another for an existing asset given by id. Both
 * paths end in AddAsset, which puts the asset into the chosen project. The project is set through
 * SubsribeToProject, which also shows the panel, or else taken from AppSession.CurrentProject. On
 * each model change the controller looks for the project's running FileSync task and follows its
 * progress until it ends.
 */
using System;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class AddAssetPanelController : Controller<AddAssetPanelView>
	{

		private ProjectModel project;
		private ProgressTracker progressTracker;

		protected override void Init()
		{
		}

		protected override void RegisterModels()
		{
		}

		protected override AddAssetPanelView InstantiateView()
		{
			return new AddAssetPanelView(this.primaryUIDocument, this);
		}

		protected override void RegisterViewEvents()
		{
			this.View.EvtAddNewAsset += this.AddNewAsset;
			this.View.EvtAddExistingAsset += this.AddExistingAsset;
		}


		private void AddNewAsset(FormAsset selectedAsset)
		{
			Logger.LogDebug("AddAssetPanelController.AddAsset(" + this.name + ")");
			string[] selectedFiles = selectedAsset.selectedFiles;
			string assetType = selectedAsset.assetType;

			// An empty file list ends the request before the asset type is parsed.
			if (selectedFiles.Length == 0)
			{
				Logger.LogError("No files selected.");
				return;
			}


			// Parsing ignores case, so "surface" maps to AssetType.Surface. A numeric string such
			// as "7" also parses even when no member has that value, and it then reaches the
			// default branch.
			if (Enum.TryParse<AssetType>(assetType, true, out AssetType result))
			{
				switch (result)
				{
				case AssetType.Multimedia:
					this.AddAsset(CreateProjectView.CreateNewMultiMediaAsset(selectedAsset, project));
					break;
				case AssetType.Surface:
					this.AddAsset(CreateProjectView.CreateNewSurfaceAsset(selectedAsset, project));
					break;
				case AssetType.Volumetric:
					this.AddAsset(CreateProjectView.CreateNewVolumetricAsset(selectedAsset, project));
					break;
				default:
					Logger.LogError("Unknown asset type: " + assetType);
					break;
				}
				return;
			}


			// Only a type name that fails to parse gets here, and it is logged at debug level.
			Logger.LogDebug($"Cannor parse asset type of \"{assetType}\"");


		}

		private void AddExistingAsset(string assetId)
		{
			// Searches every project of the current workspace and adds the first asset whose Id
			// matches. If none matches, nothing is added and nothing is logged.
			foreach (ProjectModel p in AppSession.CurrentWorkspace.ProjectList)
			{
				foreach (AssetModel a in p.AssetList)
				{
					if (a.Id == assetId)
					{
						this.AddAsset(a);
						return;
					}
				}
			}
			
		}

		private void AddAsset(AssetModel asset)
		{
			if (asset == null)
			{
				Logger.LogError("Cannot add a null asset");
				return;
			}

			// With no earlier SubsribeToProject call, the session's current project is used and
			// kept for later adds.
			if (this.project == null)
			{
				this.project = AppSession.CurrentProject;
			}
			this.project.AddAsset(asset);
		}

		public void SubsribeToProject(string projectId)
		{
			// An empty id or a missing workspace leaves the panel hidden and the target project
			// unchanged.
			if (string.IsNullOrEmpty(projectId) || AppSession.CurrentWorkspace == null)
			{
				return;
			}
			var project = AppSession.CurrentWorkspace.GetProjectById(projectId);
			this.SubsribeToProject(project);
		}

		private void SubsribeToProject(ProjectModel project)
		{
            // The tracker of the previous project is dropped first, even when the new project is
            // null, so UpdateOnChange can look up the new project's task.
            if (this.progressTracker != null)
			{
				this.UnsubscribeTo(this.progressTracker);
				this.progressTracker = null;
            }

			if (project != null)
			{
				this.project = project;
				this.SubscribeTo(this.project);
				this.View.Show();
			}
		}

		private void RegisterProgressTracker()
		{
			if (this.project != null)
			{
				// Try to assign the progress tracker if we can already find it
				this.progressTracker = this.GetSubscribed<ProgressTracker>();

				// Find the task that corresponds to this project.
				// If it was found, update the progress tracker
				if (this.progressTracker == null)
				{
					// Only a running FileSync task is followed. Other task types queued on the
					// project are ignored here.
					ITask task = this.project.GetRunningTask(TaskType.FileSync);
					if (task != null)
					{
						this.progressTracker = task.Progress;
						this.SubscribeTo(this.progressTracker);
					}
				}
			}
		}

		protected override void UpdateAfterView()
		{
			// Stop listening to modifications once its completed
			if (this.progressTracker != null && this.progressTracker.IsEnded)
			{
				this.UnsubscribeTo(this.progressTracker);
				this.progressTracker = null;
			}
		}

		protected override void UpdateOnChange()
		{
			this.RegisterProgressTracker();
		}
	}
}
