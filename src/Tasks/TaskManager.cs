/*
 * Keeps one TaskQueue per owner object in a static dictionary shared by all callers. A queue is
 * created the first time an owner asks for one, and questions about running or unfinished tasks
 * are answered by asking each queue in turn.
 */
using System.Collections.Generic;
using Dravinor.Base;

namespace Dravinor.Tasks
{
    public class TaskManager : SingletonBehaviour<TaskManager>
    {
        private static readonly Dictionary<object, TaskQueue> taskQueues = new Dictionary<object, TaskQueue>();

        public static TaskQueue GetTaskQueue(object taskOwner)
        {
            // Owners are dictionary keys, so they are matched by Equals and GetHashCode, and a
            // null owner throws.
            if (!taskQueues.ContainsKey(taskOwner))
                taskQueues.Add(taskOwner, new TaskQueue(taskOwner, false));

            return taskQueues[taskOwner];
        }

        public static bool AllTasksCompleted()
        {
            foreach (var taskQueue in taskQueues.Values)
            {
                if (!taskQueue.IsCompleted)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for an owner that has no queue yet, without creating one the way
        /// GetTaskQueue does.
        /// </summary>
        public static ITask GetRunningTask(object taskOwner, TaskType taskType)
        {
            if (taskQueues.ContainsKey(taskOwner))
                return taskQueues[taskOwner].GetRunningTask(taskType);
            else
                return null;
        }

        public static List<ITask> GetIncompletedTasks(TaskType taskType)
        {
            var incompletedTasks = new List<ITask>();
            foreach (var taskQueue in taskQueues.Values)
                incompletedTasks.AddRange(taskQueue.GetIncompletedTasks(taskType));
            return incompletedTasks;
        }

        public static bool HasIncompletedTask(TaskType taskType)
        {
            foreach (var taskQueue in taskQueues.Values)
            {
                if (taskQueue.HasIncompletedTask(taskType))
                    return true;
            }
            return false;
        }
    }
}
