/*
 * Holds internal settings records for file transfer, connection groups, printers and TCP/IP as
 * plain structs of fields with no behavior.
 */
using System.Collections.Generic;

namespace ixrinia.Communications
{
    /// <summary>
    /// The two lists are references. default(_FileTransfer) leaves them null, and copying the
    /// struct shares the same list objects instead of duplicating them.
    /// </summary>
    internal struct _FileTransfer
    {
        public bool bAnonymous;
        public bool bDownloadLibraries;
        public string emailAddress;
        public bool bPassive;
        public string initialPath;
        public List<FtpListFormat> pListFormats;
        public List<FtpLibrary> pLibraries;
    }

    /// <summary>
    /// Connections is a reference, so a default _Group holds null rather than an empty list.
    /// </summary>
    internal struct _Group
    {
        public List<string> Connections;
    }

    /// <summary>
    /// Mixes text and numeric settings. Margins, font size and form feed are strings; paper
    /// sources, envelope, orientation, paper size, SCS font size and file type are shorts; paper
    /// length and width are ints.
    /// </summary>
    internal struct _Printer
    {
        public string device;
        public string printer;
        public string mfrtypmdl;
        public string fontSize;
        public string formFeed;
        public short sPaperSource1;
        public short sPaperSource2;
        public short sEnvelope;
        public short orientation;
        public string MSGQName;
        public string MSGQLib;
        public string WSCSTName;
        public string WSCSTLib;
        public string ASCII899;
        public string transform;
        public short sPaperSize;
        public short sSCSFontSize;
        public string LeftMargin;
        public string RightMargin;
        public string TopMargin;
        public string BottomMargin;
        public bool bPrintToFile;
        public bool bOverwriteFile;
        public short sFileType;
        public string FileName;
        public string FontName;
        public int iPaperLength;
        public int iPaperWidth;
        public bool bCharDensity;
        public bool bHostPaperSize;
        public string PDF;
    }

    /// <summary>
    /// Each service (FTP, Telnet, DRDA, Central, RPC, Signon, Openlook) has a port, an S-suffixed
    /// port and a Secure flag. Ports are ushort, so they range from 0 to 65535, and an unset port
    /// reads 0.
    /// </summary>
    internal struct _TCPIP
    {
        public string address;
        public string addressEx;
        public int iSecurity;
        public int iVerify;
        public ushort sFTPPort;
        public ushort sFTPSPort;
        public bool bFTPSecure;
        public ushort sTelnetPort;
        public ushort sTelnetSPort;
        public bool bTelnetSecure;
        public ushort sDRDAPort;
        public ushort sDRDASPort;
        public bool bDRDASecure;
        public ushort sCentralPort;
        public ushort sCentralSPort;
        public bool bCentralSecure;
        public ushort sRPCPort;
        public ushort sRPCSPort;
        public bool bRPCSecure;
        public ushort sSignonPort;
        public ushort sSignonSPort;
        public bool bSignonSecure;
        public ushort sOpenlookPort;
        public ushort sOpenlookSPort;
        public bool bOpenlookSecure;
        public int iDeviceType;
    }
}
