/*
 * Handles exceptions from AJAX requests by returning a JSON body with HTTP 500 instead of the
 * error page that HandleErrorAttribute renders. Other requests, and AJAX calls with no exception,
 * take the base path.
 */
namespace obderio.Web.Attributes
{
    using System;
    using System.Net;
    using System.Web.Mvc;

    public class HandleAjaxRequestErrorAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            if (filterContext.HttpContext.Request.IsAjaxRequest() && filterContext.Exception != null)
            {
                filterContext.HttpContext.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                // AllowGet is required because MVC refuses to return JSON to GET requests by
                // default. The stack trace is included only when debugging is enabled.
                filterContext.Result = new JsonResult
                {
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = new
                           {
                               error = filterContext.Exception.Message,
                               detail = filterContext.HttpContext.IsDebuggingEnabled
                                            ? filterContext.Exception.StackTrace
                                            : string.Empty
                           }
                };
                // Marking the exception as handled tells MVC and later exception filters that a
                // response already exists.
                filterContext.ExceptionHandled = true;

                return;
            }

            base.OnException(filterContext);
        }
    }
}
