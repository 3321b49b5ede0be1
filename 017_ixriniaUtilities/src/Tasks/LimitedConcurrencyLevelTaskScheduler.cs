using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Tasks
{
    /// <summary>
    /// Provides a task scheduler that ensures a maximum concurrency level while
    /// running on top of the thread pool.
    /// </summary>
    /// <see href="https://msdn.microsoft.com/en-us/library/ee789351.aspx"/>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Whether the current thread is processing work items.
        /// </summary>
        [ThreadStatic] private static bool s_CurrentThreadIsProcessingItems;

        /// <summary>
        /// The maximum degree of parallelism we want to allow.
        /// </summary>
        private readonly int m_MaxDegreeOfParallelism;

        /// <summary>
        /// The list of tasks to be executed
        /// </summary>
        private readonly LinkedList<Task> m_Tasks = new();

        /// <summary>
        /// The number of threads that are currently processing work items.
        /// </summary>
        private int m_DelegatesQueuedOrRunning;

        /// <summary>
        /// Initializes an instance of the Tasks.LimitedConcurrencyLevelTaskScheduler class with the specified degree of parallelism.
        /// </summary>
        /// <param name="maxDegreeOfParallelism">The maximum degree of parallelism provided by this scheduler.</param>
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            // Zero or a negative value could never start a worker, so such values are rejected.
            if(maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            m_MaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        /// <summary>The maximum concurrency level allowed by this scheduler.</summary>
        public sealed override int MaximumConcurrencyLevel => m_MaxDegreeOfParallelism;

        /// <summary>
        /// Queues a task to the scheduler.
        /// </summary>
        /// <param name="task">The task to be queued.</param>
        protected sealed override void QueueTask(Task task)
        {
            // Add the task to the list of tasks to be processed.  If there aren't enough
            // delegates currently queued or running to process tasks, schedule another.
            lock(m_Tasks)
            {
                m_Tasks.AddLast(task);
                // The limit has been reached, so a worker that is already running will pick up
                // this task.
                if(m_DelegatesQueuedOrRunning >= m_MaxDegreeOfParallelism) return;

                // The count is raised under the lock before the work item is queued, so two
                // callers can never go over the limit.
                ++m_DelegatesQueuedOrRunning;
                NotifyThreadPoolOfPendingWork();
            }
        }

        /// <summary>
        /// Informs the ThreadPool that there's work to be executed for this scheduler.
        /// </summary>
        private void NotifyThreadPoolOfPendingWork()
        {
            // Each work item drains the shared list and is counted as one slot until it exits.
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                // Note that the current thread is now processing work items.
                // This is necessary to enable inlining of tasks into this thread.
                s_CurrentThreadIsProcessingItems = true;
                try
                {
                    // Process all available items in the queue.
                    while(true)
                    {
                        Task item;
                        lock(m_Tasks)
                        {
                            // When there are no more items to be processed,
                            // note that we're done processing, and get out.
                            if(m_Tasks.Count == 0)
                            {
                                // The count is lowered inside the same lock that checks for
                                // emptiness, so a QueueTask that comes in at the same time will
                                // either see this worker or start a new one.
                                --m_DelegatesQueuedOrRunning;
                                break;
                            }

                            // Get the next item from the queue
                            item = m_Tasks.First.Value;
                            // Tasks are taken in FIFO order; TryDequeue can pull a task out of the
                            // middle when it is run inline.
                            m_Tasks.RemoveFirst();
                        }

                        // Execute the task we pulled out of the queue
                        TryExecuteTask(item);
                    }
                }
                // We're done processing items on the current thread
                finally { s_CurrentThreadIsProcessingItems = false; }
            }, null);
        }

        /// <summary>
        /// Attempts to execute the specified task on the current thread..
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // If this thread isn't already processing a task, we don't support inlining
            if(!s_CurrentThreadIsProcessingItems) return false;

            // If the task was previously scheduled, remove it from the queue.
            // Then, execute the task on this thread.
            // Otherwise, just run the task.
            return taskWasPreviouslyQueued ? TryDequeue(task) && TryExecuteTask(task) : TryExecuteTask(task);
        }

        /// <summary>Attempts to remove a previously scheduled task from the scheduler.</summary>
        /// <param name="task">The task to be removed.</param>
        protected sealed override bool TryDequeue(Task task)
        {
            // Returns false when a worker has already taken the task, so TryExecuteTaskInline will
            // not run it a second time.
            lock(m_Tasks) return m_Tasks.Remove(task);
        }

        /// <summary>Gets an enumerable of the tasks currently scheduled on this scheduler.</summary>
        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            var lockTaken = false;
            try
            {
                // The live list is returned only while the lock is held; when the lock is busy,
                // NotSupportedException tells the debugger that no snapshot is available.
                Monitor.TryEnter(m_Tasks, ref lockTaken);
                
                if(lockTaken) 
                    return m_Tasks;
                throw new NotSupportedException();
            }
            finally { if(lockTaken) Monitor.Exit(m_Tasks); }
        }
    }
}
