/*
 * Tells whether the process runs in a remote session. It queries GetSystemMetrics with the
 * REMOTESESSION index unless the setter has forced true.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Utilities
{
	public static class WindowsTerminalServices {
		[DllImport("user32.dll")] private static extern int GetSystemMetrics(int smIndex);
		private const int REMOTESESSION = 0x1000;
		private static bool m_ClientSession = false;

		public static bool IsClientSession 
		{
			get 
			{ 
				// Setting false does not force false; the getter then queries the system again.
				if (m_ClientSession) return m_ClientSession;
				return GetSystemMetrics(REMOTESESSION) != 0; 
			}
			set { m_ClientSession = value; }
		}
	}
}
