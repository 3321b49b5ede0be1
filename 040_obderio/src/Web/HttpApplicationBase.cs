using System.Web;

namespace obderio.Web
{
	/// <summary>
	/// Full supported HttpContext class using intrinsice information from specific type.
	/// </summary>
	public abstract class HttpApplicationBase
	{
		/// <summary>
		/// Return the equivalent HttpApplicationState type
		/// </summary>
		public abstract HttpApplicationStateBase Application { get; }

		/// <summary>
		/// Returns HttpContext
		/// </summary>
		public abstract HttpContextBase Context { get; }

		/// <summary>
		/// Returns HttpServerUtility
		/// </summary>
		public abstract HttpServerUtilityBase Server { get; }

		/// <summary>
		/// Returns the HttpSessionState
		/// </summary>
		public abstract HttpSessionStateBase Session { get; }
	}
}
