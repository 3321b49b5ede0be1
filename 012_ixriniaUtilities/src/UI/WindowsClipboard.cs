/*
 * Each member is one WPF Clipboard call wrapped in Try. If that call throws an ExternalException,
 * such as a COM error from a locked clipboard, the member returns a fallback instead. The class
 * keeps no state of its own, so Default can serve all callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// IClipboard over the Windows clipboard. A clipboard another process holds open makes the
	/// call fail: getters then give null or false and setters return false.
	/// </summary>
	public class WindowsClipboard : IClipboard
	{
		public static WindowsClipboard Default { get; } = new WindowsClipboard();

		public string GetText()
		{
			return GetText(Utilities.TextDataFormat.UnicodeText);
		}

		public string GetText(Utilities.TextDataFormat format)
		{
			// ContainsText is asked first so that a missing format gives null and not an empty
			// string. The clipboard may change between the two calls; if the second call then
			// fails, the result is still null.
			return Try(() => Clipboard.ContainsText(ToWpf(format)) ? Clipboard.GetText(ToWpf(format)) : null, null);
		}

		public object GetData(string format)
		{
			return Try(() => Clipboard.ContainsData(format) ? Clipboard.GetData(format) : null, null);
		}

		public bool SetText(string value)
		{
			return SetText(value, Utilities.TextDataFormat.UnicodeText);
		}

		public bool SetText(string value, Utilities.TextDataFormat format)
		{
			// True only means that Clipboard.SetText returned without an ExternalException.
			return Try(() => { Clipboard.SetText(value, ToWpf(format)); return true; }, false);
		}

		public bool SetData(string format, object data)
		{
			return Try(() => { Clipboard.SetData(format, data); return true; }, false);
		}

		public bool ContainsText()
		{
			return ContainsText(Utilities.TextDataFormat.UnicodeText);
		}

		public bool ContainsText(Utilities.TextDataFormat format)
		{
			return Try(() => Clipboard.ContainsText(ToWpf(format)), false);
		}

		public bool ContainsData(string format)
		{
			return Try(() => Clipboard.ContainsData(format), false);
		}

		/// <summary>
		/// Both enums number the formats alike.
		/// </summary>
		private static System.Windows.TextDataFormat ToWpf(Utilities.TextDataFormat format)
		{
			return (System.Windows.TextDataFormat)(int)format;
		}

		/// <summary>
		/// Only ExternalException, the base of COMException, is caught. Any other exception passes
		/// through to the caller, for example an argument error for null text or data.
		/// </summary>
		private static T Try<T>(Func<T> action, T failed)
		{
			try
			{
				return action();
			}
			catch (ExternalException)
			{
				return failed;
			}
		}
	}
}
