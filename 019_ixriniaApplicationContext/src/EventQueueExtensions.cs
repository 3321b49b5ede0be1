using System;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Builds queue items from screen, field or object sources and triggers them.
    /// </summary>
    public static class EventQueueExtensions
    {
        public static TriggerResult TriggerEvent(
            this IEventQueue eventQueue,
            IScreen screen,
            IField field,
            string eventName,
            string eventExpression)
        {
            if (screen == null) throw new ArgumentNullException(nameof(screen));
            // Non-Field controls and a null field both give index -1, which is treated as a
            // form-level event.
            int fieldIndex = (field as Field)?.Index ?? -1;
            // With no field the event type becomes ControlType.Unknown, which is the same type
            // name IsMatch uses for screens.
            string fieldTypeName = field?.Type.ToString() ?? ControlType.Unknown.ToString();

            var item = new EventQueueItem(screen, fieldIndex, eventExpression, new EventId(fieldTypeName, eventName));

            return eventQueue.TriggerEvent(item);
        }

        public static TriggerResult TriggerEvent(
            this IEventQueue eventQueue,
            object @object,
            string eventName,
            string eventExpression)
        {
            if (@object == null) throw new ArgumentNullException(nameof(@object));

            string objectName = ObjectMetaInfo.GetName(@object);

            // Object events have no screen, so they bypass the mask and run at once.
            var item = new EventQueueItem(null, -1, eventExpression, new EventId(objectName, eventName));

            return eventQueue.TriggerEvent(item);
        }

        /// <summary>
        /// Triggers the event property of a screen or field (the field's when it is given) named
        /// by its code: the property's name is the event and its value the script or macro to run.
        /// A code the object has no property for triggers nothing.
        /// </summary>
        public static TriggerResult TriggerEvent<TCode>(
            this IEventQueue eventQueue,
            IScreen screen,
            IField field,
            TCode propertyCode) where TCode : struct, IConvertible
        {
            object source = (object)field ?? screen;
            if (!ObjectMetaInfo.TryGetPropertyMetaInfo(source, Convert.ToUInt16(propertyCode), out PropertyMetaInfo property))
                return TriggerResult.Default;

            return eventQueue.TriggerEvent(screen, field, property.Name, property.GetValue(source) as string);
        }

        /// <summary>
        /// The same for an object's event property (such as the App object's OnOpen).
        /// </summary>
        public static TriggerResult TriggerEvent<TCode>(
            this IEventQueue eventQueue,
            object @object,
            TCode propertyCode) where TCode : struct, IConvertible
        {
            if (!ObjectMetaInfo.TryGetPropertyMetaInfo(@object, Convert.ToUInt16(propertyCode), out PropertyMetaInfo property))
                return TriggerResult.Default;

            return eventQueue.TriggerEvent(@object, property.Name, property.GetValue(@object) as string);
        }

        public static TriggerResult TriggerEvent(
            this IEventQueue eventQueue,
            string eventExpression,
            EventId? @event = null,
            object[] args = null)
        {
            // Events with no source have no screen and, with no EventId, get class 0.
            var item = new EventQueueItem(null, -1, eventExpression, @event, args);

            return eventQueue.TriggerEvent(item);
        }
    }
}
