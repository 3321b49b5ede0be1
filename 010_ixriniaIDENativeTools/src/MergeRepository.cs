/*
 * Shows the native merge-repository dialog for an ini file over a window handle and returns the
 * dialog's bool result.
 */
using System;
using ixrinia.NativeRuntimeClient;

namespace ixrinia.IDE.NativeTools
{
	public class MergeRepository
	{
        /// <summary>
        /// Initialises the runtime client once, before the first ShowDialog call.
        /// </summary>
        static MergeRepository()
        {
           NativeRuntimeClient.Runtime.InitialiseUnmanagedRuntimeClient();
        }

		public static bool ShowDialog(IntPtr window, string iniFile)
		{
			return new global::ixrinia.NativeTools.MergeRepository(iniFile).ShowDialog(window);
		}
	}
}
