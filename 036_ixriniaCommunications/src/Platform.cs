namespace ixrinia.Communications
{
	/// <summary>
	/// Progress of assembling a received buffer: header first, then body.
	/// </summary>
	public enum BufferState
	{
        Clean,
        HeaderIncomplete,
        HeaderComplete,
        BufferIncomplete,
        BufferComplete
	}

	/// <summary>
	/// Values are grouped by tens, with the x9 value meaning unknown within each group.
	/// </summary>
	public enum ConnectServer
	{
        /// <summary>
        /// FTP Server - OS/400
        /// </summary>
        FTPServerOS400 = 10,

        /// <summary>
        /// FTP Server - UNIX (Passive data mode)
        /// </summary>
        FTPServerUnix = 11,

        /// <summary>
        /// FTP Server - Win32
        /// </summary>
        FTPServerWinNT = 12,

        /// <summary>
        /// FTP Server - Unknown
        /// </summary>
        FTPServerUnknown = 19,

        /// <summary>
        /// RPC Server - OS/400
        /// </summary>
        RPCServerOS400 = 20,

        /// <summary>
        /// RPC Server - ONC
        /// </summary>
        RPCServerONC = 21,

        /// <summary>
        /// RPC Server - DCE (no longer supported)
        /// </summary>
        RPCServerDCE = 22,

        /// <summary>
        /// RPC Server - Unknown
        /// </summary>
        RPCServerUnknown = 29,

        // Names the other parts use.
        NONE = 0,
        FTP = FTPServerUnknown,
        SystemI = FTPServerOS400,
        FTPUnix = FTPServerUnix,
        FTPWindows = FTPServerWinNT,
        FTPIBM = 13,
        UNIT = RPCServerOS400
	}

	public enum ConnectType
	{
        /// <summary>
        /// Database connection
        /// </summary>
        ConnTypeDB = 0,

        /// <summary>
        /// FTP connection
        /// </summary>
        ConnTypeFTP = 1,

        /// <summary>
        /// RPC connection
        /// </summary>
        ConnTypeRPC = 2,

        // Names the other parts use.
        SQLDirect = ConnTypeDB,
        dbConnectTypeAdoJava = ConnTypeDB,
        FTP = ConnTypeFTP,
        RPC = ConnTypeRPC,
        Rpc = ConnTypeRPC
	}

	/// <summary>
	/// Stored as short.
	/// </summary>
	public enum ConnectionDevices : short
	{
		/// <summary>
		/// Display over host 5250 protocol
		/// </summary>
        Display5250 = 0,

		/// <summary>
		/// Printer over host 5250 protocol
		/// </summary>
        Printer5250 = 1,

		/// <summary>
		/// Data File Transfer
		/// </summary>
        FTP = 2,

		/// <summary>
		/// Display over host 3270 protocol
		/// </summary>
        Display3270 = 3,

		/// <summary>
		/// Printer over host 3270 protocol
		/// </summary>
        Printer3270 = 4,

		/// <summary>
		/// Data Description Specification file accessing
		/// </summary>
        DDM = 5,

		/// <summary>
		/// Remote Procedure Call Client
		/// </summary>
        RPC = 6,

        // Names the other parts use.
        Ip5250 = Display5250,
        Terminal5250 = Display5250,
        TcpIp5250 = Display5250,
        Start5250DisplaySession = Display5250,
        Ip3270 = Display3270,
        Terminal3270 = Display3270,
        Start3270DisplaySession = Display3270,
        PrinterSession = Printer5250,
        Start5250PrinterSession = Printer5250,
        PrinterWriter = Printer3270,
        Ftp = FTP,
        FTPDevice = FTP,
        StartFileTransferSession = FTP,
        Ddm = DDM,
        Database = DDM,
        Rpc = RPC,
        LSH = 7,
        Lookmingled = 8,
        TcpIpExpedite = 9
	}

	/// <summary>
	/// Default is an alias of Tcpip, so both have the value 1 and compare equal.
	/// </summary>
	public enum ConnectionTypes : short
	{
		/// <summary>
		/// Connect using TCP/IP
		/// </summary>
		Tcpip = 1,

		/// <summary>
		/// Connect using SNA LU 0, 2, or 7 (NA for SAP)
		/// </summary>
		Sna = 2,

		/// <summary>
		/// Group object value
		/// </summary>
		Group = 3,

		/// <summary>
		/// The default connection type
		/// </summary>
		Default = Tcpip,

		// Names the other parts use: telnet host connections are TCP/IP ones.
		Host = Tcpip,
		TelnetTcpIp5250 = Tcpip,
		TelnetTcpIp3270 = 4,
		Together = Group
	}

  /// <summary>
  /// Secured and Custom take the values 1 and 2.
  /// </summary>
  public enum ConnectionSecurityTypes
  {
      /// <summary>
      /// Unsecured (Not SSL/TLS)
      /// </summary>
      Unsecured = 0,

      /// <summary>
      /// Use SSL/TLS to provide security for the transmitted data.
      /// </summary>
      Secured,

      /// <summary>
      /// Custom verification.
      /// </summary>
      Custom,

      Secure = Secured,
      VPN = Custom,
  }

  /// <summary>
  /// Numbered differently from CertVerifyType, where DontVerify is 1; map between the two by name,
  /// not by value.
  /// </summary>
  public enum ConnectionVerifyTypes
  {
      /// <summary>
      /// Verification of the server certificate is not required.
      /// </summary>
      DontVerify = 0,

      /// <summary>
      /// Verification of the certificate is required, and connect is successful if verification is successful.
      /// </summary>
      Verify = 1,

      /// <summary>
      /// Verification of the certificate is required, and if verification fails the user is 
      /// asked if he wants to proceed with the connection.
      /// </summary>
      VerifyAndAsk = 2,
      TryToVerify = VerifyAndAsk,

      // Names the other parts use for the three policies.
      None = DontVerify,
      No = DontVerify,
      Allow = DontVerify,
      AcceptAll = DontVerify,
      CertificateChain = Verify,
      Yes = Verify,
      Abort = Verify,
      Deny = Verify,
      RejectAll = Verify,
      RaiseDialog = VerifyAndAsk,
  }

}
