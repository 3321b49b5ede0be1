/*
 * Declares the event queue: it enumerates EventQueueItems, exposes the current and initial event,
 * and raises events before and after triggering and on error. TriggerEvent(EventQueueItem) is the
 * entry point the EventQueueExtensions overloads build items for.
 */
using System;
using System.Collections.Generic;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public interface IEventQueue : IEnumerable<EventQueueItem>
    {
        event EventHandler<PreTriggerEventArgs> PreTriggerEvent;
        event EventHandler<PostTriggerEventArgs> PostTriggerEvent;
        event EventHandler<EventErrorEventArgs> Error;

        bool IsProcessingEvents { get; }
        EventQueueItem CurrentEvent { get; }

        EventQueueItem InitialEvent { get; }

        bool IsProcessingEvent(string eventName);
        bool IsProcessingEvent(string eventName, string eventType);

        bool Any(Func<EventQueueItem, bool> predicate);

        void ClearEvents(IScreen screen);
        void CancelCurrentEvent();
        void CurrentEventChangingContext();
        void CurrentEventNewContext(IScreen screen);

        TriggerResult TriggerEvent(EventQueueItem item);
    }
}
