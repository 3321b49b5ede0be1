using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ixrinia.Utilities;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	///     Implements an <see cref="IDispatcher" /> that works against a WPF <see cref="Dispatcher" />.
	/// </summary>
	public class ApplicationDispatcher : IDispatcher
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="ApplicationDispatcher" /> class.
		/// </summary>
		/// <param name="dispatcher">The WPF <see cref="Dispatcher" />.</param>
		public ApplicationDispatcher(Dispatcher dispatcher)
		{
			m_Dispatcher = dispatcher;
		}

		#region IDispatcher Members

		/// <summary>
		///     Determines whether the calling thread is the thread associated with this <see cref="IDispatcher" />.
		/// </summary>
		/// <returns>
		///     <c>true</c> if the calling thread is the thread associated with this <see cref="IDispatcher" />; otherwise,
		///     <c>false</c>.
		/// </returns>
		public bool CheckAccess()
		{
			return m_Dispatcher.CheckAccess();
		}

		/// <summary>
		///     Executes the specified delegate synchronously on the thread the <see cref="IDispatcher" /> is associated with.
		/// </summary>
		/// <param name="action">A delegate to a method that takes no arguments and does not return a value.</param>
		[DebuggerHidden]
		public void Invoke(Action action)
		{
			// An empty array gives DynamicInvoke no arguments, matching a parameterless Action.
			Invoke(action, new object[0]);
		}

		/// <summary>
		///     Executes the specified delegate synchronously with the specified arguments on the thread the
		///     <see cref="IDispatcher" /> is associated with.
		/// </summary>
		/// <param name="method">A delegate to a method that takes parameters specified in <paramref name="args" />.</param>
		/// <param name="args">An array of objects to pass as arguments to the given method.</param>
		/// <returns></returns>
		[DebuggerHidden]
		public object Invoke(Delegate method, params object[] args)
		{
			return Invoke(method, DispatcherPriority.Normal, args);
		}

		/// <summary>
		///     Executes the specified delegate synchronously on the thread the <see cref="IDispatcher" /> is associated
		///     with with the given priority.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="func">A delegate to a method that takes no arguments and does not return a value.</param>
		/// <param name="priority">The priority.</param>
		/// <returns></returns>
		[DebuggerHidden]
		public T Invoke<T>(Func<T> func, DispatcherPriority priority)
		{
			// The cast to Delegate selects the overload with no arguments. A stored exception is
			// thrown before the result is cast to T.
			return (T) Invoke((Delegate) func, priority);
		}

		/// <summary>
		///     Executes the specified delegate synchronously with the specified arguments on the thread the
		///     <see cref="IDispatcher" /> is associated with.
		/// </summary>
		/// <param name="method">A delegate to a method that takes parameters specified in <paramref name="args" />.</param>
		/// <param name="priority">The priority to invoke the method with.</param>
		/// <param name="args">An array of objects to pass as arguments to the given method.</param>
		/// <returns></returns>
		[DebuggerHidden]
		public object Invoke(Delegate method, DispatcherPriority priority, params object[] args)
		{
			var payload = new InvokePayload(method, args);
			// InvokeRedirect catches every exception from the delegate and stores it on the
			// payload, so the dispatcher call itself returns normally with null. The exception is
			// rethrown below on the calling thread.
			var returnValue = m_Dispatcher.Invoke(InvokeIndirectFunc, priority, payload);

			// Use exception dispatch info, to preserve the original exception's stack trace (if any).
			if (payload.ExceptionDispatchInfo != null)
				payload.ExceptionDispatchInfo.Throw();

			return returnValue;
		}

		/// <summary>
		///     Executes the specified delegate asynchronously on the thread the
		///     <see cref="IDispatcher" /> is associated with.
		/// </summary>
		/// <param name="method"></param>
		/// <param name="args"></param>
		[DebuggerHidden]
		public void BeginInvoke(Delegate method, params object[] args)
		{
			this.BeginInvoke(method, DispatcherPriority.Normal, args);
		}

		/// <summary>
		///     Executes the specified delegate asynchronously with the specified arguments on the thread the
		///     <see cref="ApplicationDispatcher" /> is associated with.
		/// </summary>
		/// <param name="method">A delegate to a method that takes parameters specified in <paramref name="args" />.</param>
		/// <param name="priority">The priority to invoke the method with.</param>
		/// <param name="args">An array of objects to pass as arguments to the given method.</param>
		[DebuggerHidden]
		public void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
		{
			InvokePayload payload = new InvokePayload(method, args);
			m_Dispatcher.BeginInvoke(priority, new Action(() => { InvokeRedirect(payload); payload.ExceptionDispatchInfo?.Throw(); }));
		}

        /// <summary>
		///     Run the provided task on a worker thread allowing prevent the user interface from becoming non-responsive
		/// </summary>
		/// <param name="taskFunc">Async Task</param>
        [DebuggerHidden]
		public void RunAsync(Func<Task> taskFunc)
		{
            // The task is not kept, so its completion and any fault are never reported to the
            // caller.
            Task.Run(taskFunc);
		}

		/// <summary>
		///     Run the provided action on a separate thread while allowing inbound messages to be processed.
		/// </summary>
		/// <param name="action">Action to execute.</param>
		[DebuggerHidden]
		public void Run(Action action)
		{
			Task task = StartLongRunningTask(state => action(), null);

			// when operation terminates, the push-frame will exit without processing
			// any more message loop messages.
			WaitAndProcessMessages(task);
		}

		/// <summary>
		///     Run the provided function and return the result on a separate thread while allowing inbound messages to be
		///     processed.
		/// </summary>
		/// <typeparam name="T">The type returned from the function</typeparam>
		/// <param name="func">The function to execute</param>
		/// <returns>The result of the function</returns>
		[DebuggerHidden]
		public T Run<T>(Func<T> func)
		{
			Task<T> task = StartLongRunningTask(state => func(), null);

			// when operation terminates, the push-frame will exit without processing
			// any more message loop messages.
			WaitAndProcessMessages(task);

			// Faults, cancellation and shutdown have already thrown above, so the task completed
			// successfully. Result neither blocks nor wraps an exception here.
			return task.Result;
		}

		/// <summary>
		/// Run the provided task on a worker thread allowing prevent the user interface from becoming non-responsive
		/// </summary>
		/// <param name="taskFunc">Async Task</param>
		/// <param name="cancellationToken">If the task should be cancelled</param>
		[DebuggerHidden]
		public void Run(Func<Task> taskFunc, CancellationToken cancellationToken)
		{
			// Task.Run unwraps the returned task, so completion waits for the asynchronous work.
			// If the token is already canceled, taskFunc never runs.
			Task task = Task.Run(taskFunc, cancellationToken);
            // when operation terminates, the push-frame will exit without processing
            // any more message loop messages.
            WaitAndProcessMessages(task, cancellationToken);
		}

		/// <summary>
		/// Run the provided task on a worker thread allowing prevent the user interface from becoming non-responsive
		/// </summary>
		/// <param name="taskFunc">Async Task</param>
		/// <param name="cancellationToken">If the task should be cancelled</param>
		[DebuggerHidden]
		public T Run<T>(Func<Task<T>> taskFunc, CancellationToken cancellationToken)
		{
			Task<T> task = Task.Run(taskFunc, cancellationToken);
			// when operation terminates, the push-frame will exit without processing
			// any more message loop messages.
			WaitAndProcessMessages(task, cancellationToken);
			return task.Result;
		}

		[DebuggerHidden]
		public Task InvokeAsync(Action callback, DispatcherPriority priority, CancellationToken cancellationToken)
		{
			// A callback exception faults the returned task instead of going through the payload
			// capture.
			return m_Dispatcher.InvokeAsync(callback, priority, cancellationToken).Task;
		}

		[DebuggerHidden]
		public Task<T> InvokeAsync<T>(Func<T> callback, DispatcherPriority priority, CancellationToken cancellationToken)
		{
			return m_Dispatcher.InvokeAsync(callback, priority, cancellationToken).Task;
		}

		/// <summary>
		///     Processes all UI messages currently in the message queue.
		/// </summary>
		public void Yield()
		{
			Yield(DispatcherPriority.Background);
		}

		/// <summary>
		///     Processes all messages in the message queue at or above the priority specified.
		/// </summary>
		/// <param name="priority">Specifies the set of operations to be processed.</param>
		public void Yield(DispatcherPriority priority)
		{
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(priority, new Action(() => frame.Continue = false));
			Dispatcher.PushFrame(frame);
		}

		[DebuggerHidden]
		void WaitAndProcessMessages(Task task, CancellationToken? cancellationToken = null)
		{
			DispatcherFrame frame = new DispatcherFrame();

			// The continuation ends the nested loop whichever way the task finishes: completed,
			// faulted or canceled.
			task.ContinueWith((previousTask, state) => frame.Continue = false, (object) TaskContinuationOptions.ExecuteSynchronously);
			// PushFrame runs a nested message loop on the calling thread's dispatcher, not
			// necessarily m_Dispatcher. Windows keep painting and taking input while waiting, so
			// other handlers can run re-entrantly before this returns.
			Dispatcher.PushFrame(frame);

			// During shutdown PushFrame can return before the task has finished. The task may
			// still be running, so its result must not be read.
			if (Dispatcher.CurrentDispatcher.HasShutdownStarted)
				throw new OperationCanceledException();

			// Only the first inner exception is rethrown, with its original stack trace. Any
			// further inner exceptions of the AggregateException are dropped.
			if (task.IsFaulted && task.Exception != null)
			{
				if (task.Exception.InnerException != null)
					ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
				else
					ExceptionDispatchInfo.Capture(task.Exception).Throw();
			}

			if (task.IsCanceled)
			{
				// The caller's token is used when it was signalled, so the exception carries that
				// token. Cancellation from any other source becomes a plain
				// OperationCanceledException.
				if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested)
					cancellationToken.Value.ThrowIfCancellationRequested();
				else
					throw new OperationCanceledException();
			}
		}

		#endregion

		/// <summary>
		/// The delegate is created once and shared. Its single InvokePayload parameter makes the
		/// dispatcher pass the payload as the only argument.
		/// </summary>
		static Func<InvokePayload, object> InvokeIndirectFunc { get; } = InvokeRedirect;

		static object InvokeRedirect(InvokePayload payload)
		{
			// The captured exception is written to the payload for the caller to read after a
			// synchronous Invoke. On the BeginInvoke path it is rethrown on the dispatcher thread.
			return InvokeAndUnwrapException(payload.Method, payload.Args, exceptionDispatchInfo => payload.ExceptionDispatchInfo = exceptionDispatchInfo);
		}

		static object InvokeAndUnwrapException(Delegate method, object[] args, Action<ExceptionDispatchInfo> handleException)
		{
			try
			{
				// DynamicInvoke wraps anything the target throws in TargetInvocationException. A
				// wrong argument count or type is thrown directly and reaches the general handler.
				return method.DynamicInvoke(args);
			}
			catch (TargetInvocationException exception)
			{
				// unwrap TargetInvocationException, as this is uninteresting to calling code:
				// (see http://stackoverflow.com/questions/2411392/litetargetinvocationexception-catching-inner-exception)
				handleException(ExceptionDispatchInfo.Capture(exception.InnerException));

				// This null is never returned to callers of Invoke, because they throw the stored
				// exception first.
				return null;
			}
			catch (Exception exception)
			{
				handleException(ExceptionDispatchInfo.Capture(exception));
				return null;
			}
		}

		Task StartLongRunningTask(Action<object> action, object state)
		{
			// LongRunning asks for a dedicated thread instead of a pool thread. HideScheduler
			// makes work started inside the action use the default scheduler, and DenyChildAttach
			// stops child tasks from delaying completion.
			return Task.Factory.StartNew(action, state,
				TaskCreationOptions.LongRunning 
				|TaskCreationOptions.DenyChildAttach 
				|TaskCreationOptions.HideScheduler);
		}

		Task<T> StartLongRunningTask<T>(Func<object, T> action, object state)
		{
			return Task.Factory.StartNew(action, state,
				TaskCreationOptions.LongRunning 
				|TaskCreationOptions.DenyChildAttach 
				|TaskCreationOptions.HideScheduler);
		}

		class InvokePayload
		{
			public InvokePayload(Delegate method, object[] args)
			{
				Method = method;
				Args = args;
			}

			public Delegate Method { get; }
			public object[] Args { get; }

			/// <summary>
			/// This is set on the dispatcher thread and read by the caller once the synchronous
			/// Invoke has returned, or by BeginInvoke's callback once the delegate has run.
			/// </summary>
			public ExceptionDispatchInfo ExceptionDispatchInfo{ get; internal set; }
		}

		readonly Dispatcher m_Dispatcher;
	}
}
