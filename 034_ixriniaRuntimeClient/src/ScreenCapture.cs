/*
 * Owns one native screen-capture container and releases it through the dispose pattern. Dispose
 * shuts the container down, frees it, clears the pointer and then suppresses finalization.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ixrinia.RuntimeClient
{
	public unsafe partial class ScreenCapture : IDisposable
	{
		private WpfScreenCaptureContainer* m_pInstance;

		private void Cleanup()
		{
			Cleanup(true);
		}
		
		/// <summary>
		/// Clearing m_pInstance after _Delete turns repeated calls into no-ops, e.g. calling
		/// Dispose twice frees the container only once.
		/// </summary>
		private void Cleanup(bool disposing)
		{
			WpfScreenCaptureContainer* pInstance = this.m_pInstance;
			if (pInstance != null)
			{
				_SCShutdown(pInstance);
                _Delete(pInstance, 4u);
				m_pInstance = null;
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
