/*
 * Sends raw bytes to a Windows print queue through winspool.drv. The constructor opens the printer
 * handle and starts a document at once. Write pins and sends each buffer, and aborts the job if
 * that fails. Abort cancels the job, and Dispose closes the handle. Each Win32 failure surfaces as
 * a Win32Exception carrying the last error code.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Runtime.InteropServices;


namespace ixrinia.Communications
{
	#region Win32Printer
	public class Win32Printer : IDisposable
	{
		#region Fields
		/// <summary>
		/// IntPtr.Zero means the printer is not open or has been disposed; Abort and Dispose check
		/// for this.
		/// </summary>
		private IntPtr m_hPrinter = IntPtr.Zero;
		private DOC_INFO_1W m_PrinterDoc;
		#endregion
		#region Dll Imports
		[DllImport("winspool.drv", EntryPoint="StartDocPrinterA", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
		private static extern uint StartDocPrinter(IntPtr hPrinter, int level, [In] ref DOC_INFO_1W di);
		[DllImport("winspool.drv", SetLastError=true, CharSet=CharSet.Auto)]
		private static extern int OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);
		[DllImport("winspool.drv")]
		private static extern int ClosePrinter(IntPtr hPrinter);
		[DllImport("winspool.drv", SetLastError=true)]
		private static extern int AbortPrinter(IntPtr hPrinter);
		[DllImport("winspool.drv", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
		private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, uint dwCount, out uint dwWritten);
		#endregion
		#region Win32 Structs
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		private struct DOC_INFO_1W
		{
			#region Fields
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pDocName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pOutputFile;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pDataType;
			#endregion
		}
		private struct PRINTER_DEFAULTS
		{
			#region Fields
			public IntPtr pDatatype;
			public IntPtr pDevMode;
			public int DesiredAccess;
			#endregion
		}
		#endregion
		#region Constructor
		public Win32Printer (string printerName)
		{
			// Every field is zero: no data type, no device mode and DesiredAccess 0.
			PRINTER_DEFAULTS pd;
			pd = new PRINTER_DEFAULTS();

			int iRC = OpenPrinter(printerName, out m_hPrinter, ref pd);
			// The single | evaluates both comparisons. The constructor throws if either
			// OpenPrinter reports failure or no handle came back.
			if (iRC == 0 | IntPtr.Zero == m_hPrinter)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			// The document is started here, so Write can be called as soon as construction
			// finishes.
			BeginDoc("Newlook");
		}
		#endregion
		#region public functions
		public void BeginDoc (string documentName)
		{
			m_PrinterDoc.pDocName = documentName;
			m_PrinterDoc.pOutputFile = null;
			m_PrinterDoc.pDataType = null;
			if (StartDocPrinter(m_hPrinter, 1, ref m_PrinterDoc) == 0)
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		public void Write (byte[] byteArray)
		{
			// Pinning keeps the garbage collector from moving the array while native code reads
			// it. The finally block always frees the pin.
			GCHandle h = GCHandle.Alloc (byteArray, GCHandleType.Pinned);
			try
			{
				IntPtr pByteArray = h.AddrOfPinnedObject();
				uint dwWritten = 0;
				// A failure aborts the job and the exception is passed on to the caller.
				if (!WritePrinter(m_hPrinter, pByteArray, (uint)byteArray.Length, out dwWritten))
					throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			catch (Exception)
			{
				// If AbortPrinter fails as well, its Win32Exception propagates instead of the
				// write error.
				this.Abort ();
				throw;
			}
			finally
			{
				h.Free();
			}
		}
		public void Abort ()
		{
			if ((m_hPrinter != IntPtr.Zero) && (AbortPrinter(m_hPrinter) == 0))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		#endregion
		#region IDisposable
		/// <summary>
		/// A second call does nothing, because the handle is reset to zero; the result of
		/// ClosePrinter is ignored.
		/// </summary>
		public void Dispose ()
		{
			if (m_hPrinter != IntPtr.Zero)
				ClosePrinter(m_hPrinter);
			m_hPrinter = IntPtr.Zero;
		}
		#endregion
	}
	#endregion
}
