/*
 * Shows the curricula of the active workspace as cards. On each change it subscribes to
 * AppSession.CurrentWorkspace again and shows a spinner while model data loads. It then destroys
 * the old card controllers and creates one CurriculaLessonCardController per collection, taking
 * the card UI from the parent GalleryWorkspaceController.
 */
using Dravinor.Models;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;


namespace Dravinor.Controllers
{
	public class CurriculaController : Controller<CurriculaView>
	{

		[SerializeField]
		private UIDocument quizCardUIDocument;


		protected override void Init()
		{
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(AppSession.CurrentWorkspace);
		}

		private void SetUpCurriculaCards()
		{
			// Card controllers are destroyed on every call, but cards are rebuilt only once the
			// subscribed workspace reports IsLoaded.
			this.DestroySubcontrollers<CurriculaLessonCardController>();
			WorkspaceModel workspace = this.GetSubscribed<WorkspaceModel>();
			if (workspace is WorkspaceModel)
			{
				if (workspace.IsLoaded)
				{
					this.View.ClearCurriculaCards();
					SetUpCurriculaCards(workspace);
				}
			}
		}

		public void SetUpCurriculaCards(WorkspaceModel workspace)
		{
			if (workspace is null)
			{
				return;
			}
			this.View.ClearCurriculaCards();
			// A null or empty collection list shows the empty state instead of cards.
			if (workspace.CollectionList is null || workspace.CollectionList.Count == 0)
			{
				this.View.DisplayEmptyCurricula(true);
				return;
			}
			this.View.DisplayEmptyCurricula(false);
			foreach (CollectionModel p in workspace.CollectionList)
			{
				// The parent must be a GalleryWorkspaceController, otherwise the cast throws. Each
				// collection becomes the model of its card controller.
				Create<CurriculaLessonCardController>(this, ((GalleryWorkspaceController)this.ParentController).curriculaCardUIDocument, p);
			}
		}

		protected override CurriculaView InstantiateView()
		{
			return new CurriculaView(this.primaryUIDocument);
		}		

		protected override void RegisterViewEvents()
		{
		}

		protected override void UpdateOnChange()
		{
			// Subscribing again picks up a workspace that was switched in AppSession.
			this.RegisterModels();
			if (this.ModelDataIsLoading)
			{
				this.View.ShowSpinner();
			}
			else
			{
				this.View.HideSpinner();
			}
			this.SetUpCurriculaCards();

		}
	}
}
