/*
 * Runs the info panel of one curriculum. The collection is AppSession.CurrentCollection at
 * registration, or one chosen later through ResubsribeToCollection, which also shows the panel.
 * View events rename it, change its description, reorder or replace its projects, download, delete
 * or launch it. Dismissing the panel unsubscribes from the collection. The current user is
 * followed as well.
 */
using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Views;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

namespace Dravinor.Controllers
{
	public class CurriculaLessonInfoController : Controller<CurriculaLessonInfoView>
	{

		/// <summary>
		/// Null until RegisterModels finds a current collection or ResubsribeToCollection sets one.
		/// DownloadCurricula is the only handler that checks it for null.
		/// </summary>
		private CollectionModel collection = null;

		protected override void Init()
		{

		}

		protected override void RegisterModels()
		{
			// A collection already chosen is kept, so registering again does not switch back to
			// AppSession.CurrentCollection.
			if (this.collection == null)
			{
				this.collection = AppSession.CurrentCollection;
			}
			if (this.collection != null)
			{
				this.SubscribeTo(this.collection);
			}
			this.SubscribeTo(AppSession.CurrentUser);
		}

		/// <summary>
		/// Subscribe to the new collection's model event and
		/// show the info panel.
		/// </summary>
		public void ResubsribeToCollection(string collectionId)
		{
			// An empty id or a missing workspace ends here. If GetCollectionById returns null, the
			// overload's null check also leaves the panel hidden.
			if (string.IsNullOrEmpty(collectionId) || AppSession.CurrentWorkspace == null)
			{
				return;
			}
			var collection = AppSession.CurrentWorkspace.GetCollectionById(collectionId);

			this.ResubsribeToCollection(collection);
		}

		/// <summary>
		/// Subscribe to the new collection's model event and
		/// show the info panel.
		/// </summary>
		public void ResubsribeToCollection(CollectionModel collection)
		{
			// The previous collection is not unsubscribed here. Only the dismiss event below
			// removes that subscription.
			if (collection != null)
			{
				this.collection = collection;
				this.SubscribeTo(this.collection);
				this.View.Show();
			}
		}

		protected override CurriculaLessonInfoView InstantiateView()
		{
			return new CurriculaLessonInfoView(this.primaryUIDocument, this);
		}

		protected override void RegisterViewEvents()
		{
			this.View.EvtLaunchCurricula += this.LaunchCurricula;
			this.View.EvtDownloadCurricula += this.DownloadCurricula;
			this.View.EvtDeleteCurricula += this.DeleteCurricula;
			this.View.EvtSaveNoteCurricula += this.SaveNoteCurricula;
			this.View.EvtSaveNameCurricula += this.SaveNameCurricula;
			this.View.EvtUpdateProjectToCurricula += this.UpdateProjectToCurricula;
			this.View.EvtItemReordered += this.MakeReorderedProject;
			// The field keeps its value after dismissal, so a later RegisterModels call subscribes
			// to the same collection again.
			this.View.EvtCurriculaInfoDismiss += () => { this.UnsubscribeTo(this.collection); };
		}

		private void MakeReorderedProject(int fromIndex, int toIndex)
		{
			// Both indices are passed through unchanged, and checking their range is left to the
			// collection.
			this.collection.MakeReorderedProject(fromIndex, toIndex);
		}

		private void UpdateProjectToCurricula(List<ProjectModel> newProjectList)
		{
			this.collection.UpdateProject(newProjectList);
		}

		private void SaveNoteCurricula(string note)
		{
			this.collection.ChangeDescription(note).StartAsCoroutine();
		}

		private void SaveNameCurricula(string name)
		{
			this.collection.ChangeName(name).StartAsCoroutine();
		}

		private void DeleteCurricula()
		{
			// The panel closes right after Delete is called, without waiting for a result.
			this.collection.Delete();
			this.View.CloseProjectInfo();
		}

		private void DownloadCurricula()
		{
			if (this.collection == null)
			{
				return;
			}

			Logger.LogDebug($"Downloading project {this.collection.Name}...", this);

			this.collection.DownloadProjectsTask()
				.Queue(this.collection, TaskType.FileDownload, $"Download collection {this.collection.Name}");
		}

		private void LaunchCurricula()
		{
			// Same activation steps as the lesson card's launch, but no scene is loaded here. An
			// empty ProjectList throws at index 0.
			this.collection.ProjectList.ForEach(project => project.InCollection = true);
			AppSession.CurrentWorkspace.SetActiveCollectionById(this.collection.Id);
			AppSession.CurrentWorkspace.SetActiveProjectById(this.collection.ProjectList[0].Id);
			this.collection.ProjectList[0].UpdateViewCount().StartAsCoroutine();
		}

		protected override void UpdateOnChange()
		{
		}

		protected override void UpdatePerFrame()
		{
		}
	}
}
