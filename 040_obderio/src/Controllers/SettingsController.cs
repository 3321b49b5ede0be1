using System.Web.Mvc;

namespace obderio.Controllers
{
    /// <summary>
    /// Handles Settings for the Embedded User-Manager
    /// </summary>
    public class SettingsController : Controller
    {
        /// <summary>
        /// Handles a 'GET' request for the Index page.
        /// </summary>
        /// <returns>Returns the Index ActionResult.</returns>
        public ActionResult Index()
        {
            // Renders the embedded variant of the settings page.
            return View("IndexEmbedded");
        }
    }
}
