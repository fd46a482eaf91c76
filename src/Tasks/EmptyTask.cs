using System.Collections;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Returns a predefined status.
    /// </summary>
    public abstract class EmptyTask : CoroutineTask
    {
        protected readonly TaskStatus predefinedEndStatus;

        /// <summary>
        /// Creates a new EmptyTask that returns a predefined status.
        /// </summary>
        /// <param name="predefinedEndStatus">The status the EmptyTask will return. This value should be None, Cancelled, Failed, or Successful.</param>
        /// <param name="description"></param>
        /// <param name="action"></param>
        public EmptyTask(TaskStatus predefinedEndStatus, string description = null, System.Action action = null) : base(description, action)
        {
            this.predefinedEndStatus = predefinedEndStatus;
        }

        /// <summary>
        /// Only Failed, Cancelled and Successful change the status; None leaves it to End, which
        /// then tries to mark success.
        /// </summary>
        protected override IEnumerator ExecuteSubtasks()
        {
            switch (predefinedEndStatus)
            {
                case TaskStatus.Failed:
                    Progress.MarkFailed();
                    break;

                case TaskStatus.Cancelled:
                    Progress.MarkCancelled();
                    break;

                case TaskStatus.Successful:
                    Progress.TryMarkSuccessful();
                    break;
            }
            // Yields one frame so the task still behaves as a coroutine.
            yield return null;
        }
    }

    /// <summary>
    /// Ends successfully.
    /// </summary>
    public class SuccessfulEmptyTask : EmptyTask
    {
        public SuccessfulEmptyTask(string description = null, System.Action action = null) : base(TaskStatus.Successful, description, action) { }
    }

    /// <summary>
    /// Ends in a failed state.
    /// </summary>
    public class FailedEmptyTask : EmptyTask
    {
        public FailedEmptyTask(string description = null, System.Action action = null) : base(TaskStatus.Failed, description, action) { }
    }
}
