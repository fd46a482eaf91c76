using System.Collections.Generic;
using UnityEngine;
using Dravinor.Base;
using System;

namespace Dravinor.Tasks
{
    /// <summary>
    /// A class that enqueues tasks and runs them concurrently when unblocked.
    /// </summary>
    public class TaskQueue
    {
        /// <summary>
        /// Reference to the owner of TaskQueue.
        /// </summary>
        /// <remarks>
        /// Setting this property is optional, but providing the owner of TaskQueue 
        /// can be useful for applying changes to the Observable UI elements.
        /// </remarks>
        public readonly object TaskOwner;

        /// <summary>
        /// Reference to the Observable TaskOwner, if applicable.
        /// </summary>
        private readonly Observable observableTaskOwner;

        /// <summary>
        /// Flag to indicate whether it should save the completed tasks.
        /// </summary>
        private readonly bool saveCompletedTasks;

        /// <summary>
        /// A flag indicating all types of tasks that are being executed.
        /// </summary>
        private TaskType runningTaskTypes;

        /// <summary>
        /// Indicates whether the task queue has no running tasks or queueing tasks.
        /// </summary>
        public bool IsCompleted => queueingTasks.Count <= 0 && !(runningTasks.Count > 0);

        /// <summary>
        /// Works out once whether the owner is Observable, so each queue change can notify its UI
        /// without a type check.
        /// </summary>
        public TaskQueue(object taskOwner, bool saveCompletedTasks = false)
        {
            TaskOwner = taskOwner;
            this.saveCompletedTasks = saveCompletedTasks;
            observableTaskOwner = TaskOwner is Observable ? (Observable)TaskOwner : null;
        }

        /// <summary>
        /// A collection of tasks that are waiting to be executed.
        /// </summary>
        /// <remarks>
        /// The tasks in this collection could be blocked by another task in the runningTasks collection.
        /// </remarks>
        private readonly LinkedList<ITask> queueingTasks = new LinkedList<ITask>();
        /// <summary>
        /// A collection of tasks that are currently being executed.
        /// </summary>
        private readonly List<ITask> runningTasks = new List<ITask>();
        /// <summary>
        /// A collection of tasks that have been completed.
        /// </summary>
        private readonly List<ITask> completedTasks = new List<ITask>();

        /// <summary>
        /// Combine the task type to the running task types.
        /// </summary>
        /// <param name="taskType">the task type to be added.</param>
        private void AddRunningTaskTypes(TaskType taskType)
        {
            // Adds the task's flags to the mask that IsBlocked checks against.
            runningTaskTypes |= taskType;
        }

        /// <summary>
        /// Remove the task type from the running task types.
        /// </summary>
        /// <param name="taskType">the task type to be removed.</param>
        private void RemoveRunningTaskTypes(TaskType taskType)
        {
            // XOR only removes these bits because running tasks never share a flag. IsBlocked
            // keeps any overlapping task out of runningTasks, so each bit belongs to one running
            // task.
            runningTaskTypes ^= taskType;
        }

        /// <summary>
        /// Enqueues a task to the queueing task list and 
        /// try starts running the next queueing task after current 
        /// running one ends.
        /// </summary>
        /// <param name="task">The task to be enqueued.</param>
        /// <remarks>
        /// This method would start executing the task immediately if this task is not blocked.
        /// </remarks>
        public void Enqueue(ITask task)
        {
            // A task is blocked if any of its flags is already running. For example, a task with
            // flags A|B waits while a task with flag B runs.
            if (IsBlocked(task))
            {
                // Puts the task in its waiting state before it joins the back of the queue, so the
                // queue only holds waiting tasks.
                task.Wait();
                queueingTasks.AddLast(task);
            }
            else
            {
                StartTask(task);
            }
            // Notifies the owner in both branches, because the task is now either queued or
            // running.
            observableTaskOwner?.RegisterChange();
        }

        /// <summary>
        /// Indicates whether the task is being blocked by tasks in runningTasks collection. 
        /// </summary>
        /// <param name="task">The task to be evaluated if blocked.</param>
        /// <returns>True, if This task is being blocked by the current running tasks.</returns>
        private bool IsBlocked(ITask task) => (task.TaskType & runningTaskTypes) != 0;

