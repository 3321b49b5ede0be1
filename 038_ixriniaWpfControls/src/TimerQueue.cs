/*
 * Runs async callbacks after a delay on one background loop, which the constructor starts. Timers
 * sit in an unsorted list of (due time, callback) pairs guarded by m_Lock. AddTimer signals an
 * auto-reset event so the loop picks the earliest entry again. The loop waits on either the
 * earliest delay or the signal, removes the due entry and then awaits its callback, so callbacks
 * run one at a time. Default is a shared instance that uses the debug logger factory, or a null
 * factory when that is absent.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DateTime = System.DateTime;

namespace ixrinia.WpfControls
{
	public class TimerQueue
	{
		public delegate Task TimerAsyncDelegate();
		ILogger m_Logger = null;
		/// <summary>
		/// Duplicate pairs and repeated callbacks are allowed.
		/// </summary>
		List<(DateTime Timer, TimerAsyncDelegate Callback)> m_TimerQueue = new List<(DateTime Timer, TimerAsyncDelegate Callback)>();
		object m_Lock = new object();
		AsyncAutoResetEvent m_Semaphore = new AsyncAutoResetEvent();
		public static TimerQueue Default { get; } = new TimerQueue(DebugSingleton.LoggerFactory ?? NullLoggerFactory.Instance);

		public TimerQueue(ILoggerFactory loggerFactory)
		{
			m_Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.Timer);
			Task.Run(TimerLoopAsync);
		}

		async Task TimerLoopAsync()
		{
			m_Logger.Debug("TimerQueue: Loop starting");
			Task semaphoreTask = null;
			while (true)
			{
				try
				{
					// A pending wait is reused rather than replaced, so a Set that arrives during
					// a delay or a callback is not lost.
					if (semaphoreTask == null || semaphoreTask.IsCompleted)
						semaphoreTask = m_Semaphore.WaitAsync();
					(DateTime Timer, TimerAsyncDelegate Callback)? next = GetNextTimer();
					if (next.HasValue)
					{
						TimeSpan delay = next.Value.Timer - DateTime.Now;
						// DateTime.Now is the local clock. A zero or past due time skips the wait
						// and runs at once.
						if (delay > new TimeSpan(0))
						{
							 Task delayTask = Task.Delay(delay);
							 m_Logger.Debug("TimerQueue: Waiting on delay");
							// A newly added timer may be earlier than this one, so the loop
							// restarts and picks the minimum again.
							if (await Task.WhenAny(delayTask, semaphoreTask).ConfigureAwait(false) == semaphoreTask)
							{
								m_Logger.Debug("TimerQueue: Added a timer while waiting on delay");
								continue;
							}
						}
						// Removed before invoking, so a callback can re-add itself without being
						// run twice; a timer removed while the loop waited is not run.
						if (!Remove(next.Value))
							continue;
						try
						{
							m_Logger.Debug("TimerQueue: Calling callback");
							await next.Value.Callback().ConfigureAwait(false);
						}
						catch (Exception e)
						{
							m_Logger.Error(e, $"TimerQueue callback generated an error: {e.Message}");
						}
					}
					else
					{
						m_Logger.Debug("TimerQueue: Waiting on empty queue");
						await semaphoreTask.ConfigureAwait(false);
						m_Logger.Debug("TimerQueue: Semaphore triggered");
					}
				}
				catch (Exception e)
				{
					// Any exception that escapes the callback's own catch ends the loop for good,
					// and no later timers run.
					m_Logger.Error(e, $"TimerQueue: Terminated with error: {e.Message}");
					break;
				}
			}
			m_Logger.Debug("TimerQueue: Exited");
		}

		public void AddTimer(TimeSpan timeSpan, TimerAsyncDelegate callback)
		{
			lock (m_Lock)
			{
				// RemoveTimer does not signal; the loop finds removed entries when Remove returns
				// false.
				m_TimerQueue.Add((DateTime.Now + timeSpan, callback));
				m_Semaphore.Set();
				m_Logger.Debug("TimerQueue: Added timer");
			}
		}
		public void RemoveTimer(TimerAsyncDelegate callback)
		{
			lock (m_Lock)
			{
				// Removes every entry whose callback is equal to the given delegate.
				int count = m_TimerQueue.RemoveAll((tuple) => tuple.Callback == callback);
				if (count > 0)
					m_Logger.Debug($"TimerQueue: removed '{count}' timers. There are {m_TimerQueue.Count} remaining");
				else
					m_Logger.Debug($"TimerQueue: No timers associated with callback found. There are {m_TimerQueue.Count} remaining");
			}
		}

		private bool Remove((DateTime Timer, TimerAsyncDelegate Callback) value)
		{
			lock (m_Lock)
			{
				// Matches both the due time and the callback and removes only the first match, so
				// one copy of a duplicate pair is left.
				int index = m_TimerQueue.FindIndex((tuple) => tuple.Timer == value.Timer && tuple.Callback == value.Callback);
				if (index >= 0)
				{
					m_TimerQueue.RemoveAt(index);
					m_Logger.Debug($"TimerQueue: Removed timer. There are {m_TimerQueue.Count} remaining");
					return true;
				}
				m_Logger.Debug($"TimerQueue: No timers associated with value found. There are {m_TimerQueue.Count} remaining");
				return false;
			}
		}

		private (DateTime Timer, TimerAsyncDelegate Callback)? GetNextTimer()
		{
			lock (m_Lock)
			{
				m_Logger.Debug("TimerQueue: Requesting next timer");
				if (m_TimerQueue.Count > 0)
				{
					// Ties on the earliest time go to the entry added first, because Add appends
					// and removal keeps the order.
					DateTime min = m_TimerQueue.Min((tuple) => tuple.Timer);
					return m_TimerQueue.First((tuple) => tuple.Timer == min);
				}
				m_Logger.Debug("TimerQueue: Found an empty queue");
				return null;
			}
		}
	}
}
