using System;
using System.Threading.Tasks;
using System.Web.Mvc;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace obderio.Controllers
{
    /// <summary>
    /// Handles most Home-actions for the User-Manager
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// Handles a 'GET' request for the Home page.
        /// </summary>
        /// <returns>Returns the Home ActionResult.</returns>
        public ActionResult Home()
        {
            // Renders the embedded variant of the home page.
            return View("HomeEmbedded");
        }

        public JsonResult GetLatestProductUpdate()
        {
            ProductUpdateHelper updateHelper = new ProductUpdateHelper();
            // Task.Run moves the async call off the ASP.NET request context, so blocking on its
            // result cannot deadlock on that context. The product name and version are fixed
            // arguments.
            ProductUpdate update = Task.Run(() => updateHelper.CheckForUpdatesAsync("NewobdeRio", "10.6.4.43211")).GetAwaiter().GetResult();

            // AllowGet is required for MVC to return JSON from a GET request.
            return Json(update, JsonRequestBehavior.AllowGet);
        }
    }
}
