/*
 * Payloads for the event queue's notifications. PreTriggerEventArgs carries the item about to run,
 * while PostTriggerEventArgs and EventErrorEventArgs also carry an exception, which is null when
 * none was given.
 */
using System;

namespace ixrinia.ApplicationContext
{
	public class PreTriggerEventArgs : EventArgs
	{
		public EventQueueItem EventQueueItem { get; }

		public PreTriggerEventArgs(EventQueueItem item)
		{
			EventQueueItem = item;
		}
	}

	public class PostTriggerEventArgs : EventArgs
	{
		public EventQueueItem EventQueueItem { get; }
		public Exception Exception { get; }

		public PostTriggerEventArgs(EventQueueItem item, Exception exception = default)
		{
			EventQueueItem = item;
			Exception = exception;
		}
	}
	
	public class EventErrorEventArgs : EventArgs
	{
		public EventQueueItem EventQueueItem { get; }
		public Exception Exception { get; }

		public EventErrorEventArgs(EventQueueItem item, Exception exception = default)
		{
			EventQueueItem = item;
			Exception = exception;
		}
	}
}
