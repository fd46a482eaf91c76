/*
 * Builds the account info panel from a fresh copy of the primary UI document's visual tree. It
 * subscribes to no models and wires no view events.
 */
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Views;
using static Dravinor.Networking.PublicPortal;

namespace Dravinor.Controllers
{
    public class AccountInfoPanelController : Controller<AccountInfoPanelView>
    {
        protected override void Init()
        {
        }

        protected override void RegisterModels()
        {
        }

        protected override AccountInfoPanelView InstantiateView()
        {
            return new AccountInfoPanelView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        protected override void RegisterViewEvents()
        {
        }
    }
}
