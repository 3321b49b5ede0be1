using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ixrinia.Communications
{
	/// <summary>
	/// 	Access to unmanaged API functions.
	/// </summary>
	internal class NativeMethods
	{

		/// <summary>
		/// Auto charset matches the W entry point on Windows, so the LPTStr fields are read as
		/// UTF-16.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct PRINTER_INFO_2
		{
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pServerName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pPrinterName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pShareName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pPortName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pDriverName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pComment;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pLocation;
			/// <summary>
			/// A raw pointer, not marshalled, because the DEVMODE size depends on the driver.
			/// </summary>
			public IntPtr pDevMode;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pSepFile;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pPrintProcessor;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pDatatype;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String pParameters;
			public IntPtr pSecurityDescriptor;
			public UInt32 Attributes;
			public UInt32 Priority;
			public UInt32 DefaultPriority;
			public UInt32 StartTime;
			public UInt32 UntilTime;
			public UInt32 Status;
			public UInt32 cJobs;
			public UInt32 AveragePPM;
		} // struct PRINTER_INFO_2

		#region ... 	Windows 32 Functions		...

		/// <summary>
		/// 	Gets the string.
		/// </summary>
		/// <param name="lpAppName"> Name of the application. </param>
		/// <param name="lpKeyName"> Name of the key. </param>
		/// <param name="lpDefault"> The default value. </param>
		/// <param name="lpReturnedString"> The returned string. </param>
		/// <param name="nSize"> Size of the returned string buffer. </param>
		/// <returns> 	A <see cref="int">Int32</see> representing the result of the operation. </returns>
		[DllImport("kernel32.dll", EntryPoint = "GetProfileStringW", SetLastError = true,
			CharSet = CharSet.Unicode, ExactSpelling = true,
			CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int GetProfileString
		  (
			string lpAppName,
			string lpKeyName,
			string lpDefault,
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)]
			byte[] lpReturnedString,
			int nSize
		  );

		/// <summary>
		/// Without an explicit charset this binds to the ANSI export "OpenPrinter", so the name is
		/// marshalled as ANSI.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "OpenPrinter", SetLastError = true)]
		public static extern int OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

		/// <summary>
		/// pPrinter is an unmanaged buffer of dwBuf bytes. The fixed "W" entry point returns wide
		/// strings, which PRINTER_INFO_2 can read with Auto charset.
		/// </summary>
		[DllImport("winspool.drv", EntryPoint = "GetPrinterW", SetLastError = true)]
		public static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int dwBuf, out int dwNeeded);

		[DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
		public static extern Int32 ClosePrinter(IntPtr hPrinter);

		#endregion
	}
}
