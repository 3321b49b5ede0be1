using ixrinia.ApplicationContext.Session;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Builds the session view model for a session from command line parameters and a message
	/// popup.
	/// </summary>
	public delegate SessionViewModel CreateRuntimeControlDelegate(CommandLineParameters commandLineParameters, ISession session, IMessagePopup messagePopup); 
}
