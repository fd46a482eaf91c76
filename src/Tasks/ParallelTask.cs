/*
 * Runs every subtask at the same time. Each subtask's Execute is started as its own coroutine on
 * the TaskManager, and this coroutine then checks once per frame until every subtask's tracker has
 * ended or this task has ended itself, for example through cancellation.
 */
using System.Collections;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Executes subtasks in concurrency.
    /// </summary>
    public class ParallelTask : CoroutineTask
    {
        public ParallelTask(string description, System.Action preExecutionAction = null, params object[] actionsAndSubtasks) : base(description, preExecutionAction, actionsAndSubtasks) { }

        public ParallelTask(string description, params object[] actionsAndSubtasks) : base(description, null, actionsAndSubtasks) { }

        public ParallelTask(System.Action preExecutionAction, params object[] actionsAndSubtasks) : base(null, preExecutionAction, actionsAndSubtasks) { }

        public ParallelTask(params object[] actionsAndSubtasks) : base(null, null, actionsAndSubtasks) { }

        protected override IEnumerator ExecuteSubtasks()
        {
            for (int i = 0; i < subtaskList.Count; i++)
                TaskManager.Instance.StartCoroutine(subtaskList[i].Execute());

            bool allSubtasksEnded = false;
            while (!Progress.IsEnded && !allSubtasksEnded)
            {
                // Reset to true on each pass, so through the &= a single unfinished subtask makes
                // the loop wait another frame.
                allSubtasksEnded = true;
                for (int i = 0; i < subtaskList.Count; i++)
                    allSubtasksEnded &= subtaskList[i].Progress.IsEnded;

                if (!allSubtasksEnded)
                    yield return null;
            }
        }
    }
}
