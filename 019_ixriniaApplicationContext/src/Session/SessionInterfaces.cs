using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Features.OwnedInstances;
using ixrinia.Recognition;
using ixrinia.RuntimeClient;

namespace ixrinia.ApplicationContext.Session
{
    /// <summary>
    /// The session notifications raised through <see cref="ISessionEvents.SessionEventTriggered"/>.
    /// The second name of each pair is the one the SmartFrame script bridge uses.
    /// </summary>
    public enum SessionEventType
    {
        ConnectStateChanged = 0,
        StatusChanged = 1,
        Opened = 2,
        Closed = 3,
        Received = 4,
        Refresh = 5,
        Sent = 6,
        TitleChanged = 7,
        FunctionKeyChanged = 8,
        ViewChanged = 9,

        ConnectState = ConnectStateChanged,
        Status = StatusChanged,
        Open = Opened,
        Close = Closed,
        RuntimeReceived = Received,
        RuntimeRefresh = Refresh,
        RuntimeSent = Sent,
        Title = TitleChanged,
        KeyMappingChange = FunctionKeyChanged,
        ViewChange = ViewChanged
    }

    /// <summary>
    /// What a session opens when it starts (the Type attribute of a session's startup entry).
    /// </summary>
    public enum SessionStartupType
    {
        None = 0,
        Connection,
        File,
        Form,
        Runnable
    }

    /// <summary>
    /// Creates a named session in its own lifetime scope below the given one.
    /// </summary>
    public delegate Owned<ISession> SessionFactoryDelegate(ILifetimeScope parentScope, string name, SessionOptions sessionOptions, ClientType clientType, ISolution solution);

    /// <summary>
    /// The notifications of a session: its terminal events and the custom events its scripts raise.
    /// </summary>
    public interface ISessionEvents
    {
        event EventHandler<SessionEventArgs> SessionEventTriggered;

        event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered;

        void TriggerCustomEvent(string name, object value);
    }

    /// <summary>
    /// One named host session with its own lifetime scope, event queue and runtime environment.
    /// </summary>
    public interface ISession : ISessionEvents, IDisposable
    {
        string Name { get; }

        ILifetimeScope LifetimeScope { get; }

        IEventQueue EventQueue { get; }

        IApplicationRuntimeEnvironment RuntimeEnvironment { get; }

        SessionOptions SessionOptions { get; }
    }

    /// <summary>
    /// Holds the named sessions of a runtime and which one is current.
    /// </summary>
    public interface ISessionProvider : IEnumerable<ISession>, IDisposable
    {
        ISession CurrentSession { get; set; }

        ISession StartupSession { get; }

        int SessionCount { get; }

        ISolution Solution { get; }

        event EventHandler<SessionAddedEventArgs> SessionAdded;

        event EventHandler<SessionRemoveEventArgs> SessionRemoved;

        event EventHandler<SessionChangedEventArgs> ActiveSessionChanged;

        ISession AddChildSession(string name, SessionOptions sessionOptions);

        bool RemoveChildSession(string name);

        void CreateStartupSession();
    }
}
