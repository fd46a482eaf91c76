/*
 * Builds the drawer container view on the primary UI document; it subscribes to no model, handles
 * no view events and leaves every update hook empty.
 */
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class DrawerContainerController : Controller<DrawerContainerView>
	{
		protected override void Init()
		{
		}

		protected override void RegisterModels()
		{

		}

		protected override DrawerContainerView InstantiateView()
		{
			return new DrawerContainerView(this.primaryUIDocument);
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
