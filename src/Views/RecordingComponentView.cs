/*
 * Shows a single recording item in a list and turns clicks on it into events. It also shows either
 * the recording's details or its download progress, depending on what is passed to Display. Init
 * finds the child elements by name and hides the progress area and the convert button, and
 * RegisterCallbacks then uses those fields, so Init must run first. Display sends a
 * ProgressTracker to ShowDownloadProgress and sends a recording model to the detail refresh.
 * IsDownloading links the two paths so the download button stays disabled while a transfer is
 * running.
 */
using UnityEngine.UIElements;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using Dravinor.Models;
using UnityEngine;
using System;
using Dravinor.Tasks;

namespace Dravinor.Views
{
    public class RecordingComponentView : View
    {
        /// <summary>
        /// Event triggered when the project recording is clicked.
        /// </summary>
        public event Action EvtProjectRecordingClicked = () => { };

        /// <summary>
        /// Event triggered when the download button is clicked.
        /// </summary>
        public event Action EvtDownloadButtonClicked = () => { };

        /// <summary>
        /// Event triggered when the browse button is clicked.
        /// </summary>
        public event Action EvtBrowseButtonClicked = () => { };

        /// <summary>
        /// Event triggered when the delete project recording button is clicked.
        /// </summary>
        public event Action EvtDeleteProjectRecordingButtonClicked = () => { };

        /// <summary>
        /// Event triggered when the convert to asset button is clicked.
        /// </summary>
        public event Action EvtConvertToAssetButtonClicked = () => { };

        /// <summary>
        /// Element names that Init looks up under RootVisualElement with Q.
        /// </summary>
        private const string PANEL_ID = "project-recording";
        private const string THUMBNAIL = "project-recording__thumbnail";
        private const string LAUNCH_ICON = "project-recording__launch-icon";
        /// <summary>
        /// Only this name is public, so code outside the class can query the same input field.
        /// </summary>
        public const string PROJECT_RECORDING_NAME_INPUTFIELD = "project-recording__project-recording-name-inputfield";
        private const string RECORDING_DURATION = "project-recording__recording-duration";
        private const string CREATION_DATE_LABEL = "project-recording__creation-date-label";
        private const string DOWNLOAD_BUTTON = "project-recording__download-button";
        private const string BROWSE_BUTTON = "project-recording__browse-button";
        private const string DELETE_BUTTON = "project-recording__delete-button";
        private const string CONVERT_TO_ASSET_BUTTON = "project-recording__convert-to-asset-button";
        private const string PROGRESS_BAR_CONTAINER = "project-recording__progress-bar-container";
        private const string RADIAL_PROGRESS = "radial-progress";
        private const string DOWNLOAD_PROGRESS_SIZE = "download-progress-size";
        private const string DOWNLOAD_TOTAL_SIZE = "download-total-size";

        /// <summary>
        /// Resources paths: the play and download icons go on the hover icon, and the promote and
        /// demote icons go on the convert button.
        /// </summary>
        private const string DOWNLOAD_ICON_PATH = "UI/Icons/Actions/download";
        private const string PLAY_ICON_PATH = "UI/Icons/Actions/Icon_Play";
        private const string PROMOTE_ICON_PATH = "UI/Icons/Actions/upgrade-50";
        private const string DEMOTE_ICON_PATH = "UI/Icons/Actions/downgrade-50";

        private VisualElement thumbnail;
        private Icon hoverIcon;
        private InputField projectRecordingNameInputField;
        private CustomLabel durationLabel;
        private CustomLabel creationDateLabel;
        private CustomButton downloadButton;
        private CustomButton browseButton;
        private CustomButton deleteButton;
        private CustomButton convertToAssetButton;

        private CustomLabel progressCompletionSize;
        private CustomLabel progressTotalSize;
        private RadialProgress radialProgress;
        private VisualElement progressbarContainer;

