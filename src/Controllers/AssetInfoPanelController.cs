/*
 * Backs the asset info panel for whichever asset view model it was given. It forwards the view's
 * thumbnail-capture request, together with that model's AssetModel, to its own listeners.
 */
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Views;
using static Dravinor.Networking.PublicPortal;
using Dravinor.Models;
using System;
using Dravinor.ViewModels;

namespace Dravinor.Controllers
{
    public class AssetInfoPanelController : Controller<AssetInfoPanelView>
    {
        public AssetViewModel AssetViewModel { get; private set; }

        protected override void Init()
        {
            // Tries the base view model type, then the surface, multimedia and volumetric
            // subtypes, and keeps the first one found.
            AssetViewModel = GetSubscribed<AssetViewModel>();
            if (AssetViewModel == null)
                AssetViewModel = GetSubscribed<SurfaceAssetViewModel>();
            if (AssetViewModel == null)
                AssetViewModel = GetSubscribed<MultimediaAssetViewModel>();
            if (AssetViewModel == null)
                AssetViewModel = GetSubscribed<VolumetricAssetViewModel>();
        }

        protected override void RegisterModels()
        {
        }

        protected override AssetInfoPanelView InstantiateView()
        {
            return new AssetInfoPanelView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<AssetModel> EvtCaptureAssetThumbnail = (a) => { };

        protected override void RegisterViewEvents()
        {
            // AssetViewModel is read at click time, so the event carries whatever model Init
            // found.
            View.EvtCaptureAssetThumbnail += () => EvtCaptureAssetThumbnail(AssetViewModel.AssetModel);
        }

    }
}
