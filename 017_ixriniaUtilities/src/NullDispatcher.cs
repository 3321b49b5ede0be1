/*
 * Most requests run at once on the calling thread, so code written against IDispatcher works
 * without a UI thread. Priorities passed in are ignored. The Run overloads that take a Func<Task>
 * start the task on the thread pool and block until it ends. Exceptions wrapped by DynamicInvoke
 * or by task waiting are unwrapped and rethrown with their own stack trace.
 */
using System.Windows.Threading;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Dispatches invokes normally, without requiring a dispatcher (there is no UI).
	/// </summary>
	public class NullDispatcher : IDispatcher
	{
		public static NullDispatcher Instance { get; } = new NullDispatcher();

		public virtual bool CheckAccess()
		{
			return true;
		}

		/// <summary>
		/// Executes the specified delegate synchronously on the thread the Dispatcher is associated with.
		/// </summary>
		public virtual void Invoke(Action action)
		{
			action();
		}

		public T Invoke<T>(Func<T> func, DispatcherPriority priority)
		{
			// The priority argument is dropped. The call goes through the Delegate overload, so a
			// fault in func comes back unwrapped.
			return (T)Invoke((Delegate)func, DispatcherPriority.Normal);
		}

		public virtual object Invoke(Delegate method, params object[] args)
		{
			try
			{
				return method.DynamicInvoke(args);
			}
			catch (TargetInvocationException ex)
			{
				// This rethrows the delegate's own exception rather than the
				// TargetInvocationException wrapper. Throw always throws, so the return below is
				// never reached.
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				return null;
			}
		}

		public virtual object Invoke(Delegate method, DispatcherPriority priority, params object[] args)
		{
			return Invoke(method, args);
		}

		/// <summary>
		/// Executes the specified delegate synchronously on the thread the Dispatcher is associated with.
		/// </summary>
		public void BeginInvoke(Delegate method, params object[] args)
		{
			try
			{
				// Despite its name, this runs the delegate synchronously before returning.
				method.DynamicInvoke(args);
			} catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
		}

		public void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
		{
			BeginInvoke(method, args);
		}

		public void RunAsync(Func<Task> taskFunc)
		{
			Run(taskFunc, CancellationToken.None);
		}

		public void Run(Action task)
		{
			task.Invoke();
		}

		public T Run<T>(Func<T> func)
		{
			return func.Invoke();
		}

		public void Run(Func<Task> taskFunc, CancellationToken cancellationToken)
		{
			try
			{
				var task = Task.Run(taskFunc, cancellationToken);
				WaitTask(task, cancellationToken);
			}
			catch (AggregateException ex)
			{
				ExceptionDispatchInfo.Capture(ex.Flatten().InnerException).Throw();
			}
		}

		public T Run<T>(Func<Task<T>> taskFunc, CancellationToken cancellationToken)
		{
			try
			{
				var task = Task.Run(taskFunc, cancellationToken);
				WaitTask(task, cancellationToken);
				// Result is read only after WaitTask has returned, so a faulted task has already
				// thrown by this point.
				return task.Result;
			}
			catch (AggregateException ex)
			{
				ExceptionDispatchInfo.Capture(ex.Flatten().InnerException).Throw();
				return default(T);
			}
		}

		public Task InvokeAsync(Action callback, DispatcherPriority priority, CancellationToken cancellationToken)
		{
			// The callback runs before the task is created, so its exceptions reach the caller
			// directly instead of through the returned task.
			callback();
			return Task.FromResult(true);
		}

		public Task<T> InvokeAsync<T>(Func<T> callback, DispatcherPriority priority, CancellationToken cancellationToken)
		{
			return Task.FromResult(callback());
		}

		public void Yield()
		{
			//NOP
		}

		public void Yield(DispatcherPriority priority)
		{
			//NOP
		}

		private void WaitTask(Task task, CancellationToken token)
		{
			try
			{
				// If the token is cancelled, Wait throws OperationCanceledException without
				// waiting for the task to finish.
				task.Wait(token);
			} catch (AggregateException ex)
			{
				ExceptionDispatchInfo.Capture(ex.Flatten().InnerException).Throw();
			}
		}
	}
}
