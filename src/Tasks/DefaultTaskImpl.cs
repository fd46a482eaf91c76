/*
 * Base behaviour shared by the task classes. Each task keeps its status and description in a
 * ProgressTracker, and it is either started at once as a coroutine on the TaskManager singleton or
 * put on its owner's TaskQueue. End and Cancel settle the final status and tell the queue, if
 * there is one.
 */
using System.Collections;

namespace Dravinor.Tasks
{
    public abstract class DefaultTaskImpl : ITask
    {
        public object TaskOwner { get; protected set; }

        public TaskType TaskType { get; protected set; }

        public ProgressTracker Progress { get; protected set; }

        public string Description { get => Progress.Description; set => Progress.Description = value; }
        public string LastError => Progress.LastError;

        protected TaskQueue taskQueue;

        /// <summary>
        /// A status already Cancelled or Failed is marked again the same way. Anything else goes
        /// through TryMarkSuccessful, which can still end as Failed or Cancelled because of child
        /// trackers, or leave the status as it is while a child runs.
        /// </summary>
        protected virtual void End()
        {
            switch (Progress.Status)
            {
                case TaskStatus.Cancelled:
                    Progress.MarkCancelled();
                    break;
                
                case TaskStatus.Failed:
                    Progress.MarkFailed();
                    break;

                default:
                    Progress.TryMarkSuccessful();
                    break;
            }
            // taskQueue is set only by Queue, so a task run through Start ends without telling any
            // queue.
            taskQueue?.MarkTaskCompleted(this);
        }

        public void Start(string description = null)
        {
            if (description != null)
                Description = description;

            TaskManager.Instance.StartCoroutine(Execute());
        }

        public void Queue(object taskOwner, TaskType taskType, string description = null)
        {
            if (description != null)
                Description = description;

            // With no owner given, the TaskManager singleton becomes the owner, so all unowned
            // queued tasks share one queue.
            TaskOwner = taskOwner != null ? taskOwner : TaskManager.Instance;
            TaskType = taskType;
            taskQueue = TaskManager.GetTaskQueue(TaskOwner);
            taskQueue.Enqueue(this);
        }

        public void Cancel()
        {
            Progress.MarkCancelled();
            taskQueue?.MarkTaskCompleted(this);
        }

        public void Wait()
        {
            Progress.MarkWaiting();
        }

        public abstract IEnumerator Execute();
    }
}
