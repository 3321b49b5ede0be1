using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ixrinia.Utilities
{
    public static class DispatcherAsyncExtensions
    {
        /// <summary>
        /// Runs an async callback on the dispatcher thread at Normal priority; the task ends when
        /// the callback's own task ends.
        /// </summary>
        public static Task InvokeAsync(this IDispatcher dispatcher, Func<Task> callback)
        {
            return dispatcher.InvokeAsync(callback, DispatcherPriority.Normal, CancellationToken.None).Unwrap();
        }
    }
}
