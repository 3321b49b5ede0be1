/*
 * Do-nothing event queue shared through Default. It never holds or runs events, answers every
 * query with false or an empty sequence, ignores handler subscriptions, and reports Canceled for
 * any event it is asked to trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	public sealed class EmptyEventQueue : IEventQueue
	{
		public static EmptyEventQueue Default { get; } = new EmptyEventQueue();

		public bool Any(Func<EventQueueItem, bool> predicate)
		{
			return false;
		}

		public bool IsProcessingEvents => false;

		// No event ever runs here, so these throw as EventQueue's do while idle.
		public EventQueueItem CurrentEvent => throw new NewlookRuntimeException("No event");
		public EventQueueItem InitialEvent => throw new NewlookRuntimeException("No event");

		/// <summary>
		/// Handlers are discarded, so subscribers are never called.
		/// </summary>
		public event EventHandler<PreTriggerEventArgs> PreTriggerEvent { add { } remove { } }
		public event EventHandler<PostTriggerEventArgs> PostTriggerEvent { add { } remove { } }
		public event EventHandler<EventErrorEventArgs> Error { add { } remove { } }

		public void ClearEvents(IScreen screen)
		{
		}

		public void CancelCurrentEvent()
		{
		}

		public void CurrentEventChangingContext()
		{
		}

		public void CurrentEventNewContext(IScreen screen)
		{
		}

		public bool IsProcessingEvent(string eventName, string LoadEventType)
		{
			return false;
		}

		public bool IsProcessingEvent(string eventName)
		{
			return false;
		}

		public TriggerResult TriggerEvent(EventQueueItem eventQueueItem)
		{
			// The item is not processed, and callers receive Canceled rather than None.
			return TriggerResult.Canceled;
		}

		public IEnumerator<EventQueueItem> GetEnumerator()
		{
			return Enumerable.Empty<EventQueueItem>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
