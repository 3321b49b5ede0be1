/*
 * Declares the shared types of the communications layer and holds no logic. It has enums for
 * connection kinds, server families, security and verification modes and device types, plus a
 * fixed 8-byte record layout. It also has delegate signatures for connection, batch and data
 * events, and the contracts for reading connection settings and asking for credentials. The two
 * factory delegates set an order of creation: a telnet client is built first from a Connection and
 * options, and a host data stream is then built from a device type and that client.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using ixrinia.Utilities;

namespace ixrinia.Communications
{
	#region enums
	/// <summary>
	/// Three consecutive values, 0 to 2, one for each kind of connection.
	/// </summary>
	public enum ConnectType
	{
		#region set
		ConnTypeDB =		0,
		ConnTypeFTP =		1,
		ConnTypeRPC =		2
		#endregion
	}
	/// <summary>
	/// Default is an alias of Tcpip (both 1). No member is 0, so default(ConnectionTypes) and an
	/// unset field match no named value.
	/// </summary>
	public enum ConnectionTypes : short
	{
		#region set
		Tcpip =				1,
		Sna =				2,
		Group =				3,
		Default =			1
		#endregion
	}
	/// <summary>
	/// Values come in blocks of ten, and each block ends with its Unknown member. The tens digit
	/// gives the family: 12 / 10 = 1 for the FTP block, 21 / 10 = 2 for the RPC block.
	/// </summary>
	public enum ConnectServer
	{
		#region set
		FTPServerOS400 =	10,
		FTPServerUnix =		11,
		FTPServerWinNT =	12,
		FTPServerUnknown =	19,
		RPCServerOS400 =	20,
		RPCServerONC =		21,
		RPCServerDCE =		22,
		RPCServerUnknown =	29
		#endregion
	}
	/// <summary>
	/// Unsecured is 0, so an unset value of this type means Unsecured.
	/// </summary>
	public enum ConnectionSecurityTypes
	{
		Unsecured,
		Secured,
		Custom
	}
	/// <summary>
	/// The order differs from CertVerifyType: here 0 is DontVerify, but there 0 is CertVerify.
	/// Converting one to the other by number therefore changes the meaning.
	/// </summary>
	public enum ConnectionVerifyTypes
	{
		DontVerify,
		Verify,
		VerifyAndAsk
	}
	public enum CertVerifyType
	{
		CertVerify,
		CertDontVerify,
		CertVerifyAndAsk
	}
	/// <summary>
	/// Backed by short. The display and printer kinds of 5250 and 3270 are not next to each other:
	/// 0 and 1 are 5250, 3 and 4 are 3270.
	/// </summary>
	public enum ConnectionDevices : short
	{
		#region set
		Display5250 =		0,
		Printer5250 =		1,
		FTP =				2,
		Display3270 =		3,
		Printer3270 =		4,
		DDM =				5,
		RPC =				6
		#endregion
	}
	/// <summary>
	/// A flags enum, so options combine with |, and None (0) means no option is set.
	/// </summary>
	[Flags]
	public enum ConversionOptions
	{
		None =				0,
		Combine =			1
	}
	#endregion
	#region structs
	/// <summary>
	/// The explicit offsets pack 2 + 4 + 2 bytes into exactly 8 with no padding. dwFlags therefore
	/// sits unaligned at offset 2, and moving any field changes the byte image the struct marshals
	/// to.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public struct CONREC
	{
		[FieldOffset(0)]
		public short sSize;
		[FieldOffset(2)]
		public uint dwFlags;
		[FieldOffset(6)]
		public short sProps;
	}
	public struct Conversion
	{
		public int iValue;
		public int iMask;
		public string pszValue;
	}
	#endregion
	#region delegates
	/// <summary>
	/// ExceptionDispatchInfo lets a handler rethrow the failure with Throw() and keep its original
	/// stack trace.
	/// </summary>
	public delegate void ConnectFailedHandler (ExceptionDispatchInfo exception);
	public delegate void DisconnectedHandler (ExceptionDispatchInfo exception);
	public delegate void ConnectingHandler (Connection connection);
	public delegate void ConnectedHandler (Connection connection);
	public delegate void ClosedHandler ();
	public delegate void ClientBusyStateChangedHandler (bool busy);
	public delegate void BatchStartReachedHandler ();
	public delegate void BatchEndReachedHandler ();
	public delegate void DataReadHandler (byte[] dataBlock, bool complete);
	public delegate void EndOfRowHandler ();
	/// <summary>
	/// Takes the telnet client made by CreateTelnetClientDelegate, so that client has to exist
	/// before the stream can be created.
	/// </summary>
	public delegate HostDataStreamBase CreateDataStreamDelegate (ConnectionDevices connectionDevice, ITelnetClient telnetClient);
	public delegate ITelnetClient CreateTelnetClientDelegate (Connection connection, TelnetClientOptions options);
	#endregion
	#region interfaces
	/// <summary>
	/// Read-only view of one connection's settings; only the group and FTP list methods change
	/// anything.
	/// </summary>
	public interface IConnection
	{
		#region public methods
		void AddToGroup (string connection);
		void RemoveFromGroup (string connection);
		/// <summary>
		/// Moves a group entry by position, while AddToGroup and RemoveFromGroup work by connection
		/// name.
		/// </summary>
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

		/// <summary>
		/// Each service below follows the same pattern: a plain port, a secure port and an
		/// Is…Secure flag.
		/// </summary>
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
		string PrinterManufacturorMakeModel { get; }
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
		IEnumerable<string> Group { get; }
		#endregion
	}

	public interface ICredentialsProvider
	{
		/// <summary>
		/// The synchronous form reports success through its bool and the out parameter. The
		/// asynchronous form returns a nullable value instead and can be cancelled through its
		/// token.
		/// </summary>
		bool GetCredentials (string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials = false);
		Task<Credentials?> GetCredentialsAsync (string description, Connection connection, System.Threading.CancellationToken cancellationToken, bool forceConfirmCredentials = false);
	}
	#endregion
}
