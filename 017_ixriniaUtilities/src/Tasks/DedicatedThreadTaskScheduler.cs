using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Tasks
{
	/// <summary>Provides a task scheduler that used a dedicated thread to service the tasks.</summary>
	public sealed class DedicatedThreadTaskScheduler : TaskScheduler, IDisposable
	{
		private readonly CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();
		private Thread m_Thread;

		private BlockingCollection<Task> m_Tasks = new BlockingCollection<Task>();

		public DedicatedThreadTaskScheduler()
		{
			m_Thread = new Thread(() =>
			{
				try
				{
					// Runs every queued task on this one thread, in order; cancellation ends the
					// loop even when work is still queued.
					foreach(Task task in m_Tasks.GetConsumingEnumerable(m_CancellationTokenSource.Token)) TryExecuteTask(task);
				}
				catch(OperationCanceledException)
				{
				}
			});
			// STA lets the tasks use COM objects that require a single-threaded apartment.
			m_Thread.SetApartmentState(ApartmentState.STA);
			m_Thread.IsBackground = true;
			m_Thread.Priority = ThreadPriority.BelowNormal;
			m_Thread.Start();
		}

		public override int MaximumConcurrencyLevel => 1;

		public void Dispose()
		{
			if(m_Thread != null)
			{
				// Complete the task collection so no more work may be added
				m_Tasks.CompleteAdding();

				// Send cancellation request to the bg thread, let it clean up while we join
				m_CancellationTokenSource.Cancel();
				// Waits for any task that is still running to finish before the collection is
				// disposed under it.
				m_Thread.Join();

				// Dispose the queue of tasks:
				m_Tasks.Dispose();
				m_Tasks = null;

				// Destroy the thread
				m_Thread = null;
			}
		}

		// Methods
		protected override void QueueTask(Task task)
		{
			m_Tasks.Add(task);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
		{
			// Inlining is allowed only on the worker thread itself, so each task still runs on
			// that single thread.
			if(Thread.CurrentThread != m_Thread) return false;

			return TryExecuteTask(task);
		}

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			return m_Tasks.ToArray();
		}
	}
}
