/*
 * Runs the subtasks one after another by yielding each subtask's Execute coroutine, so each one
 * starts only after the one before it has finished.
 */
using System;
using System.Collections;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Runs its subtasks in a sequence, following the order in which they were defined.
    /// </summary>
    public class SequentialTask : CoroutineTask
    {
        public SequentialTask(string description, Action preExecutionAction = null, params object[] actionsAndSubtasks) : base(description, preExecutionAction, actionsAndSubtasks) { }

        public SequentialTask(string description, params object[] actionsAndSubtasks) : base(description, null, actionsAndSubtasks) { }

        public SequentialTask(Action preExecutionAction, params object[] actionsAndSubtasks) : base(null, preExecutionAction, actionsAndSubtasks) { }

        public SequentialTask(params object[] actionsAndSubtasks) : base(null, null, actionsAndSubtasks) { }

        protected override IEnumerator ExecuteSubtasks()
        {
            for (int idx = 0; idx < subtaskList.Count; idx++)
            {
                // Checked before each subtask, so once this task has ended, for example when it is
                // cancelled or a failed child marks it Failed, the remaining subtasks are skipped.
                if (Progress.IsEnded)
                    yield break;

                yield return subtaskList[idx].Execute();
            }
        }
    }
}
