using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;


namespace Dravinor.Controllers
{
	/// <summary>
	/// Lists quiz cards from the session's assessment data and shows a spinner while it loads.
	/// </summary>
	public class QuizController : Controller<AssessmentView>
	{
		[SerializeField] 
		private UIDocument quizCardUIDocument;


		protected override void Init()
		{
		}

		/// <summary>
		/// The quiz list belongs to the active workspace, so the user (whose change tells of a
		/// workspace switch) and that workspace are followed too.
		/// </summary>
		protected override void RegisterModels()
		{
			this.SubscribeTo(AppSession.Assessment);
			this.SubscribeTo(AppSession.CurrentUser);
			this.SubscribeTo(AppSession.CurrentWorkspace);
		}

		/// <summary>
		/// Once the gallery has loaded the active workspace, its quizzes are loaded. LoadQuizzesAPI
		/// sends no request for the workspace whose quizzes are already loaded, so this runs on
		/// every change.
		/// </summary>
		private void LoadQuizzes()
		{
			var workspace = AppSession.CurrentWorkspace;
			if (workspace != null && workspace.IsLoaded)
			{
				this.StartCoroutine(AppSession.Assessment.LoadQuizzesAPI(new ProgressTracker()));
			}
		}

		private void SetUpAssessmentCards()
		{
			Logger.LogDebug("SetUpAssessmentCards");
			this.View.ClearAssessmentCards();
			// Old card controllers are destroyed along with the old card visuals, so none are left
			// behind for quizzes that are gone.
			this.DestroySubcontrollers<QuizCardController>();
			List<QuizModel> quizzes = AppSession.Assessment.quizzes;
			if (quizzes is List<QuizModel>)
			{
				if (quizzes.Count > 0)
				{
					foreach (QuizModel q in quizzes)
					{
						Create<QuizCardController>(this, quizCardUIDocument, q);
					}
				}
				else
				{
					// With no quizzes one card is made with a null model, used as the empty-state
					// card.
					Create<QuizCardController>(this, quizCardUIDocument, (Dravinor.Base.Observable)null);
				}
			}
		}

		protected override AssessmentView InstantiateView()
		{
			return new AssessmentView(this.primaryUIDocument);
		}

		protected override void RegisterViewEvents()
		{
		}
		protected override void UpdateOnChange()
		{
			this.RegisterModels();
			this.LoadQuizzes();
			if (AppSession.Assessment.LoadStatus == LoadStatus.Loading)
			{
				this.View.ShowSpinner();
			}
			else
			{
				this.View.HideSpinner();
			}
			this.SetUpAssessmentCards();
			// The gallery offers its Assessment menu item only when the workspace has quizzes.
			FindObjectOfType<GalleryWorkspaceController>()?.View.DisplayAssessmentMenu();
		}
	}
}
