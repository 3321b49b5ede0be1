/*
 * Wraps a task for data binding. The constructor starts a watcher only if the task is still
 * running. Once the task ends, the watcher raises PropertyChanged for the status properties and
 * then for the group that fits the outcome. Every property reads the task directly, so its value
 * is current whenever it is read.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ixrinia.IDE
{
    /// <summary>
    /// Watches a task for a view: Result, IsCompleted and ErrorMessage can be bound, and a change
    /// is announced when the task ends.
    /// </summary>
    public sealed class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            // A task that has already finished needs no watcher, because bindings read its final
            // state at once.
            if (!task.IsCompleted)
            {
                // The watcher's task is not awaited. Its catch keeps a failure of the watched task
                // from escaping it.
                var _ = WatchTaskAsync(task);
            }
        }

        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
                // The fault is read through IsFaulted and ErrorMessage.
            }

            // The handler is read once, so all of the notifications go to the same subscribers.
            // With no subscriber, nothing is raised.
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, new PropertyChangedEventArgs(nameof(Status)));
            handler(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
            handler(this, new PropertyChangedEventArgs(nameof(IsNotCompleted)));
            // Only one group is raised: canceled, else faulted, else success. The success group
            // also raises Result, because Result now holds the task's value instead of the
            // default.
            if (task.IsCanceled)
            {
                handler(this, new PropertyChangedEventArgs(nameof(IsCanceled)));
            }
            else if (task.IsFaulted)
            {
                handler(this, new PropertyChangedEventArgs(nameof(IsFaulted)));
                handler(this, new PropertyChangedEventArgs(nameof(Exception)));
                handler(this, new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
            else
            {
                handler(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
                handler(this, new PropertyChangedEventArgs(nameof(Result)));
            }
        }

        public Task<TResult> Task { get; }

        /// <summary>
        /// The task's result once it has run to completion; the default value before.
        /// </summary>
        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default(TResult);

        public TaskStatus Status => Task.Status;

        public bool IsCompleted => Task.IsCompleted;

        public bool IsNotCompleted => !Task.IsCompleted;

        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;

        public bool IsCanceled => Task.IsCanceled;

        public bool IsFaulted => Task.IsFaulted;

        public AggregateException Exception => Task.Exception;

        /// <summary>
        /// Prefers the first inner exception's message, so a single failure shows its own text
        /// rather than the aggregate's. It is null while the task has not faulted.
        /// </summary>
        public string ErrorMessage => Task.Exception?.InnerException?.Message ?? Task.Exception?.Message;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
