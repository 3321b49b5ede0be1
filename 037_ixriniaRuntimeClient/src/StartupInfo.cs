using System.Runtime.InteropServices;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// How Windows started this process (GetStartupInfo): when it was started from a shortcut,
	/// the shortcut file. Windows only.
	/// </summary>
	public static class StartupInfo
	{
		private const int STARTF_TITLEISLINKNAME = 0x00000800;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct STARTUPINFO
		{
			public int cb;
			public string lpReserved;
			public string lpDesktop;
			public string lpTitle;
			public int dwX;
			public int dwY;
			public int dwXSize;
			public int dwYSize;
			public int dwXCountChars;
			public int dwYCountChars;
			public int dwFillAttribute;
			public int dwFlags;
			public short wShowWindow;
			public short cbReserved2;
			public System.IntPtr lpReserved2;
			public System.IntPtr hStdInput;
			public System.IntPtr hStdOutput;
			public System.IntPtr hStdError;
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern void GetStartupInfo(ref STARTUPINFO lpStartupInfo);

		private static STARTUPINFO Read()
		{
			var info = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)) };
			GetStartupInfo(ref info);
			return info;
		}

		/// <summary>
		/// True when the process was started from a shortcut (.lnk).
		/// </summary>
		public static bool IsShortcut => (Read().dwFlags & STARTF_TITLEISLINKNAME) != 0;

		/// <summary>
		/// The shortcut the process was started from; its icon is the window's icon.
		/// </summary>
		public static string ShortcutIconPath => IsShortcut ? Read().lpTitle : null;
	}
}
