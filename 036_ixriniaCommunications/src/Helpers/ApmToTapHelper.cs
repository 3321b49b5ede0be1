/*
 * Adapts a Task<T> to the Begin/End pattern: ToBegin returns an IAsyncResult holding the caller's
 * state, and ToEnd unwraps its result.
 */
using System;
using System.Threading.Tasks;

namespace ixrinia.Communications.Helpers
{
    public static class ApmToTapHelper
    {
        public static IAsyncResult ToBegin<T>(Task<T> task, AsyncCallback callback, object state)
        {
            var tcs = new TaskCompletionSource<T>(state);
            task.ContinueWith( t => {
               if (t.IsFaulted)
                   tcs.TrySetException(t.Exception.InnerExceptions);
               else if (t.IsCanceled)
                   tcs.TrySetCanceled();
               else
                   tcs.TrySetResult(t.Result);
                // The callback runs only after the proxy task has completed, so calling ToEnd
                // inside it never blocks; a fault keeps every inner exception.
                callback?.Invoke(tcs.Task);
            }, TaskScheduler.Default);
            return tcs.Task;
        }

        public static T ToEnd<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }
    }
}
