/*
 * Runs a plain IEnumerator as a task by stepping it by hand rather than passing it straight to
 * Unity. Each yielded value is handled by type: nested IEnumerators run recursively, yielded
 * ITasks are attached as sub-trackers and executed inline, yielded ProgressTrackers are only
 * attached, and anything else is passed on. An exception in any step is logged, recorded and marks
 * the tracker failed, and End stops every nesting level through one shared flag.
 */
using System;
using System.Collections;

namespace Dravinor.Tasks
{
    /// <summary>
    ///     Wraps a bare coroutine into <see cref="ITask" />, including its <see cref="ProgressTracker" />,
    ///     which allows the coroutine work to be tracked and interacted with.
    /// </summary>
    public class BareCoroutineTask : DefaultTaskImpl
    {
        /// <summary>
        /// The top-level enumerator; only its completion calls End.
        /// </summary>
        private readonly IEnumerator coroutine;
        /// <summary>
        /// Set by End and checked by every nesting level of ExecuteCoroutine, so ending the task
        /// stops nested coroutines at their next step.
        /// </summary>
        private bool internalCoroutineEnded;

        public BareCoroutineTask( IEnumerator iEnumerator, string description = null, double? progressScale = null )
        {
            coroutine = iEnumerator;
            Progress  = new ProgressTracker( description, "", this );

            // An optional scale is applied to the new tracker's counter through ScaleCounter.
            if ( progressScale.HasValue )
            {
                Progress.ScaleCounter( progressScale.Value );
            }
        }

        protected override void End()
        {
            // The flag is raised before the base End so the stepping loop exits at its next check.
            internalCoroutineEnded = true;
            base.End();
        }

        public override IEnumerator Execute()
        {
            // A root tracker is marked running at once; a sub-tracker waits frame by frame until
            // its status leaves Waiting.
            if ( !Progress.HasParentTracker )
            {
                Progress.MarkRunning();
            }
            else
            {
                while ( Progress.Status == TaskStatus.Waiting )
                {
                    yield return null;
                }
            }

            yield return ExecuteCoroutine( coroutine );
        }

        /// <summary>
        /// Steps one enumerator until it finishes or the task ends; nested calls share
        /// internalCoroutineEnded, and only the top-level enumerator's completion ends the task.
        /// </summary>
        private IEnumerator ExecuteCoroutine( IEnumerator coroutine )
        {
            var coroutineCompleted = false;

            while ( !internalCoroutineEnded && !coroutineCompleted )
            {
                object current = null;

                try
                {
                    if ( coroutine.MoveNext() )
                    {
                        current = coroutine.Current;
                    }
                    else
                    {
                        coroutineCompleted = true;

                        // A finished nested enumerator just returns control to its caller's loop.
                        if ( ReferenceEquals( coroutine, this.coroutine ) )
                        {
                            End();
                        }
                    }
                }
                catch ( Exception exception )
                {
                    // The failure ends the whole task, not just this nesting level, because End
                    // sets the shared flag.
                    current            = null;
                    coroutineCompleted = true;
                    Logger.LogError( exception, this );
                    Progress.RecordError( exception.Message );
                    Progress.MarkFailed();
                    End();
                }

                // A yielded null, meaning wait one frame, is passed on so the loop waits a frame
                // before advancing again.
                if ( current != null )
                {
                    if ( current is ITask task )
                    {
                        // The sub-task's tracker is attached first so its progress counts toward
                        // this task, then its Execute runs before stepping resumes.
                        Progress.AddSubTracker( task.Progress );
                        yield return task.Execute();
                    }
                    else if (current is IEnumerator iEnumerator)
                    {
                        yield return ExecuteCoroutine( iEnumerator );
                    }
                    else if ( current is ProgressTracker progressTracker )
                    {
                        // A yielded tracker is only attached, not waited on, and stepping
                        // continues in the same frame.
                        Progress.AddSubTracker( progressTracker );
                    }
                    else
                    {
                        // Other values, such as WaitForSeconds, go to whatever runs this
                        // coroutine.
                        yield return current;
                    }
                }
                else if ( !coroutineCompleted )
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each conversion or chaining call wraps this task in a new SequentialTask or ParallelTask
        /// and returns that composite, not this task.
        /// </summary>
        public SequentialTask ToSequentialTask()
            => new SequentialTask( this );

        public ParallelTask ToParallelTask()
            => new ParallelTask( this );


        public SequentialTask Then( ITask nextTask ) => ToSequentialTask().Then( nextTask );

        public ParallelTask And( ITask concurrentTask ) => ToParallelTask().And( concurrentTask );

        public CoroutineTask Then( Action action ) => ToSequentialTask().Then( action );
        public CoroutineTask Then( Action<TaskStatus> action ) => ToSequentialTask().Then( action );

        /// <summary>
        /// Scales the existing tracker's counter and returns this task for chaining.
        /// </summary>
        public BareCoroutineTask ScaleProgress( double scale )
        {
            Progress.ScaleCounter( scale );
            return this;
        }
    }
}
