/*
 * IsMatch overloads test a queue item's event id against an event name alone, or against a type
 * name and event name built the same way TriggerEvent builds them for objects, screens and fields.
 * An item without an event id never matches.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
    public static class EventQueueItemExtensions
    {
        public static bool IsMatch(this EventQueueItem item, string eventName)
        {
            return item.Event.HasValue ? item.Event.Value.EventName == eventName : false;
        }

        public static bool IsMatch(this EventQueueItem item, object @object, string eventName = null)
        {
            return IsMatch(item, ObjectMetaInfo.GetName(@object), eventName);
        }

        public static bool IsMatch(this EventQueueItem item, IScreen screen, string eventName = null)
        {
            // Screens are matched by the Unknown control type name, which TriggerEvent uses when
            // no field is given; the screen argument itself is not compared.
            return IsMatch(item, ControlType.Unknown.ToString(), eventName);
        }

        public static bool IsMatch(this EventQueueItem item, IField field, string eventName = null)
        {
            return IsMatch(item, field.Type.ToString(), eventName);
        }

        public static bool IsMatch(this EventQueueItem item, string typeName, string eventName)
        {
            return item.Event.HasValue ? item.Event.Value == new EventId(typeName, eventName) : false;
        }
    }
}
