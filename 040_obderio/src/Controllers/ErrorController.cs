using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using obderio.Web;
using obderio.Web.Extensions;
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Utilities;

namespace obderio.Controllers
{
    /// <summary>
    /// The Error controller should always be hit when an error occurs in a session instance.
    /// </summary>
    public class ErrorController : Controller
    {
        /// <summary>
        /// Always true, so GlobalError's licence branch depends only on the type of the exception's
        /// base exception.
        /// </summary>
        public bool IsEmbedded => true;

        // GET: /Error/
        /// <summary>
        /// Handles a 'GET' request for the error page.
        /// </summary>
        /// <param name="info">Optional error message for the error view.</param>
        /// <returns>Returns the Error ActionResult.</returns>
        public ActionResult Error(string info)
        {
            Exception exception;
            // A null info falls back to a generic message; an empty string is passed through as
            // the message.
            if (info != null)
            {
                exception = new Exception(info);
            }
            else
            {
                exception = new Exception("An unexpected error has occurred.");
            }

            // The controller and action names point the error view back at the active session
            // page.
            return View(new HandleErrorInfo(exception, "Session", "ActiveSession"));
        }

        // GET: /Global/
        /// <summary>
        /// Handles unexpected errors
        /// </summary>
        /// <param name="exception">Information about the exception obtained from HttpApplication.RedirectToGlobalErrorPage</param>
        /// <returns>Returns the Error ActionResult.</returns>
        public ActionResult GlobalError(int statusCode, Exception exception)
        {
            // An API request's refusal comes wrapped by the Web API's controller activator.
            if (IsEmbedded && exception?.GetBaseException() is LicenseException)
            {
                // Only reached when the innermost exception is a LicenseException.
                return EmbeddedRemoteAccessError(exception);
            }

            // The view is named explicitly because the action is GlobalError but the shared view
            // is Error.
            return View("Error", new HandleErrorInfo(exception, "Session", "ActiveSession"));
        }

        private ActionResult EmbeddedRemoteAccessError(Exception exception)
        {
            // The exception's own Data dictionary carries the extra values to the view. Add throws
            // if a key is already present, so one exception instance can go through here only
            // once.
            System.Collections.IDictionary dictionary = exception.Data;

            dictionary.Add("Embedded", IsEmbedded);

            // This is an empty string when no session consumes a licence count.
            string sessionID = ReturnEmbeddedRemoteSession();

            dictionary.Add("SessionID", sessionID);

            // Pointing at KillSession lets the view offer to dispose the session that holds the
            // licence.
            return View("ErrorLicenseEmbedded", new HandleErrorInfo(exception, "Session", "KillSession"));
        }

        private string ReturnEmbeddedRemoteSession()
        {
            // The first licence-consuming session in enumeration order wins, even if others exist.
            foreach (System.Collections.Generic.KeyValuePair<string, SessionInformation> kvp in HttpContext.Application.GetSessionInfoDictionary())
            {
                SessionInformation sessionInfo = kvp.Value;

                if (sessionInfo?.Session != null && sessionInfo.Session.IsLicenseSessionCountConsumer)
                {
                    return sessionInfo.Session.SessionID;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Called from Global.asax.cs to redirect to our error handling webpage.
        /// </summary>
        /// <param name="httpContext">the HttpContext from Global.asax.cs.</param>
        public static void RedirectToGlobalErrorPage(HttpContextBase httpContext)
        {
            // Uses the application-wide MVC controller factory.
            RedirectToGlobalErrorPage(httpContext, ControllerBuilder.Current.GetControllerFactory());
        }

        /// <summary>
        /// Called from Global.asax.cs to redirect to our error handling webpage.
        /// </summary>
        /// <param name="httpContext">the HttpContext from Global.asax.cs</param>
        /// <param name="controllerFactory">The relevant controller factory to use</param>
        public static void RedirectToGlobalErrorPage(HttpContextBase httpContext, IControllerFactory controllerFactory)
        {
            // Grab the last error message and clear the error.
            Exception error = httpContext.Server.GetLastError();
            // Clearing the error stops ASP.NET from rendering its own error page over this
            // response.
            httpContext.Server.ClearError();

            // Build route data.
            RouteData data = new RouteData();
            data.Values.Add("controller", "Error");
            data.Values.Add("action", "GlobalError");
            // The "exception" and "statusCode" route values bind to GlobalError's parameters of
            // the same names.
            data.Values.Add("exception", error);

            HttpException httpException = error as HttpException;
            // Exceptions that are not HttpException report 500. An HttpException with code 404
            // reports 404.
            data.Values.Add("statusCode", httpException?.GetHttpCode() ?? 500);

            // Do not let IIS override the custom error response.
            httpContext.Response.TrySkipIisCustomErrors = true;

            // Build RequestContext.
            RequestContext requestContext = new RequestContext(httpContext, data);

            // Call Controller directly.
            IController controller = controllerFactory.CreateController(requestContext, "Error");
            try
            {
                controller.Execute(requestContext);
                // Response.End stops the rest of the pipeline from writing to the response. It may
                // do this by throwing, so the release sits in finally.
                httpContext.Response.End();
            }
            finally
            {
                // Releases the controller on every path, including when Execute or End throws.
                controllerFactory.ReleaseController(controller);
            }
        }
    }
}
