/*
 * Builds an image asset sub-sidebar view from the primary UI document and adds no behavior: Init
 * is empty, no models are registered and no view events are wired.
 */
using Dravinor.Models;
using Dravinor.ViewModels;
using Dravinor.Views;


namespace Dravinor.Controllers
{
    public class ImageAssetSubSidebarComponentController : Controller<ImageAssetSubSidebarComponentView>
    {
        protected override void Init() { }

        protected override void RegisterModels() { }

        protected override ImageAssetSubSidebarComponentView InstantiateView()
        {
            return new ImageAssetSubSidebarComponentView(primaryUIDocument);
        }

        protected override void RegisterViewEvents() { }
    }
}
