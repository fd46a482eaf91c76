/*
 * Creates the view for a single submesh setting, named after that setting, from a fresh copy of
 * the UI template.
 */
#nullable enable
using Dravinor.Base;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class SurfaceSubAssetSettingController : Controller<SurfaceSubAssetSettingView>
    {
        SurfaceAssetSettingViewModel surfaceSubAssetSettingViewModel;

        protected override void Init()
        {
            // The subscribed view model must be set here, because InstantiateView reads its Name.
            surfaceSubAssetSettingViewModel = GetSubscribed<SurfaceAssetSettingViewModel>();
        }

        protected override void RegisterModels() { }

        protected override SurfaceSubAssetSettingView InstantiateView() => new(primaryUIDocument.visualTreeAsset.Instantiate(), surfaceSubAssetSettingViewModel.Name);

        protected override void RegisterViewEvents() { }
    }
}
