using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Low-level keyboard hook (WH_KEYBOARD_LL) of this process: each key message is handed to
	/// <see cref="KeyStroke"/> while the application is active, and swallowed when a handler takes
	/// it. Keys sent by <see cref="WindowsKeyIssuer"/> carry <see cref="InjectedSignature"/> and
	/// pass untouched. Windows only.
	/// </summary>
	public class KeyboardListener : IKeyboardListener
	{
		/// <summary>
		/// The flags of KBDLLHOOKSTRUCT.
		/// </summary>
		[Flags]
		public enum KeyboardHookFlags
		{
			None = 0,
			Extended = 0x01,
			LowerILInjected = 0x02,
			Injected = 0x10,
			AltDown = 0x20,
			Up = 0x80,
		}

		/// <summary>
		/// dwExtraInfo of the keys this program sends itself.
		/// </summary>
		public static readonly UIntPtr InjectedSignature = new UIntPtr(0x4E4C4B42);

		private const int WH_KEYBOARD_LL = 13;

		private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("user32.dll")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

		/// <summary>
		/// Kept in a field so the delegate handed to Windows is not collected.
		/// </summary>
		private readonly LowLevelKeyboardProc m_HookProc;
		private IntPtr m_HookId;

		public KeyboardListener()
		{
			m_HookProc = HookCallback;
			using (var process = Process.GetCurrentProcess())
			using (var module = process.MainModule)
			{
				m_HookId = SetWindowsHookEx(WH_KEYBOARD_LL, m_HookProc, GetModuleHandle(module.ModuleName), 0);
			}
		}

		/// <summary>
		/// True when the foreground window belongs to this process.
		/// </summary>
		public bool IsApplicationIsActivated
		{
			get
			{
				var foreground = Win32Pinvoke.GetForegroundWindow();
				if (foreground == IntPtr.Zero)
				{
					return false;
				}

				GetWindowThreadProcessId(foreground, out var processId);
				return processId == (uint)Process.GetCurrentProcess().Id;
			}
		}

		public event RawKeyEventHandler KeyStroke;

		private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode >= 0 && IsApplicationIsActivated)
			{
				var hookStruct = Marshal.PtrToStructure<Win32Pinvoke.KBDLLHOOKSTRUCT>(lParam);
				if (hookStruct.dwExtraInfo != InjectedSignature)
				{
					var handler = KeyStroke;
					if (handler != null && handler(this, new RawKeyEventArgs(new RawKeyInput(wParam, lParam))))
					{
						// Taken by the buffer; it is sent on when the host is ready for it.
						return (IntPtr)1;
					}
				}
			}

			return CallNextHookEx(m_HookId, nCode, wParam, lParam);
		}

		public void Dispose()
		{
			if (m_HookId != IntPtr.Zero)
			{
				UnhookWindowsHookEx(m_HookId);
				m_HookId = IntPtr.Zero;
			}
		}
	}
}
