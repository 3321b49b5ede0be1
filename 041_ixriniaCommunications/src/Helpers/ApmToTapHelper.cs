/*
 * Adapts a Task<T> to the Begin/End pattern, so task-based code can serve callers that expect
 * IAsyncResult.
 */
using System;
using System.Threading.Tasks;

namespace ixrinia.Communications.Helpers
{
	#region ApmToTapHelper
	public static class ApmToTapHelper
	{
		#region public static methods
		public static IAsyncResult ToBegin<T>(Task<T> task, AsyncCallback callback, object state)
		{
			// A new task is made because AsyncState has to be the caller's state object, and the
			// state of an existing task cannot be replaced.
			var tcs = new TaskCompletionSource<T>(state);
			task.ContinueWith(t =>
			{
				if (t.IsFaulted)
					tcs.TrySetException(t.Exception.InnerExceptions);
				else if (t.IsCanceled)
					tcs.TrySetCanceled();
				else
					tcs.TrySetResult(t.Result);
				callback?.Invoke(tcs.Task);
			}, TaskScheduler.Default);
			return tcs.Task;
		}
		public static T ToEnd<T>(IAsyncResult result)
		{
			// GetResult rethrows the first inner exception itself instead of an
			// AggregateException.
			return ((Task<T>)result).GetAwaiter().GetResult();
		}
		#endregion
	}
	#endregion
}
