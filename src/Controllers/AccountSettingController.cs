/*
 * Binds the account settings view to the current user by subscribing to AppSession.CurrentUser; it
 * handles no view events.
 */
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;


namespace Dravinor.Controllers
{
	public class AccountSettingController : Controller<AccountSettingView>
	{

		protected override void Init()
		{
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(AppSession.CurrentUser);
		}

		protected override AccountSettingView InstantiateView()
		{
			return new AccountSettingView(this.primaryUIDocument);
		}

		protected override void RegisterViewEvents()
		{
		}

		protected override void UpdateOnChange()
		{
			// Reads AppSession.CurrentUser again on every change, so a user object replaced in the
			// session also gets followed.
			this.RegisterModels();

		}

		protected override void UpdatePerFrame()
		{
		}
	}
}
