using System.Collections.Generic;
using Dravinor.Models;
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

		protected override void RegisterModels()
		{
			this.SubscribeTo(AppSession.Assessment);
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
			if (AppSession.Assessment.LoadStatus == LoadStatus.Loading)
			{
				this.View.ShowSpinner();
			}
			else
			{
				this.View.HideSpinner();
			}
			this.SetUpAssessmentCards();
		}
	}
}
