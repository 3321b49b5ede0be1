// IConnection as 041 ConnectionAPI.cs has it (the rest of that file repeats 036 types); named
// like Connection, which implements it.
using System.Collections.Generic;

namespace ixrinia.Communications
{
	/// <summary>
	/// Each property here has only a getter, so code holding an IConnection can read the
	/// connection's settings but cannot assign any of them through this interface.
	/// </summary>
	public interface IConnection
	{
		#region public methods
		void AddToGroup (string connection);
		void RemoveFromGroup (string connection);
		void ReorderGroup (int oldindex, int newindex);

		void AddNewFtpListFormat ();
		void AddNewFtpLibrary ();
		void DeleteFtpListFormat (string ftpListformat);
		void DeleteFtpLibrary (string ftpLibrary);
		#endregion
		#region public properties
		string Name { get; }
		string Icon { get; }
		ConnectionTypes ConnectionType { get; }
		string InternetAddress { get; }

		ConnectionDevices DeviceType { get; }
		string DeviceName { get; }
		string PrinterDeviceName { get; }
		bool IsDisplayDevice { get; }
		bool IsPrinterDevice { get; }
		bool Is3270Device { get; }
		bool AutoIncrementDevice { get; }
		bool UseBatchMode { get; }
		/// <summary>
		/// The 3270 data stream compares this with ScreenSizes.Size27x132. On a match it takes
		/// model 5 with at most 27 rows and 132 columns; otherwise it takes model 2 with at most 24
		/// rows and 80 columns. In both cases the current size starts at 24 by 80.
		/// </summary>
		ScreenSizes ScreenSize { get; }
		short TimeoutSeconds { get; }

		int Locale { get; }
		int NLV { get; }
		int ClientCodePage { get; }
		int HostCodePage { get; }
		int Calendar { get; }
		string DateFormat { get; }
		string NumericFormat { get; }
		string DecimalSymbol { get; }
		string NegativeSymbol { get; }
		string ThousandsSymbol { get; }
		string CurrencySymbol { get; }

		bool UseCommonCredentials { get; }
		bool AutoSignon { get; }
		bool CaseSensitivePassword { get; }
		string Username { get; }
		string Password { get; }
		string PasswordConfirmation { get; }
		ConnectionSecurityTypes Security { get; }
		ConnectionVerifyTypes Verify { get; }

		ushort FTPPort { get; }
		ushort FTPSecurePort { get; }
		bool IsFTPSecure { get; }

		ushort TelnetPort { get; }
		ushort TelnetSecurePort { get; }
		bool IsTelnetSecure { get; }

		ushort DRDAPort { get; }
		ushort DRDASecurePort { get; }
		bool IsDRDASecure { get; }

		ushort CentralPort { get; }
		ushort CentralSecurePort { get; }
		bool IsCentralSecure { get; }

		ushort RPCPort { get; }
		ushort RPCSecurePort { get; }
		bool IsRPCSecure { get; }

		ushort SignonPort { get; }
		ushort SignonSecurePort { get; }
		bool IsSignonSecure { get; }

		ushort OpenlookPort { get; }
		ushort OpenlookSecurePort { get; }
		bool IsOpenlookSecure { get; }

		string PrinterName { get; }
		string PrinterMessageQueueName { get; }
		string PrinterMessageQueueLibrary { get; }
		bool UsePrinterHPT { get; }
		string PrinterManufacturerMakeModel { get; }
		int PrinterFontSize { get; }
		PrinterFormFeeds PrinterFormFeed { get; }
		PrinterPaperSources PrinterPaperSource1 { get; }
		PrinterPaperSources PrinterPaperSource2 { get; }
		PrinterEnvelopes PrinterEnvelope { get; }
		bool PrinterCodePage899Support { get; }
		string PrinterWorkstationCustomizationName { get; }
		string PrinterWorkstationCustomizationLibrary { get; }
		string PrinterLeftMargin { get; }
		string PrinterRightMargin { get; }
		string PrinterTopMargin { get; }
		string PrinterBottomMargin { get; }
		/// <summary>
		/// Compared against the PrinterOrientations constants: 0 portrait, 1 landscape, 2 auto.
		/// </summary>
		int PrinterOrientation { get; }
		string PrinterFileName { get; }
		int PrinterFileType { get; }
		string PrinterFontName { get; }
		int PrinterSCSFontSize { get; }
		PrinterPaperSizes PrinterPaperSize { get; }
		int PrinterPaperWidth { get; }
		int PrinterPaperLength { get; }
		string PrinterDefinitionFileName { get; }
		bool UsePrinterHostCharacterDensity { get; }
		bool UsePrinterHostPaperSize { get; }
		bool PrinterPrintToFile { get; }
		bool PrinterPrintToTextFile { get; }

		bool FtpAnonymousSignon { get; }
		string FtpEmailAddress { get; }
		bool FtpPassiveMode { get; }
		string FtpStartFolder { get; }
		bool FtpAutoDownload { get; }
		/// <summary>
		/// Only the reference is read-only. IList&lt;string&gt; exposes Add, Remove and Insert, so
		/// callers can change the entries unless the implementing list refuses writes.
		/// </summary>
		IList<string> Group { get; }
		#endregion
	}
}
