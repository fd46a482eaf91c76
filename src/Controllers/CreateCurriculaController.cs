/*
 * Creates a curriculum from the creation panel: the new collection is added to the current
 * workspace, its server creation starts as a coroutine, and the panel closes.
 */
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class CreateCurriculaController : Controller<CreateCurriculaView>
	{
		protected override void Init()
		{
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(AppSession.CurrentUser);
		}

		protected override CreateCurriculaView InstantiateView()
		{
			return new CreateCurriculaView(this.primaryUIDocument);
		}

		private void CreateNewCurricula(CollectionModel newCollection)
		{
			WorkspaceModel workspace = AppSession.CurrentWorkspace;
			// The collection joins the local workspace before its server creation starts. The
			// panel closes without waiting for that call.
			workspace.AddCollection(newCollection);
			newCollection.CreateCollection().StartAsCoroutine();
			this.View.ClosePanel();
		}

		protected override void RegisterViewEvents()
		{
			this.View.EvtCreateCurricula += this.CreateNewCurricula;
		}
		protected override void UpdateOnChange()
		{
			
		}

		protected override void UpdatePerFrame()
		{
		}
	}
}
