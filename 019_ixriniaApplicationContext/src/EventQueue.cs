/*
 * Runs screen events one at a time and defers those that arrive while a conflicting event is in
 * progress. TriggerEvent either runs an item at once or parks it in a bounded circular queue, then
 * pulls the next eligible queued item and triggers it recursively. Running items sit on a linked
 * list used as a stack, newest first, which gives CurrentEvent (innermost) and InitialEvent
 * (outermost). A screen's EventMask marks the classes currently running on it; TriggerEvent sets
 * and clears those bits, and both queueing and dequeueing test them. Subscribers are notified
 * through PreTriggerEvent, PostTriggerEvent and Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Resources;

namespace ixrinia.ApplicationContext
{
    public class EventQueue : IEventQueue
    {
        public event EventHandler<PreTriggerEventArgs> PreTriggerEvent;
        public event EventHandler<PostTriggerEventArgs> PostTriggerEvent;
        public event EventHandler<EventErrorEventArgs>  Error;

        /// <summary>
        /// True while at least one event is on the processing stack, including during nested
        /// triggers.
        /// </summary>
        public bool IsProcessingEvents => m_ProcessingQueue.Count != 0;

        public EventQueueItem CurrentEvent
        {
            get
            {
                if (!IsProcessingEvents) throw new NewlookRuntimeException("No event");
                // First is the most recently pushed item, the innermost running event. Last, used
                // by InitialEvent, is the item that started the chain.
                return m_ProcessingQueue.First.Value;
            }
        }

        public EventQueueItem InitialEvent
        {
            get
            {
                if (!IsProcessingEvents) throw new NewlookRuntimeException("No event");
                return m_ProcessingQueue.Last.Value;
            }
        }

        readonly Utilities.WeakReference<IRuntimeEnvironment> m_RuntimeEnvironment;
        readonly CircularQueue<EventQueueItem> m_EventQueue;
        readonly LinkedList<EventQueueItem> m_ProcessingQueue;
        readonly ILogger m_Logger;

        IRuntimeEnvironment RuntimeEnvironment => m_RuntimeEnvironment.Target;

        /// <summary>
        /// When 400 items are pending, queueing another silently drops the oldest.
        /// </summary>
        const int QUEUE_MAXIMUM_CAPACITY = 400;

        public EventQueue(IRuntimeEnvironment runtimeEnvironment, ILoggerFactory loggerFactory)
        {
            m_RuntimeEnvironment = new Utilities.WeakReference<IRuntimeEnvironment>(runtimeEnvironment);
            m_EventQueue = new CircularQueue<EventQueueItem>(QUEUE_MAXIMUM_CAPACITY);
            m_ProcessingQueue = new LinkedList<EventQueueItem>();
            m_Logger = loggerFactory.CreateLogger(LogCategory.EventQueue);
        }

        public virtual void ClearEvents(IScreen screen)
        {
            foreach (EventQueueItem eventQueueItem in m_EventQueue)
            {
                // Pending items for the screen are only flagged Cancelled, and GetEvent discards
                // them later. Running items are told to clear through ClearEvent.
                if (eventQueueItem.EventScreen.Equals(screen))
                    eventQueueItem.Cancelled = true;
            }
            foreach (EventQueueItem eventQueueItem in m_ProcessingQueue)
                eventQueueItem.ClearEvent(screen);
        }

        public virtual void CancelCurrentEvent()
        {
            if (!IsProcessingEvents) throw new NewlookRuntimeException("No event");
            // An item with no Event value cannot be cancelled this way; the call just returns.
            if (!CurrentEvent.Event.HasValue) return;

            CurrentEvent.Cancelled = true;
        }

        public virtual void CurrentEventChangingContext()
        {
            // Throws through CurrentEvent when nothing is being processed.
            CurrentEvent.CurrentEventChangingContext();
        }

        public virtual void CurrentEventNewContext(IScreen screen)
        {
            CurrentEvent.CurrentEventNewContext(screen);
        }

        /// <summary>
        /// Determines whether a given event is being processed
        /// </summary>
        /// <param name="eventName">Name of the event</param>
        /// <param name="eventType">Type of the event</param>
        /// <returns>True if the event is being processed. False otherwise</returns>
        public bool IsProcessingEvent(string eventName, string eventType)
        {
            // EventId is built with the type first and the name second. Items without an Event
            // never match.
            return m_ProcessingQueue.Any(item => item.Event.HasValue && item.Event.Equals(new EventId(eventType, eventName)));
        }

        /// <summary>
        /// Determines if an event with the specified name is being processed
        /// </summary>
        /// <param name="eventName">The event name</param>
        /// <returns>True if being processed; false otherwise</returns>
        public bool IsProcessingEvent(string eventName)
        {
            // This is plain string equality, so the name match is ordinal and case-sensitive.
            return m_ProcessingQueue.Any(item => item.Event?.EventName == eventName);
        }

        public bool Any(Func<EventQueueItem, bool> predicate)
        {
            // Pending items flagged Cancelled but not yet removed still count here.
            return m_EventQueue.Any(predicate) || m_ProcessingQueue.Any(predicate);
        }

        public TriggerResult TriggerEvent(EventQueueItem item)
        {
            // An item with a null, empty or blank Value is dropped without logging, and no queued
            // event is pulled in that case.
            if (string.IsNullOrWhiteSpace(item.Value))
                return TriggerResult.None;

            m_Logger.Trace($"TriggerEvent: {item.GetEventDescription()}");

            TriggerResult result = TriggerResult.None;

            // An item with no screen skips the mask check and is never queued, which lets GetEvent
            // read EventScreen without a null test.
            if (item.EventScreen == null)
            {
                result = ProcessEvent(item);
            }
            else if ((IsProcessingEvents && CurrentEvent.Class == EventClass.Initial) || ((item.EventScreen.EventMask & (int)item.Class) != 0))
            {
                PutEvent(item);
            }
            else
            {
                // Marks the screen busy with this class plus bit 8. Example: for a class whose
                // value is 2, a mask of 0 becomes 10. The bits are cleared in finally, so they are
                // removed even if processing throws.
                item.EventScreen.EventMask |= (ushort)((int)item.Class | 8);

                try
                {
                    result = ProcessEvent(item);

                    m_Logger.Trace($"	Event result: {result} ({item.GetEventDescription()})");
                }
                finally
                {
                    if (item.EventScreen != null)
                        item.EventScreen.EventMask &= (ushort)~((int)item.Class | 8);
                }
            }

            // At most one queued item is started here, and it in turn pulls the next one, so the
            // queue drains through recursion. Its result replaces this item's result only when it
            // is CancelRuntime.
            if (GetEvent(out EventQueueItem nextEvent))
            {
                if (m_Logger.IsEnabled(LogLevel.Trace))
                {
                    m_Logger.Trace("	Getting next event from queue");
                    m_Logger.Trace($"	Next event is {nextEvent.GetEventDescription()}");
                    m_Logger.Trace("");
                }

                TriggerResult nextResult = TriggerEvent(nextEvent);

                if (nextResult == TriggerResult.CancelRuntime)
                    return TriggerResult.CancelRuntime;
            }

            return result;
        }

        TriggerResult ProcessEvent(EventQueueItem item)
        {
            m_Logger.Trace($"	Processing event ({item.GetEventDescription()})");

            // Wall-clock start time, read only for the trace log.
            var stopwatch = DateTimeOffset.Now;

            // The item is pushed before the pre-trigger notification, so handlers already see it
            // as CurrentEvent.
            PushProcessingEvent(item);

            try
            {
                OnPreTriggerEvent(item);

                return item.ProcessEvent(RuntimeEnvironment);
            }
            catch (Exception e)
            {
                m_Logger.Error(e, "[{0}] {1}", UIStrings.EventError, ExceptionHelper.Messages(e));
                OnPostTriggerEvent(item, e);

                // With an Error subscriber, the exception is swallowed and reported as
                // CancelCurrentEvent. Without one, it is rethrown after logging.
                if (Error != null)
                {
                    Error(this, new EventErrorEventArgs(item, e));
                    return TriggerResult.CancelCurrentEvent;
                }

                throw;
            }
            finally
            {
                // Runs whether the event succeeded, failed or was swallowed, so the processing
                // stack stays balanced.
                OnPostTriggerEvent(item);

                PopProcessingEvent();

                if (m_Logger.IsEnabled(LogLevel.Trace))
                {
                    TimeSpan elapsedTime = DateTimeOffset.Now - stopwatch;

                    // Example: 1.25 seconds is logged as "1.250".
                    m_Logger.Trace($"	Finished ({item.GetEventDescription()}) in {elapsedTime:s\\.fff}.");
                    m_Logger.Trace("");
                }
            }
        }

        bool GetEvent(out EventQueueItem eventItem)
        {
            eventItem = null;

            // Cancelled items at the front are discarded first, so the Peek below returns a live
            // head.
            while (m_EventQueue.Count != 0)
            {
                if (!m_EventQueue.Peek().Cancelled)
                    break;
                m_EventQueue.Dequeue();
            }
            if (m_EventQueue.Count == 0)
                return false;

            EventQueueItem head = m_EventQueue.Peek();

            foreach (EventQueueItem node in m_EventQueue)
            {
                if (node.Cancelled)
                    continue;
                // This test does not depend on the node, so nothing is taken from the queue while
                // an Initial-class event runs.
                if (IsProcessingEvents && CurrentEvent.Class == EventClass.Initial)
                    continue;
                if ((node.EventScreen.EventMask & (int) node.Class) != 0)
                    continue;

                eventItem = node;
                // Only the head can be removed from the circular queue. A chosen item further back
                // is flagged Cancelled instead, which keeps it from running twice and lets the
                // front trimming above drop it later.
                if (head == node)
                    m_EventQueue.Dequeue();
                else
                    node.Cancelled = true;
                return true;
            }

            return false;
        }

        void PutEvent(EventQueueItem item)
        {
            m_Logger.Trace($"	Queueing event ({item.GetEventDescription()})");
            m_EventQueue.Enqueue(item);
        }

        void PushProcessingEvent(EventQueueItem item)
        {
            // AddFirst here and RemoveFirst below make the list a stack that matches the nesting
            // of ProcessEvent calls.
            m_ProcessingQueue.AddFirst(item);
        }

        void PopProcessingEvent()
        {
            m_ProcessingQueue.RemoveFirst();
        }

        void OnPreTriggerEvent(EventQueueItem item)
        {
            PreTriggerEvent?.Invoke(this, new PreTriggerEventArgs(item));
        }

        void OnPostTriggerEvent(EventQueueItem item, Exception exception = null)
        {
            PostTriggerEvent?.Invoke(this, new PostTriggerEventArgs(item, exception));
        }

        public IEnumerator<EventQueueItem> GetEnumerator()
        {
            // Enumerates running events only, innermost first; pending items are not included.
            return m_ProcessingQueue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
