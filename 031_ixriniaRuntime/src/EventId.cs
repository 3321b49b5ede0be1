/*
 * Identifies an event by a type name and an event name, as an immutable value with value equality
 * and a matching hash. Null parts read back as empty strings, so EventId(null, "X") equals
 * EventId("", "X") and default(EventId) has two empty parts.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
    public struct EventId
    {
        public string Type
        {
            get
            {
                return m_Type ?? string.Empty;
            }
        }
        public string EventName
        {
            get
            {
                return m_EventName ?? string.Empty;
            }
        }

        public EventId(string type, string eventName)
        {
            m_Type = type;
            m_EventName = eventName;
        }

        public override bool Equals(object obj)
        {
            if (obj is EventId)
            {
                EventId anEventId = (EventId)obj;
                return Equals(anEventId);
            }

            return false;
        }

        public bool Equals(EventId eventId)
        {
            // Compares through the normalized properties, using ordinal, case-sensitive string
            // equality.
            return Type == eventId.Type && EventName == eventId.EventName;
        }

        public override int GetHashCode()
        {
            // Hashes the same normalized strings that Equals compares, so ids that compare equal
            // also hash alike.
            return 0x25 ^ Type.GetHashCode() ^ EventName.GetHashCode();
        }

        public static bool operator ==(EventId lhs, EventId rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(EventId lhs, EventId rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            // For example, EventId("Button", "Click") prints "(Button.Click)".
            return $"({Type}.{EventName})";
        }

        private readonly string m_Type;

        private readonly string m_EventName;
    }
}
