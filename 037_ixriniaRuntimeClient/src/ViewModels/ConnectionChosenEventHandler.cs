using ixrinia.Communications;

namespace ixrinia.RuntimeClient.ViewModels
{
	/// <summary>
	/// Handles the connection the user chose to connect with.
	/// </summary>
	public delegate void ConnectionChosenEventHandler(Connection connection);
}
