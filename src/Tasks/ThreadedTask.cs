using Dravinor.Base;
using System.Collections;
using System;

namespace Dravinor.Tasks
{
    /// <summary>
    /// Generic class that executes a long running function and then passes the 
    /// resulting value to another function to be executed in the main thread.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    #nullable enable
    public class ThreadedTask<TResult> : DefaultTaskImpl
    {
        /// <summary>
        /// Function to be called in another thread.
        /// </summary>
        private readonly Func<TResult> threadedFunction;

        /// <summary>
        /// Function with result of threaded function should be called in main UnityThread.
        /// </summary>
        private readonly Func<TResult>? nonthreadedFunction;

        /// <summary>
        /// The default result that will be returned by Result property.
        /// </summary>
        private readonly TResult? defaultResult;

        /// <summary>
        /// Executes a function in another thread and a subsequent function in the main thread.
        /// </summary>
        /// <param name="threadedFunction">Function to be executed in another thread.</param>
        /// <param name="defaultResult">The result reported until the threaded function returns, and when it fails.</param>
        /// <param name="description">Description shown in process left panel.</param>
        public static ThreadedTask<TResult> Run(
            Func<TResult> threadedFunction,
            TResult? defaultResult = default(TResult),
            string? description = null)
        {
            // Start is called before returning, so the caller gets a task that is already started.
            var threadedTask = new ThreadedTask<TResult>(threadedFunction, defaultResult, description);
            threadedTask.Start();
            return threadedTask;
        }

        /// <summary>
        /// Executes a function in another thread and a subsequent function in the main thread.
        /// </summary>
        /// <param name="threadedFunction">Function to be executed in another thread.</param>
        /// <param name="nonthreadedFunction">Function to be executed in the main thread right after threaded function if it is loaded successfully.</param>
        /// <param name="description">Description shown in process left panel.</param>
        public static ThreadedTask<TResult> Run(
            Func<TResult> threadedFunction,
            Func<TResult>? nonthreadedFunction,
            string? description = null)
        {
            var threadedTask = new ThreadedTask<TResult>(threadedFunction, nonthreadedFunction, description);
            threadedTask.Start();
            return threadedTask;
        }

        /// <summary>
        /// The result of threaded function called.
        /// </summary>
        /// <remarks>
        /// No result would be updated until the function is called. Result is set to the default value when this function throws an exception.
        /// </remarks>
        /// <value>The result of function called.</value>
        public TResult Result { get; private set; } = default(TResult);

        /// <summary>
        /// Executes a function in another thread and optionally
        /// another function in the main thread.
        /// </summary>
        /// <param name="threadedFunction">Function to be executed in another thread.</param>
        /// <param name="defaultResult">The result reported until the threaded function returns, and when it fails.</param>
        /// <param name="description">Description shown in process left panel.</param>
        public ThreadedTask(
            Func<TResult> threadedFunction,
            TResult? defaultResult = default(TResult),
            string? description = null)
        {
            this.threadedFunction = threadedFunction;
            this.nonthreadedFunction = null;
            this.defaultResult = defaultResult;
            Progress = new ProgressTracker(description, "", this, ProgressTracker.AggregationMethod.Total);
        }

        /// <summary>
        /// Executes a function in another thread and optionally
        /// another function in the main thread.
        /// </summary>
        /// <param name="threadedFunction">Function to be executed in another thread.</param>
        /// <param name="nonthreadedFunction">Function to be executed in the main thread right after function in @threadedFunction.</param>
        /// <param name="description">Description shown in process left panel.</param>
        public ThreadedTask(
            Func<TResult> threadedFunction,
            Func<TResult>? nonthreadedFunction,
            string? description = null)
        {
            this.threadedFunction = threadedFunction;
            this.nonthreadedFunction = nonthreadedFunction;
            this.defaultResult = default(TResult);
            Progress = new ProgressTracker(description, "", this, ProgressTracker.AggregationMethod.Total);
        }

        /// <summary>
        /// Executes this task as a Coroutine.
        /// </summary>
        /// <returns>Coroutine execution.</returns>
        public override IEnumerator Execute()
        {
            // Resets Result before the early exit, so an ended task still reports defaultResult
            // and not a value from an earlier run.
            Result = defaultResult!;

            // A task that has already ended, for example one cancelled while queued, is closed
            // without being marked running.
            if (Progress.IsEnded)
            {
                End();
                yield break;
            }
            
            // Marks the task running before any work, so progress listeners see the Running state
            // before success or failure.
            Progress.MarkRunning();
            var work = global::System.Threading.Tasks.Task.Run(threadedFunction);
            while (!work.IsCompleted)
            {
                yield return null;
            }
            try
            {
                var threadedResult = work.GetAwaiter().GetResult();

                // Run function in Unity main thread if provided
                if (nonthreadedFunction != null)
                {
                    // Runs on the Unity main thread because coroutines resume there. The call may
                    // safely use Unity objects.
                    Result = nonthreadedFunction();
                }
                else
                {
                    Result = threadedResult;
                }

                // Uses the Try form because the tracker may already be in an end state, which it
                // is left to keep.
                Progress.TryMarkSuccessful();
            }
            catch (Exception exception)
            {
                // The error message is recorded before MarkFailed, so listeners see the reason
                // once the state turns to failed.
                Progress.RecordError(exception.Message);
                Progress.MarkFailed();
            }

            // End runs on both success and failure, so the owning queue can release this task's
            // flags.
            End();
            yield break;
        }
        
        public SequentialTask ToSequentialTask() => new SequentialTask(this);
        
        public ParallelTask ToParallelTask() => new ParallelTask(this);
    }
}
