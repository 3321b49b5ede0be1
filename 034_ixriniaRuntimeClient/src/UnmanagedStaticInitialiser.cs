/*
 * Wraps a native static-initialiser object, forwarding debug-mode and settings-changed
 * notifications to it and freeing it on Dispose. Each forwarding member first copies the pointer
 * and does nothing when it is null. Calls made after disposal are therefore silently ignored.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ixrinia.RuntimeClient
{
	public unsafe partial class UnmanagedStaticInitialiser : IDisposable
	{
		/// <summary>
		/// Protected, so derived classes can read and replace the native pointer that every member
		/// here checks before use.
		/// </summary>
		protected WpfStaticInitialiser* m_WpfStaticInitialiser;

		private void Cleanup()
		{
			Cleanup(true);
		}
		
		private void Cleanup(bool disposing)
		{
            WpfStaticInitialiser* pWpfStaticInitialiser = this.m_WpfStaticInitialiser;

            if (pWpfStaticInitialiser != null)
            {
                _SIShutdown(pWpfStaticInitialiser);
                _Delete(pWpfStaticInitialiser, 1u);
            }

			// Set to null even when it already was, so later DebugMode sets and
			// NotifySettingsChanged calls become no-ops.
			m_WpfStaticInitialiser = null;
        }

		public uint DebugMode
		{

			set
			{
					WpfStaticInitialiser* pWpfStaticInitialiser = this.m_WpfStaticInitialiser;
					if (null != pWpfStaticInitialiser)
					{
						_SetDebugMode(pWpfStaticInitialiser, value);
					}
			}		
        }

		public void NotifySettingsChanged()
		{
        
					WpfStaticInitialiser* pWpfStaticInitialiser = this.m_WpfStaticInitialiser;
					if (null != pWpfStaticInitialiser)
					{
						_SettingsChanged(pWpfStaticInitialiser);
					}
        }

        [HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
			    Cleanup();
			}
			else
			{
			    Cleanup(false);
			}

        }
        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
        }
    }

}
