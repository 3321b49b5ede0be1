/*
 * Sends raw bytes to a Windows printer through the spooler API: the constructor opens the printer
 * by name and starts a document, Write passes pinned byte arrays to WritePrinter, and EndDoc
 * closes the handle. Abort cancels the job and then ends it, and Write calls Abort before
 * rethrowing any failure. Once the handle is zero, EndDoc and Abort do nothing, so Dispose can run
 * after either.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    public class Win32Printer : ILocalPrinter, IDisposable
    {
        private IntPtr m_hPrinter;
        private DOC_INFO_1W m_PrinterDoc;

        public Win32Printer(string printerName)
        {
            // Default settings are all zero: no data type, no device mode and no requested access
            // flags.
            var pDefault = new PRINTER_DEFAULTS();
            int bRet = OpenPrinter(printerName, out m_hPrinter, ref pDefault);

            // Both a zero return and a zero handle throw with the last Win32 error; on success a
            // document is started at once, under a fixed name.
            if ((bRet == 0))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            if (IntPtr.Zero == m_hPrinter)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            BeginDoc("Newlook");
        }

        /// <summary>
        /// Layout matches the native DOC_INFO_1 structure with UTF-16 strings, as StartDocPrinterW
        /// expects for level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOC_INFO_1W
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDocName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pOutputFile;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDataType;
        }

        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        // See http://msdn.microsoft.com/en-us/library/cc244651.aspx
        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern uint StartDocPrinter(IntPtr hPrinter, Int32 level, [In] ref DOC_INFO_1W di);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv")]
        private static extern int ClosePrinter(IntPtr hPrinter);

        // See http://msdn.microsoft.com/en-us/library/cc244680.aspx
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern int AbortPrinter(IntPtr hPrinter);

        // See http://msdn.microsoft.com/en-us/library/cc244959.aspx
        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, UInt32 dwCount, out UInt32 dwWritten);

        public void BeginDoc(string documentName)
        {
            // Begins a print job (application does not write directly to the created file).

            m_PrinterDoc.pDocName = documentName;
            // Null output file and data type leave the destination and data type to the spooler's
            // defaults.
            m_PrinterDoc.pOutputFile = null;
            m_PrinterDoc.pDataType = null;

            if (StartDocPrinter(m_hPrinter, 1, ref m_PrinterDoc) == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public void EndDoc()
        {
            // Only closes the printer handle and zeroes it; a second call finds zero and returns.
            if (m_hPrinter != IntPtr.Zero)
                ClosePrinter(m_hPrinter);

            m_hPrinter = IntPtr.Zero;
        }

        public UInt32 Write(Byte[] byteArray, UInt32 length)
        {
            // Pinned so the array cannot move while the native call reads it; the caller must keep
            // length within the array's size, since only the pointer and length are passed.
            var pinnedArray = GCHandle.Alloc(byteArray, GCHandleType.Pinned);

            try
            {
                IntPtr pByteArray = pinnedArray.AddrOfPinnedObject();
                UInt32 bytesWritten;

                if (!WritePrinter(m_hPrinter, pByteArray, length, out bytesWritten))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // The spooler's written count is returned without comparing it to length.
                return bytesWritten;
            }
            catch (Exception)
            {
                Abort();
                throw;
            }
            finally
            {
                pinnedArray.Free();
            }
        }

        public void Abort()
        {
            // Abort a print job if we already started.
            if (m_hPrinter != IntPtr.Zero)
            {
                // If AbortPrinter fails, the exception leaves the handle open, so EndDoc is not
                // reached.
                if (AbortPrinter(m_hPrinter) == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                EndDoc();
            }
        }

        public void Dispose()
        {
            EndDoc();
        }
    }
}
