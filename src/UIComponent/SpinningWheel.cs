using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// SpinningWheel - display an animated spinner.
    /// </summary>
    [UxmlElement]
    partial class SpinningWheel : VisualElement
    {
        // Total sprint animation frame is 236, duration of one frame is 10ms
        readonly int TOTAL_FRAME = 236;
        /// <summary>
        /// One full cycle takes 236 × 10 ms = 2360 ms.
        /// </summary>
        readonly int FRAME_DURATION_MS = 10;

        readonly VisualElement spinner = new();
        private IVisualElementScheduledItem progress;

        /// <summary>
        /// Initialize spinning spinner in the background with fixed size.
        /// </summary>
        public SpinningWheel()
        {
            spinner.style.width = 400;
            spinner.style.height = 400;
            // Shows the first frame before any animation has been scheduled.
            spinner.AddToClassList("animate-1");
            Add(spinner);
        }

        /// <summary>
        /// Shows spinner and starts or resumes its animation.
        /// </summary>
        public void Show()
        {
            spinner.Show();
            if (progress != null)
            {
                // The frame counter in userData is kept, so the animation continues from the frame
                // where it paused.
                progress.Resume();
                return;
            }

            // Store current displayed frame in user data
            spinner.userData = -1;
            progress = spinner.schedule.Execute(() =>
            {
                // Move to next frmae
                var currentFrame = (int)spinner.userData + 1;
                spinner.userData = currentFrame;

                // Removes every class on the spinner, so only the current frame class remains.
                spinner.ClearClassList();

                // class list contains animate-[n]. So add 1 since n starts from 1 to total frame
                spinner.AddToClassList($"animate-{((currentFrame % TOTAL_FRAME) + 1)}");
            }).Every(FRAME_DURATION_MS);
        }

        /// <summary>
        /// Hides spinner.
        /// </summary>
        public void Hide()
        {
            spinner.Hide();

            if (progress != null)
            {
                // The item is kept so the next Show resumes it instead of scheduling a second
                // animation.
                progress.Pause();
            }
        }
    }
}