        /// <summary>
        /// Becomes true when the first progress update arrives and false when the tracker reports
        /// IsEnded. It is read so that a Display call during a download does not re-enable the
        /// download button.
        /// </summary>
        public bool IsDownloading { get; private set; }

        public RecordingComponentView(VisualElement rootVisualElement, string viewId = null)
            : base(rootVisualElement, viewId)
        { }

        protected override void Init()
        {
            progressbarContainer = RootVisualElement.Q<VisualElement>(PROGRESS_BAR_CONTAINER);
            // Starts hidden, and ShowDownloadProgress treats a hidden container as the start of a
            // new download.
            progressbarContainer.Hide();

            progressCompletionSize = RootVisualElement.Q<CustomLabel>(DOWNLOAD_PROGRESS_SIZE);
            progressTotalSize = RootVisualElement.Q<CustomLabel>(DOWNLOAD_TOTAL_SIZE);

            radialProgress = RootVisualElement.Q<RadialProgress>(RADIAL_PROGRESS);

            thumbnail = RootVisualElement.Q<VisualElement>(THUMBNAIL);
            hoverIcon = RootVisualElement.Q<Icon>(LAUNCH_ICON);
            projectRecordingNameInputField = RootVisualElement.Q<InputField>(PROJECT_RECORDING_NAME_INPUTFIELD);
            durationLabel = RootVisualElement.Q<CustomLabel>(RECORDING_DURATION);
            creationDateLabel = RootVisualElement.Q<CustomLabel>(CREATION_DATE_LABEL);

            downloadButton = RootVisualElement.Q<CustomButton>(DOWNLOAD_BUTTON);
            downloadButton.EnableTooltip();

            browseButton = RootVisualElement.Q<CustomButton>(BROWSE_BUTTON);
            browseButton.EnableTooltip();

            deleteButton = RootVisualElement.Q<CustomButton>(DELETE_BUTTON);
            deleteButton.EnableTooltip();

            convertToAssetButton = RootVisualElement.Q<CustomButton>(CONVERT_TO_ASSET_BUTTON);
            convertToAssetButton.EnableTooltip();
            // Display shows this button only for the AssetRecording subtype and never hides it
            // again.
            convertToAssetButton.Hide();
        }



        protected override void RegisterCallbacks()
        {
            // The thumbnail click is raised as the general recording-clicked event, separate from
            // the button events below.
            thumbnail.RegisterCallback<ClickEvent>(_ => EvtProjectRecordingClicked());
            // Hover Effect on Project Recording
            thumbnail.RegisterCallback<MouseEnterEvent>(_ =>
            {
                // Only opacity changes here, so hovering does not undo the Hide and Show that
                // ShowDownloadProgress applies to the same icon during a download.
                hoverIcon.style.opacity = 1;
            });
            thumbnail.RegisterCallback<MouseLeaveEvent>(_ =>
            {
                hoverIcon.style.opacity = 0;
            });

            // Download
            downloadButton.Button.clicked += () => EvtDownloadButtonClicked();

            // Browse
            browseButton.Button.clicked += () => EvtBrowseButtonClicked();

            // Delete
            deleteButton.Button.clicked += () => EvtDeleteProjectRecordingButtonClicked();

            // Convert to asset
            convertToAssetButton.Button.clicked += () => EvtConvertToAssetButtonClicked();
        }

        /// <summary>
        /// The hover icon shows play once the recording is downloaded and download otherwise.
        /// Download and browse buttons are shown for opposite states, so only one of them is
        /// visible.
        /// </summary>
        private void SwitchBrowseAndDownloadContextButtons(bool isRecordingDownloaded)
        {
            hoverIcon.IconTexture = Resources.Load<Texture2D>(isRecordingDownloaded ? PLAY_ICON_PATH : DOWNLOAD_ICON_PATH);
            downloadButton.SetVisible(!isRecordingDownloaded);
            // This uses IsDownloading rather than the downloaded flag, so refreshing the model
            // mid-transfer keeps the button disabled.
            downloadButton.SetEnabled(!IsDownloading);
            browseButton.SetVisible(isRecordingDownloaded);
        }

