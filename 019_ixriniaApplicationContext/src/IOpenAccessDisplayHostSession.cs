using ixrinia.Communications;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.OpenAccess
{
	/// <summary>
	/// Interface definition for showing a host session that supports OpenAccess.
	/// </summary>
	public interface IOpenAccessDisplayHostSession : IDisplayHostSession
	{
		/// <summary>
		/// The open access job local to this host session
		/// </summary>
		IOpenAccessJob OpenAccessJob { get; }

		/// <summary>
		/// Sends a key to the host for the given screen; the result reports whether the input was
		/// sent.
		/// </summary>
		bool SendInput(HostScreen hostScreen, VirtualKey hostKey);
	}
}
