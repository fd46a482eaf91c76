/*
 * Runs a card for one project inside a curriculum card. It takes the ProjectModel given at
 * creation as its subscribed model and passes its Id to the view; it handles no events and does
 * nothing on change.
 */
using Dravinor.Models;
using Dravinor.Views;

namespace Dravinor.Controllers
{
	public class CurriculaProjectCardController : Controller<CurricularProjectCardView>
	{
		// Keep track of changes
		private ProjectModel project;

		protected override void Init()
		{
			// Read from the model that CurriculaLessonCardController passes to Create.
			this.project = this.GetSubscribed<ProjectModel>();
		}

		protected override void RegisterModels()
		{
		}

		protected override CurricularProjectCardView InstantiateView()
		{
			return new CurricularProjectCardView(this.primaryUIDocument.visualTreeAsset.Instantiate(), this.project?.Id);
		}

		protected override void RegisterViewEvents()
		{
		}

		protected override void UpdateOnChange()
		{

		}
		protected override void UpdateAfterView()
		{
		}
		protected override void UpdatePerFrame()
		{
		}
	}
}
