/*
 * Holds the value types that describe a session's start-up and options, and the event argument
 * classes raised when sessions are added, removed, switched or send events. Each type only stores
 * what its constructor or setters receive.
 */
using System;
using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext.Session
{
    /// <summary>
    /// Pairs a startup kind with its string value; SessionOptions.StartupList holds these.
    /// </summary>
    public struct SessionStartup
    {
        public SessionStartupType Type { get; }
        public string Value { get; }

        public SessionStartup(SessionStartupType type, string value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>
    /// Carries the custom event handler name that ChildSessionObject falls back to, plus variable
    /// and startup collections that are created on first read.
    /// </summary>
    public struct SessionOptions
    {
        public string OnCustomEvent { get; set; }
        public IDictionary<string, Value> Variables
        {
            // Because this is a struct, the lazily created dictionary is stored only in the
            // instance the getter runs on; reading through a temporary copy creates a new empty
            // one each time.
            get => m_Variables ?? (m_Variables = new Dictionary<string, Value>());
            set => m_Variables = value;
        }
        public IEnumerable<SessionStartup> StartupList
        {
            // Returns an empty list rather than null when nothing has been assigned, under the
            // same per-copy caching as Variables.
            get => m_StartupList ?? (m_StartupList = new List<SessionStartup>());
            set => m_StartupList = value;
        }

        private IDictionary<string, Value> m_Variables;
        private IEnumerable<SessionStartup> m_StartupList;
    }

    public class SessionEventArgs : EventArgs
    {
        public SessionEventType Type { get; }
        public string SessionName { get; }

        public SessionEventArgs(string sessionName, SessionEventType type)
        {
            Type = type;
            SessionName = sessionName;
        }
    }

    public class SessionExternalEventArgs : EventArgs
    {
        public string SessionName { get; }
        public string EventName { get; }
        public object EventValue { get; }

        public SessionExternalEventArgs(string sessionName, string eventName, object eventValue)
        {
            SessionName = sessionName;
            EventName = eventName;
            EventValue = eventValue;
        }
    }

    public class SessionAddedEventArgs : EventArgs
    {
        public ISession AddedSession { get; }

        public SessionAddedEventArgs(ISession session)
        {
            AddedSession = session;
        }
    }

    public class SessionRemoveEventArgs : EventArgs
    {
        public ISession RemovedSession { get; }

        public SessionRemoveEventArgs(ISession session)
        {
            RemovedSession = session;
        }
    }

    /// <summary>
    /// Either session may be null: the ActiveSessionChanged handlers in this namespace check
    /// OldSession and NewSession before using them.
    /// </summary>
    public class SessionChangedEventArgs : EventArgs
    {
        public ISession OldSession { get; }

        public ISession NewSession { get; }

        public SessionChangedEventArgs(ISession oldSession, ISession newSession)
        {
            OldSession = oldSession;
            NewSession = newSession;
        }
    }
}
