/*
 * Prefixes view titles with the session name in brackets, but only when the session provider
 * reports more than one session.
 */
using ixrinia.ApplicationContext.Session;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Services
{
	public class SessionAwareViewInitializationService : ViewInitializationService
	{
		public override string TitlePrefix
		{
			get
			{
				// The count is read on every access, so titles change as sessions come and go.
				if (SessionProvider.SessionCount <= 1)
				{
					return string.Empty;
				}

				return '[' + SessionName + ']';
			}
		}
		private ISessionProvider SessionProvider { get; }
		private string SessionName { get; }

		public SessionAwareViewInitializationService(ISessionProvider sessionProvider, string name)
		{
			SessionProvider = sessionProvider;
			SessionName = name;
		}
	}
}
