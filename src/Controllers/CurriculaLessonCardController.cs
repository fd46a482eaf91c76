/*
 * Runs one curriculum card. CurriculaController creates it with a CollectionModel as its
 * subscribed model. Init reads that collection and creates one project card controller per
 * project. Later changes rebuild these cards when the project count changes or the collection's
 * ForceRefresh flag is set, and follow the collection's running FileSync task. View events
 * download the collection, launch it in the theater scene, delete it, or refresh the card's id.
 */
using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class CurriculaLessonCardController : Controller<CurriculaLessonCardView>
	{
		// Task progress tracker
		private ProgressTracker progressTracker;

		// Keep track of changes
		private CollectionModel collection;
		/// <summary>
		/// Project count at the last rebuild. UpdateOnChange compares it to detect added or removed
		/// projects.
		/// </summary>
		private int projectListLength;

		protected override void Init()
		{
			// The collection comes from the model passed to Create by the parent, since
			// RegisterModels subscribes to nothing here.
			this.collection = this.GetSubscribed<CollectionModel>();
			this.projectListLength = this.collection.ProjectList.Count;

			this.SetUpCurriculaProjectCards();
		}

		protected override void RegisterModels()
		{
		}

		private void RegisterProgressTracker()
		{
			// Looked up again on every change, so an already subscribed tracker is reused before
			// any new task is searched for.
			this.progressTracker = this.GetSubscribed<ProgressTracker>();

			// Find the task that corresponds to this project.
			// If it was found, update the progress tracker
			if (this.progressTracker == null)
			{
				ITask task = this.collection.GetRunningTask(TaskType.FileSync);
				if (task != null)
				{
					this.progressTracker = task.Progress;
					this.SubscribeTo(this.progressTracker);
				}
			}
		}

		protected override CurriculaLessonCardView InstantiateView()
		{
			// If the collection is not set yet, the view gets a null id; EvtRefreshId later pushes
			// the current Id.
			return new CurriculaLessonCardView(this.primaryUIDocument.visualTreeAsset.Instantiate(), this.collection?.Id);
		}

		protected override void RegisterViewEvents()
		{
			this.View.EvtStartDownloadLesson += this.DownloadCurriculaTask;
			this.View.EvtLaunchLesson += this.LaunchLesson;
			this.View.EvtRefreshId += this.EvtRefreshId;
			this.View.EvtDeleteLesson += this.DeleteLesson;
		}

		private void EvtRefreshId()
		{
			this.View.SetId(this.collection.Id);
		}

		private void LaunchLesson()
		{
			// Each project is flagged as part of a collection, then the collection and its first
			// project become active before the theater loads. An empty ProjectList throws at index
			// 0.
			this.collection.ProjectList.ForEach(project => project.InCollection = true);
			AppSession.CurrentWorkspace.SetActiveCollectionById(this.collection.Id);
			AppSession.CurrentWorkspace.SetActiveProjectById(this.collection.ProjectList[0].Id);
			this.collection.ProjectList[0].UpdateViewCount().StartAsCoroutine();
			SceneManager.LoadScene("DravinorTheater");
		}

		private void DeleteLesson()
		{
			this.collection.Delete();
		}

		protected override void UpdateOnChange()
		{
			// A collection that had 3 projects and now has 4 rebuilds its cards and stores 4. With
			// no count change, a set ForceRefresh forces one rebuild and is then cleared.
			if ((this.projectListLength != this.collection.ProjectList.Count) || this.collection.ForceRefresh)
			{
				this.SetUpCurriculaProjectCards();
				this.projectListLength = this.collection.ProjectList.Count;
				if (this.collection.ForceRefresh)
				{
					this.collection.ForceRefresh = false;
				}
			}

			this.RegisterProgressTracker();
		}


		private void DownloadCurriculaTask()
		{
			// Queued with the collection as owner and FileDownload as its type, apart from the
			// FileSync task that RegisterProgressTracker follows.
			this.collection.DownloadProjectsTask()
				.Queue(this.collection, TaskType.FileDownload, $"Download collection {this.collection.Name}");
		}

		protected override void UpdateAfterView()
		{
		}
		protected override void UpdatePerFrame()
		{
		}

		private void SetUpCurriculaProjectCards()
		{
			this.DestroySubcontrollers<CurriculaProjectCardController>();
			CollectionModel curriculum = this.GetSubscribed<CollectionModel>();
			if (curriculum is CollectionModel)
			{
				this.View.ClearProjectCards();
				foreach (ProjectModel project in curriculum.ProjectList)
				{
					Create<CurriculaProjectCardController>(
						this, 
						((GalleryWorkspaceController)this.ParentController.ParentController).curriculaProjectCardUIDocument, 
						project
					);
				}
			}
		}
	}
}
