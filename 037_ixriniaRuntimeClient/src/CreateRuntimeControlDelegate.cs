using ixrinia.ApplicationContext.Session;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Builds the session view model for a session from command line parameters, a message
	/// popup and the shell's menus.
	/// </summary>
	public delegate SessionViewModel CreateRuntimeControlDelegate(CommandLineParameters commandLineParameters, ISession session, IMessagePopup messagePopup, IRuntimeMenusViewModel menus); 
}
