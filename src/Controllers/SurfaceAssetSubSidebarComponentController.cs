/*
 * Builds the surface asset's sub-sidebar view from the primary UI document and adds no behaviour
 * or event wiring.
 */
#nullable enable
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class SurfaceAssetSubSidebarComponentController : Controller<SurfaceAssetSubSidebarComponentView>
    {
        protected override void Init()
        {
        }

        protected override void RegisterModels() { }

        protected override SurfaceAssetSubSidebarComponentView InstantiateView() => new(primaryUIDocument);

        protected override void RegisterViewEvents() { }
    }
}
