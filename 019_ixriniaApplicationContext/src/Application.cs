/*
 * Defines shared enums and delegate types used across the application context: licence kinds,
 * recording modes, host server kinds, and callbacks for event-queue errors and screen updates.
 */
using ixrinia.Configuration;
using ixrinia.CIndex;
using ixrinia.CommunicationsX;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	public delegate void EventQueueErrorHandler(EventQueueItemException exception);

	/// <summary>
	/// The numbers are not contiguous: 4 to 6 are unused, so existing values must keep their exact
	/// numbers.
	/// </summary>
	public enum LicenseType
	{
		Local = 0,
		Smartclient = 1,
		Newlook = 2,
		Enterprise = 3,
		Soarchitect = 7,
		Liteclient = 8 ,
		Ilook = 9,
		Lookdirect = 10
	}

	public enum RecordMode
	{
		Recording = 1,
		Paused = 2,
		Playing = 3
	}

	public enum HostServerType
	{
		CentralServer = 0,
		SignonServer = 1
	}

	public delegate void UpdateScreenHandler(Screen screen);
}
