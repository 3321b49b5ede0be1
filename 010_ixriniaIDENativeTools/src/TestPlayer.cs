/*
 * Builds the native test player from an ini file and shows it over the window handle, passing the
 * test string.
 */
using System;
using ixrinia.NativeRuntimeClient;

namespace ixrinia.IDE.NativeTools
{
	public class TestPlayer
	{
		public static void ShowDialog(IntPtr window, string iniFile, string test)
		{
			global::ixrinia.NativeTools.TestPlayer player = new global::ixrinia.NativeTools.TestPlayer(iniFile);
			player.ShowDialog(window, test);
		}
	}
}
