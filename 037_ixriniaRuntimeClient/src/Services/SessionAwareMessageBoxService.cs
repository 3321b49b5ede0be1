/*
 * Prefixes message box captions with "[name]" only while more than one session exists, e.g. two
 * sessions named "Plant" give "[Plant]".
 */
using ixrinia.ApplicationContext.Session;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Services
{
	public class SessionAwareMessageBoxService : MessageBoxService
	{
		public override string CaptionPrefix
		{
			get
			{
				// With zero or one session the prefix is empty.
				if (SessionProvider.SessionCount <= 1)
				{
					return string.Empty;
				}

				return '[' + SessionName + ']';
			}
		}
		private ISessionProvider SessionProvider { get; }
		private string SessionName { get; }

		public SessionAwareMessageBoxService(ISessionProvider sessionProvider, string name)
		{
			SessionProvider = sessionProvider;
			SessionName = name;
		}
	}
}
