/*
 * Minimal controller for the volumetric asset sub-sidebar: it registers no models or view events
 * and builds its view from the primary UI document itself rather than from an instance of its
 * visual tree.
 */
using Dravinor.Views;

namespace Dravinor.Controllers
{
    public class VolumetricAssetSubSidebarComponentController : Controller<VolumetricAssetSubSidebarComponentView>
    {
        protected override void Init() { }

        protected override void RegisterModels() { }

        protected override VolumetricAssetSubSidebarComponentView InstantiateView()
        {
            return new VolumetricAssetSubSidebarComponentView(primaryUIDocument);
        }

        protected override void RegisterViewEvents() { }
    }
}