        /// <summary>
        /// A ProgressTracker takes the progress path and returns early. Any other object that is
        /// not a MultimediaAssetModel is ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is ProgressTracker progressTracker)
            {
                ShowDownloadProgress(progressTracker);
                return;
            }

            if (!(obj is MultimediaAssetModel recordingModel))
                return;

            MultimediaAssetViewModel viewModel = recordingModel.GetViewModel() as MultimediaAssetViewModel;

            // Assets with no MultimediaAssetViewModel, or ones not marked as recordings, leave the
            // view unchanged.
            if (viewModel == null || !viewModel.IsRecording)
                return;

            SwitchBrowseAndDownloadContextButtons(recordingModel.IsDownloaded);

            projectRecordingNameInputField.SetDefaultStringWithoutNotify(recordingModel.Name);

            // Both classes follow selection together, so a selected item gets a red border two
            // units wide and a deselected one loses both.
            thumbnail.EnableInClassList("border--red", viewModel.IsSelected);
            thumbnail.EnableInClassList("border__width--2", viewModel.IsSelected);
            thumbnail.style.backgroundImage = recordingModel.ThumbnailFile.Load<Texture2D>();
            // A null or empty timestamp shows "-". Otherwise the value is parsed and reformatted
            // as month/day/year.
            creationDateLabel.Text = !string.IsNullOrEmpty(recordingModel.CreationTimeStamp) ? DateTime.Parse(recordingModel.CreationTimeStamp).ToString("MM/dd/yyyy") : "-";

            // A zero duration shows "-" instead of a formatted timer.
            durationLabel.Text = viewModel.Duration == 0 ? "-" : Misc.Utils.Video.FormatTimer(viewModel.Duration);

            if (viewModel.SubType == MultimediaAssetModel.AssetSubType.AssetRecording)
            {
                // The icon and tooltip describe what a click would do. A promoted item offers
                // demotion, and an unpromoted one offers promotion.
                convertToAssetButton.IconPath = viewModel.IsPromoted ? DEMOTE_ICON_PATH : PROMOTE_ICON_PATH;
                convertToAssetButton.tooltip = viewModel.IsPromoted ? "Demote to asset recording" : "Promote to video asset";
                convertToAssetButton.Show();
            }
        }

        /// <summary>
        /// Updates the progress area with the latest counts. The first call in a download also sets
        /// up the view for downloading.
        /// </summary>
        private void ShowDownloadProgress(ProgressTracker progressTracker)
        {
            // The container is hidden before the first update of a download. At that point the
            // ring is reset, the launch icon is hidden and the download button is disabled, and
            // none of this repeats on later updates.
            if (!progressbarContainer.IsVisible())
            {
                radialProgress.UpdateProgress(0, 0);
                hoverIcon.Hide();
                progressbarContainer.Show();
                downloadButton.SetEnabled(false);
                IsDownloading = true;
            }
            // Byte counts are cast to long for the formatter, and the total gets a "/ " prefix so
            // the labels read as done over total.
            progressCompletionSize.Text = Formatter.FormatFileSize((long)progressTracker.GetCompletionSize());
            progressTotalSize.Text = "/ " + Formatter.FormatFileSize((long)progressTracker.GetMaxCompletionSize());
            radialProgress.UpdateProgress((float)progressTracker.GetCompletionPercent(), 1000);

            // On completion the browse button is shown, but the download button is left disabled
            // and its visibility untouched; the next Display call hides it through
            // SwitchBrowseAndDownloadContextButtons, or enables it when the model is not downloaded.
            if (progressTracker.IsEnded)
            {
                browseButton.SetVisible(true);
                hoverIcon.Show();
                progressbarContainer.Hide();
                // Cleared so that the next SwitchBrowseAndDownloadContextButtons call can enable
                // the download button again if the model is still not downloaded.
                IsDownloading = false;
            }
        }
    }
}
