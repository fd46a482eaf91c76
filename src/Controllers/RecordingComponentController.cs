/*
 * Acts as the controller for one recording entry. It takes the recording model it is subscribed to
 * and turns the view's clicks into events that carry that recording, or this controller, to its
 * listeners; browsing, converting, downloading and deleting are only requested here, never
 * performed. On each change it looks for a subscribed progress tracker, falling back to the
 * progress of a running FileSync task tied to this controller. After the view update it drops that
 * tracker once it reports ended.
 */
using UnityEngine.UIElements;
using Dravinor.Models;
using Dravinor.Tasks;
using System;
using Dravinor.Views;

namespace Dravinor.Controllers
{
    public class RecordingComponentController : Controller<RecordingComponentView>
    {
        public MultimediaAssetModel Recording { get; private set; }
        public event Action<RecordingComponentController> EvtDeleteProjectRecording = delegate { };
        public event Action<MultimediaAssetModel, RecordingComponentController> EvtDownloadProjectRecording = delegate { };
        public event Action<MultimediaAssetModel> EvtBrowseProjectRecording = delegate { };
        public event Action<MultimediaAssetModel> EvtConvertToAssetButtonClicked = delegate { };
        public event Action<MultimediaAssetModel> EvtDownloadedRecordingComponentClicked = delegate { };

        /// <summary>
        /// Progress of the current download, or null when none is known or the last one has ended.
        /// </summary>
        private ProgressTracker progressTracker;

        protected override void RegisterModels() { }

        protected override void Init()
        {
            Recording = GetSubscribed<MultimediaAssetModel>();
        }

        protected override void UpdateOnChange()
        {
            RegisterProgressTracker();
        }

        private void RegisterProgressTracker()
        {
            progressTracker = GetSubscribed<ProgressTracker>();
            if (progressTracker == null)
            {
                // With no subscribed tracker, a FileSync task still running for this controller
                // supplies one; subscribing to it lets the next GetSubscribed call find it
                // directly.
                ITask task = TaskManager.GetRunningTask(this, TaskType.FileSync);
                if (task != null)
                {
                    progressTracker = task.Progress;
                    this.SubscribeTo(progressTracker, true);
                }
            }
        }

        protected override void UpdateAfterView()
        {
            // The tracker is cleared only after the view update, so this pass still works with the
            // ended tracker, and a later change can pick up a new one.
            if (progressTracker?.IsEnded == true)
            {
                UnsubscribeAll<ProgressTracker>();
                progressTracker = null;
            }
        }

        protected override RecordingComponentView InstantiateView()
        {
            return new RecordingComponentView(primaryUIDocument.visualTreeAsset.Instantiate());
        }

        protected override void RegisterViewEvents()
        {
            View.EvtBrowseButtonClicked += () => EvtBrowseProjectRecording(Recording);
            View.EvtDownloadButtonClicked += DownloadRecording;
            View.EvtDeleteProjectRecordingButtonClicked += DeleteRecording;
            View.EvtConvertToAssetButtonClicked += () => EvtConvertToAssetButtonClicked(Recording);
            // A click on the item opens a downloaded recording, starts a download when the view
            // shows none in progress, and otherwise does nothing, so clicks during a download do
            // not request it again.
            View.EvtProjectRecordingClicked += () =>
            {
                if (Recording.IsDownloaded)
                {
                    EvtDownloadedRecordingComponentClicked(Recording);
                }
                else if (!View.IsDownloading)
                {
                    DownloadRecording();
                }
            };
        }

        private void DownloadRecording()
        {
            EvtDownloadProjectRecording(Recording, this);
        }

        private void DeleteRecording()
        {
            EvtDeleteProjectRecording(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The tooltip is shared through UiManager, so it is closed when this item goes away.
            UiManager.Tooltip.Close();
        }
    }
}
