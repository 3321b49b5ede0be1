/*
 * Adapts a live HttpApplication to HttpApplicationBase by wrapping its application state, context,
 * server utility and session in the System.Web wrapper types once, at construction.
 */
using ixrinia.Utilities;
using System.Security.Principal;
using System.Web;

namespace obderio.Web
{
	public class HttpApplicationWrapper : HttpApplicationBase
	{
		#region Construction

		public HttpApplicationWrapper(HttpApplication application)
		{
			WrappedApplication = application;

			this.Application = new HttpApplicationStateWrapper(application.Application);
			// Context stays null when the application has no current context.
			if (application.Context != null)
			{
				this.Context = new HttpContextWrapper(application.Context);
			}
			this.Server = new HttpServerUtilityWrapper(application.Server);
			this.Session = new HttpSessionStateWrapper(application.Session);
		}

		#endregion

		#region HttpApplicationBase members

		public override HttpApplicationStateBase Application { get; }

		public override HttpContextBase Context { get; }

		public override HttpServerUtilityBase Server { get; }

		public override HttpSessionStateBase Session { get; }
		#endregion

		public HttpApplication WrappedApplication { get; private set; }
	}
}
