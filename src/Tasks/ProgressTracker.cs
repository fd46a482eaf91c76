/*
 * Tracks the status, errors, timing and completion ratio of one task, and links trackers into a
 * tree that mirrors the task's subtasks. Status changes on a child are pushed up, and each
 * ancestor works out its status again from the combined flags of its children. Status changes made
 * on a parent are pushed down to all children first. Completion ratios are recalculated from the
 * bottom up as sizes weighted by scale factors, and only the root tracker passes changes on to its
 * observers.
 */
using Dravinor.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Tracks the progress of a task.
    /// </summary>
    public class ProgressTracker : Observable
    {
        /// <summary>
        /// Total weighs each child by its completion size; SubprogressCount counts the children
        /// that have succeeded.
        /// </summary>
        public enum AggregationMethod
        {
            Total,
            SubprogressCount
        }

        public TaskStatus Status { get; private set; } = TaskStatus.Initialized;

        private readonly ITask boundTask;

        private readonly HashSet<ProgressTracker> childTrackers = new HashSet<ProgressTracker>();
        private ProgressTracker parentTracker;

        public List<string> ErrorList { get; } = new List<string>();

        public object TaskOwner => boundTask?.TaskOwner;

        public TaskType TaskType => boundTask?.TaskType ?? TaskType.NoneBlocking;

        public DateTime? StartTime { get; private set; }
        public DateTime? EndTime { get; private set; }


        public bool HasParentTracker => parentTracker != null;
        public bool HasChildTracker => childTrackers != null && childTrackers.Count > 0;

        public bool HasErrors => ErrorList != null && ErrorList.Count > 0;
        public string FirstError => ErrorList != null && ErrorList.Count > 0 ? ErrorList.First() : null;
        public string LastError => ErrorList != null && ErrorList.Count > 0 ? ErrorList.Last() : null;

        /// <summary>
        /// Successful, Failed and Cancelled are the end states; any other status counts as not
        /// ended.
        /// </summary>
        public bool IsEnded
        {
            get
            {
                var status = Status;
                return status == TaskStatus.Successful || status == TaskStatus.Failed || status == TaskStatus.Cancelled;
            }
        }
        public bool IsCancelled => Status == TaskStatus.Cancelled;
        public bool IsFailed => Status == TaskStatus.Failed;
        public bool IsSuccessful => Status == TaskStatus.Successful;
        /// <summary>
        /// Once ended this is end time minus start time, before that it is the time so far. A
        /// tracker never started borrows the time of its nearest started ancestor, and a root that
        /// was never started reports 0.
        /// </summary>
        public double ElapsedSeconds
        {
            get
            {
                if (StartTime != null)
                {
                    if (EndTime != null)
                        return ((DateTime)EndTime - (DateTime)StartTime).TotalSeconds;
                    else
                        return (DateTime.Now - (DateTime)StartTime).TotalSeconds;
                }

                if (HasParentTracker) // Progress tracker uses the time of the parent that started first, if already started.
                    return parentTracker.ElapsedSeconds;

                return 0;
            }
        }

        private string unit = "";
        public bool IsBinary { get; set; }

        /// <summary>
        /// The current description for this ProgressTracker.
        /// </summary>
        public string Description
        {
            get => description;
            set
            {
                if (value != description)
                {
                    description = value;
                    RegisterChange();
                }
            }
        }
        public string Unit
        {
            get => unit;
            set
            {
                if (value != unit)
                {
                    unit = value;
                    RegisterChange();
                }
            }
        }

        private string description = "";

        // Progress
        private AggregationMethod aggregationMethod;
        private double completionRatio;

        private double maxUnscaledCompletionSize;
        private double scaleFactor;

        public ProgressTracker(string description = "", string unit = "", ITask boundTask = null, AggregationMethod aggregationMethod = AggregationMethod.Total)
        {
            // Null becomes empty. Because the field starts out empty, only a non-empty description
            // raises a change here.
            description = string.IsNullOrEmpty(description) ? "" : description;
            Description = description;
            this.unit = unit;
            this.boundTask = boundTask;
            this.aggregationMethod = aggregationMethod;
            completionRatio = 0;
            // A leaf tracker therefore counts as one unit of work in a parent that uses Total, and
            // a scaleFactor of -1 means no scale is set.
            maxUnscaledCompletionSize = 1;
            scaleFactor = -1;
        }

        /// <summary>
        /// Subtrackers stay silent. Their changes reach observers only through the root, which
        /// registers a change whenever UpdateStatus or UpdateCompletionRatio runs on it.
        /// </summary>
        public override void RegisterChange()
        {
            if (HasParentTracker)
                return;
            else
                base.RegisterChange();
        }

        /// <summary>
        /// Adds a sub-tracker to track the progress of a subtask.
        /// </summary>
        /// <param name="subTracker"></param>
        /// <warning>Do never add the sub-tracker from a task to its own tracker or to the tracker of one of the adjacent tasks!</warning>
        public void AddSubTracker(ProgressTracker subTracker, string description = null)
        {
            // A tracker has at most one parent. Adding it to itself, adding one that already has a
            // parent, or adding the same child twice is ignored without notice.
            if (subTracker == this || subTracker.parentTracker != null)
                return;

            if (description != null)
                subTracker.Description = description;

            subTracker.parentTracker = this;
            childTrackers.Add(subTracker);

            // Errors the child recorded before it was attached are copied up here; later ones
            // arrive through RecordError, which passes them on itself.
            foreach (var error in subTracker.ErrorList)
                ErrorList.Add(error);

            UpdateCompletionRatio();
            UpdateStatus();
        }

        /// <summary>
        /// Picks the most severe flag present among the children, in the order Failed, Cancelled,
        /// Running, Waiting, Initialized. Successful applies only when the combined flags are
        /// exactly Successful, otherwise the result is None. For example, children that are
        /// Successful and Running give Running, and Successful and Cancelled give Cancelled.
        /// </summary>
        private void UpdateStatus()
        {
            if (!HasChildTracker)
                return;

            var combinedStatus = TaskStatus.None;
            foreach (var child in childTrackers)
                combinedStatus |= child.Status;

            if (((Enum)combinedStatus).HasFlag(TaskStatus.Failed))
                Status = TaskStatus.Failed;
            else if (((Enum)combinedStatus).HasFlag(TaskStatus.Cancelled))
                Status = TaskStatus.Cancelled;
            else if (((Enum)combinedStatus).HasFlag(TaskStatus.Running))
                Status = TaskStatus.Running;
            else if (((Enum)combinedStatus).HasFlag(TaskStatus.Running))
                Status = TaskStatus.Running;
            else if (((Enum)combinedStatus).HasFlag(TaskStatus.Waiting))
                Status = TaskStatus.Waiting;
            else if (((Enum)combinedStatus).HasFlag(TaskStatus.Initialized))
                Status = TaskStatus.Initialized;
            else if (combinedStatus.Equals(TaskStatus.Successful))
                Status = TaskStatus.Successful;
            else
                Status = TaskStatus.None;

            RegisterChange();
        }

        /// <summary>
        /// Defines how the counter value is calculated.
        /// </summary>
        /// <param name="aggregationMethod"></param>
        private void SetAggregationMethod(AggregationMethod aggregationMethod)
        {
            this.aggregationMethod = aggregationMethod;

            if (HasChildTracker)
            {
                foreach (var childTracker in childTrackers)
                    childTracker.SetAggregationMethod(aggregationMethod);
            }

            UpdateCompletionRatio();
        }

        /// <summary>
        /// Example with Total: a leaf at ratio 0.5 (size 1) and a child scaled to 3 at ratio 1 give
        /// a maximum of 4 and a completed sum of 3.5, so the ratio is 0.875. With SubprogressCount,
        /// one successful child out of three gives 1/3 with a maximum of 3.
        /// </summary>
        private void UpdateCompletionRatio()
        {
            if (!HasChildTracker)
                return;

            var oldCompletionRatio = completionRatio;
            var oldUnscaledCompletionSize = maxUnscaledCompletionSize;

            if (aggregationMethod == AggregationMethod.SubprogressCount)
            {
                double successfulSubtasksCount = 0;
                foreach (var childTracker in childTrackers)
                {
                    if (childTracker.Status == TaskStatus.Successful)
                        successfulSubtasksCount++;
                }

                maxUnscaledCompletionSize = childTrackers.Count;
                completionRatio = successfulSubtasksCount / maxUnscaledCompletionSize;
            }
            else
            {
                maxUnscaledCompletionSize = 0;
                double completedSum = 0;
                foreach (var childTracker in childTrackers)
                {
                    maxUnscaledCompletionSize += childTracker.GetMaxCompletionSize();
                    completedSum += childTracker.GetCompletionSize();
                }

                completionRatio = completedSum / maxUnscaledCompletionSize;
            }

            // The parent is updated only when this node's ratio or size actually changed, so an
            // unchanged subtree stops the climb early.
            if (HasParentTracker && (oldCompletionRatio != completionRatio || oldUnscaledCompletionSize != maxUnscaledCompletionSize))
                parentTracker.UpdateCompletionRatio();

            RegisterChange();
        }

        /// <summary>
        /// Changes the counter value with a completion ratio between 0 and 1.
        /// </summary>
        /// <param name="completionRatio"></param>
        /// <returns></returns>
        public void SetCompletionRatio(double completionRatio)
        {
            // Clamped to the range 0 to 1, so 1.3 becomes 1.
            if (completionRatio < 0)
                completionRatio = 0;
            else if (completionRatio > 1)
                completionRatio = 1;

            if (this.completionRatio != completionRatio)
            {
                this.completionRatio = completionRatio;
                if (HasParentTracker)
                    parentTracker.UpdateCompletionRatio();
                RegisterChange();
            }
        }

        /// <summary>
        /// You can use this method to scale subprogress size, or set a custom progress max size.
        /// </summary>
        /// <param name="scaleFactor"></param>
        public void ScaleCounter(double scaleFactor)
        {
            // Negative values are ignored; DescaleCounter clears a scale. Anything below 1e-9,
            // including 0, is raised to 1e-9, so the tracker keeps a weight above zero.
            if (scaleFactor < 0)
                return;

            if (scaleFactor < 0.000000001)
                scaleFactor = 0.000000001; // scale of 0 is not allowed

            this.scaleFactor = scaleFactor;
            if (HasParentTracker)
                parentTracker.UpdateCompletionRatio();
        }

        /// <summary>
        /// The size goes back to the unscaled maximum taken from the children, which is 1 for a
        /// leaf.
        /// </summary>
        public void DescaleCounter()
        {
            scaleFactor = -1;
            if (HasParentTracker)
                parentTracker.UpdateCompletionRatio();
        }

        /// <summary>
        /// Gets the current amount of total work that has been completed according to the method used to scale the progress.
        /// </summary>
        /// <returns></returns>
        public double GetCompletionSize()
        {
            // With a scale set, the tracker's weight is the scale, whatever its children add up
            // to; for example, ratio 0.25 with scale 8 gives 2 out of 8.
            if (scaleFactor > 0)
                return completionRatio * scaleFactor;
            else
                return completionRatio * maxUnscaledCompletionSize;
        }

        public double GetMaxCompletionSize()
        {
            if (scaleFactor > 0)
                return scaleFactor;
            else
                return maxUnscaledCompletionSize;
        }

        /// <summary>
        /// Caps a ratio that is not yet complete: 0.995 with a cap of 0.99 returns 0.99, while
        /// exactly 1 still returns 1.
        /// </summary>
        public double GetCompletionRatio(double? maxRatioPreCompletion = null)
        {
            if (maxRatioPreCompletion != null && completionRatio < 1 && completionRatio > maxRatioPreCompletion)
                return (double)maxRatioPreCompletion;

            return completionRatio;
        }

        /// <summary>
        /// Returns null while no time has passed, which is the case when neither this tracker nor
        /// any ancestor has started.
        /// </summary>
        public double? GetSpeedPerSecond() // Unit per seconds.
        {
            double elapsed = ElapsedSeconds;
            if (elapsed <= 0)
                return null;
            else
                return GetCompletionSize() / elapsed;
        }

        /// <summary>
        /// The same cap as GetCompletionRatio, in percent: 99.7 with a cap of 99 returns 99, and
        /// 100 stays 100.
        /// </summary>
        public double GetCompletionPercent(double? maxPercentPreCompletion = null)
        {
            var progress = completionRatio * 100;
            if (maxPercentPreCompletion != null && progress < 100 && progress > maxPercentPreCompletion)
                progress = (double)maxPercentPreCompletion;
            return progress;
        }

        /// <summary>
        /// Records an error and adds the error to the parent tracker, if any.
        /// </summary>
        /// <param name="error"></param>
        public void RecordError(string error)
        {
            // Each ancestor records the error too, so a root's ErrorList holds the errors of its
            // whole tree.
            ErrorList.Add(error);
            parentTracker?.RecordError(error);
            RegisterChange();
        }

        /// <summary>
        /// The new status goes down to every descendant first, with calledByParent set so they skip
        /// updating their ancestors. UpdateStatus then works out this tracker's status again from
        /// them, and that result is what the check against invalidCurrentStatuses sees.
        /// </summary>
        private void SetStatus(TaskStatus newStatus, bool calledByParent, TaskStatus invalidCurrentStatuses = TaskStatus.None, double? completionRatio = null)
        {
            if (HasChildTracker)
            {
                foreach (var child in childTrackers)
                    child.SetStatus(newStatus, true, invalidCurrentStatuses, completionRatio);

                UpdateStatus();
            }

            // A current status in the forbidden set stops the change; for example, MarkWaiting on
            // a Successful tracker only logs a debug message.
            if (((Enum)invalidCurrentStatuses).HasAny(Status))
            {
                Logger.LogDebug($"Task status cannot transition from {Status} to {newStatus}", this);
                return;
            }

            // The ratio is set before the status, so the 1 passed in by TryMarkSuccessful fills
            // the bar even for a leaf.
            if (completionRatio != null)
                SetCompletionRatio((double)completionRatio);

            Status = newStatus;

            // Going back to a status that has not ended clears EndTime, so ElapsedSeconds starts
            // counting again.
            switch (Status)
            {
                case TaskStatus.Cancelled:
                case TaskStatus.Failed:
                case TaskStatus.Successful:
                    EndTime = DateTime.Now;
                    break;

                default:
                    EndTime = null;
                    break;
            }

            // Only the tracker where the change began walks up the tree, so a failing leaf makes
            // every ancestor Failed as each one recalculates its status.
            if (HasParentTracker && !calledByParent)
                for (var ancestor = parentTracker; ancestor != null; ancestor = ancestor.parentTracker)
                    ancestor.UpdateStatus();

            RegisterChange();
        }

        /// <summary>
        /// Call this to start the timer. It starts by default when setting the status to TaskRunning.
        /// </summary>
        public void StartTimer()
        {
            StartTime = DateTime.Now;

            foreach (var child in childTrackers)
                child.StartTimer();
        }

        /// <summary>
        /// Waiting cannot replace an end state.
        /// </summary>
        public void MarkWaiting()
        {
            SetStatus(TaskStatus.Waiting, false, TaskStatus.Cancelled | TaskStatus.Failed | TaskStatus.Successful);
        }

        public void MarkRunning(double? counterValue = null)
        {
            SetStatus(TaskStatus.Running, false, TaskStatus.Cancelled | TaskStatus.Failed | TaskStatus.Successful, counterValue);

            // The timer starts only on the first MarkRunning; later Running marks keep the first
            // start time.
            if (StartTime == null)
                StartTimer();
        }

        /// <summary>
        /// No status is forbidden here, so cancelling can override even Successful or Failed.
        /// </summary>
        public void MarkCancelled()
        {
            SetStatus(TaskStatus.Cancelled, false);
        }

        public void MarkFailed()
        {
            SetStatus(TaskStatus.Failed, false, TaskStatus.Cancelled);
        }
        /// <summary>
        /// Checks the children first. Any failed child fails this tracker and any cancelled child
        /// cancels it, while a running child leaves it unchanged and returns false. Otherwise the
        /// status becomes Successful with a ratio of 1, unless it is already Cancelled or Failed.
        /// </summary>
        public bool TryMarkSuccessful()
        {
            var combinedTaskStatus = TaskStatus.None;
            foreach (var child in childTrackers)
                combinedTaskStatus |= child.Status;

            if (((Enum)combinedTaskStatus).HasFlag(TaskStatus.Failed))
            {
                MarkFailed();
                return false;
            }

            if (((Enum)combinedTaskStatus).HasFlag(TaskStatus.Cancelled))
            {
                MarkCancelled();
                return false;
            }

            if (((Enum)combinedTaskStatus).HasFlag(TaskStatus.Running))
                return false;

            SetStatus(TaskStatus.Successful, false, TaskStatus.Cancelled | TaskStatus.Failed, 1);
            return true;
        }
    }
}
