#nullable enable

using System.Web;
using System;

namespace obderio.Web
{
	/// <summary>
	/// Provides access to the context associated with the current request.
	/// </summary>
	public class HttpContextManager
	{
		private static HttpContextBase? m_context;

		/// <summary>
		/// An injected context takes precedence over the live request. Without either, reading this
		/// throws rather than returning null.
		/// </summary>
		public static HttpContextBase Current
		{
			get
			{
				if (m_context != null)
				{
					return m_context;
				}

				if (HttpContext.Current == null)
				{
					throw new System.InvalidOperationException("HttpContext not available");
				}

				return new HttpContextWrapper(HttpContext.Current);
			}
		}

		/// <summary>
		/// Sets the context associated with the HTTP request.
		/// </summary>
		/// <param name="context"></param>
		public static void SetCurrentContext(HttpContextBase context)
		{
			// The context is stored in a static field, so it applies to all threads until it is
			// replaced.
			m_context = context;
		}
	}
}
