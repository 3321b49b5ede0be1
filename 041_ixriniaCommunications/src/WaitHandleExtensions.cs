/*
 * Turns a wait on a WaitHandle into a Task<bool> by registering a thread-pool wait instead of
 * blocking a thread. The task completes with true when the handle is signaled and with false when
 * the timeout passes first, and the registration is released once the task completes.
 */
namespace ixrinia.Communications
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines the <see cref="WaitHandleExtensions" />.
    /// </summary>
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// The WaitOneAsync.
        /// </summary>
        /// <param name="waitHandle">The waitHandle<see cref="WaitHandle"/>.</param>
        /// <param name="timeout">The timeout<see cref="TimeSpan"/>.</param>
        /// <returns>The <see cref="Task{bool}"/>.</returns>
        public static Task<bool> WaitOneAsync(this WaitHandle waitHandle, TimeSpan timeout)
        {
            if (waitHandle == null)
            {
                throw new ArgumentNullException("waitHandle");
            }

            // The task only ever receives a result and is never faulted or cancelled; TrySetResult
            // ignores any second call.
            var tcs = new TaskCompletionSource<bool>();
            // executeOnlyOnce is true, so the callback fires at most once; the timeout is given in
            // milliseconds, e.g. 5 seconds becomes 5000.
            var rwh = ThreadPool.RegisterWaitForSingleObject(
                waitHandle,
                (state, timedOut) => tcs.TrySetResult(!timedOut),
                null,
                (int)timeout.TotalMilliseconds,
                true);
            var t = tcs.Task;
            // Unregistering after completion frees the thread-pool registration; the handle itself
            // is not closed here and stays the caller's to close.
            t.ContinueWith((antecedent) => rwh.Unregister(null));
            return t;
        }

        /// <summary>
        /// The WaitOneAsync.
        /// </summary>
        /// <param name="waitHandle">The waitHandle<see cref="WaitHandle"/>.</param>
        /// <returns>The <see cref="Task{bool}"/>.</returns>
        public static Task<bool> WaitOneAsync(this WaitHandle waitHandle)
        {
            if (waitHandle == null)
            {
                throw new ArgumentNullException("waitHandle");
            }

            var tcs = new TaskCompletionSource<bool>();
            // With Timeout.Infinite, timedOut is never true, so this task can only complete with
            // true, and it never completes if the handle is not signaled.
            var rwh = ThreadPool.RegisterWaitForSingleObject(
                waitHandle,
                (state, timedOut) => tcs.TrySetResult(!timedOut),
                null,
                Timeout.Infinite,
                true);
            var t = tcs.Task;
            t.ContinueWith((antecedent) => rwh.Unregister(null));
            return t;
        }
    }
}