        /// <summary>
        /// Adds the input task to runningTasks collection and executes the task.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        private void StartTask(ITask task)
        {
            // The task is recorded and its flags are added before the coroutine starts. If Execute
            // completes on its first step, MarkTaskCompleted can then still find it and clear its
            // flags.
            runningTasks.Add(task);
            AddRunningTaskTypes(task.TaskType);
            // Coroutines run on the shared TaskManager behaviour, so a TaskQueue needs no
            // MonoBehaviour of its own.
            SingletonBehaviour<TaskManager>.Instance.StartCoroutine(task.Execute());
        }

        /// <summary>
        /// Tries to start the task at the beginning of queuing task list. 
        /// If the first task is blocked, a subsequent task is executed. 
        /// If there are no queueing tasks, nothing to do. 
        /// </summary>
        private void TryStartNextTask()
        {
            if (queueingTasks.Count <= 0)
            {
                return;
            }
            // Skips over blocked tasks at the front, so a later unblocked task can start ahead of
            // them. A null result means every queued task is still blocked.
            var nextTask = queueingTasks.Pop(task => !IsBlocked(task), null);
            if (nextTask != null)
            {
                StartTask(nextTask);
            }
        }

        /// <summary>
        /// Marks the task completed and removes it from the running task list.
        /// </summary>
        /// <param name="task">The task that completes its execution already.</param>
        public void MarkTaskCompleted(ITask task)
        {
            // A task may finish while it is still queued, for example if it ends before it ever
            // starts. That case is handled below, without touching the running flags.
            if (runningTasks.Contains(task))
            {
                if (saveCompletedTasks)
                {
                    completedTasks.Add(task);
                }
                runningTasks.Remove(task);
                // The flags must be cleared before TryStartNextTask, or the finished task's flags
                // would still block the next one.
                RemoveRunningTaskTypes(task.TaskType);
                // Starts at most one queued task per completion, even if several have become
                // unblocked.
                TryStartNextTask();
                observableTaskOwner?.RegisterChange();
            }
            else if (queueingTasks.Contains(task))
            {
                if (saveCompletedTasks)
                {
                    completedTasks.Add(task);
                }
                // Queued tasks never added their flags to runningTaskTypes, so only the list entry
                // is removed here.
                queueingTasks.Remove(task);
                observableTaskOwner?.RegisterChange();
            }
        }

        /// <summary>
        /// Gets the running task that contain the type of @taskType flag in `taskType`. 
        /// If the input taskType has multiple flags, the task found will return if any of the flags matched.
        /// </summary>
        /// <param name="taskType">The queried task type.</param>
        /// <returns>The found task, or null if the no such task.</returns>
        public ITask GetRunningTask(TaskType taskType)
        {
            // Returns the first match in start order. A multi-flag query such as A|B matches a
            // task with only A.
            foreach (var task in runningTasks)
            {
                if (task.TaskType.HasAny(taskType))
                {
                    return task;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all tasks that are incompleted.
        /// </summary>
        /// <param name="taskType">The queried task type.</param>
        /// <returns>The task list that are in running or queueing.</returns>
        public List<ITask> GetIncompletedTasks(TaskType taskType)
        {
            // Running tasks come before queued ones, and queued tasks keep their queue order.
            var tasks = new List<ITask>();
            foreach (var task in runningTasks)
            {
                if (task.TaskType.HasAny(taskType))
                {
                    tasks.Add(task);
                }
            }
            foreach (var task in queueingTasks)
            {
                if (task.TaskType.HasAny(taskType))
                {
                    tasks.Add(task);
                }
            }
            return tasks;
        }

        /// <summary>
        /// Determine if there exist incompleted tasks.
        /// </summary>
        /// <param name="taskType">The queried task type.</param>
        /// <returns>True if there exist incompleted task in running or queueing.</returns>
        /// <remarks>
        /// It would be faster than a `GetIncompletedTasks` method, since 
        /// it doesn't need to construct a list.
        /// </remarks>
        public bool HasIncompletedTask(TaskType taskType)
        {
            foreach (var task in runningTasks)
            {
                if (task.TaskType.HasAny(taskType))
                {
                    return true;
                }
            }
            foreach (var task in queueingTasks)
            {
                if (task.TaskType.HasAny(taskType))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
