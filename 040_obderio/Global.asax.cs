using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.WebHost;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using obderio.Controllers;
using obderio.Models.ModelBinders;
using obderio.Web;
using obderio.Web.Attributes;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using ixrinia.License;

namespace obderio
{
    /// <summary>
    /// The application: its licence, routes (MVC and the Web API's attribute routes), filters and
    /// binders, the dynamic display attribute stylesheet, and the teardown of a session when its
    /// ASP.NET session ends.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalLicenseInitializer.InitializeLicense();

            HostingEnvironment.RegisterVirtualPathProvider(new DynamicDisplayAttributesProvider(HostingEnvironment.VirtualPathProvider));

            GlobalConfiguration.Configure(config =>
            {
                config.Services.Replace(typeof(IAssembliesResolver), new ApplicationAssembliesResolver());
                config.Services.Replace(typeof(IExceptionHandler), new LicenceRefusalHandler());
                config.MapHttpAttributeRoutes();
            });

            // The Web API's routes (the only ones yet) give their requests the caller's session.
            // Their route data always names Web API's own route handler, so each is wrapped in a
            // route that names one whose handler requires session state.
            foreach (var route in new List<RouteBase>(RouteTable.Routes))
            {
                RouteTable.Routes.Insert(0, new SessionRouteHandler(route));
            }

            GlobalFilters.Filters.Add(new HandleAjaxRequestErrorAttribute());
            GlobalFilters.Filters.Add(new EnumerableValueProviderAttribute());
            ModelBinderProviders.BinderProviders.Add(new FieldModelBinder());

            RegisterRoutes(RouteTable.Routes);
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Session", action = "ActiveSession", id = UrlParameter.Optional });
        }

        /// <summary>
        /// Marks the session in use while a request works on it, so that it is not destroyed under
        /// the request.
        /// </summary>
        protected void Application_PostAcquireRequestState()
        {
            if (Context.Session != null)
            {
                new HttpApplicationStateWrapper(Application).SessionBeginRequest(Context.Session.SessionID);
            }
        }

        protected void Application_ReleaseRequestState()
        {
            if (Context.Session != null)
            {
                new HttpApplicationStateWrapper(Application).SessionEndRequest(Context.Session.SessionID);
            }
        }

        /// <summary>
        /// The start-up options of the new session (?connection= ?macro= ...), which AddSession reads.
        /// </summary>
        protected void Session_Start()
        {
            Session["QUERY_STRING"] = Request.QueryString;
        }

        protected void Session_End()
        {
            new HttpApplicationWrapper(this).DestroyActiveSession();
        }

        protected void Application_Error()
        {
            ErrorController.RedirectToGlobalErrorPage(new HttpContextWrapper(Context));
        }

        /// <summary>
        /// The API controllers are this application's own: only its assembly is searched for them
        /// (bin also holds the desktop libraries, whose WPF types cannot load where WPF is missing).
        /// </summary>
        private sealed class ApplicationAssembliesResolver : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies() => new[] { typeof(MvcApplication).Assembly };
        }

        /// <summary>
        /// A Web API route whose requests work on the caller's session: their handler requires
        /// session state, which IIS and Mono both honour. It only matches requests; links are
        /// made by the route it wraps.
        /// </summary>
        private sealed class SessionRouteHandler : RouteBase, IRouteHandler
        {
            private readonly RouteBase m_Route;

            public SessionRouteHandler(RouteBase route)
            {
                m_Route = route;
            }

            public override RouteData GetRouteData(HttpContextBase httpContext)
            {
                var data = m_Route.GetRouteData(httpContext);
                if (data?.RouteHandler is HttpControllerRouteHandler)
                {
                    data.RouteHandler = this;
                }

                return data;
            }

            public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;

            public IHttpHandler GetHttpHandler(RequestContext requestContext) => new SessionControllerHandler(requestContext.RouteData);
        }

        /// <summary>
        /// The licence gate's refusal of an API request is not made a Web API error answer: it goes
        /// on to Application_Error, which answers with the licence page as it does for the pages.
        /// </summary>
        private sealed class LicenceRefusalHandler : ExceptionHandler
        {
            public override void Handle(ExceptionHandlerContext context)
            {
                if (context.Exception.GetBaseException() is LicenseException)
                {
                    context.Result = null;
                }
            }
        }

        private sealed class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            public SessionControllerHandler(RouteData routeData) : base(routeData)
            {
            }
        }
    }
}
