using ixrinia.Actions;
using ixrinia.Utilities;
using obderio.Web.Configuration;
using System.Web;
using System.Web.SessionState;
using ixrinia.Recognition;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// Wraps session teardown for the application object.
    /// </summary>
    public static class HttpApplicationExtensions
    {
        /// <summary>
        /// Tries to exit and closes all associated resources on this the session pool and web server.
        /// </summary>
        public static void DestroyActiveSession(this HttpApplicationBase globalApp)
        {
            // The session is disposed first, while its info entry still exists. Once the entry is
            // removed, DisposeSession can no longer find it.
            globalApp.Application.ForceDisposeSession(globalApp.Session.SessionID);
            globalApp.Application.RemoveSessionInfo(globalApp.Session.SessionID);
            globalApp.Session["HttpSession"] = null;
        }
    }
}
