using System;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using obderio.Models.Session;
using obderio.Models.ModelBinders;
using obderio.Web;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.Fields;

namespace obderio.Controllers
{
    /// <summary>
    /// The session controller is what handles all of our session content, and
    /// menus and everything in the obdeRio for Embedded MVC Applications.
    /// </summary>
    [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
    [SessionState(SessionStateBehavior.Required)]
    public class SessionController : Controller
    {
        // GET: /Session/
        /// <summary>
        /// Handles a 'GET' request for the active session page.
        /// </summary>
        /// <returns>The active session ActionResult.</returns>
        public ActionResult ActiveSession()
        {
            IHttpSession httpSession;
            // Creates a session if none exists; a failure here closes the session instead of
            // rendering.
            if (HttpContext.TryGetSession(SessionOptions.CreateWhenMissing, out httpSession) == false)
            {
                // For some reason we couldn't retrieve a session... bail.
                return RedirectToAction("CloseSession");
            }

            // Make sure the SessionModel is up-to-date.
            httpSession.SyncDisplayState();

            // Handle any transitional screens that are active in order to make sure
            // we're displaying the correct UI.
            IScreen activeScreen = httpSession.ActiveScreen;
            // A transitional screen is advanced by submitting a fixed input action before
            // rendering, so the UI shows the screen that follows it.
            if (activeScreen != null && activeScreen.Transitional)
            {
                httpSession.Action.InputAction = "1";
                // A non-null result means input processing already chose a response, such as a
                // redirect or a close.
                ActionResult postBackResult = ProcessInput(httpSession);
                if (postBackResult != null)
                {
                    return postBackResult;
                }
            }

            // Redirection is checked on every GET, whether or not a transitional screen was
            // processed.
            ActionResult redirectResult = CheckForRedirection(httpSession);
            if (redirectResult != null)
            {
                return redirectResult;
            }

            // Make some changes based on the state of the session.
            UpdateFromSession(httpSession);

            return View("~/Views/Session/SessionPage.cshtml", new SessionModel(httpSession));
        }

        /// <summary>
        /// Handles a 'POST' request for the active session page.
        /// </summary>
        /// <param name="session">The current session.</param>
        /// <returns>The active session ActionResult.</returns>
        [HttpPost]
        public ActionResult ActiveSession([ModelBinder(typeof(SessionModelBinder))] SessionModel session)
        {
            // The model binder yields null when no session is available.
            if (session == null)
            {
                // For some reason we couldn't retrieve a session... bail.
                if (Request.IsAjaxRequest())
                {
                    // AJAX callers get a JSON redirect target because their client script performs
                    // the navigation.
                    return Json(new { redirect = Url.Action("CloseSession", "Session") });
                }

                // (The next redirect must not be an AJAX request.)
                return RedirectToAction("CloseSession");
            }

            // With an invalid model, input is not processed and the posted model is rendered
            // unchanged.
            if (ModelState.IsValid)
            {
                ActionResult postBackResult = ProcessInput(session.Session);
                if (postBackResult != null)
                {
                    return postBackResult;
                }

                // Make sure the SessionModel is up-to-date.
                session = new SessionModel(session.Session);

                UpdateFromSession(session.Session);
            }

            if (Request.IsAjaxRequest())
            {
                // AJAX posts get only the partial session markup.
                return PartialView("~/Views/Session/Session.cshtml", session);
            }

            // Full posts redirect to the GET action so a browser refresh does not resubmit input.
            return RedirectToAction("ActiveSession");
        }

        // GET: /Session/Destroyed/
        /// <summary>
        /// Handles a 'GET' request for the session closed / destroyed page.
        /// </summary>
        /// <returns>The session closed ActionResult.</returns>
        public ActionResult CloseSession()
        {
            AbandonSession();

            return View("SessionDestroyedPage");
        }

        // POST: /Session/RestartSession/
        /// <summary>
        /// Handles a 'POST' request for the session restart page.
        /// </summary>
        /// <returns>The session restart ActionResult.</returns>
        [HttpPost]
        public ActionResult RestartSession()
        {
            AbandonSession();

            return RedirectToAction("ActiveSession");
        }

        /// <summary>
        /// Kills an active session from a launched instance of lookRunner
        /// </summary>
        /// <returns>The session restart ActionResult.</returns>
        [HttpPost]
        public ActionResult KillSession(string sessionID)
        {
            // Disposes the application-level session with the given ID, then starts over on the
            // active session page.
            HttpContext.Application.TryDisposeSession(sessionID);

            return RedirectToAction("ActiveSession");
        }

        private void AbandonSession()
        {
            if (HttpContext.Session != null)
            {
                // The application-level session is disposed before the ASP.NET session is
                // abandoned, while its SessionID is still readable.
                HttpContext.Application.ForceDisposeSession(HttpContext.Session.SessionID);

                HttpContext?.Session?.Abandon();
            }
        }

        private ActionResult ProcessInput(IHttpSession session)
        {
            try
            {
                session.ProcessInput(session.Action);
            }
            catch (SessionClosedException)
            {
                // Without an ASP.NET session there is nothing to abandon, so the exception
                // propagates to the global error handling.
                if (HttpContext?.Session == null)
                {
                    throw;
                }

                if (Request.IsAjaxRequest())
                {
                    HttpContext.Session.Abandon();
                    // Abandons the session and tells the AJAX client to reload the same URL.
                    return Json(new { redirect = HttpContext.Request.RawUrl });
                }

                // CloseSession abandons the session and renders the destroyed page.
                return CloseSession();
            }
            catch (SessionStateException err)
            {
                // Only the inner exception is recorded; it may be null if none was wrapped.
                session.LastPostBackException = err.InnerException;
            }
            catch (Exception err)
            {
                // Other failures are recorded on the session rather than thrown, so the page still
                // renders.
                session.LastPostBackException = err;
            }

            // Redirection is still checked after a recorded failure.
            return CheckForRedirection(session);
        }

        private ActionResult CheckForRedirection(IHttpSession session)
        {
            string redirectionUrl;
            if (session.CheckForRedirection(out redirectionUrl))
            {
                Uri uri = new Uri(redirectionUrl, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri == false)
                {
                    uri = new UriBuilder()
                    {
                        Host = redirectionUrl,
                        Scheme = "http"
                    }.Uri;
                }

                if (Request.IsAjaxRequest())
                {
                    return Json(new { redirect = uri.AbsoluteUri });
                }

                return Redirect(uri.AbsoluteUri);
            }

            // Null means no redirect, and callers go on to render.
            return null;
        }

        private void UpdateFromSession(IHttpSession httpSession)
        {
            IScreen activeScreen = httpSession.ActiveScreen;
            if (activeScreen != null && activeScreen.Transitional)
            {
                // While a transitional screen is active, the browser keeps re-requesting the page.
                AddTransitionalAutoRefreshHeader();
            }

            // Make changes to the screen resolution based on the current form size.
            IScreen outer = httpSession.OuterMostScreen;
            if (outer != null)
            {
                // Sizes the display to the outermost screen; with no outer screen, the size is
                // left unchanged.
                HttpContext.SetDynamicSize(httpSession.Resources.Settings, outer.Width, outer.Height);
            }

            // Data for the admin console.
            HttpContext.Application.UpdateSessionInfo(HttpContext.Request.UserHostName, HttpContext.Request.UserHostAddress, httpSession);
        }

        private void AddTransitionalAutoRefreshHeader()
        {
            IHttpSettings httpSettings = HttpContext.Session.HttpSettings();
            // RedirectionDelay is in seconds. For example, 3 with the app at /app gives "Refresh:
            // 3; URL=/app/Session".
            HttpContext.Response.AppendHeader("Refresh", string.Format("{0}; URL={1}", httpSettings.RedirectionDelay, Url.Content("~/Session")));
        }
    }
}
