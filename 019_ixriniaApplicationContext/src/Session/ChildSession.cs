using System;
using Autofac;
using ixrinia.Configuration;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext.Session
{
    /// <summary>
    /// A session that shares the notification logic of its base and adds a lifetime scope, an event
    /// queue and options.
    /// </summary>
    public class ChildSession : SessionEvents, ISession, IDisposable
  {
    /// <summary>
    /// Gets the lifetime scope for the session
    /// </summary>
    public ILifetimeScope LifetimeScope { get; }

    /// <summary>
    /// Gets the name of the session
    /// </summary>
    public string Name => SessionName;

    /// <summary>
    /// Gets the event queue for the session
    /// </summary>
    public IEventQueue EventQueue { get; }

    /// <summary>
    /// Gets the runtime environment for the session
    /// </summary>
    public IApplicationRuntimeEnvironment RuntimeEnvironment =>
        (IApplicationRuntimeEnvironment)base.RuntimeEnvironment;

    /// <summary>
    /// Gets the options for the session
    /// </summary>
    public SessionOptions SessionOptions { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChildSession"/> class.
    /// </summary>
    /// <param name="lifetimeScope">The lifetime scope for the session</param>
    /// <param name="name">The session name</param>
    /// <param name="eventQueue">The associated event queue</param>
    /// <param name="runtimeEnvironment">The runtime environment associated with the session</param>
    /// <param name="loggerFactory">The associated log factory</param>
    /// <param name="displayManager">The display manager instance</param>
    /// <param name="recognitionConfiguration">The recognition configuration service</param>
    /// <param name="sessionOptions">The associated session configuration options</param>
    public ChildSession(ILifetimeScope lifetimeScope, string name, IEventQueue eventQueue, IApplicationRuntimeEnvironment runtimeEnvironment, ILoggerFactory loggerFactory, IDisplayManager displayManager, RecognitionConfiguration recognitionConfiguration, SessionOptions sessionOptions) : base(displayManager, runtimeEnvironment, loggerFactory, recognitionConfiguration, name)
    {
        LifetimeScope = lifetimeScope;
        SessionOptions = sessionOptions;
        EventQueue = eventQueue;
        // The display manager is given this session's name, so it follows the name passed here
        // instead of any earlier one.
        displayManager.SessionName = name;
    }

        /// <summary>
        /// Disposes the session
        /// </summary>
        public void Dispose()
        {

        }
    }
}
