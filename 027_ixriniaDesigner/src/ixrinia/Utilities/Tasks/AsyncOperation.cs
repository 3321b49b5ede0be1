using System;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;

namespace ixrinia.Utilities.Tasks
{
    /// <summary>
    /// Runs one kind of asynchronous query at a time and reports its end through events: a result
    /// through TaskSucceeded, a fault through TaskFailing (a handler sets Handled once it has dealt
    /// with it; an unhandled fault is traced). A cancelled run reports nothing. IsPending is true
    /// from the start of the latest run until it ends.
    /// </summary>
    public class AsyncOperation<T>
    {
        public class TaskEventArgs : EventArgs
        {
            public TaskEventArgs(Task<T> task, Exception exception)
            {
                Task = task;
                Exception = exception;
            }

            public Task<T> Task { get; }

            /// <summary>
            /// The fault of a failed run (the single inner exception of the task's
            /// AggregateException); null on success.
            /// </summary>
            public Exception Exception { get; }

            public bool Handled { get; set; }
        }

        private readonly object m_Lock = new object();
        private CancellationTokenSource m_Cancellation;
        private int m_Generation;
        private int m_PendingGeneration = -1;

        public event EventHandler<TaskEventArgs> TaskSucceeded;

        public event EventHandler<TaskEventArgs> TaskFailing;

        public bool IsPending
        {
            get { lock (m_Lock) return m_PendingGeneration == m_Generation; }
        }

        /// <summary>
        /// Starts a run. cancelRunning cancels the token of the run still going; discardRunning
        /// drops whatever that run ends with, so only the latest run reports.
        /// </summary>
        public async Task StartAsync(Func<CancellationToken, Task<T>> function, bool cancelRunning, bool discardRunning)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            int generation;
            lock (m_Lock)
            {
                if (cancelRunning)
                    m_Cancellation?.Cancel();
                m_Cancellation = cancellation;
                generation = ++m_Generation;
                m_PendingGeneration = generation;
            }

            Task<T> task;
            try
            {
                task = function(cancellation.Token);
                await task;
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                task = null;
            }
            catch (Exception e)
            {
                task = Task.FromException<T>(e);
            }

            lock (m_Lock)
            {
                bool latest = generation == m_Generation;
                if (latest)
                    m_PendingGeneration = -1;
                if (task == null || cancellation.IsCancellationRequested || (!latest && discardRunning))
                    return;
            }

            if (task.Status == TaskStatus.RanToCompletion)
            {
                TaskSucceeded?.Invoke(this, new TaskEventArgs(task, null));
                return;
            }

            Exception exception = task.Exception?.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception;
            var args = new TaskEventArgs(task, exception);
            TaskFailing?.Invoke(this, args);
            if (!args.Handled)
                DebugSingleton.Trace(LogCategory.Designer, "Unhandled error '{0}' in an asynchronous operation.", exception?.Message);
        }

        /// <summary>
        /// Cancels the running run; it then reports nothing and IsPending turns false.
        /// </summary>
        public void Cancel()
        {
            lock (m_Lock)
            {
                m_Cancellation?.Cancel();
                m_Cancellation = null;
                m_Generation++;
                m_PendingGeneration = -1;
            }
        }
    }
}
