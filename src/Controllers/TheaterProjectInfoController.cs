/*
 * Passes the project info view's thumbnail capture request on as
 * EvtOnProjectThumbnailCaptureRequested, logging it at debug level first. It registers no models
 * and builds its view from a new instance of the document's visual tree asset.
 */
using Dravinor.Views;
using System;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class TheaterProjectInfoController : Controller<TheaterProjectInfoView>
    {
        protected override void Init()
        {
        }

        protected override void RegisterModels()
        {
        }

        protected override TheaterProjectInfoView InstantiateView()
        {
            return new TheaterProjectInfoView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        protected override void RegisterViewEvents()
        {
            View.EvtOnThumbnailCaptureRequested += OnThumbnailCaptureRequested;
        }

        /// <summary>
        /// Starts with an empty handler, so Invoke works even with no subscribers.
        /// </summary>
        public event Action EvtOnProjectThumbnailCaptureRequested = () => { };

        private void OnThumbnailCaptureRequested()
        {
            Logger.LogDebug(nameof(TheaterProjectInfoController), "OnShareProjectButtonClicked");
            EvtOnProjectThumbnailCaptureRequested.Invoke();
        }
    }

}
