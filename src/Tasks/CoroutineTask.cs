using System;
using System.Collections;
using System.Collections.Generic;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Runs a list of subtasks. The user can define the execution order.
    /// </summary>
    public abstract class CoroutineTask : DefaultTaskImpl
    {
        /// <summary>
        /// Classes that inherit from this class can implement this to get executed by the Execute method.
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerator ExecuteSubtasks();

        public readonly List<ITask> subtaskList = new List<ITask>();

        protected readonly HashSet<ITask> prerequisiteTasks = new HashSet<ITask>();
        protected readonly List<Action> preExecutionActions = new List<Action>();
        protected readonly List<object> postExecutionActions = new List<object>(); // Contains either Action, Action<TaskStatus>, or Action<ProgressTracker>.

        /// <summary>
        /// Creates a new CoroutineTask.
        /// </summary>
        /// <param name="description">A short description for this CoroutineTask.</param>
        /// <param name="preExecutionAction">An action that is ran before the Execute method.</param>
        /// <param name="actionsAndSubtasks">A list of further actions or subtasks.</param>
        public CoroutineTask(string description, Action preExecutionAction, params object[] actionsAndSubtasks)
        {
            Progress = new ProgressTracker(description, "", this, ProgressTracker.AggregationMethod.Total);

            if (preExecutionAction != null)
                AddPreExecutionAction(preExecutionAction);

            AddActionsAndSubtasks(actionsAndSubtasks);
        }

        private void AddActionsAndSubtasks(params object[] actionsAndSubtasks)
        {
            if (actionsAndSubtasks == null || actionsAndSubtasks.Length == 0)
                return;

            foreach (var entry in actionsAndSubtasks)
            {
                // Null entries are skipped silently, as are entries of any type not handled below.
                if (entry == null)
                    continue;

                // The order of these type checks matters because an Action would also match
                // nothing else, but an IEnumerator-based task could match both IEnumerator and
                // ITask; IEnumerator is tested first.
                if (entry is Action action)
                {
                    // An Action becomes a pre-execution action only while no subtask and no
                    // post-execution action has been seen, so an Action listed after the first
                    // subtask runs after the work instead of before it.
                    if (subtaskList.Count <= 0 && postExecutionActions.Count <= 0)
                        AddPreExecutionAction(action);
                    else
                        AddPostExecutionAction(action);
                    continue;
                }

                if (entry is Action<TaskStatus> statusAction)
                {
                    AddPostExecutionAction(statusAction);
                    continue;
                }

                if (entry is Action<ProgressTracker> progressAction)
                {
                    AddPostExecutionAction(progressAction);
                    continue;
                }

                if (entry is IEnumerator iEnumerator)
                {
                    AddSubtask(iEnumerator);
                    continue;
                }

                if (entry is ITask task)
                {
                    AddSubtask(task);
                    continue;
                }
            }
        }

        /// <summary>
        /// Adds a subtask and binds its ProgressTracker to the ProgressTracker of this CoroutineTask.
        /// </summary>
        /// <param name="subtask">The subtask to add.</param>
        /// <param name="description">A new description for the subtask. It won't overwrite its current description if this value is equal to null.</param>
        public void AddSubtask(ITask subtask, string description = null)
        {
            if (subtask == null)
                return;

            subtaskList.Add(subtask);
            // Binding the sub-tracker makes this task's progress, status and errors aggregate from
            // the subtask from now on.
            Progress.AddSubTracker(subtask.Progress);

            if (description != null)
                subtask.Progress.Description = description;
        }

        /// <summary>
        /// Adds a subtask and binds its ProgressTracker to the ProgressTracker of this CoroutineTask.
        /// </summary>
        /// <param name="iEnumerator">The IEnumerator of the BareCoroutineTask to add.</param>
        /// <param name="description">A description for the BareCoroutineTask to add.</param>
        public void AddSubtask(IEnumerator iEnumerator, string description = null)
        {
            if (iEnumerator == null)
                return;

            // A raw IEnumerator is wrapped in a BareCoroutineTask so it gets its own
            // ProgressTracker like any other subtask.
            var subtask = new BareCoroutineTask(iEnumerator, description, null);
            AddSubtask(subtask);
        }

        /// <summary>
        /// Adds task after which this CoroutineTask must be executed.
        /// </summary>
        /// <param name="prerequisites">The tasks after which this CoroutineTask must be executed.</param>
        public void AddPrerequisiteTask(params ITask[] prerequisites)
        {
            if (prerequisites == null || prerequisites.Length == 0)
                return;

            for (int i = 0; i < prerequisites.Length; i++)
                prerequisiteTasks.Add(prerequisites[i]);
        }

        private bool PrerequisitesFulfilled()
        {
            // Statuses are OR-combined as flags, so one failed prerequisite fails this task and an
            // empty set yields None, which counts as fulfilled.
            var combinedTaskStatus = TaskStatus.None;
            foreach (var task in prerequisiteTasks)
                combinedTaskStatus |= task.Progress.Status;

            // A task with no prerequisites, or whose prerequisites all succeeded, may start at
            // once.
            if (combinedTaskStatus == TaskStatus.Successful || combinedTaskStatus == TaskStatus.None)
                return true;

            if (((Enum)combinedTaskStatus).HasFlag(TaskStatus.Failed))
            {
                Progress.RecordError("A prerequisite of this task failed to complete.");
                Progress.MarkFailed();
            }
            else if (((Enum)combinedTaskStatus).HasFlag(TaskStatus.Cancelled))
                Progress.MarkCancelled();
            else
                Progress.MarkWaiting();

            return false;
        }

        public override IEnumerator Execute()
        {
            // Wait until the prerequisites of this task are fulfilled.
            if (Progress.Status == TaskStatus.Initialized && !Progress.HasParentTracker)
            {
                Progress.MarkWaiting();
            }

            // The loop only runs while Waiting, so a task never marked Waiting skips the
            // prerequisite check entirely.
            while (Progress.Status == TaskStatus.Waiting && !PrerequisitesFulfilled())
                yield return null;

            // A task cancelled or failed before or during waiting still calls End so its queue is
            // notified, and then does no work.
            if (Progress.IsEnded)
            {
                End();
                yield break;
            }

            // Child tasks are marked Running through the parent's cascade, so only the top-level
            // task does it here; this also starts its timer.
            if (!Progress.HasParentTracker)
                Progress.MarkRunning();

            // Execute the pre-execution actions.
            RunPreExecutionActions();

            // Execute the subtasks based on the execution order.
            yield return ExecuteSubtasks();

            // End settles the final status before the post-execution actions run, so an
            // Action<TaskStatus> sees the final status.
            End();

            // Execute the post-execution actions.
            RunPostExecutionActions();
        }

        private void RunPreExecutionActions()
        {
            // A cancelled task skips its pre-execution actions, but they are still not cleared in
            // that case.
            if (Progress.IsCancelled)
                return;

            try
            {
                // The first throwing action stops the rest and fails the task; the subtasks are
                // still executed afterwards.
                foreach (var action in preExecutionActions)
                    action.Invoke();
            }
            catch (Exception ex)
            {
                Progress.RecordError(ex.Message);
                Progress.MarkFailed();
                Logger.LogError(ex);
            }
            finally
            {
                // Actions are cleared after one run, so executing the same task again does not
                // repeat them.
                preExecutionActions.Clear();
            }
        }

        private void RunPostExecutionActions()
        {
            // Do not bother running anything if this CoroutineTask was cancelled.
            if (Progress.IsCancelled)
                return;

            try
            {
                // The list holds three delegate kinds; each is matched by type and called with the
                // argument it expects.
                foreach (var a in postExecutionActions)
                {
                    if (a is Action action)
                    {
                        action();
                        continue;
                    }
                    if (a is Action<TaskStatus> statusAction)
                    {
                        statusAction(Progress.Status);
                        continue;
                    }
                    if (a is Action<ProgressTracker> progressAction)
                    {
                        progressAction(Progress);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here fails the task after End, so a task can turn from Successful
                // to Failed at this point.
                Progress.RecordError(ex.Message);
                Progress.MarkFailed();
                Logger.LogError(ex);
            }
            finally
            {
                postExecutionActions.Clear();
            }
        }

        public void AddPreExecutionAction(Action action)
        {
            preExecutionActions.Add(action);
        }

        public void AddPostExecutionAction(Action action)
        {
            postExecutionActions.Add(action);
        }

        public void AddPostExecutionAction(Action<TaskStatus> action)
        {
            postExecutionActions.Add(action);
        }

        public void AddPostExecutionAction(Action<ProgressTracker> action)
        {
            postExecutionActions.Add(action);
        }

        /// <summary>
        /// Adds subsequent tasks to be executed in a sequential order.
        /// </summary>
        /// <param name="nextTask"></param>
        public SequentialTask Then(ITask nextTask)
        {
            // The task is extended in place only when it is already a SequentialTask with no
            // post-execution actions; otherwise it is wrapped so those actions still run after the
            // original work only.
            if (this is SequentialTask sequentialTask && postExecutionActions.Count <= 0)
            {
                AddSubtask(nextTask);
                return sequentialTask;
            }
            else
                return new SequentialTask(Description, this, nextTask);
        }

        /// <summary>
        /// Adds subsequent tasks to be executed in a sequential order.
        /// </summary>
        /// <param name="iEnumerator"></param>
        public SequentialTask Then(IEnumerator iEnumerator)
        {
            var nextTask = new BareCoroutineTask(iEnumerator, null, null);
            return Then(nextTask);
        }

        /// <summary>
        /// Adds a task to be executed in concurrency with the last subtask.
        /// </summary>
        /// <param name="concurrentTask"></param>
        public ParallelTask And(ITask concurrentTask)
        {
            // Same rule as Then: extend in place only when no post-execution action would
            // otherwise run before the added task finished.
            if (this is ParallelTask parallelTask && postExecutionActions.Count <= 0)
            {
                AddSubtask(concurrentTask);
                return parallelTask;
            }
            else
                return new ParallelTask(Description, this, concurrentTask);
        }

        /// <summary>
        /// Adds a task to be executed in concurrency with the last subtask.
        /// </summary>
        /// <param name="iEnumerator"></param>
        public ParallelTask And(IEnumerator iEnumerator)
        {
            var concurrentTask = new BareCoroutineTask(iEnumerator, null, null);
            return And(concurrentTask);
        }

        /// <summary>
        /// Adds actions that execute subsequently.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public CoroutineTask Then(Action action)
        {
            AddPostExecutionAction(action);
            return this;
        }

        /// <summary>
        /// Adds actions that execute subsequently.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public CoroutineTask Then(Action<TaskStatus> action)
        {
            AddPostExecutionAction(action);
            return this;
        }

        /// <summary>
        /// Adds actions that execute subsequently.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public CoroutineTask Then(Action<ProgressTracker> action)
        {
            AddPostExecutionAction(action);
            return this;
        }

        /// <summary>
        /// Sets how much this task weighs in its parent's total, for example a scale of 3 next to a
        /// sibling of 1 makes this task three quarters of the parent's progress.
        /// </summary>
        public CoroutineTask ScaleProgress(double scale)
        {
            Progress.ScaleCounter(scale);
            return this;
        }
    }
}
