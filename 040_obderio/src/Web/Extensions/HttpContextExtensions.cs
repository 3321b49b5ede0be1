/*
 * Gives HTTP contexts the session plumbing. It finds a session id from several request sources and
 * lazily creates one session monitor, held in application state under a lock. It also creates and
 * registers sessions. Creating a session reads the settings, gathers shared resources for the
 * ASP.NET session id, stores the new session and settings in session state under "HttpSession" and
 * "HttpSettings", and registers a SessionInformation in application state under that id.
 * TryGetSession looks that information up and can create or recreate a session according to the
 * options given.
 */
#region using

using System;
using System.Collections.Specialized;
using System.Web;
using ixrinia.Recognition;
using ixrinia.Utilities;
using obderio.Web.Configuration;

#endregion

namespace obderio.Web.Extensions
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Returns the first non-empty source in a fixed order: session state, the "SessionID"
        /// query value, the bracketed part of HTTP_ASPFILTERSESSIONID, and finally the
        /// ASP.NET_SessionId cookie. The result is null when none of them gives a value.
        /// </summary>
        public static string GetSessionID(this HttpContext context)
        {
            if (!string.IsNullOrEmpty(context.Session?.SessionID))
            {
                return context.Session.SessionID;
            }
            if (context.Request.QueryString.Count > 0 &&
                !string.IsNullOrEmpty(context.Request.QueryString["SessionID"]))
            {
                return context.Request.QueryString["SessionID"];
            }
            var aspFilterSessionId = context.Request.Params["HTTP_ASPFILTERSESSIONID"];
            if (!string.IsNullOrEmpty(aspFilterSessionId))
            {
                // Takes the text between the last "(" and the first ")" that follows it. With
                // "(a)(b)" this yields "b".
                var first = aspFilterSessionId.LastIndexOf("(", StringComparison.Ordinal);
                // Only a ")" after the last "(" counts. For "x)(id" none follows, so the header is
                // skipped and the cookie is tried next.
                var last = first == -1 ? -1 : aspFilterSessionId.IndexOf(")", first, StringComparison.Ordinal);

                if (first != -1 && last != -1)
                {
                    // With "s(abc)", first is 1 and last is 5, giving Substring(2, 3), which is
                    // "abc". With "()", an empty string is returned.
                    return aspFilterSessionId.Substring(first + 1, last - first - 1);
                }
            }
            return context.Request.Cookies["ASP.NET_SessionId"]?.Value;
        }

        /// <summary>
        /// Returns null for a null context. Otherwise it creates a SessionMonitor on first call,
        /// rooted at the path MapPath(".") gives for the current request, and returns that stored
        /// instance on later calls.
        /// </summary>
        public static ISessionMonitor GetSessionMonitor(this HttpContextBase context)
        {
            if (context == null)
            {
                return null;
            }

            // The check and the store both run inside the ApplicationLock scope, which is disposed
            // when the using block exits, including on return.
            using (new ApplicationLock(context.Application))
            {
                if (context.Application["SessionMonitor"] == null)
                {
                    context.Application["SessionMonitor"] = new SessionMonitor(context.Server.MapPath("."));
                }
                // The as cast yields null if an object other than an ISessionMonitor was stored
                // under this key.
                return context.Application["SessionMonitor"] as ISessionMonitor;
            }
        }

        public static HttpSession AddSession(this HttpContextBase context, ClientType clientType)
        {
            // Reuses a query string collection saved in session state under "QUERY_STRING". When
            // that entry is absent or of another type, an empty collection is passed instead.
            var collection = context.Session["QUERY_STRING"] as NameValueCollection;
            return AddSession(context, collection ?? new NameValueCollection(), clientType);
        }

        /// <summary>
        /// Reads the settings first because both the shared resources and the stored "HttpSettings"
        /// depend on them. The new session takes its number from IncrementSessionID. Session state
        /// is filled before the session information is registered in application state.
        /// </summary>
        public static HttpSession AddSession(
            this HttpContextBase context,
            NameValueCollection queryStringCollection, ClientType clientType)
        {
            try
            {
                var httpSettings =
                    context.Application.GetConfigurationProvider()
                        .Settings;

                var sharedResources = context.Application.GetSharedSessionResourceManager()
                    .GetResources(httpSettings, context.Session.SessionID);
                var newHttpSession = HttpApplicationInstance.CreateSession(clientType,
                    sharedResources, queryStringCollection, context.Application.IncrementSessionID(),
                    context.Session.SessionID);

                DebugSingleton.Trace("New obderio session - SessionID: " + newHttpSession.SessionID);

                context.Session.Add("HttpSession", newHttpSession);
                context.Session.Add("HttpSettings", httpSettings);

                AddSessionInfo(context, clientType, newHttpSession);

                return newHttpSession;
            }
            catch (Exception ex)
            {
                // Any failure is traced and then rethrown with throw, which keeps the original
                // stack trace. Entries already added to session state are not removed.
                System.Diagnostics.Trace.WriteLine($"AddSession: {ex}");
                throw;
            }
        }

        private static void AddSessionInfo(this HttpContextBase context, ClientType clientType,
            HttpSession httpSession)
        {
            // The information is tied to the session monitor that GetSessionMonitor creates or
            // reuses, and it is updated with the client's host name and address.
            var sessionInfo = new SessionInformation(clientType,
                httpSession, context.Application.GetSharedSessionResourceManager(), context.GetSessionMonitor());

            sessionInfo.Update(context.Request.UserHostName, context.Request.UserHostAddress);

            // Stored under the ASP.NET session id, the key that TryGetSession and
            // IsSessionMarkedForDestruction use for their lookups.
            context.Application.AddSessionInfo(context.Session.SessionID, sessionInfo);
        }

        public static void TraceSessionDetails(this HttpContextBase context)
        {
            DebugSingleton.Trace("Client IP Address: " + context.Request.UserHostAddress);
            // Null until AddSession has stored a session, in which case only the client address is
            // traced.
            var session = context.Session.HttpSession();
            if (session != null)
            {
                DebugSingleton.Trace("obderio SessionID: " + session.SessionID);
            }
        }

        public static bool IsSessionMarkedForDestruction(this HttpContextBase context)
        {
            // Missing session state counts as marked for destruction.
            if (context.Session == null)
            {
                return true;
            }
            return context.Application.IsSessionMarkedForDestruction(context.Session.SessionID);
        }

        /// <summary>
        /// Returns true with the registered session, or with a new one when the id is unknown and
        /// CreateWhenMissing is set, or when the information is Destroyed and RecreateWhenDestroyed
        /// is set. Otherwise it returns false with session null. Both creation paths make an
        /// Embedded client session.
        /// </summary>
        public static bool TryGetSession(this HttpContextBase context, SessionOptions options, out IHttpSession session)
        {
            session = null;
            if (context.Session == null)
            {
                throw new InvalidOperationException("Cannot access HTTP session. 'Session' parameter is null.");
            }
            SessionInformation sessionInformation;

            if (!context.Application.TryGetSessionInfo(context.Session.SessionID, out sessionInformation))
            {
                if (options.HasFlag(SessionOptions.CreateWhenMissing))
                {
                    session = context.AddSession(ClientType.Embedded);
                    return true;
                }
                return false;
            }

            if (sessionInformation.Destroyed)
            {
                if (options.HasFlag(SessionOptions.RecreateWhenDestroyed))
                {
                    session = context.AddSession(ClientType.Embedded);
                    return true;
                }
                return false;
            }

            session = sessionInformation.Session;
            return true;
        }
    }
}
