/*
 * Draws a horizontal progress bar with an optional header that holds an icon, a title and "done /
 * total" size labels. The constructor builds the whole element tree and creates a paused repeating
 * timer. Attribute setters only write to those child elements, so they depend on the constructor
 * having run first. In determinate mode, callers pass a percentage to UpdateProgress, which sizes
 * the track element with a CSS-style transition. In indeterminate mode, the timer moves the same
 * track element through the keyframes, and UpdateProgress does nothing until Indeterminate is set
 * to false again.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    partial class LinearProgress : VisualElement
    {
        public const string DEFAULT_BUTTON_ID = "linear-progress";
        public static readonly string UssClassName = "linear-progress";
        public static readonly string TopUssClassName = UssClassName + "-top";
        public static readonly string LinearProgressContainerUssClassName = UssClassName + "-container";
        public static readonly string LinearProgressIconUssClassName = UssClassName + "-icon";
        public static readonly string LinearProgressTrackUssClassName = UssClassName + "-track";
        public static readonly string LinearProgressBarUssClassName = UssClassName + "-bar";
        public static readonly string TopContentUssClassName = UssClassName + "-top-content";
        public static readonly string TopUploadingLabelContainerUssClassName = UssClassName + "-uploading-label-container";
        public static readonly string TitleUssClassName = UssClassName + "-title";
        public static readonly string TitleUploadingProgressUssClassName = UssClassName + "-uploading-progress";
        public static readonly string TitleUploadingTotalUssClassName = UssClassName + "-uploading-total";

        /// <summary>
        /// Serves as both the timer interval and the slide transition length, so each slide
        /// finishes just as the next tick starts.
        /// </summary>
        private readonly int FRAME_DURATION_MS = 1000;

        /// <summary>
        /// Paused from construction; it runs only while Indeterminate is true.
        /// </summary>
        private IVisualElementScheduledItem indeterminateSchedule;
        /// <summary>
        /// Index of the keyframe the next tick will apply. Pausing does not reset it, so a resumed
        /// animation continues from where it stopped.
        /// </summary>
        int keyframeIndex;

        /// <summary>
        /// x is the track's left offset and y its width, both in percent of the container.
        /// </summary>
        List<Vector2> keyframes = new List<Vector2> {
            new Vector2(-10, 10),
            new Vector2(100, 100),
        };

        public Icon IconButton { get; private set; }
        public VisualElement LinearContainer { get; private set; }
        public VisualElement TopContainer { get; private set; }
        public VisualElement TopContent { get; private set; }
        public VisualElement UploadingLabelContainer { get; private set; }
        public VisualElement LinearProgressBar { get; private set; }
        public VisualElement LinearProgressTrack { get; private set; }
        public VisualElement LinearProgressContainer { get; private set; }
        public CustomLabel TitleLabel { get; private set; }
        public CustomLabel UploadingProgressLabel { get; private set; }
        public CustomLabel UploadingTotalLabel { get; private set; }

        private string title;
        private string totalSize;
        private string width;
        private bool indeterminate;
        private bool showOnlyLinearProgress;
        private string completionSize;
        private string iconPath;

        [UxmlAttribute]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // TitleLabel always exists here because the constructor creates it before any UXML
                // attribute is applied.
                if (title != value)
                {
                    title = value;
                    TitleLabel.Text = value;
                }
            }
        }

        [UxmlAttribute]
        public string TotalSize
        {
            get
            {
                return totalSize;
            }
            set
            {
                if (totalSize != value)
                {
                    totalSize = value;
                    UploadingTotalLabel.Text = totalSize;
                }
            }
        }

        [UxmlAttribute]
        public string Width
        {
            get
            {
                return width;
            }
            set
            {
                if (width != value)
                {
                    width = value;
                    // Only the last character is checked. A value ending in "%" is read as a
                    // percentage of the parent width.
                    var lengthWidth = string.IsNullOrEmpty(width) ? "" : width.Substring(width.Length - 1, 1);
                    // For example, "50%" parses as 50 and gives 50 percent. Parsing uses the
                    // invariant culture, so "12.5%" works in any locale.
                    if (lengthWidth == "%")
                    {
                        this.style.width = Length.Percent(float.Parse(width.Substring(0, width.Length - 1), CultureInfo.InvariantCulture));
                    }
                    else if (width != "" && width != null)
                    {
                        // Any value without "%" is read as whole pixels with the current culture.
                        // "300px" or "12.5" makes int.Parse throw a FormatException.
                        this.style.width = int.Parse(width);
                    }
                    else
                    {
                        // A null or empty Width falls back to 300 pixels.
                        this.style.width = 300;
                    }
                }
            }
        }

        [UxmlAttribute]
        public bool Indeterminate
        {
            get
            {
                return indeterminate;
            }
            set
            {
                if (value != indeterminate)
                {
                    indeterminate = value;
                    if (indeterminate)
                    {
                        // The timer resumes ticking every FRAME_DURATION_MS, starting from the
                        // stored keyframeIndex.
                        indeterminateSchedule.Resume();
                    }
                    else
                    {
                        indeterminateSchedule.Pause();
                        // The field is set to false above first, because UpdateProgress ignores
                        // calls while indeterminate is true. This resets left to 0 and shrinks the
                        // width to 0 over the default 1000 ms.
                        UpdateProgress(0);
                    }
                }
            }
        }

        [UxmlAttribute]
        public bool ShowOnlyLinearProgress
        {
            get
            {
                return showOnlyLinearProgress;
            }
            set
            {
                if (value != showOnlyLinearProgress)
                {
                    showOnlyLinearProgress = value;
                }
                // The header's visibility is applied on every assignment, even when the value has
                // not changed.
                if (showOnlyLinearProgress)
                {
                    TopContainer.Hide();
                }
                else
                {
                    TopContainer.Show();
                }
            }
        }

        [UxmlAttribute]
        public string CompletionSize
        {
            get
            {
                return completionSize;
            }
            set
            {
                if (completionSize != value)
                {
                    completionSize = value;
                    UploadingProgressLabel.Text = completionSize;
                }
            }
        }

        [UxmlAttribute]
        public string IconPath
        {
            get
            {
                return iconPath;
            }
            set
            {
                if (iconPath != value)
                {
                    this.iconPath = value;
                    IconButton.Path = iconPath;
                }
                // Visibility depends on the icon's current Path, so an empty or null IconPath
                // always hides the icon, whether or not the value changed.
                if (string.IsNullOrEmpty(IconButton.Path))
                {
                    IconButton.Hide();
                }
                else
                {
                    IconButton.Show();
                }
            }
        }

        public LinearProgress()
        {
            AddToClassList(UssClassName);

            TopContainer = new VisualElement();
            TopContainer.AddToClassList(TopUssClassName);

            TopContent = new VisualElement();
            TopContent.AddToClassList(TopContentUssClassName);

            UploadingLabelContainer = new VisualElement();
            UploadingLabelContainer.AddToClassList(TopUploadingLabelContainerUssClassName);

            // These texts stay on screen until Title, CompletionSize or TotalSize are assigned.
            TitleLabel = new CustomLabel()
            {
                Text = "Uploading...",
                Variant = CustomLabel.Variants.Small
            };

            TitleLabel.AddToClassList(TitleUssClassName);

            UploadingProgressLabel = new CustomLabel()
            {
                Text = "25MB",
                Variant = CustomLabel.Variants.Small
            };

            UploadingProgressLabel.AddToClassList(TitleUploadingProgressUssClassName);

            UploadingTotalLabel = new CustomLabel()
            {
                Text = "/ 100MB",
                Variant = CustomLabel.Variants.Small
            };

            UploadingTotalLabel.AddToClassList(TitleUploadingTotalUssClassName);

            TopContent.Add(TitleLabel);
            UploadingLabelContainer.Add(UploadingProgressLabel);
            UploadingLabelContainer.Add(UploadingTotalLabel);
            TopContent.Add(UploadingLabelContainer);

            IconButton = new Icon()
            {
                Variant = Icon.Variants.Big,
                Path = "",
                pickingMode = PickingMode.Ignore
            };

            IconButton.AddToClassList(LinearProgressIconUssClassName);
            // The icon is hidden until IconPath gives it a non-empty Path.
            IconButton.Hide();

            TopContainer.Add(IconButton);
            TopContainer.Add(TopContent);

            LinearProgressContainer = new VisualElement();
            LinearProgressContainer.AddToClassList(LinearProgressContainerUssClassName);

            LinearProgressTrack = new VisualElement();
            LinearProgressTrack.AddToClassList(LinearProgressTrackUssClassName);

            LinearProgressBar = new VisualElement();
            LinearProgressBar.AddToClassList(LinearProgressBarUssClassName);

            // Both the bar and the track go in the same container. Only the track's left and width
            // are changed in code, so the track shows the progress and is drawn after the bar.
            LinearProgressContainer.Add(LinearProgressBar);
            LinearProgressContainer.Add(LinearProgressTrack);

            Add(TopContainer);
            Add(LinearProgressContainer);

            indeterminateSchedule = schedule.Execute(() =>
            {
                // The tick alternates between keyframes. Index 0 snaps the track to left −10%,
                // width 10%. Index 1 then slides it to left 100%, width 100% over 1000 ms, moving
                // it past the right edge. The next tick snaps it back.
                var progress = keyframes[this.keyframeIndex];

                if (keyframeIndex == 0)
                {
                    // A zero duration makes the jump back to the start instant, so the reset is
                    // never seen as a reverse slide.
                    LinearProgressTrack.style.transitionDuration = new List<TimeValue>() { new TimeValue(0, TimeUnit.Millisecond) };
                }
                else
                {
                    LinearProgressTrack.style.transitionDuration = new List<TimeValue>() { new TimeValue(this.FRAME_DURATION_MS, TimeUnit.Millisecond) };
                }
                LinearProgressTrack.style.left = new Length(progress.x, LengthUnit.Percent);
                LinearProgressTrack.style.width = new Length(progress.y, LengthUnit.Percent);



                // The modulo wraps the index, so with two keyframes it goes 0, 1, 0, 1 and stays
                // within the list.
                keyframeIndex = (keyframeIndex + 1) % keyframes.Count;
            }).Every(this.FRAME_DURATION_MS);

            // Paused right away so the animation does not run until Indeterminate is set to true.
            indeterminateSchedule.Pause();
        }

        /// <summary>
        /// Percent uses a 0–100 scale because it goes to Length.Percent. For example,
        /// UpdateProgress(40, 500) grows or shrinks the track to 40% over 500 ms. The call does
        /// nothing while indeterminate.
        /// </summary>
        public void UpdateProgress(float percent, int milisecond = 1000)
        {
            if (!indeterminate)
            {
                LinearProgressTrack.style.width = Length.Percent(percent);
                // Left is reset because the indeterminate animation may have left the track offset
                // at −10% or 100%.
                LinearProgressTrack.style.left = 0;
                LinearProgressTrack.style.transitionDuration = new List<TimeValue>(){
                    new TimeValue(milisecond, TimeUnit.Millisecond)
                };
            }
        }
    }
}
