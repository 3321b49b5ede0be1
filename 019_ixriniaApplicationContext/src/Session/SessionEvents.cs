using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Runtime;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext.Session
{
    /// <summary>
    /// Session event class
    /// </summary>
    public class SessionEvents : ISessionEvents
    {
        /// <summary>
        /// Gets the session logger
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// Gets the session name
        /// </summary>
        protected string SessionName { get; }

        /// <summary>
        /// Gets the display manager
        /// </summary>
        protected IDisplayManager DisplayManager { get; }

        /// <summary>
        /// Gets the Runtime environment
        /// </summary>
        protected IRuntimeEnvironment RuntimeEnvironment { get; }

        /// <summary>
        /// Gets the system object
        /// </summary>
        protected ISystemObject SystemObject => m_SystemObject ??= SystemObjectExtensions.SystemObject(RuntimeEnvironment.Globals);

        /// <summary>
        /// Gets the recognition configuration
        /// </summary>
        protected RecognitionConfiguration RecognitionConfiguration { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionEvents"/> class.
        /// </summary>
        /// <param name="displayManager">The display manager</param>
        /// <param name="runtimeEnvironment">The runtime environment</param>
        /// <param name="loggerFactory">The log factory</param>
        /// <param name="recognitionConfiguration">The recognition configuration service</param>
        /// <param name="sessionName">The session name</param>
        public SessionEvents(IDisplayManager displayManager, IRuntimeEnvironment runtimeEnvironment, ILoggerFactory loggerFactory, RecognitionConfiguration recognitionConfiguration, string sessionName = "Session1")
        {
            this.DisplayManager = displayManager;
            RuntimeEnvironment = runtimeEnvironment;
            Logger = loggerFactory.CreateLogger(LogCategory.Session);
            RecognitionConfiguration = recognitionConfiguration;
            SessionName = sessionName;
        }

        #region Session Events

        private event EventHandler<SessionEventArgs> m_SessionEventTriggered;
        
        /// <summary>
        /// Event fired whenever a terminal event occured.
        /// </summary>
        public event EventHandler<SessionEventArgs> SessionEventTriggered
        {
            // The display manager and recognition configuration are subscribed only once, on the
            // first handler, so notifications never arrive twice.
            add
            {
                if (!m_SessionEventsAttached)
                {
                    m_SessionEventsAttached = true;

                    // Subscribe to underlying display manager events
                    DisplayManager.DisplayHostSession.Connected += OnSessionConnected;
                    DisplayManager.DisplayHostSession.Disconnected += OnSessionDisconnected;
                    DisplayManager.StatusChanged += OnSessionStatusChanged;
                    DisplayManager.ActiveScreenChanged += OnDisplayManagerActiveScreenChanged;
                    DisplayManager.SendScreen += OnDisplayManagerSendScreen;

                    // Subscribe to recognition configuration events
                    RecognitionConfiguration.RecogLevelChanged += OnRecognitionConfigurationRecogLevelChanged;
                }

                // The same delegate is added only once, so one remove is enough to take it off.
                if (m_SessionEventTriggered == null || !m_SessionEventTriggered.GetInvocationList().Contains(value))
                {
                    // Add to session event queue
                    m_SessionEventTriggered += value;
                }
            }

            remove
            {
                // Remove from session event queue
                m_SessionEventTriggered -= value;    

                // After the last handler is removed the field becomes null, not an empty list, so
                // the underlying subscriptions are detached when the field is null.
                if (m_SessionEventsAttached)
                {
                    // Dettach when the event queue is empty
                    if (m_SessionEventTriggered == null)
                    {
                        m_SessionEventsAttached = false;

                        // Unsubscribe to underlying display manager events
                        DisplayManager.DisplayHostSession.Connected -= OnSessionConnected;
                        DisplayManager.DisplayHostSession.Disconnected -= OnSessionDisconnected;
                        DisplayManager.StatusChanged -= OnSessionStatusChanged;
                        DisplayManager.ActiveScreenChanged -= OnDisplayManagerActiveScreenChanged;
                        DisplayManager.SendScreen -= OnDisplayManagerSendScreen;

                        // Unsubscribe recognition configuration events
                        RecognitionConfiguration.RecogLevelChanged -= OnRecognitionConfigurationRecogLevelChanged;
                    }
                }
            }
        }

        private event EventHandler<SessionExternalEventArgs> m_SessionExternalEventTriggered;

        /// <summary>
        /// Event fired whenever an external Script IObject or Application ScriptObject  event occured.
        /// </summary>
        public event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered
        {
            add
            {
                // The attached flag is set even when no system object exists, so a system object
                // that appears later is not subscribed by later adds.
                if (!m_SessionExternalEventsAttached)
                {
                    m_SessionExternalEventsAttached = true;
                    
                    // Subscribe to underlying external events
                    if (SystemObject != null)
                    {
                        SystemObject.ExternalEvent += OnSystemObjectExternalEvent;
                    }
                }

                // The same delegate is added only once, which matches the rule on the session
                // event.
                if (m_SessionExternalEventTriggered == null || !m_SessionExternalEventTriggered.GetInvocationList().Contains(value))
                {
                    // Add to session event queue
                    m_SessionExternalEventTriggered += value;
                }
            }

            remove
            {
                // Remove from session event queue
                m_SessionExternalEventTriggered -= value;

                if (m_SessionExternalEventsAttached)
                {
                    // Dettach when the event queue is empty
                    if (m_SessionExternalEventTriggered == null)
                    {
                        m_SessionExternalEventsAttached = false;

                        // Unsubscribe to underlying external events
                        if (SystemObject != null)
                        {
                            SystemObject.ExternalEvent -= OnSystemObjectExternalEvent;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Trigger a custom event.
        /// </summary>
        /// <param name="name">The event name.</param>
        /// <param name="value">The associated value.</param>
        public void TriggerCustomEvent(string name, object value)
        {
            OnTriggerExternalEvent(new ExternalEventArgs(name, value));
        }

        /// <summary>
        /// External event triggered handler
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="args">The external event args</param>
        protected void OnSystemObjectExternalEvent(object sender, ExternalEventArgs args)
        {
            OnTriggerExternalEvent(args);
        }

        /// <summary>
        /// Trigger an external event.
        /// </summary>
        /// <param name="args">The event name.</param>
        protected void OnTriggerExternalEvent(ExternalEventArgs args)
        {
            // Log the event artifact
            Logger.Info(FormattableStringFactory.Create("Session '{0}' external event triggered: '{1}' = '{2}'", SessionName, args.Name, args.Value));

            // Fire SessionTriggered event
            m_SessionExternalEventTriggered?.Invoke(this, new SessionExternalEventArgs(SessionName, args.Name, args.Value));
        }


        /// <summary>
        /// Session event triggred handler (Sent, Received, etc.)
        /// </summary>
        /// <param name="type">The session event type</param>
        private void OnSessionEventTriggered(SessionEventType type)
        {
            // Log the event artifact
            Logger.Info(FormattableStringFactory.Create("Session '{0}' event triggered: {1}", SessionName, type));

            // Fire SessionTriggered event
            m_SessionEventTriggered?.Invoke(this, new SessionEventArgs(SessionName, type));
        }

        /// <summary>
        /// OnSessionConnected event triggred handler
        /// </summary>
        /// <param name="connection">The connection object</param>
        private void OnSessionConnected(Connection connection)
        {
            OnSessionEventTriggered(SessionEventType.ConnectStateChanged);
        }

        /// <summary>
        /// OnSessionDisconnected event triggred handler
        /// </summary>
        /// <param name="connection">The connection object</param>
        /// <param name="exception">An exception object, if the error contributed to disconnecting</param>
        private void OnSessionDisconnected(Connection connection, ExceptionDispatchInfo exception)
        {
            OnSessionEventTriggered(SessionEventType.ConnectStateChanged);
        }

        /// <summary>
        /// OnDisplayManagerSendScreen event triggered handler
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The send screen event args</param>
        private void OnDisplayManagerSendScreen(object sender, SendScreenEventArgs e)
        {
            OnSessionEventTriggered(SessionEventType.Sent);
        }

        /// <summary>
        /// OnSessionStatusChanged event triggered handler
        /// </summary>
        /// <param name="statusIndicators">The associated session status indicators.</param>
        private void OnSessionStatusChanged(StatusIndicators statusIndicators)
        {
            OnSessionEventTriggered(SessionEventType.StatusChanged);
        }

        /// <summary>
        /// OnDisplayManagerActiveScreenChanged triggered handler
        /// </summary>
        /// <param name="sender">The display manager instance</param>
        /// <param name="screenEventArgs">The associate event arguments</param>
        private void OnDisplayManagerActiveScreenChanged(object sender, ScreenEventArgs screenEventArgs)
        {
            // Only a weak reference to the screen is kept; the handler is moved off the old screen
            // when it is still alive.
            var currentScreen = m_WeakActiveScreen?.Target;

            if (currentScreen != null && m_ActiveEventTriggeredHandler != null)
            {
                ((INotifyEventTriggered)currentScreen).EventTriggered -= m_ActiveEventTriggeredHandler;
            }
            m_WeakActiveScreen = null;
            m_ActiveEventTriggeredHandler = null;
            if (screenEventArgs.Screen is not null)
            {
                m_WeakActiveScreen = new ixrinia.Utilities.WeakReference<IScreen>(screenEventArgs.Screen);

                // Only open, receive, refresh and close screen events are forwarded; other event
                // names are ignored.
                m_ActiveEventTriggeredHandler = (_, args) =>
                {
                    switch (args.EventName)
                    {
                        case "OnOpen":
                            OnSessionEventTriggered(SessionEventType.Opened);
                            break;

                        case "OnReceive":
                            OnSessionEventTriggered(SessionEventType.Received);
                            break;

                        case "OnRefresh":
                            OnSessionEventTriggered(SessionEventType.Refresh);
                            break;

                        case "OnClose":
                            OnSessionEventTriggered(SessionEventType.Closed);
                            break;
                    }
                };

                ((INotifyEventTriggered)screenEventArgs.Screen).EventTriggered += m_ActiveEventTriggeredHandler;
            }
            // Title and function-key notifications fire on every change of active screen,
            // including a change to no screen.
            OnSessionEventTriggered(SessionEventType.TitleChanged);
            OnSessionEventTriggered(SessionEventType.FunctionKeyChanged);
        }

        /// <summary>
        /// Trigged when the status of RecognitionConfiguration has changed
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="a">The recognition event args</param>
        private void OnRecognitionConfigurationRecogLevelChanged(object sender, RecognitionLevelChangedEventArgs a)
        {
            // This notification goes to handlers directly without the logging done for other
            // session events.
            m_SessionEventTriggered?.Invoke(this, new SessionEventArgs(SessionName, SessionEventType.ViewChanged));
        }

        private bool m_SessionEventsAttached;

        private bool m_SessionExternalEventsAttached;

        private ISystemObject m_SystemObject;

        private ixrinia.Utilities.WeakReference<IScreen> m_WeakActiveScreen;

        private EventHandler<EventTriggeredEventArgs> m_ActiveEventTriggeredHandler;

        #endregion
    }
}
