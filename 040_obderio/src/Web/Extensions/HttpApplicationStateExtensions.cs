using obderio.Web.Configuration;
using System.Collections.Concurrent;
using System.Web;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// Keeps shared singletons and the per-session info table in application state. Every
    /// read-or-create step runs under ApplicationLock, so two requests cannot each create their own
    /// instance.
    /// </summary>
    public static class HttpApplicationStateExtensions
    {
        public const string SessionInformation = "SessionInformation";
        public const string SessionResources = "SessionResources";
        public const string ConfigurationProvider = "ConfigurationProvider";

        /// <summary>
        /// Gets the shared session resource manager.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <returns></returns>
        public static ISharedSessionResourceManager GetSharedSessionResourceManager(this HttpApplicationStateBase applicationState)
        {
            using (new ApplicationLock(applicationState))
            {
                if (applicationState[SessionResources] == null)
                {
                    applicationState[SessionResources] = new SharedSessionResourceManager();
                }

                return applicationState[SessionResources] as ISharedSessionResourceManager;
            }
        }

        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <returns></returns>
        public static IConfigurationProvider GetConfigurationProvider(this HttpApplicationStateBase applicationState)
        {
            using (new ApplicationLock(applicationState))
            {
                if (applicationState[ConfigurationProvider] == null)
                {
                    // Configuration file is not thread safe, hence wrap it...
                    applicationState[ConfigurationProvider] = new Configuration.ConfigurationProviderWrapper();
                }

                // Return a interface instead of the actual wrapper instance.
                return applicationState[ConfigurationProvider] as IConfigurationProvider;
            }
        }

        /// <summary>
        /// Gets the next session ID by incrementing it.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <returns>The incremented session ID.</returns>
        public static int IncrementSessionID(this HttpApplicationStateBase applicationState)
        {
            // Numbers start at 1 and wrap back to 1 when the count reaches int.MaxValue, so 0 is
            // never returned.
            int currentSessionID;
            using (new ApplicationLock(applicationState))
            {
                // Make thread-safe application state operations
                if (applicationState.Get("SessionID") == null)
                {
                    applicationState.Add("SessionID", 0);
                }

                currentSessionID = (int)applicationState["SessionID"];
                currentSessionID++;
                if (currentSessionID >= int.MaxValue)
                {
                    currentSessionID = 1;
                }

                applicationState["SessionID"] = currentSessionID;
            }

            return currentSessionID;
        }

        /// <summary>
        /// Adds a new session info.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="sessionInformation">The session information.</param>
        public static void AddSessionInfo(this HttpApplicationStateBase applicationState, string sessionID, SessionInformation sessionInformation)
        {
            using (new ApplicationLock(applicationState))
            {
                applicationState.GetSessionInfoDictionary()[sessionID] = sessionInformation;
            }
        }

        /// <summary>
        /// The dictionary is created lazily under the lock. Once it exists, reads and writes to it
        /// rely on ConcurrentDictionary's own thread safety.
        /// </summary>
        public static ConcurrentDictionary<string, SessionInformation> GetSessionInfoDictionary(this HttpApplicationStateBase applicationState)
        {
            using (new ApplicationLock(applicationState))
            {
                var dict = applicationState[SessionInformation] as ConcurrentDictionary<string, SessionInformation>;
                if (dict == null)
                {
                    dict = new ConcurrentDictionary<string, SessionInformation>();
                    applicationState[HttpApplicationStateExtensions.SessionInformation] = dict;
                }
                return dict;
            }
        }

        /// <summary>
        /// Tries to get the session information. If not found it returns false.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="sessionInformation">The session information.</param>
        /// <returns></returns>
        public static bool TryGetSessionInfo(this HttpApplicationStateBase applicationState, string sessionID, out SessionInformation sessionInformation)
        {
            // A session that is unknown or already removed returns false; it does not throw.
            return applicationState.GetSessionInfoDictionary().TryGetValue(sessionID, out sessionInformation);
        }

        /// <summary>
        /// Updates the session information.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="userHostName">Name of the user host.</param>
        /// <param name="userHostAddress">The user host address.</param>
        /// <param name="session">The session.</param>
        public static void UpdateSessionInfo(this HttpApplicationStateBase applicationState, string userHostName, string userHostAddress, IHttpSession session)
        {
            SessionInformation sessionInformation;
            // An unknown session is ignored.
            bool found = applicationState.TryGetSessionInfo(session.SessionID, out sessionInformation);
            if (found)
            {
                sessionInformation.Update(userHostName, userHostAddress);
            }
        }

        /// <summary>
        /// Removes the session information.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        public static void RemoveSessionInfo(this HttpApplicationStateBase applicationState, string sessionID)
        {
            SessionInformation sessionInformation;

            // Removing an ID that is not present does nothing.
            applicationState.GetSessionInfoDictionary().TryRemove(sessionID, out sessionInformation);
        }

        /// <summary>
        /// Tries to disposes the session if it was in use by one or more
        /// processes. It returns true if the session was fully disposed.
        /// It returns a false if it was not fully disposed or when the
        /// session was not pending for disposal.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        public static bool TryDisposeSession(this HttpApplicationStateBase applicationState, string sessionID)
        {
            return applicationState.DisposeSession(sessionID, false);
        }

        /// <summary>
        /// Disposes the session regardless of user count.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        public static void ForceDisposeSession(this HttpApplicationStateBase applicationState, string sessionID)
        {
            applicationState.DisposeSession(sessionID, true);
        }

        /// <summary>
        /// Disposes the session.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <returns></returns>
        private static bool DisposeSession(this HttpApplicationStateBase applicationState, string sessionID, bool force)
        {
            SessionInformation sessionInformation;
            if (!applicationState.TryGetSessionInfo(sessionID, out sessionInformation))
            {
                return false;
            }

            return sessionInformation.Dispose(force);
        }

        /// <summary>
        /// Determines whether the session information is marked for destruction.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <returns>
        ///   <c>true</c> if [is session marked for destruction] [the specified session ID]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSessionMarkedForDestruction(this HttpApplicationStateBase applicationState, string sessionID)
        {
            SessionInformation sessionInformation;
            if (!applicationState.TryGetSessionInfo(sessionID, out sessionInformation))
            {
                return false;
            }

            return sessionInformation.MarkedForDestruction;
        }

        /// <summary>
        /// Determines whether is a session active.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        /// <returns>
        ///   <c>true</c> if [is a session active] [the specified session ID]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSessionActive(this HttpApplicationStateBase applicationState, string sessionID)
        {
            // An unknown session counts as inactive.
            SessionInformation sessionInformation;
            return applicationState.TryGetSessionInfo(sessionID, out sessionInformation) && sessionInformation.IsActive;
        }

        /// <summary>
        /// To be used to mark the session information to be in use by request.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        public static void SessionBeginRequest(this HttpApplicationStateBase applicationState, string sessionID)
        {
            SessionInformation sessionInformation;
            if (!applicationState.TryGetSessionInfo(sessionID, out sessionInformation))
            {
                // Session is probably already destroyed...
                return;
            }

            sessionInformation.BeginRequest();
        }

        /// <summary>
        /// To be used to mark the session information to be exited being in use by request.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        /// <param name="sessionID">The session ID.</param>
        public static void SessionEndRequest(this HttpApplicationStateBase applicationState, string sessionID)
        {
            SessionInformation sessionInformation;
            if (!applicationState.TryGetSessionInfo(sessionID, out sessionInformation))
            {
                // Session is probably already destroyed...
                return;
            }

            sessionInformation.EndRequest();
        }
    }
}
