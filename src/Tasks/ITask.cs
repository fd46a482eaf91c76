/*
 * Declares a task contract with an owner, a task type, progress, a description and the last error.
 * Execute supplies the work as an IEnumerator, and the other members start, queue, cancel or wait
 * on it.
 */
using System.Collections;

namespace Dravinor.Tasks
{
    public interface ITask
    {
        object TaskOwner { get; }
        TaskType TaskType { get; }
        ProgressTracker Progress { get; }
        string Description { get; set; }
        string LastError { get; }

        IEnumerator Execute();
        void Start(string description = null);
        void Queue(object taskOwner, TaskType taskType, string description = null);
        void Cancel();
        void Wait();
    }
}
