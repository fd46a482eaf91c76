using System;
using System.Collections;
using Dravinor.Base;

namespace Dravinor.Tasks
{
    public static class Extensions
    {
        /// <summary>
        /// Executes this IEnumerator action as a coroutine.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <returns>The coroutine, which a caller may yield on or stop.</returns>
        public static UnityEngine.Coroutine StartAsCoroutine(this IEnumerator iEnumerator)
        {
            return TaskManager.Instance.StartCoroutine(iEnumerator);
        }

        /// <summary>
        /// Stops the execution of this IEnumerator.
        /// </summary>
        /// <param name="iEnumerator"></param>
        public static void StopAsCoroutine(this IEnumerator iEnumerator)
        {
            TaskManager.Instance.StopCoroutine(iEnumerator);
        }

        /// <summary>
        /// The task of this owner's queue that is running with the given type, or null when none
        /// is (see TaskManager.GetRunningTask).
        /// </summary>
        /// <param name="taskOwner"></param>
        /// <param name="taskType"></param>
        public static ITask GetRunningTask(this object taskOwner, TaskType taskType)
        {
            return TaskManager.GetRunningTask(taskOwner, taskType);
        }

        /// <summary>
        /// Turns this IEnumerator into a BareCoroutineTask with a scaled progress.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static BareCoroutineTask ScaleProgress(this IEnumerator iEnumerator, double scale)
        {
            return new BareCoroutineTask(iEnumerator, null, scale);
        }

        /// <summary>
        /// Turns this IEnumerator into a SequentialTask.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static SequentialTask AsSequentialTask(this IEnumerator iEnumerator, string description = null)
        {
            return new SequentialTask(description, iEnumerator);
        }

        /// <summary>
        /// Turns this IEnumerator into a ParallelTask.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static ParallelTask AsParallelTask(this IEnumerator iEnumerator, string description = null)
        {
            return new ParallelTask(description, iEnumerator);
        }

        /// <summary>
        /// Turns this ITask into a ParallelTask.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static ParallelTask AsParallelTask(this ITask task)
        {
            // A ParallelTask is returned as is, without a new wrapper.
            if (task is ParallelTask parallelTask)
                return parallelTask;
            if (task is BareCoroutineTask bareCoroutineTask)
                return new ParallelTask(bareCoroutineTask);

            return new ParallelTask(task);
        }

        /// <summary>
        /// Creates a SequentialTask, runs this IEnumerator action, and finally invokes the delegate.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="postExecutionAction"></param>
        public static SequentialTask Then(this IEnumerator iEnumerator, Action postExecutionAction)
        {
            // The IEnumerator becomes the first subtask, so the Action is stored as a
            // post-execution action and runs after it.
            return new SequentialTask(iEnumerator, postExecutionAction);
        }

        /// <summary>
        /// Creates a SequentialTask, runs this IEnumerator action, and finally invokes the delegate.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="postExecutionAction"></param>
        public static SequentialTask Then(this IEnumerator iEnumerator, Action<TaskStatus> postExecutionAction)
        {
            return new SequentialTask(iEnumerator, postExecutionAction);
        }

        /// <summary>
        /// Creates a SequentialTask, runs this IEnumerator action, and finally invokes the delegate.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="postExecutionAction"></param>
        public static SequentialTask Then(this IEnumerator iEnumerator, Action<ProgressTracker> postExecutionAction)
        {
            return new SequentialTask(iEnumerator, postExecutionAction);
        }

        /// <summary>
        /// Creates a SequentialTask, runs this IEnumerator action, and finally execute the task.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="nextTask"></param>
        public static SequentialTask Then(this IEnumerator iEnumerator, ITask nextTask)
        {
            return new SequentialTask(iEnumerator, nextTask);
        }


        /// <summary>
        /// Creates a SequentialTask, runs this IEnumerator action, and finally execute another IEnumerator action.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="nextIEnumerator"></param>
        public static SequentialTask Then(this IEnumerator iEnumerator, IEnumerator nextIEnumerator)
        {
            return new SequentialTask(iEnumerator, nextIEnumerator);
        }

        /// <summary>
        /// Runs this IEnumerator action in concurrence with a task.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="concurrentTask"></param>
        public static ParallelTask And(this IEnumerator iEnumerator, ITask concurrentTask)
        {
            return new ParallelTask(iEnumerator, concurrentTask);
        }

        /// <summary>
        /// Runs this IEnumerator in concurrence with another.
        /// </summary>
        /// <param name="iEnumerator"></param>
        /// <param name="concurrentIEnumerator"></param>
        public static ParallelTask And(this IEnumerator iEnumerator, IEnumerator concurrentIEnumerator)
        {
            return new ParallelTask(iEnumerator, concurrentIEnumerator);
        }
    }
}
