/*
 * Holds one host connection profile, or a group of profile names, and converts it between several
 * forms. For TCP/IP profiles it keeps the address, the per-service ports and secure flags, display
 * and printer device settings, printer options, FTP options, regional settings and sign-on
 * credentials. A profile starts from the defaults set by the locale constructor and is then filled
 * from a parameter set (ApplyParams), a URL (MakeUrlConnection), an XML element, or a binary
 * property record (Deserialize). Serialize and ToXElement write it back out. Copy and Clone go
 * through Serialize and Deserialize, so only what the binary record holds is carried across.
 * Regional values are always replaced through the RegionInfo update helpers, and Validate fills
 * Errors and then raises ValidationOccurred.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    /// <summary>
    /// Represents an connection object from Client Access 2000.
    /// </summary>
    /// <remarks></remarks>
    public class Connection : IDataValidator, IComparable, ICloneable, ICopyable, IEquatable<Connection>, IConnection
    {
        /// <summary>
        /// The default printer font size.
        /// </summary>
        public const int DefaultPrinterFontSize = 9;

        /// <summary>
        /// Unsaved-edit flag, read and written only through IsChanged. Serialize, ToXElement and
        /// Equals do not include it, so Copy and Clone leave the target's own value in place.
        /// </summary>
        private bool m_IsChanged;

        /// <summary>
        /// Record flags. Only the upper 16 bits are persisted: Deserialize clears the COF_TEMPFLAGS
        /// bits after reading and Serialize masks them out. The lower half can therefore carry
        /// in-memory markers such as the COF_TEMP bit that MakeUrlConnection sets.
        /// </summary>
        private uint m_Flags;

        /// <summary>
        /// Connection description. It is also the sort key in CompareTo, the ToString result, and
        /// the name Deserialize uses to drop a group's reference to itself.
        /// </summary>
        private string m_Name;
        private string m_Icon;
        /// <summary>
        /// Group versus any other type decides which sections the constructors, Serialize,
        /// ToXElement and InnerValidate handle; a Group skips all TCP/IP, printer, FTP, regional
        /// and sign-on data.
        /// </summary>
        private ConnectionTypes m_ConnectionType;
        /// <summary>
        /// Address block. address is the text as entered and addressEx its environment-expanded
        /// form. It also holds the security and verify levels, the device type, and seven port
        /// pairs each with a secure flag.
        /// </summary>
        private _TCPIP m_Tcpip;
        /// <summary>
        /// The reference is fixed at construction, but the list inside it is mutable: the group
        /// methods and Deserialize add to it, remove from it and clear it in place.
        /// </summary>
        private readonly _Group m_Group;
        /// <summary>
        /// Display device name as entered; DeviceName trims it on read.
        /// </summary>
        private string m_DeviceName;
        /// <summary>
        /// Device name after environment expansion, whitespace removal and truncation to 10
        /// characters. The DeviceName and PrinterDeviceName setters both overwrite it, so it
        /// follows whichever was set last until ExpandDeviceName() picks by device type. It is not
        /// persisted.
        /// </summary>
        private string m_DeviceNameExpanded;
        private bool m_AutoIncrementDevice;
        private bool m_UseBatchMode;
        private ScreenSizes m_ScreenSize;
        /// <summary>
        /// Printer settings, assigned field by field in the constructor. Several values are kept as
        /// text codes ("1"/"2", "C"/"U"/"A") that the printer properties translate.
        /// </summary>
        private _Printer m_Printer;
        /// <summary>
        /// FTP options, including the library list and the folder list-format list, both of which
        /// are replaced wholesale by Deserialize and by the XML constructor when present.
        /// </summary>
        private _FileTransfer m_FileTransfer;
        /// <summary>
        /// Regional settings. Changes go through RegionInfo update helpers, either on this field by
        /// ref or on a local copy that is assigned back afterwards.
        /// </summary>
        private RegionInfo m_RegionInfo;
        /// <summary>
        /// Preferred national language version, kept outside m_RegionInfo and persisted under its
        /// own property code and XML element.
        /// </summary>
        private short m_NLV;
        private short m_TimeoutSeconds;
        private bool m_UseCommonCredentials;
        private bool m_UseKerberos;
        private bool m_AutoSignon;
        private bool m_CaseSensitivePassword;
        /// <summary>
        /// Credentials are held as plain text in memory. Only Serialize and ToXElement pass the
        /// password through Crypt.EncodePassword, and the readers decode it on the way in.
        /// </summary>
        private string m_Username;
        private string m_Password;
        /// <summary>
        /// Second copy of the password used only by InnerValidate's match check. Every path that
        /// loads a password also sets this, so a freshly loaded profile validates.
        /// </summary>
        private string m_PasswordConfirmation;
        /// <summary>
        /// Validation messages keyed by field name, cleared at the start of each Validate call.
        /// </summary>
        private readonly Dictionary<string, string> m_Errors;

        /// <summary>
        /// Dirty data flag.
        /// </summary>
        public const uint COF_TEMP = 32768U;

        /// <summary>
        /// Dirty data mask.
        /// </summary>
        public const uint COF_TEMPFLAGS = 65535U;

        /// <summary>
        /// Unsecured session data.
        /// </summary>
        public const int CZ_UNSECURED = 0;

        /// <summary>
        /// Encrypt and validate session data.
        /// </summary>
        public const int CV_VERIFYANDASK = 2;

        /// <summary>
        /// Connection device type with Display5250.
        /// </summary>
        public const int CD_DISPLAY = 91;

        /// <summary>
        /// Connection device type with Printer5250.
        /// </summary>
        public const int CD_PRINTER = 92;

        /// <summary>
        /// Connection description.
        /// </summary>
        public const int CP_DESCRIPTION = 100;

        /// <summary>
        /// Connection icon file name.
        /// </summary>
        public const int CP_ICONFILE = 101;

        /// <summary>
        /// Connection type.
        /// </summary>
        public const int CP_CONNECTION = 102;

        /// <summary>
        /// Display device name.
        /// </summary>
        public const int CP_DEVICE = 110;

        /// <summary>
        /// Auto increment display device name flag.
        /// </summary>
        public const int CP_AUTOINCDEVICE = 111;

        /// <summary>
        /// Screen size.
        /// </summary>
        public const int CP_SCREENSIZE = 112;

        /// <summary>
        /// Locale
        /// </summary>
        public const int CP_LOCALE = 114;

        /// <summary>
        /// Client code page.
        /// </summary>
        public const int CP_CLIENTCODEPAGE = 115;

        /// <summary>
        /// Host code page.
        /// </summary>
        public const int CP_HOSTCODEPAGE = 116;

        /// <summary>
        /// Date format.
        /// </summary>
        public const int CP_DATEFORMAT = 117;

        /// <summary>
        /// Currency symbol.
        /// </summary>
        public const int CP_CURRENCY = 118;

        /// <summary>
        /// Decimal separator symbol.
        /// </summary>
        public const int CP_DECIMALSEP = 119;

        /// <summary>
        /// Thousand separator symbol.
        /// </summary>
        public const int CP_THOUSANDSEP = 120;

        /// <summary>
        /// Use common signon credentials flag.
        /// </summary>
        public const int CP_USECOMMON = 121;

        /// <summary>
        /// Automatically sign on flag.
        /// </summary>
        public const int CP_AUTOSIGNON = 122;

        /// <summary>
        /// User ID.
        /// </summary>
        public const int CP_USERNAME = 123;

        /// <summary>
        /// Password.
        /// </summary>
        public const int CP_PASSWORD = 124;

        /// <summary>
        /// Preferred national language version.
        /// </summary>
        public const int CP_PREFERREDNLV = 125;

        /// <summary>
        /// Calendar.
        /// </summary>
        public const int CP_CALENDAR = 126;

        /// <summary>
        /// Numeric format.
        /// </summary>
        public const int CP_NUMERICFORMAT = 127;

        /// <summary>
        /// Negative indicator symbol.
        /// </summary>
        public const int CP_NEGATIVE = 128;

        /// <summary>
        /// Use batch mode flag.
        /// </summary>
        public const int CP_USEBATCH = 129;

        /// <summary>
        /// Case sensitive password flag.
        /// </summary>
        public const int CP_CASESENSITIVE = 130;

        /// <summary>
        /// Timeout seconds.
        /// </summary>
        public const int CP_TIMEOUT = 131;

        /// <summary>
        /// Use Kerberos flag.
        /// </summary>
        public const int CP_USEKERBEROS = 132;

        /// <summary>
        /// Connection group item.
        /// </summary>
        public const int CP_GROUP = 200;

        /// <summary>
        /// Internet address.
        /// </summary>
        public const int CP_TCPIP_ADDRESS = 400;

        /// <summary>
        /// Security level.
        /// </summary>
        public const int CP_TCPIP_SECURITY = 401;

        /// <summary>
        /// certificate verification level.
        /// </summary>
        public const int CP_TCPIP_VERIFY = 402;

        /// <summary>
        /// Server device type.
        /// </summary>
        public const int CP_TCPIP_DEVICETYPE = 403;

        /// <summary>
        /// FTP port number.
        /// </summary>
        public const int CP_TCPIP_FTP_PORT = 410;

        /// <summary>
        /// Secure FTP port number.
        /// </summary>
        public const int CP_TCPIP_FTPS_PORT = 411;

        /// <summary>
        /// Use secure FTP flag.
        /// </summary>
        public const int CP_TCPIP_FTP_SECURE = 412;

        /// <summary>
        /// Telnet port number.
        /// </summary>
        public const int CP_TCPIP_TELNET_PORT = 420;

        /// <summary>
        /// Secure telnet port number.
        /// </summary>
        public const int CP_TCPIP_TELNETS_PORT = 421;

        /// <summary>
        /// Use secure telnet flag.
        /// </summary>
        public const int CP_TCPIP_TELNET_SECURE = 422;

        /// <summary>
        /// DRDA port number.
        /// </summary>
        public const int CP_TCPIP_DRDA_PORT = 430;

        /// <summary>
        /// Secure DRDA port number.
        /// </summary>
        public const int CP_TCPIP_DRDAS_PORT = 431;

        /// <summary>
        /// Use secure DRDA flag.
        /// </summary>
        public const int CP_TCPIP_DRDA_SECURE = 432;

        /// <summary>
        /// Central services port number.
        /// </summary>
        public const int CP_TCPIP_CENTRAL_PORT = 440;

        /// <summary>
        /// Secure central services port number.
        /// </summary>
        public const int CP_TCPIP_CENTRALS_PORT = 441;

        /// <summary>
        /// Use secure central services flag.
        /// </summary>
        public const int CP_TCPIP_CENTRAL_SECURE = 442;

        /// <summary>
        /// Remote command port number.
        /// </summary>
        public const int CP_TCPIP_RPC_PORT = 450;

        /// <summary>
        /// Secure remote command port number.
        /// </summary>
        public const int CP_TCPIP_RPCS_PORT = 451;

        /// <summary>
        /// Use secure remote command flag.
        /// </summary>
        public const int CP_TCPIP_RPC_SECURE = 452;

        /// <summary>
        /// Signon server port number.
        /// </summary>
        public const int CP_TCPIP_SIGNON_PORT = 460;

        /// <summary>
        /// Secure signon server port number.
        /// </summary>
        public const int CP_TCPIP_SIGNONS_PORT = 461;

        /// <summary>
        /// Use secure signon server flag.
        /// </summary>
        public const int CP_TCPIP_SIGNON_SECURE = 462;

        /// <summary>
        /// OpenLook server port number.
        /// </summary>
        public const int CP_TCPIP_OPENLOOK_PORT = 470;

        /// <summary>
        /// Secure OpenLook server port number.
        /// </summary>
        public const int CP_TCPIP_OPENLOOKS_PORT = 471;

        /// <summary>
        /// Use secure OpenLook server flag.
        /// </summary>
        public const int CP_TCPIP_OPENLOOK_SECURE = 472;

        /// <summary>
        /// Printer name.
        /// </summary>
        public const int CP_PRINTER_NAME = 500;

        /// <summary>
        /// System printer device name.
        /// </summary>
        public const int CP_PRINTER_DEVICE = 501;

        /// <summary>
        /// Printer manufacturer /model alias.
        /// </summary>
        public const int CP_PRINTER_MFRTYPMDL = 502;

        /// <summary>
        /// Printer font size.
        /// </summary>
        public const int CP_PRINTER_FONTSIZE = 503;

        /// <summary>
        /// Form feed option.
        /// </summary>
        public const int CP_PRINTER_FORMFEED = 504;

        /// <summary>
        /// Primary paper source.
        /// </summary>
        public const int CP_PRINTER_PAPERSOURCE1 = 505;

        /// <summary>
        /// Secondary paper source.
        /// </summary>
        public const int CP_PRINTER_PAPERSOURCE2 = 506;

        /// <summary>
        /// Paper tray.
        /// </summary>
        public const int CP_PRINTER_ENVELOPE = 507;

        /// <summary>
        /// Message queue name.
        /// </summary>
        public const int CP_PRINTER_MSGQNAME = 508;

        /// <summary>
        /// Message queue library name.
        /// </summary>
        public const int CP_PRINTER_MSGQLIBRARY = 509;

        /// <summary>
        /// Workstation customization object name.
        /// </summary>
        public const int CP_PRINTER_WSCSTNAME = 510;

        /// <summary>
        /// Workstation customization object library name.
        /// </summary>
        public const int CP_PRINTER_WSCSTLIBRARY = 511;

        /// <summary>
        /// Use workstation customization transform flag.
        /// </summary>
        public const int CP_PRINTER_TRANSFORM = 512;

        /// <summary>
        /// Use 899 code page control flag.
        /// </summary>
        public const int CP_PRINTER_ASCII899 = 513;

        /// <summary>
        /// Paper size.
        /// </summary>
        public const int CP_PRINTER_PAPERSIZE = 514;

        /// <summary>
        /// Left margin.
        /// </summary>
        public const int CP_PRINTER_LEFTMARGIN = 515;

        /// <summary>
        /// Right margin.
        /// </summary>
        public const int CP_PRINTER_RIGHTMARGIN = 516;

        /// <summary>
        /// Top margin.
        /// </summary>
        public const int CP_PRINTER_TOPMARGIN = 517;

        /// <summary>
        /// Bottom margin.
        /// </summary>
        public const int CP_PRINTER_BOTTOMMARGIN = 518;

        /// <summary>
        /// Print to file flag.
        /// </summary>
        public const int CP_PRINTER_PRINTTOFILE = 519;

        /// <summary>
        /// Printer output file name.
        /// </summary>
        public const int CP_PRINTER_FILENAME = 520;

        /// <summary>
        /// Paper orientation.
        /// </summary>
        public const int CP_PRINTER_ORIENTATION = 521;

        /// <summary>
        /// SCS font size.
        /// </summary>
        public const int CP_PRINTER_SCSFONTSIZE = 522;

        /// <summary>
        /// Font name.
        /// </summary>
        public const int CP_PRINTER_FONTNAME = 523;

        /// <summary>
        /// Paper length in current measurement system.
        /// </summary>
        public const int CP_PRINTER_PAPERLENGTH = 524;

        /// <summary>
        /// Paper width in current measurement system.
        /// </summary>
        public const int CP_PRINTER_PAPERWIDTH = 525;

        /// <summary>
        /// Maintain host character density flag.
        /// </summary>
        public const int CP_PRINTER_CHARDENSITY = 526;

        /// <summary>
        /// Maintain host paper size flag.
        /// </summary>
        public const int CP_PRINTER_HOSTPAPERSIZE = 527;

        /// <summary>
        /// Printer definition file name.
        /// </summary>
        public const int CP_PRINTER_PDF = 528;

        /// <summary>
        /// Output file type.
        /// </summary>
        public const int CP_PRINTER_FILETYPE = 529;

        /// <summary>
        /// Overwrite file on open flag.
        /// </summary>
        public const int CP_PRINTER_OVERWRITEFILE = 530;

        /// <summary>
        /// Anonymous signon flag.
        /// </summary>
        public const int CP_FTP_ANONYMOUS = 600;

        /// <summary>
        /// Email address.
        /// </summary>
        public const int CP_FTP_EMAILADDRESS = 601;

        /// <summary>
        /// Passive data transfer flag.
        /// </summary>
        public const int CP_FTP_PASSIVEMODE = 602;

        /// <summary>
        /// Initial directory path on host.
        /// </summary>
        public const int CP_FTP_INITIALPATH = 603;

        /// <summary>
        /// Download libraries to local cache on signon.
        /// </summary>
        public const int CP_FTP_DOWNLOADLIBS = 604;

        /// <summary>
        /// FTP list format folder.
        /// </summary>
        public const int CP_LISTFORMAT_FOLDER = 700;

        /// <summary>
        /// FTP list format.
        /// </summary>
        public const int CP_LISTFORMAT_FORMAT = 701;

        /// <summary>
        /// FTP library / folder list item.
        /// </summary>
        public const int CP_LIBRARYLIST = 800;

        /// <summary>
        /// Currently selected user profile.
        /// </summary>
        public const string CSP_ANONYMOUS = "Anonymous Login";

        /// <summary>
        /// Host binary process as character parameter.
        /// </summary>
        public const string CSP_BINASCHAR = "Process Binary as Character";

        /// <summary>
        /// Certificate validation checking parameter.
        /// </summary>
        public const string CSP_CERTVALIDATION = "Certificate Validation";

        /// <summary>
        /// Name of connection parameter.
        /// </summary>
        public const string CSP_CONNECTION = "Connection";

        /// <summary>
        /// Directory FTP downloads his to local cache.
        /// </summary>
        public const string CSP_DOWNLOADFOLDER = "Download Folder";

        /// <summary>
        /// Email address validation.
        /// </summary>
        public const string CSP_EMAILADDRESS = "Email Address";

        /// <summary>
        /// Host code page identifier.
        /// </summary>
        public const string CSP_HOSTCCSID = "Host CCSID";

        /// <summary>
        /// SQL transaction isolation level.
        /// </summary>
        public const string CSP_ISOLATIONLEVEL = "Isolation Level";

        /// <summary>
        /// Mode impacts RPC connection.
        /// </summary>
        public const string CSP_MODE = "Mode";

        /// <summary>
        /// Internet address parameter.
        /// </summary>
        public const string CSP_NETWORKADDRESS = "Network Address";

        /// <summary>
        /// Internet port number parameter.
        /// </summary>
        public const string CSP_NETWORKPORT = "Network Port";

        /// <summary>
        /// National language version of the work station.
        /// </summary>
        public const string CSP_NLV = "NLV";

        /// <summary>
        /// Passive FTP parameter.
        /// </summary>
        public const string CSP_PASSIVE = "Passive";

        /// <summary>
        /// Signon passord parameter.
        /// </summary>
        public const string CSP_PASSWORD = "Password";

        /// <summary>
        /// Initial FTP path parameter.
        /// </summary>
        public const string CSP_STARTINFOLDER = "StartInFolder";

        /// <summary>
        /// FTPS encryption parameter
        /// </summary>
        public const string CSP_USEENCRYPTION = "Use Encryption for Data";

        /// <summary>
        /// Signon user id parameter.
        /// </summary>
        public const string CSP_USERID = "User ID";

        /// <summary>
        /// Display device name parameter.
        /// </summary>
        public const string CSP_DISPLAYDEVICE = "Display Device";

        /// <summary>
        /// System printer device name parameter.
        /// </summary>
        public const string CSP_PRINTERDEVICE = "Printer Device";

        /// <summary>
        /// Country region locale identifier.
        /// </summary>
        public const string CSP_LOCALE = "Locale";

        /// <summary>
        /// Local code page parameter
        /// </summary>
        /// <remarks>This is always interpretted as an integer regardless of the original intent.</remarks>
        public const string CSP_CLIENTCODEPAGE = "Client Code Page";

        /// <summary>
        /// Host code page identifier.
        /// </summary>
        public const string CSP_HOSTCODEPAGE = "Host Code Page";

        /// <summary>
        /// Country specific calendar.
        /// </summary>
        public const string CSP_CALENDAR = "Calendar";

        /// <summary>
        /// Country specific date format.
        /// </summary>
        public const string CSP_DATEFORMAT = "Date Format";

        /// <summary>
        /// Numeric information layout.
        /// </summary>
        public const string CSP_NUMERICFORMAT = "Numeric Format";

        /// <summary>
        /// Currency display symbol.
        /// </summary>
        public const string CSP_CURRENCYSYMBOL = "Currency Symbol";

        /// <summary>
        /// Decimal separator symbol.
        /// </summary>
        /// <remarks>Nominally at decimal point.</remarks>
        public const string CSP_DECIMALSYMBOL = "Decimal Symbol";

        /// <summary>
        /// Thousand separator display symbol.
        /// </summary>
        public const string CSP_THOUSANDSYMBOL = "Thousand Symbol";

        /// <summary>
        /// Negative indicator symbol.
        /// </summary>
        ///
        /// <remarks>
        /// This typically throws an ampersand before or after number.  The indicator doesn't appear under LANG(JPN) or LANG(CHN).
        /// </remarks>
        public const string CSP_NEGATIVESYMBOL = "Negative Symbol";

        /// <summary>
        /// Construct a connection object to default values.
        /// </summary>
        /// <remarks></remarks>
        public Connection() : this(Utilities.Locale.UserDefaultLCID)
        {
        }

        /// <summary>
        /// Construct a connection object to default values, customized to a specific national language version.
        /// </summary>
        /// <param name="localeID">National language version.</param>
        ///
        /// <remarks></remarks>
        public Connection(uint localeID)
        {
            // Defaults are set in a fixed order. m_RegionInfo must exist before the NLV and the
            // printer transform are derived from it, and m_FileTransfer must exist before
            // SetFileTransferDefaults writes into it.
            m_Name = string.Empty;
            m_Icon = string.Empty;
            m_ConnectionType = ConnectionTypes.Tcpip;

            // Every service starts on its Url default port with its secure flag off, security
            // unsecured and verification at CV_VERIFYANDASK. Device type 0 falls in ApplyParams'
            // telnet branch.
            m_Tcpip = new _TCPIP
            {
                address = string.Empty,
                addressEx = string.Empty,
                iSecurity = CZ_UNSECURED,
                iVerify = CV_VERIFYANDASK,
                sFTPPort = Url.DEFAULT_FTP_PORT,
                sFTPSPort = Url.DEFAULT_FTPS_PORT,
                bFTPSecure = false,
                sTelnetPort = Url.DEFAULT_TELNET_PORT,
                sTelnetSPort = Url.DEFAULT_TELNETS_PORT,
                bTelnetSecure = false,
                sDRDAPort = Url.DEFAULT_DRDA_PORT,
                sDRDASPort = Url.DEFAULT_DRDAS_PORT,
                bDRDASecure = false,
                sCentralPort = Url.DEFAULT_CENTRAL_PORT,
                sCentralSPort = Url.DEFAULT_CENTRALS_PORT,
                bCentralSecure = false,
                sRPCPort = Url.DEFAULT_RPC_PORT,
                sRPCSPort = Url.DEFAULT_RPCS_PORT,
                bRPCSecure = false,
                sSignonPort = Url.DEFAULT_SIGNON_PORT,
                sSignonSPort = Url.DEFAULT_SIGNONS_PORT,
                bSignonSecure = false,
                sOpenlookPort = Url.DEFAULT_OPENLOOK_PORT,
                sOpenlookSPort = Url.DEFAULT_OPENLOOKS_PORT,
                bOpenlookSecure = false,
                iDeviceType = 0
            };

            // The group list starts empty; it is only filled when ConnectionType is Group.
            m_Group = new _Group {Connections = new List<string>()};

            m_DeviceName = string.Empty;
            m_DeviceNameExpanded = string.Empty;
            // Auto-increment is on by default. Deserialize and the XML constructor overwrite it
            // only when their input carries the value.
            m_AutoIncrementDevice = true;
            m_ScreenSize = ScreenSizes.Size27x132;

            // The font size is stored as text, so the constant is formatted to "9" here;
            // PrinterFontSize parses it back with Convert.ToInt32.
            const int defaultFontSize = Connection.DefaultPrinterFontSize;
            // These are field-by-field writes with no new, which only works because _Printer is a
            // value type; a reference-type field would still be null at this point.
            m_Printer.device = "";
            m_Printer.printer = "";
            m_Printer.mfrtypmdl = "";
            m_Printer.fontSize = $"{defaultFontSize}";
            // "C" reads back as PrinterFormFeeds.Continuous through PrinterFormFeed.
            m_Printer.formFeed = "C";
            // Paper sources and envelope are raw shorts; PrinterPaperSource1, PrinterPaperSource2
            // and PrinterEnvelope cast them straight to their enums without checking the range.
            m_Printer.sPaperSource1 = 0;
            m_Printer.sPaperSource2 = 255;
            m_Printer.sEnvelope = 255;
            m_Printer.MSGQName = "QSYSOPR";
            m_Printer.MSGQLib = "*LIBL";
            m_Printer.WSCSTName = "QWPDEFAULT";
            m_Printer.WSCSTLib = "QSYS";
            // "2" reads back as PrinterCodePage899Support false. The transform value on the next
            // line is only provisional, because the end of the constructor rewrites it from the
            // host code page.
            m_Printer.ASCII899 = "2";
            m_Printer.transform = "1";
            m_Printer.orientation = 2;
            m_Printer.sPaperSize = 0;
            m_Printer.sSCSFontSize = 0;
            // Margins are stored as text including the unit mark, and every reader and writer
            // passes them through unchanged.
            m_Printer.LeftMargin = "0\"";
            m_Printer.RightMargin = "0\"";
            m_Printer.TopMargin = "0\"";
            m_Printer.BottomMargin = "0\"";
            m_Printer.bPrintToFile = false;
            m_Printer.bOverwriteFile = false;
            m_Printer.FileName = "";
            m_Printer.sFileType = 0;
            m_Printer.FontName = "Courier New";
            m_Printer.iPaperLength = 0;
            m_Printer.iPaperWidth = 0;
            m_Printer.bCharDensity = false;
            m_Printer.bHostPaperSize = false;
            m_Printer.PDF = "";

            // FTP defaults: passive mode and library auto-download are on, six libraries are
            // preloaded, and one list format maps QSYS.LIB to the OS400 format. The XML
            // constructor clears these lists only if its input has the matching elements.
            m_FileTransfer = new _FileTransfer
            {
                bAnonymous = false,
                emailAddress = string.Empty,
                bPassive = true,
                initialPath = string.Empty,
                bDownloadLibraries = true,
                pLibraries = new List<FtpLibrary>
                {
                    new FtpLibrary("QGPL.LIB"),
                    new FtpLibrary("QHLPSYS.LIB"),
                    new FtpLibrary("QSYS.LIB"),
                    new FtpLibrary("QSYS2.LIB"),
                    new FtpLibrary("QTCP.LIB"),
                    new FtpLibrary("QUSERSYS.LIB")
                },
                pListFormats = new List<FtpListFormat>
                {
                    new FtpListFormat {FtpFolder = "QSYS.LIB", FtpListFormatType = FtpFormatReturnType.OS400}
                }
            };

            // Timeout default of 30 seconds; the XML constructor and Deserialize replace it when
            // the value is present.
            m_TimeoutSeconds = 30;
            // Common credentials are on by default. ApplyParams turns them off when a user id or
            // password is supplied, and MakeUrlConnection always turns them off.
            m_UseCommonCredentials = true;
            m_Username = string.Empty;
            m_Password = string.Empty;
            m_PasswordConfirmation = string.Empty;
            // The error dictionary is created once here and reused; Validate clears it rather than
            // replacing it.
            m_Errors = new Dictionary<string, string>();

            // The region data comes from the locale passed in. The parameterless, parameter-set
            // and XML constructors all pass the user's default LCID.
            m_RegionInfo = new RegionInfo(localeID);

            // Runs after m_FileTransfer is built because it may overwrite emailAddress with a
            // value from the current user's registry.
            SetFileTransferDefaults();
            // The NLV is derived from the locale now held in m_RegionInfo. Right after this, the
            // printer transform becomes "2" (UsePrinterHPT false) when CodePage.IsDbcsECP accepts
            // the host code page, and "1" otherwise.
            m_NLV = (short)Utilities.Locale.GetDefaultNlv(m_RegionInfo.Locale);

            // set local printing code page
            m_Printer.transform = CodePage.IsDbcsECP(m_RegionInfo.HostCodePage) ? "2" : "1";
        }

        /// <summary>
        /// Construct a connection object.
        /// </summary>
        /// <param name="connectionDevice">Connection device type.</param>
        /// <param name="parameters">Connection parameters for the device type.</param>
        ///
        /// <remarks></remarks>
        public Connection(ConnectionDevices connectionDevice, ConnectionParameters parameters) : this(Utilities.Locale.UserDefaultLCID)
        {
            // The parameters are applied on top of the full default profile, so any key missing
            // from the set leaves its default in place.
            ApplyParams(connectionDevice, parameters);
            // The confirmation is copied so that a password from the parameter set passes
            // InnerValidate's match check.
            m_PasswordConfirmation = Password;
        }

        /// <summary>
        /// Constructs a new connection object from an XML element.
        /// </summary>
        /// <param name="element">Connection element.</param>
        /// <remarks></remarks>
        public Connection(XElement element) : this(Utilities.Locale.UserDefaultLCID)
        {
            // The XName is compared with the plain string "Connection", so an element in any XML
            // namespace is rejected with an XmlException.
            if (element.Name != CSP_CONNECTION)
            {
                throw new System.Xml.XmlException("Expecting <Connection> XML element");
            }

            // The explicit string cast gives null when the name attribute is missing, and m_Name
            // then stays null.
            m_Name = (string)element.Attribute("name");
            // Type is mandatory: Element returns null when it is absent, and reading Value then
            // throws. The value is parsed by enum name, matching what ToXElement writes.
            m_ConnectionType = EnumHelper<ConnectionTypes>.Parse(element.Element("Type").Value);

            // Icon is optional, so the constructor's empty default stays when the element is
            // absent.
            if (element.Element("Icon") != null)
            {
                m_Icon = element.Element("Icon").Value;
            }

            // A group reads only its Groups list; any TCP/IP, printer, FTP, regional or sign-on
            // elements in the same XML are ignored.
            if (m_ConnectionType == ConnectionTypes.Group)
            {
                // Descendants returns Group elements at any depth below Groups, in document order,
                // and that order becomes the group order.
                foreach (XElement val in element.Element("Groups").Descendants("Group"))
                {
                    AddToGroup(val.Value);
                }
            }
            else
            {
                // The TCPIP section as a whole is optional, but once present every child element
                // and attribute read below is required and missing ones throw.
                var xelement = element.Element("TCPIP");
                if (xelement != null)
                {
                    // The setter copies the raw text into both address and addressEx, so no
                    // environment expansion happens on this path.
                    InternetAddress = xelement.Element("Address").Value;
                    // The field is written directly, bypassing the DeviceName setter, so
                    // m_DeviceNameExpanded is not recomputed from it here.
                    m_DeviceName = xelement.Element("DisplayDevice").Value;
                    // The property setter also recomputes m_DeviceNameExpanded from the printer
                    // device. The expanded name is recomputed for the device type once DeviceType
                    // has been read.
                    PrinterDeviceName = xelement.Element("PrinterDevice").Value;
                    // bool.Parse accepts "True"/"true" case-insensitively, matching the text
                    // XElement writes for bool values.
                    m_AutoIncrementDevice = bool.Parse(xelement.Element("AutoIncrement").Value);
                    m_UseBatchMode = bool.Parse(xelement.Element("BatchMode").Value);
                    // DeviceType is set before ExpandDeviceName() so that the expanded name comes
                    // from the printer device for printer types and from the display device
                    // otherwise.
                    DeviceType = EnumHelper<ConnectionDevices>.Parse(xelement.Element("DeviceType").Value);
                    ExpandDeviceName();
                    // Screen size and timeout are written to the fields directly; the timeout must
                    // fit a short or short.Parse throws.
                    m_ScreenSize = EnumHelper<ScreenSizes>.Parse(xelement.Element("ScreenSize").Value);
                    m_TimeoutSeconds = short.Parse(xelement.Element("Timeout").Value);
                    // The Security setter can overwrite all seven secure flags, so it runs before
                    // the per-service flags below, which then restore exactly what was saved.
                    Security = EnumHelper<ConnectionSecurityTypes>.Parse(xelement.Element("Security").Value);
                    Verify = EnumHelper<ConnectionVerifyTypes>.Parse(xelement.Element("Certificate").Value);
                    // Each port is read from the "port" and "ports" attributes and must parse as a
                    // ushort (0 to 65535); any other text throws.
                    FTPPort = ushort.Parse(xelement.Element("FTP").Attribute("port").Value);
                    FTPSecurePort = ushort.Parse(xelement.Element("FTP").Attribute("ports").Value);
                    IsFTPSecure = bool.Parse(xelement.Element("FTP").Attribute("secure").Value);
                    TelnetPort = ushort.Parse(xelement.Element("Telnet").Attribute("port").Value);
                    TelnetSecurePort = ushort.Parse(xelement.Element("Telnet").Attribute("ports").Value);
                    IsTelnetSecure = bool.Parse(xelement.Element("Telnet").Attribute("secure").Value);
                    DRDAPort = ushort.Parse(xelement.Element("DRDA").Attribute("port").Value);
                    DRDASecurePort = ushort.Parse(xelement.Element("DRDA").Attribute("ports").Value);
                    IsDRDASecure = bool.Parse(xelement.Element("DRDA").Attribute("secure").Value);
                    CentralPort = ushort.Parse(xelement.Element("Central").Attribute("port").Value);
                    CentralSecurePort = ushort.Parse(xelement.Element("Central").Attribute("ports").Value);
                    IsCentralSecure = bool.Parse(xelement.Element("Central").Attribute("secure").Value);
                    RPCPort = ushort.Parse(xelement.Element("RPC").Attribute("port").Value);
                    RPCSecurePort = ushort.Parse(xelement.Element("RPC").Attribute("ports").Value);
                    IsRPCSecure = bool.Parse(xelement.Element("RPC").Attribute("secure").Value);
                    SignonPort = ushort.Parse(xelement.Element("Signon").Attribute("port").Value);
                    SignonSecurePort = ushort.Parse(xelement.Element("Signon").Attribute("ports").Value);
                    IsSignonSecure = bool.Parse(xelement.Element("Signon").Attribute("secure").Value);
                    OpenlookPort = ushort.Parse(xelement.Element("Openlook").Attribute("port").Value);
                    OpenlookSecurePort = ushort.Parse(xelement.Element("Openlook").Attribute("ports").Value);
                    IsOpenlookSecure = bool.Parse(xelement.Element("Openlook").Attribute("secure").Value);
                }

                // The Printer section is optional, and ToXElement writes it only for printer
                // devices. Without it, the constructor's printer defaults stay in place.
                var printerElement = element.Element("Printer");
                if (printerElement != null)
                {
                    PrinterName = printerElement.Element("Name").Value;
                    PrinterMessageQueueName = printerElement.Element("MSGQName").Value;
                    PrinterMessageQueueLibrary = printerElement.Element("MSGQLib").Value;
                    // The HPT flag is set first because it decides which of the two sub-elements
                    // is read. The settings of the other sub-element keep their defaults.
                    UsePrinterHPT = bool.Parse(printerElement.Element("HPT").Value);
                    if (UsePrinterHPT)
                    {
                        var hostPrintTransformElement = printerElement.Element("HostPrintTransform");
                        PrinterManufacturerMakeModel = hostPrintTransformElement.Element("Manufacturer").Value;
                        // The font size is read as an int and stored back as text by the
                        // PrinterFontSize setter.
                        PrinterFontSize = int.Parse(hostPrintTransformElement.Element("FontSize").Value);
                        PrinterFormFeed = EnumHelper<PrinterFormFeeds>.Parse(hostPrintTransformElement.Element("FormFeed").Value);
                        PrinterPaperSource1 = EnumHelper<PrinterPaperSources>.Parse(hostPrintTransformElement.Element("PaperSource1").Value);
                        PrinterPaperSource2 = EnumHelper<PrinterPaperSources>.Parse(hostPrintTransformElement.Element("PaperSource2").Value);
                        PrinterEnvelope = EnumHelper<PrinterEnvelopes>.Parse(hostPrintTransformElement.Element("Envelope").Value);
                        PrinterCodePage899Support = bool.Parse(hostPrintTransformElement.Element("CodePage899").Value);
                        PrinterWorkstationCustomizationName = hostPrintTransformElement.Element("WSCSTName").Value;
                        PrinterWorkstationCustomizationLibrary = hostPrintTransformElement.Element("WSCSTLib").Value;
                    }
                    else
                    {
                        // The SCS branch requires the Paper, Margin, Font, Orientation and Output
                        // children with all their attributes.
                        var scsElement = printerElement.Element("SCS");
                        PrinterPaperSize =
                            EnumHelper<PrinterPaperSizes>.Parse(scsElement.Element("Paper").Attribute("size").Value);
                        PrinterPaperLength = int.Parse(scsElement.Element("Paper").Attribute("length").Value);
                        PrinterPaperWidth = int.Parse(scsElement.Element("Paper").Attribute("width").Value);
                        UsePrinterHostPaperSize = bool.Parse(scsElement.Element("UseHostPaperSize").Value);
                        PrinterDefinitionFileName = scsElement.Element("DefinitionFile").Value;
                        PrinterLeftMargin = scsElement.Element("Margin").Attribute("left").Value;
                        PrinterRightMargin = scsElement.Element("Margin").Attribute("right").Value;
                        PrinterTopMargin = scsElement.Element("Margin").Attribute("top").Value;
                        PrinterBottomMargin = scsElement.Element("Margin").Attribute("bottom").Value;
                        PrinterFontName = scsElement.Element("Font").Attribute("name").Value;
                        PrinterSCSFontSize = short.Parse(scsElement.Element("Font").Attribute("size").Value);
                        UsePrinterHostCharacterDensity =
                            bool.Parse(scsElement.Element("Font").Attribute("maintainDensity").Value);
                        PrinterOrientation = short.Parse(scsElement.Element("Orientation").Value);
                        PrinterPrintToFile = bool.Parse(scsElement.Element("Output").Attribute("printToFile").Value);
                        PrinterFileName = scsElement.Element("Output").Attribute("fileName").Value;
                        PrinterOverwriteFile = bool.Parse(scsElement.Element("Output").Attribute("overwrite").Value);
                        PrinterFileType = short.Parse(scsElement.Element("Output").Attribute("fileType").Value);
                    }
                }

                // The FTP section is optional. Inside it, Anonymous, Email, Passive, InitialPath
                // and AutoDownload are required.
                var ftpElement = element.Element("FTP");
                if (ftpElement != null)
                {
                    FtpAnonymousSignon = bool.Parse(ftpElement.Element("Anonymous").Value);
                    FtpEmailAddress = ftpElement.Element("Email").Value;
                    FtpPassiveMode = bool.Parse(ftpElement.Element("Passive").Value);
                    FtpStartFolder = ftpElement.Element("InitialPath").Value;
                    FtpAutoDownload = bool.Parse(ftpElement.Element("AutoDownload").Value);
                    var listFormatsElement = ftpElement.Element("ListFormats");
                    // List formats are replaced only when a ListFormats element exists, so an FTP
                    // section without one keeps the constructor's default QSYS.LIB entry.
                    if (listFormatsElement != null)
                    {
                        // The defaults are cleared before adding, so the saved list replaces them
                        // instead of being appended to them.
                        m_FileTransfer.pListFormats.Clear();
                        foreach (var listFormatElement in listFormatsElement.Descendants("ListFormat"))
                        {
                            // The format type is read as an integer and cast to the enum, matching
                            // the integer ToXElement writes for it.
                            AddListFormat(new FtpListFormat
                            {
                                FtpFolder = listFormatElement.Attribute("folder").Value,
                                FtpListFormatType = (FtpFormatReturnType) int.Parse(listFormatElement.Attribute("type").Value)
                            });
                        }
                    }

                    var librariesElement = ftpElement.Element("Libraries");
                    // Libraries follow the same rule: the six default libraries are replaced only
                    // when a Libraries element is present.
                    if (librariesElement != null)
                    {
                        m_FileTransfer.pLibraries.Clear();
                        foreach (var libraryElement in librariesElement.Descendants("Library"))
                        {
                            AddLibrary(libraryElement.Value);
                        }
                    }
                }

                // The Regional section is optional. When present, each child and attribute listed
                // below is required.
                var regionalElement = element.Element("Regional");
                if (regionalElement != null)
                {
                    // Locale is applied first. The explicit code page, calendar, formats and
                    // symbols are set after it, so they take effect over any values the locale
                    // update puts in those fields.
                    Locale = int.Parse(regionalElement.Element("Locale").Value);
                    // The NLV goes straight into the field and must fit a short.
                    m_NLV = short.Parse(regionalElement.Element("NLV").Value);
                    HostCodePage = short.Parse(regionalElement.Element("CCSID").Value);
                    Calendar = short.Parse(regionalElement.Element("Calendar").Value);
                    DateFormat = regionalElement.Element("DateFormat").Value;
                    NumericFormat = regionalElement.Element("NumericFormat").Value;
                    DecimalSymbol = regionalElement.Element("Symbols").Attribute("decimal").Value;
                    ThousandsSymbol = regionalElement.Element("Symbols").Attribute("thousand").Value;
                    NegativeSymbol = regionalElement.Element("Symbols").Attribute("negative").Value;
                    CurrencySymbol = regionalElement.Element("Symbols").Attribute("currency").Value;
                }

                // The Signon section is optional. UseCommon, AutoSignon and CaseSensitive are
                // required inside it, while UseKerberos, Username and Password may be absent.
                var signonElement = element.Element("Signon");
                if (signonElement != null)
                {
                    m_UseCommonCredentials = bool.Parse(signonElement.Element("UseCommon").Value);
                    if (signonElement.Element("UseKerberos") != null)
                    {
                        m_UseKerberos = bool.Parse(signonElement.Element("UseKerberos").Value);
                    }

                    m_AutoSignon = bool.Parse(signonElement.Element("AutoSignon").Value);
                    m_CaseSensitivePassword = bool.Parse(signonElement.Element("CaseSensitive").Value);
                    if (signonElement.Element("Username") != null)
                    {
                        m_Username = signonElement.Element("Username").Value;
                    }

                    // The stored password is encoded text. It is decoded in place and then copied
                    // into the confirmation so the loaded profile validates; without the element
                    // both keep their empty defaults.
                    if (signonElement.Element("Password") != null)
                    {
                        var text = signonElement.Element("Password").Value;
                        Crypt.DecodePassword(ref text);
                        m_Password = text;
                        m_PasswordConfirmation = text;
                    }
                }
            }
        }

        #region URL Parser

        /// <summary>
        /// Reads the encryption parameter. A missing key or a negative ToInt result returns
        /// bDefault, a result of zero gives false, and any positive result gives true.
        /// </summary>
        private static bool ConvertSecure(ConnectionParameters parameters, bool bDefault)
        {
            string sURLSecure;

            if (!parameters.TryGetValue(CSP_USEENCRYPTION, out sURLSecure))
            {
                return bDefault;
            }

            var i = 0;

            if ((i = ConnectionParameterConverter.ToInt(CSP_USEENCRYPTION, sURLSecure)) < 0)
            {
                return bDefault;
            }

            return i != 0;
        }

        /// <summary>
        /// Reads the port parameter. A missing key or a negative ToInt result returns the caller's
        /// default port; any other result is returned as an int without a range check.
        /// </summary>
        private static int ConvertPort(ConnectionParameters parameters, int iDefaultPort)
        {
            string sURLPort;

            if (!parameters.TryGetValue(CSP_NETWORKPORT, out sURLPort))
            {
                return iDefaultPort;
            }

            var result = -1;

            if ((result = ConnectionParameterConverter.ToInt(CSP_NETWORKPORT, sURLPort)) < 0)
            {
                return iDefaultPort;
            }

            return result;
        }

        private static string BuildConnectionDescription(string head, string host, int iPort, int iDefaultPort)
        {
            if (iPort != iDefaultPort)
            {
                return string.Format("{0}://{1}:{2}", head, host, iPort);
            }

            return head + "://" + host;
        }

        /// <summary>
        /// int.TryParse with a fallback, so unparsable or null text gives defaultValue instead of
        /// throwing.
        /// </summary>
        private static int ParseInt(string value, int defaultValue)
        {
            if (int.TryParse(value, out var result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Apply connection device type and parameters to a connection object.
        /// </summary>
        /// <param name="connectionDevice">Connection device type.</param>
        /// <param name="parameters">Connection parameters for the device type.</param>
        ///
        /// <remarks>
        /// <para>The parameters object supports the following parameters:</para>
        /// <para>Display Device, Internet Address and Network Port as per Client Access 2000 instructions.  Use Secure, User ID and Password.</para>
        /// <para>Country Region (for Locale), Active Language (for CCSID) and NLV parameters are also recognised.</para>
        ///
        /// <para>Formatting options: Calendar, Currency, Date, Decimal, Negative, Numeric, Thousand.</para>
        /// </remarks>
        public void ApplyParams(ConnectionDevices connectionDevice, ConnectionParameters parameters)
        {
            // Every call turns the profile into a TCP/IP connection, even when it was a group.
            m_ConnectionType = ConnectionTypes.Tcpip;

            // The address is stored raw in both fields. When the key is absent, text is whatever
            // TryGetValue left in it, and the descriptions built below use that value for the
            // host.
            if (parameters.TryGetValue(CSP_NETWORKADDRESS, out var text))
            {
                m_Tcpip.address = text;
                m_Tcpip.addressEx = text;
            }

            // The initial value is only a placeholder that ToInt overwrites; m_NLV changes only
            // when the key exists and ToInt returns zero or more.
            var i = 0x0B74;
            if (parameters.TryGetValue(CSP_NLV, out var nlv))
            {
                if ((i = ConnectionParameterConverter.ToInt(CSP_NLV, nlv)) >= 0)
                {
                    m_NLV = (short)i;
                }
            }

            // Same pattern as the NLV: iVerify is changed only for a present key with a
            // non-negative converted value.
            var j = 2;
            if (parameters.TryGetValue(CSP_CERTVALIDATION, out var certValidation))
            {
                if ((j = ConnectionParameterConverter.ToInt(CSP_CERTVALIDATION, certValidation)) >= 0)
                {
                    m_Tcpip.iVerify = j;
                }
            }

            // A user id alone switches off common credentials and leaves the password as it was.
            if (parameters.TryGetValue(CSP_USERID, out var userId))
            {
                m_UseCommonCredentials = false;
                m_Username = userId;
            }

            // A password alone also switches off common credentials, and leaves the user id as it
            // was.
            if (parameters.TryGetValue(CSP_PASSWORD, out var password))
            {
                m_UseCommonCredentials = false;
                m_Password = password;
            }

            int iPort;
            string sSecurityNo;
            string currentSchemaName;
            // Dispatches on the device's numeric value. Values not listed in any case change only
            // the connection type, address, NLV, verification and credentials above, and leave
            // m_Name untouched.
            var k = (short)connectionDevice;
            switch (k)
            {
                case 0:
                case 1:
                case 3:
                case 4:
                case CD_DISPLAY:
                case CD_PRINTER:
                    // The raw device value is stored, so CD_DISPLAY and CD_PRINTER are kept as 91
                    // and 92 rather than being mapped to other device values.
                    m_Tcpip.iDeviceType = (short)connectionDevice;
                    // The secure flag comes from the encryption parameter, falling back to the
                    // profile's current Telnet flag.
                    m_Tcpip.bTelnetSecure = ConvertSecure(parameters, m_Tcpip.bTelnetSecure);
                    // The default port follows the secure flag just decided, so a Network Port
                    // parameter goes into the secure or the plain Telnet slot and the other slot
                    // is left alone.
                    iPort = ConvertPort(parameters, m_Tcpip.bTelnetSecure ? m_Tcpip.sTelnetSPort : m_Tcpip.sTelnetPort);
                    // Every device value in this branch gets an "nl5250" or "nl5250s" description.
                    // The port is compared with the Url default, not with the stored port, so a
                    // stored non-default port shows up in the name.
                    m_Name = BuildConnectionDescription(m_Tcpip.bTelnetSecure ? "nl5250s" : "nl5250", text, iPort, m_Tcpip.bTelnetSecure ? Url.DEFAULT_TELNETS_PORT : Url.DEFAULT_TELNET_PORT);
                    // The (ushort) cast keeps the low 16 bits, so an out-of-range value such as
                    // 70000 would be stored as 4464.
                    if (m_Tcpip.bTelnetSecure)
                    {
                        m_Tcpip.sTelnetSPort = (ushort)iPort;
                    }
                    else
                    {
                        m_Tcpip.sTelnetPort = (ushort)iPort;
                    }
                    RegionInfo info;
                    // Regional values are applied to a copy of the current RegionInfo, which
                    // replaces m_RegionInfo at the end of this case.
                    info = m_RegionInfo;
                    // The display device is stored unexpanded in both the raw and the expanded
                    // field; environment variables, whitespace and the 10-character limit are not
                    // applied on this path.
                    if (parameters.TryGetValue(CSP_DISPLAYDEVICE, out var value))
                    {
                        m_DeviceName = (m_DeviceNameExpanded = value);
                    }

                    // The printer device is stored raw and, unlike the PrinterDeviceName setter,
                    // does not touch m_DeviceNameExpanded.
                    if (parameters.TryGetValue(CSP_PRINTERDEVICE, out value))
                    {
                        m_Printer.device = value;
                    }

                    // Unparsable locale text falls back to the user's default LCID.
                    if (parameters.TryGetValue(CSP_LOCALE, out value))
                    {
                        RegionInfo.UpdateLocale(ref info, (uint)ParseInt(value, (int)Utilities.Locale.UserDefaultLCID));
                    }

                    if (parameters.TryGetValue(CSP_CLIENTCODEPAGE, out value))
                    {
                        // The fallback is taken from a fresh RegionInfo for the user's default
                        // LCID, not from the profile's current value. The same holds for the host
                        // code page and calendar below.
                        RegionInfo.UpdateClientCodePage(ref info, (short)ParseInt(value, new RegionInfo(Utilities.Locale.UserDefaultLCID).ClientCodePage));
                    }

                    if (parameters.TryGetValue(CSP_HOSTCODEPAGE, out value))
                    {
                        RegionInfo.UpdateHostCodePage(ref info, (short)ParseInt(value, new RegionInfo(Utilities.Locale.UserDefaultLCID).HostCodePage));
                    }

                    if (parameters.TryGetValue(CSP_CALENDAR, out value))
                    {
                        RegionInfo.UpdateCalendar(ref info, (short)ParseInt(value, new RegionInfo(Utilities.Locale.UserDefaultLCID).Calendar));
                    }

                    if (parameters.TryGetValue(CSP_DATEFORMAT, out value))
                    {
                        // Format and symbol texts are passed through without parsing, so there is
                        // no fallback for them.
                        RegionInfo.UpdateDateFormat(ref info, value);
                    }

                    if (parameters.TryGetValue(CSP_NUMERICFORMAT, out value))
                    {
                        RegionInfo.UpdateNumericFormat(ref info, value);
                    }

                    if (parameters.TryGetValue(CSP_CURRENCYSYMBOL, out value))
                    {
                        RegionInfo.UpdateCurrency(ref info, value);
                    }

                    if (parameters.TryGetValue(CSP_DECIMALSYMBOL, out value))
                    {
                        RegionInfo.UpdateDecimal(ref info, value);
                    }

                    if (parameters.TryGetValue(CSP_THOUSANDSYMBOL, out value))
                    {
                        RegionInfo.UpdateThousand(ref info, value);
                    }

                    if (parameters.TryGetValue(CSP_NEGATIVESYMBOL, out value))
                    {
                        RegionInfo.UpdateNegative(ref info, value);
                    }

                    // Writes the updated copy back in one step.
                    m_RegionInfo = info;
                    break;
                // FTP branch: the same secure-flag and port logic as Telnet, using the FTP slots
                // and the "ftp"/"ftps" description.
                case 2:
                    m_Tcpip.iDeviceType = 2;
                    m_Tcpip.bFTPSecure = ConvertSecure(parameters, m_Tcpip.bFTPSecure);
                    var iFtpPort = ConvertPort(parameters, m_Tcpip.bFTPSecure ? m_Tcpip.sFTPSPort : m_Tcpip.sFTPPort);
                    m_Name = BuildConnectionDescription(m_Tcpip.bFTPSecure ? "ftps" : "ftp", text, iFtpPort, m_Tcpip.bFTPSecure ? Url.DEFAULT_FTPS_PORT : Url.DEFAULT_FTP_PORT);
                    if (m_Tcpip.bFTPSecure)
                    {
                        m_Tcpip.sFTPSPort = (ushort)iFtpPort;
                    }
                    else
                    {
                        m_Tcpip.sFTPPort = (ushort)iFtpPort;
                    }
                    // If the key is absent, sSecurityNo holds whatever TryGetValue leaves, and
                    // that is still passed to ToInt; any non-zero result turns anonymous sign-on
                    // on.
                    parameters.TryGetValue(CSP_ANONYMOUS, out sSecurityNo);
                    m_FileTransfer.bAnonymous = ConnectionParameterConverter.ToInt(CSP_ANONYMOUS, sSecurityNo) != 0;
                    parameters.TryGetValue(CSP_EMAILADDRESS, out currentSchemaName);
                    // The email address is replaced unconditionally, even when the key is absent,
                    // so the registry default from the constructor can be lost.
                    m_FileTransfer.emailAddress = currentSchemaName;
                    parameters.TryGetValue(CSP_STARTINFOLDER, out var startInFolder);
                    // The start folder is also replaced unconditionally with whatever TryGetValue
                    // returned.
                    m_FileTransfer.initialPath = startInFolder;
                    break;
                // DRDA branch: the same pattern with the "ddm"/"ddms" description. The break
                // inside the if skips the plain-port write when the secure port was set.
                case 5:
                    m_Tcpip.iDeviceType = 5;
                    m_Tcpip.bDRDASecure = ConvertSecure(parameters, m_Tcpip.bDRDASecure);
                    iPort = ConvertPort(parameters, m_Tcpip.bDRDASecure ? m_Tcpip.sDRDASPort : m_Tcpip.sDRDAPort);
                    m_Name = BuildConnectionDescription(m_Tcpip.bDRDASecure ? "ddms" : "ddm", text, iPort, m_Tcpip.bDRDASecure ? Url.DEFAULT_DRDAS_PORT : Url.DEFAULT_DRDA_PORT);
                    if (m_Tcpip.bDRDASecure)
                    {
                        m_Tcpip.sDRDASPort = (ushort)iPort;
                        break;
                    }

                    m_Tcpip.sDRDAPort = (ushort)iPort;
                    break;
                // RPC branch: the same pattern with the "rpc"/"rpcs" description and the RPC port
                // slots.
                case 6:
                    m_Tcpip.iDeviceType = 6;
                    m_Tcpip.bRPCSecure = ConvertSecure(parameters, m_Tcpip.bRPCSecure);
                    var iRpcPort = ConvertPort(parameters, m_Tcpip.bRPCSecure ? m_Tcpip.sRPCSPort : m_Tcpip.sRPCPort);
                    m_Name = BuildConnectionDescription(m_Tcpip.bRPCSecure ? "rpcs" : "rpc", text, iRpcPort, m_Tcpip.bRPCSecure ? Url.DEFAULT_RPCS_PORT : Url.DEFAULT_RPC_PORT);
                    if (m_Tcpip.bRPCSecure)
                    {
                        m_Tcpip.sRPCSPort = (ushort)iRpcPort;
                        break;
                    }

                    m_Tcpip.sRPCPort = (ushort)iRpcPort;
                    break;
            }
        }

        private static string BuildTelnetDescription(string protocol, string host, int port, string path, int defaultPort)
        {
            if (port != defaultPort)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    return string.Format("{0}://{1}:{2}//{3}", protocol, host, port, path);
                }

                return string.Format("{0}://{1}:{2}", protocol, host, port);
            }

            if (!string.IsNullOrEmpty(path))
            {
                return protocol + "://" + host + "/" + path;
            }

            return protocol + "://" + host;
        }

        /// <summary>
        /// Identical in result to BuildConnectionDescription and used for the URL schemes that
        /// carry no path in their description.
        /// </summary>
        private static string BuildProtocolDescription(string protocol, string host, int port, int defaultPort)
        {
            if (port != defaultPort)
            {
                return string.Format("{0}://{1}:{2}", protocol, host, port);
            }

            return protocol + "://" + host;
        }

        /// <summary>
        /// Build a connection object from a string containing a URL.
        /// </summary>
        /// <param name="locale">National language version.</param>
        /// <param name="url">The URL to parse.</param>
        /// <returns>A constructed connection object.</returns>
        /// <remarks></remarks>
        public static Connection MakeUrlConnection(uint locale, string url)
        {
            // Url.Crack returning null means the text is not a recognised URL, and the caller then
            // gets null instead of a connection.
            Url parsedUrl;
            if ((parsedUrl = Url.Crack(url)) == null)
            {
                return null;
            }

            // The expanded host is used for the host-name check and for addressEx, while address
            // keeps the text as written in the URL.
            var sAddress = Environment.ExpandEnvironmentVariables(parsedUrl.Host);
            // The connection starts from the full defaults for the given locale. Each scheme then
            // changes only its own port, device type and secure flags.
            var connection = new Connection(locale);
            switch (parsedUrl.Scheme)
            {
                case UrlScheme.Tn5250:
                    // Display schemes include the path in the description, and the port is written
                    // into the plain or secure Telnet slot depending on the scheme.
                    connection.m_Name = BuildTelnetDescription("tn5250", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNET_PORT);
                    connection.ConnectionType = ConnectionTypes.Tcpip;
                    // The (ushort) cast takes parsedUrl.Port as-is. Whether it already holds the scheme
                    // default when the URL gave no port depends on Url.Crack.
                    connection.m_Tcpip.sTelnetPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 0;
                    break;
                case UrlScheme.Tn5250s:
                    connection.m_Name = BuildTelnetDescription("tn5250s", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNETS_PORT);
                    connection.ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetSPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 0;
                    // Each secure scheme turns on the FTP, Telnet, Central, RPC and Signon secure
                    // flags; the DRDA and OpenLook flags keep their defaults.
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    break;
                case UrlScheme.Nl5250:
                    connection.m_Name = BuildTelnetDescription("nl5250", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNET_PORT);
                    connection.ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 0;
                    break;
                case UrlScheme.Nl5250s:
                    connection.m_Name = BuildTelnetDescription("nl5250s", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNETS_PORT);
                    connection.ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetSPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 0;
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    break;
                // The 3270 schemes follow the 5250 pattern but set device type 3.
                case UrlScheme.Tn3270:
                    connection.m_Name = BuildTelnetDescription("tn3270", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNET_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 3;
                    break;
                case UrlScheme.Tn3270s:
                    connection.m_Name = BuildTelnetDescription("tn3270s", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNETS_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetSPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 3;
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    break;
                case UrlScheme.Nl3270:
                    connection.m_Name = BuildTelnetDescription("nl3270", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNET_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 3;
                    break;
                case UrlScheme.Nl3270s:
                    connection.m_Name = BuildTelnetDescription("nl3270s", parsedUrl.Host, parsedUrl.Port, parsedUrl.Path, Url.DEFAULT_TELNETS_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetSPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 3;
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    break;
                // FTP schemes use BuildProtocolDescription, so the path is left out of the name;
                // device type 2 matches ApplyParams' FTP case.
                case UrlScheme.Ftp:
                    connection.m_Name = BuildProtocolDescription("ftp", parsedUrl.Host, parsedUrl.Port, Url.DEFAULT_FTP_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sFTPPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 2;
                    break;
                case UrlScheme.Ftps:
                    connection.m_Name = BuildProtocolDescription("ftps", parsedUrl.Host, parsedUrl.Port, Url.DEFAULT_FTPS_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sFTPSPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 2;
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    break;
                // DDM schemes set device type 5, the same value as ApplyParams' DRDA case, and
                // store the port in the DRDA slots.
                case UrlScheme.Ddm:
                    connection.m_Name = BuildProtocolDescription("ddm", parsedUrl.Host, parsedUrl.Port, Url.DEFAULT_DRDA_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sDRDAPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 5;
                    break;
                case UrlScheme.Ddms:
                    connection.m_Name = BuildProtocolDescription("ddms", parsedUrl.Host, parsedUrl.Port, Url.DEFAULT_DRDAS_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sDRDASPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 5;
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    break;
                // Printer schemes set device type 1 and put the URL path into the printer device;
                // the path is left out of the description.
                case UrlScheme.Nl5250p:
                    connection.m_Name = BuildProtocolDescription("nl5250p", parsedUrl.Host, parsedUrl.Port, Url.DEFAULT_TELNET_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 1;
                    connection.m_Printer.device = parsedUrl.Path;
                    break;
                // The secure printer scheme compares its port against DEFAULT_TELNET_PORT when
                // building the name, while storing the port in the secure Telnet slot.
                case UrlScheme.Nl5250ps:
                    connection.m_Name = BuildProtocolDescription("nl5250ps", parsedUrl.Host, parsedUrl.Port, Url.DEFAULT_TELNET_PORT);
                    connection.m_ConnectionType = ConnectionTypes.Tcpip;
                    connection.m_Tcpip.sTelnetSPort = (ushort)parsedUrl.Port;
                    connection.m_Tcpip.iDeviceType = 1;
                    connection.m_Tcpip.bFTPSecure = true;
                    connection.m_Tcpip.bTelnetSecure = true;
                    connection.m_Tcpip.bCentralSecure = true;
                    connection.m_Tcpip.bRPCSecure = true;
                    connection.m_Tcpip.bSignonSecure = true;
                    connection.m_Printer.device = parsedUrl.Path;
                    break;
                // Any other scheme produces null rather than a partly filled connection.
                default:
                    return null;
            }

            // Each accepted scheme branch sets Tcpip, so this check runs for every URL that gets
            // this far; an expanded host that Uri.CheckHostName cannot classify makes the whole
            // result null.
            if (connection.ConnectionType == ConnectionTypes.Tcpip)
            {

                if (Uri.CheckHostName(sAddress) == UriHostNameType.Unknown)
                {
                    return null;
                }

                // The raw host goes into address, which Serialize persists, and the expanded host
                // into addressEx.
                connection.m_Tcpip.address = parsedUrl.Host;
                connection.m_Tcpip.addressEx = sAddress;
            }

            // A URL extra of "case-sensitive", in any letter case, turns on case-sensitive
            // passwords; any other extra is ignored.
            if (!string.IsNullOrEmpty(parsedUrl.Extra) && parsedUrl.Extra.Equals("case-sensitive", StringComparison.OrdinalIgnoreCase))
            {
                connection.CaseSensitivePassword = true;
            }

            // The URL path becomes the display device name for every scheme, including the printer
            // schemes that also stored it as the printer device; m_DeviceNameExpanded is not
            // recomputed here.
            connection.m_DeviceName = parsedUrl.Path;
            // Common credentials are switched off even when the URL carries no user name.
            connection.m_UseCommonCredentials = false;
            // A user name turns on automatic sign-on. The password is copied into the confirmation
            // so that Validate does not report a mismatch.
            if (!string.IsNullOrEmpty(parsedUrl.Username))
            {
                connection.m_AutoSignon = true;
                connection.m_Username = parsedUrl.Username;
                connection.m_Password = parsedUrl.Password;
                connection.m_PasswordConfirmation = parsedUrl.Password;
            }

            // 32768U is COF_TEMP, a bit in the lower half that Serialize never writes, so the
            // marker exists only in memory.
            connection.m_Flags |= 32768U;
            return connection;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether the connection has edits not yet saved; the IDE sets and clears it.
        /// </summary>
        public bool IsChanged
        {
            get { return m_IsChanged; }
            set { m_IsChanged = value; }
        }

        /// <summary>
        /// Get or set the connection description.
        /// </summary>
        /// <remarks></remarks>
        public virtual string Name
        {
            // Setting the name also changes CompareTo ordering and the value ToString returns.
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Get or set the icon resource name.
        /// </summary>
        /// <remarks></remarks>
        public virtual string Icon
        {
            get { return m_Icon; }
            set { m_Icon = value; }
        }

        /// <summary>
        /// Get or set the connection type.
        /// </summary>
        /// <remarks></remarks>
        public ConnectionTypes ConnectionType
        {
            get { return m_ConnectionType; }
            set { m_ConnectionType = value; }
        }

        /// <summary>
        /// Get or set the internet address.
        /// </summary>
        /// <remarks>Leading and trailing spaces are removed.</remarks>
        public string InternetAddress
        {
            // The getter trims, but the stored value keeps any surrounding spaces; Serialize
            // writes the untrimmed text, while ToXElement writes this trimmed form.
            get { return m_Tcpip.address.Trim(); }
            set
            {
                // used for consistency with ClientAccess
                m_Tcpip.address = value;
                // addressEx receives the same raw text, without the environment expansion that
                // Deserialize and MakeUrlConnection apply to it.
                m_Tcpip.addressEx = value;
            }
        }

        /// <summary>
        /// Get or set the connection end point device type.
        /// </summary>
        /// <remarks></remarks>
        public ConnectionDevices DeviceType
        {
            get
            {
                // A stored value of 90 is reported as Display5250; every other value is cast
                // straight to the enum, including values the enum does not define.
                if (m_Tcpip.iDeviceType == 90)
                {
                    return ConnectionDevices.Display5250;
                }

                return (ConnectionDevices)m_Tcpip.iDeviceType;
            }
            // The setter stores the enum's numeric value, so a 90 stored earlier is replaced by
            // Display5250's own value.
            set { m_Tcpip.iDeviceType = (short)value; }
        }

        /// <summary>
        /// Gets a value indicating whether the connection end point device is a 3270 or 5250 display device.
        /// </summary>
        /// <remarks></remarks>
        public virtual bool IsDisplayDevice
        {
            // This goes through the DeviceType getter, so a stored 90 also counts as a display
            // device.
            get { return DeviceType == ConnectionDevices.Display3270 || DeviceType == ConnectionDevices.Display5250; }
        }

        /// <summary>
        /// Indicates if the connection end point device is a 3270 or 5250 printer device.
        /// </summary>
        /// <remarks></remarks>
        public virtual bool IsPrinterDevice
        {
            // Decides whether ToXElement writes the Printer section and whether Equals compares as
            // a printer device.
            get { return DeviceType == ConnectionDevices.Printer3270 || DeviceType == ConnectionDevices.Printer5250; }
        }

        /// <summary>
        /// Get a value indicating whether the connection end device is a 3270 device.
        /// </summary>
        /// <remarks></remarks>
        public virtual bool Is3270Device
        {
            get { return DeviceType == ConnectionDevices.Display3270 || DeviceType == ConnectionDevices.Printer3270; }
        }

        /// <summary>
        /// Get or set the display device name value.
        /// </summary>
        /// <remarks>"Empty device name" environment strings are applied.</remarks>
        public string DeviceName
        {
            // The raw value is trimmed on read; Serialize writes it untrimmed and ToXElement
            // writes this trimmed form.
            get { return m_DeviceName.Trim(); }
            set
            {
                m_DeviceName = value;
                // Always recomputes the expanded name from the display name, even for printer
                // device types.
                m_DeviceNameExpanded = ExpandDeviceName(value);
            }
        }

        /// <summary>
        /// Get the expanded value of the display device name.
        /// </summary>
        /// <remarks>Application of "Empty device name" environment strings.</remarks>
        public string DeviceNameExpanded
        {
            // Read-only view of the last expansion. It is not persisted or compared, and Copy does
            // not carry it.
            get { return m_DeviceNameExpanded; }
        }

        /// <summary>
        /// Get or set the printer device name value.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterDeviceName
        {
            // Trimmed on read; the raw value is what Serialize stores.
            get { return m_Printer.device.Trim(); }
            set
            {
                m_Printer.device = value;
                // This setter also overwrites the shared expanded name, so after setting both
                // device names the expanded name reflects whichever was set last. Call
                // ExpandDeviceName() to choose by device type.
                m_DeviceNameExpanded = ExpandDeviceName(value);
            }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection auto increments the display device name.
        /// </summary>
        /// <remarks></remarks>
        public bool AutoIncrementDevice
        {
            get { return m_AutoIncrementDevice; }
            set { m_AutoIncrementDevice = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses batch mode processing.
        /// </summary>
        /// <remarks></remarks>
        public bool UseBatchMode
        {
            get { return m_UseBatchMode; }
            set { m_UseBatchMode = value; }
        }

        /// <summary>
        /// Get or set the client screen size.
        /// </summary>
        /// <remarks></remarks>
        public ScreenSizes ScreenSize
        {
            get { return m_ScreenSize; }
            set { m_ScreenSize = value; }
        }

        /// <summary>
        /// Get or set the connection timeout value.
        /// </summary>
        /// <remarks></remarks>
        public short TimeoutSeconds
        {
            get { return m_TimeoutSeconds; }
            set { m_TimeoutSeconds = value; }
        }

        /// <summary>
        /// Get or set the country / region code identifier locale.
        /// </summary>
        /// <remarks>http://go.microsoft.com/fwlink/?linkid=74055</remarks>
        public int Locale
        {
            // The stored locale is an unsigned value and is cast to int here.
            get { return (int)m_RegionInfo.Locale; }
            // Uses the value-returning form of UpdateLocale and stores its result, unlike the
            // ref-based helpers used by the other regional setters.
            set { m_RegionInfo = RegionInfo.UpdateLocale(m_RegionInfo, (uint)value); }
        }

        /// <summary>
        /// Get or set the national language version.
        /// </summary>
        /// <remarks></remarks>
        public int NLV
        {
            get { return m_NLV; }
            // The value is cast to short; for example, 70000 would become 4464.
            set { m_NLV = (short)value; }
        }

        /// <summary>
        /// Get or set the client code page.
        /// </summary>
        /// <remarks></remarks>
        public int ClientCodePage
        {
            get { return m_RegionInfo.ClientCodePage; }
            // Kept in memory only: Serialize always writes the fixed value 1200 for the client
            // code page, and Deserialize has no case that reads it back.
            set { RegionInfo.UpdateClientCodePage(ref m_RegionInfo, (short)value); }
        }

        /// <summary>
        /// Get or set the host code page.
        /// </summary>
        /// <remarks></remarks>
        public int HostCodePage
        {
            get { return m_RegionInfo.HostCodePage; }
            // Like the other regional setters, this updates m_RegionInfo in place through a
            // RegionInfo helper by ref; the value is cast to short first.
            set { RegionInfo.UpdateHostCodePage(ref m_RegionInfo, (short)value); }
        }

        /// <summary>
        /// Get or set the connection calendar.
        /// </summary>
        /// <remarks></remarks>
        public int Calendar
        {
            get { return m_RegionInfo.Calendar; }
            set { RegionInfo.UpdateCalendar(ref m_RegionInfo, (short)value); }
        }

        /// <summary>
        /// Get or set the date format.
        /// </summary>
        /// <remarks></remarks>
        public string DateFormat
        {
            get { return m_RegionInfo.DateFormat; }
            set { RegionInfo.UpdateDateFormat(ref m_RegionInfo, value); }
        }

        /// <summary>
        /// Get or set the numeric format.
        /// </summary>
        /// <remarks></remarks>
        public string NumericFormat
        {
            get { return m_RegionInfo.NumericFormat; }
            set { RegionInfo.UpdateNumericFormat(ref m_RegionInfo, value); }
        }

        /// <summary>
        /// Get or set the decimal symbol.
        /// </summary>
        /// <remarks></remarks>
        public string DecimalSymbol
        {
            get { return m_RegionInfo.Decimal; }
            set { RegionInfo.UpdateDecimal(ref m_RegionInfo, value); }
        }

        /// <summary>
        /// Get or set the negative symbol.
        /// </summary>
        /// <remarks></remarks>
        public string NegativeSymbol
        {
            get { return m_RegionInfo.Negative; }
            set { RegionInfo.UpdateNegative(ref m_RegionInfo, value); }
        }

        /// <summary>
        /// Get or set the thousands symbol.
        /// </summary>
        /// <remarks></remarks>
        public string ThousandsSymbol
        {
            get { return m_RegionInfo.Thousand; }
            set { RegionInfo.UpdateThousand(ref m_RegionInfo, value); }
        }

        /// <summary>
        /// Get or set the currency symbol.
        /// </summary>
        /// <remarks></remarks>
        public string CurrencySymbol
        {
            get { return m_RegionInfo.Currency; }
            set { RegionInfo.UpdateCurrency(ref m_RegionInfo, value); }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses common signon credentials.
        /// </summary>
        /// <remarks></remarks>
        public bool UseCommonCredentials
        {
            get { return m_UseCommonCredentials; }
            set { m_UseCommonCredentials = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses Kerberos authentication.
        /// </summary>
        /// <remarks></remarks>
        public bool UseKerberos
        {
            get { return m_UseKerberos; }
            set { m_UseKerberos = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection signs on automatically.
        /// </summary>
        /// <remarks></remarks>
        public bool AutoSignon
        {
            get { return m_AutoSignon; }
            set { m_AutoSignon = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses a case sensitive password.
        /// </summary>
        /// <remarks></remarks>
        public bool CaseSensitivePassword
        {
            get { return m_CaseSensitivePassword; }
            set { m_CaseSensitivePassword = value; }
        }

        /// <summary>
        /// Get or set the sign on user id.
        /// </summary>
        /// <remarks></remarks>
        public string Username
        {
            get { return m_Username; }
            set { m_Username = value; }
        }

        /// <summary>
        /// Get or set the sign on password.
        /// </summary>
        /// <remarks></remarks>
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        /// <summary>
        /// Get or set the sign on password confirmation.
        /// </summary>
        /// <remarks></remarks>
        public string PasswordConfirmation
        {
            // A null confirmation is filled lazily from the current password, so a null
            // confirmation never makes InnerValidate report a mismatch.
            get { return m_PasswordConfirmation ?? (m_PasswordConfirmation = Password); }
            set { m_PasswordConfirmation = value; }
        }

        /// <summary>
        /// Get or set the sign on credentials object.
        /// </summary>
        /// <remarks></remarks>
        public Credentials Credentials
        {
            // A new Credentials object is built on each read, so changing the returned object does
            // not affect the connection.
            get { return new Credentials(Username, Password); }
            set
            {
                // Setting credentials also sets the confirmation, keeping the pair consistent for
                // Validate.
                Username = value.Username;
                Password = value.Password;
                PasswordConfirmation = value.Password;
            }
        }

        /// <summary>
        /// Get or set the connection security type.
        /// </summary>
        /// <remarks></remarks>
        public ConnectionSecurityTypes Security
        {
            get { return (ConnectionSecurityTypes)m_Tcpip.iSecurity; }
            set
            {
                m_Tcpip.iSecurity = (int)value;
                // Only the unsecured value (CZ_UNSECURED, 0) or Secured changes the seven
                // per-service flags, all to off or all to on; any other level is stored without
                // touching them.
                if ((int)value == CZ_UNSECURED || value == ConnectionSecurityTypes.Secured)
                {
                    IsFTPSecure = value == ConnectionSecurityTypes.Secured;
                    IsTelnetSecure = value == ConnectionSecurityTypes.Secured;
                    IsDRDASecure = value == ConnectionSecurityTypes.Secured;
                    IsCentralSecure = value == ConnectionSecurityTypes.Secured;
                    IsRPCSecure = value == ConnectionSecurityTypes.Secured;
                    IsSignonSecure = value == ConnectionSecurityTypes.Secured;
                    IsOpenlookSecure = value == ConnectionSecurityTypes.Secured;
                }
            }
        }

        /// <summary>
        /// Get or set the security certificate verification level.
        /// </summary>
        /// <remarks></remarks>
        public ConnectionVerifyTypes Verify
        {
            get { return (ConnectionVerifyTypes)m_Tcpip.iVerify; }
            set { m_Tcpip.iVerify = (int)value; }
        }

        /// <summary>
        /// Get or set the FTP port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort FTPPort
        {
            // Port properties store any ushort. A zero port is accepted here but makes Deserialize
            // reject the record later, except for the DRDA ports, which it does not check.
            get { return m_Tcpip.sFTPPort; }
            set { m_Tcpip.sFTPPort = value; }
        }

        /// <summary>
        /// Get or set the FTP secure port number.
        /// </summary>
        /// <returns></returns>
        public ushort FTPSecurePort
        {
            get { return m_Tcpip.sFTPSPort; }
            set { m_Tcpip.sFTPSPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses secure FTP.
        /// </summary>
        /// <remarks></remarks>
        public bool IsFTPSecure
        {
            get { return m_Tcpip.bFTPSecure; }
            set { m_Tcpip.bFTPSecure = value; }
        }

        /// <summary>
        /// Get or set the Telnet port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort TelnetPort
        {
            get { return m_Tcpip.sTelnetPort; }
            set { m_Tcpip.sTelnetPort = value; }
        }

        /// <summary>
        /// Get or set the Telnet secure port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort TelnetSecurePort
        {
            get { return m_Tcpip.sTelnetSPort; }
            set { m_Tcpip.sTelnetSPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses secure Telnet.
        /// </summary>
        /// <remarks></remarks>
        public bool IsTelnetSecure
        {
            get { return m_Tcpip.bTelnetSecure; }
            set { m_Tcpip.bTelnetSecure = value; }
        }

        /// <summary>
        /// Get or set the DRDA port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort DRDAPort
        {
            get { return m_Tcpip.sDRDAPort; }
            set { m_Tcpip.sDRDAPort = value; }
        }

        /// <summary>
        /// Get or set the DRDA secure port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort DRDASecurePort
        {
            get { return m_Tcpip.sDRDASPort; }
            set { m_Tcpip.sDRDASPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses secure DRDA.
        /// </summary>
        /// <remarks></remarks>
        public bool IsDRDASecure
        {
            get { return m_Tcpip.bDRDASecure; }
            set { m_Tcpip.bDRDASecure = value; }
        }

        /// <summary>
        /// Get or set the central services port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort CentralPort
        {
            get { return m_Tcpip.sCentralPort; }
            set { m_Tcpip.sCentralPort = value; }
        }

        /// <summary>
        /// Get or set the central services secure port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort CentralSecurePort
        {
            get { return m_Tcpip.sCentralSPort; }
            set { m_Tcpip.sCentralSPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection specifies secure central services.
        /// </summary>
        /// <remarks></remarks>
        public bool IsCentralSecure
        {
            get { return m_Tcpip.bCentralSecure; }
            set { m_Tcpip.bCentralSecure = value; }
        }

        /// <summary>
        /// Get or set the remote command port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort RPCPort
        {
            get { return m_Tcpip.sRPCPort; }
            set { m_Tcpip.sRPCPort = value; }
        }

        /// <summary>
        /// Get or set the remote command secure port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort RPCSecurePort
        {
            get { return m_Tcpip.sRPCSPort; }
            set { m_Tcpip.sRPCSPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection specifies a remote secure command.
        /// </summary>
        /// <remarks></remarks>
        public bool IsRPCSecure
        {
            get { return m_Tcpip.bRPCSecure; }
            set { m_Tcpip.bRPCSecure = value; }
        }

        /// <summary>
        /// Get or set the signon server port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort SignonPort
        {
            get { return m_Tcpip.sSignonPort; }
            set { m_Tcpip.sSignonPort = value; }
        }

        /// <summary>
        /// Get or set the signon server secure port number.
        /// </summary>
        /// <remarks></remarks>
        public ushort SignonSecurePort
        {
            get { return m_Tcpip.sSignonSPort; }
            set { m_Tcpip.sSignonSPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection uses a signon server secure port number.
        /// </summary>
        /// <remarks></remarks>
        public bool IsSignonSecure
        {
            get { return m_Tcpip.bSignonSecure; }
            set { m_Tcpip.bSignonSecure = value; }
        }

        /// <summary>
        /// Get or set the OpenLook port number.
        /// </summary>
        /// <returns></returns>
        public ushort OpenlookPort
        {
            get { return m_Tcpip.sOpenlookPort; }
            set { m_Tcpip.sOpenlookPort = value; }
        }

        /// <summary>
        /// Get or set the OpenLook secure port number.
        /// </summary>
        /// <returns></returns>
        public ushort OpenlookSecurePort
        {
            get { return m_Tcpip.sOpenlookSPort; }
            set { m_Tcpip.sOpenlookSPort = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection specifies secure OpenLook.
        /// </summary>
        /// <remarks></remarks>
        public bool IsOpenlookSecure
        {
            get { return m_Tcpip.bOpenlookSecure; }
            set { m_Tcpip.bOpenlookSecure = value; }
        }

        /// <summary>
        ///  Get or set the printing file name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterName
        {
            get { return m_Printer.printer; }
            set { m_Printer.printer = value; }
        }

        /// <summary>
        /// Get or set the printing message queue name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterMessageQueueName
        {
            get { return m_Printer.MSGQName; }
            set { m_Printer.MSGQName = value; }
        }

        /// <summary>
        /// Get or set the printing message queue library name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterMessageQueueLibrary
        {
            get { return m_Printer.MSGQLib; }
            set { m_Printer.MSGQLib = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the printing uses the host print transform.
        /// </summary>
        /// <remarks></remarks>
        public bool UsePrinterHPT
        {
            // Only the text "1" reads as true; the setter writes "1" or "2", and any other stored
            // text reads as false.
            get { return m_Printer.transform == "1"; }
            set { m_Printer.transform = value ? "1" : "2"; }
        }

        /// <summary>
        /// Get or set the printing manufacturer make/model text.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterManufacturerMakeModel
        {
            get { return m_Printer.mfrtypmdl; }
            set { m_Printer.mfrtypmdl = value; }
        }

        /// <summary>
        /// Get or set the printer font size.
        /// </summary>
        /// <remarks></remarks>
        public int PrinterFontSize
        {
            // Convert.ToInt32 returns 0 for null and throws FormatException for non-numeric text,
            // for example a malformed value loaded by Deserialize.
            get { return Convert.ToInt32(m_Printer.fontSize); }
            set { m_Printer.fontSize = value.ToString(); }
        }

        /// <summary>
        /// Get or set the printer form feed method.
        /// </summary>
        /// <remarks></remarks>
        public PrinterFormFeeds PrinterFormFeed
        {
            // "C" maps to Continuous and "U" to Uncut; any other text, including lower case or
            // empty, reads as Autocut.
            get
            {
                var strA = m_Printer.formFeed;
                if (strA == "C")
                {
                    return PrinterFormFeeds.Continuous;
                }

                if (strA == "U")
                {
                    return PrinterFormFeeds.Uncut;
                }

                return PrinterFormFeeds.Autocut;
            }
            set
            {
                // Autocut, and any other enum value, is written as "A".
                var strA = value == PrinterFormFeeds.Continuous ? "C" : value == PrinterFormFeeds.Uncut ? "U" : "A";
                m_Printer.formFeed = strA;
            }
        }

        /// <summary>
        /// Get or set the main paper source.
        /// </summary>
        /// <remarks></remarks>
        public PrinterPaperSources PrinterPaperSource1
        {
            // Raw cast in both directions with no range check, so undefined enum values round-trip
            // unchanged.
            get { return (PrinterPaperSources)m_Printer.sPaperSource1; }
            set { m_Printer.sPaperSource1 = (short)value; }
        }

        /// <summary>
        /// Get or set the alternate paper source.
        /// </summary>
        /// <remarks></remarks>
        public PrinterPaperSources PrinterPaperSource2
        {
            get { return (PrinterPaperSources)m_Printer.sPaperSource2; }
            set { m_Printer.sPaperSource2 = (short)value; }
        }

        /// <summary>
        /// Get or set the alternate paper source for envelopes.
        /// </summary>
        /// <remarks></remarks>
        public PrinterEnvelopes PrinterEnvelope
        {
            get { return (PrinterEnvelopes)m_Printer.sEnvelope; }
            set { m_Printer.sEnvelope = (short)value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the printer uses 899 code page transform.
        /// </summary>
        /// <remarks></remarks>
        public bool PrinterCodePage899Support
        {
            // Same text encoding as UsePrinterHPT: "1" means true and "2" is written for false.
            get { return m_Printer.ASCII899 == "1"; }
            set { m_Printer.ASCII899 = value ? "1" : "2"; }
        }

        /// <summary>
        /// Get or set the workstation customization file name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterWorkstationCustomizationName
        {
            get { return m_Printer.WSCSTName; }
            set { m_Printer.WSCSTName = value; }
        }

        /// <summary>
        /// Get or set the workstation customization library name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterWorkstationCustomizationLibrary
        {
            get { return m_Printer.WSCSTLib; }
            set { m_Printer.WSCSTLib = value; }
        }

        /// <summary>
        /// Get or set the left margin.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterLeftMargin
        {
            // Margin text is stored exactly as given, including any unit mark; no parsing or
            // validation happens anywhere in this class.
            get { return m_Printer.LeftMargin; }
            set { m_Printer.LeftMargin = value; }
        }

        /// <summary>
        /// Get or set the right margin.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterRightMargin
        {
            get { return m_Printer.RightMargin; }
            set { m_Printer.RightMargin = value; }
        }

        /// <summary>
        /// Get or set the top margin.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterTopMargin
        {
            get { return m_Printer.TopMargin; }
            set { m_Printer.TopMargin = value; }
        }

        /// <summary>
        /// Get or set the bottom margin.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterBottomMargin
        {
            get { return m_Printer.BottomMargin; }
            set { m_Printer.BottomMargin = value; }
        }

        /// <summary>
        /// Get or set the printer orientation.
        /// </summary>
        /// <remarks></remarks>
        public int PrinterOrientation
        {
            get { return m_Printer.orientation; }
            // The orientation is cast to short, so values outside the short range are truncated.
            set { m_Printer.orientation = (short)value; }
        }

        /// <summary>
        /// Get or set the printer output file name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterFileName
        {
            get { return m_Printer.FileName; }
            set { m_Printer.FileName = value; }
        }

        /// <summary>
        /// Get or set the printer output file type.
        /// </summary>
        /// <remarks></remarks>
        public int PrinterFileType
        {
            get { return m_Printer.sFileType; }
            set { m_Printer.sFileType = (short)value; }
        }

        /// <summary>
        /// Get or set the printer font name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterFontName
        {
            get { return m_Printer.FontName; }
            set { m_Printer.FontName = value; }
        }

        /// <summary>
        /// Get or set the SCS font size.
        /// </summary>
        /// <remarks></remarks>
        public int PrinterSCSFontSize
        {
            get { return m_Printer.sSCSFontSize; }
            set { m_Printer.sSCSFontSize = (short)value; }
        }

        /// <summary>
        /// Get or set the printer paper size.
        /// </summary>
        /// <remarks></remarks>
        public PrinterPaperSizes PrinterPaperSize
        {
            get { return (PrinterPaperSizes)m_Printer.sPaperSize; }
            set { m_Printer.sPaperSize = (short)value; }
        }

        /// <summary>
        /// Get or set the printer paper width.
        /// </summary>
        /// <remarks></remarks>
        public int PrinterPaperWidth
        {
            get { return m_Printer.iPaperWidth; }
            set { m_Printer.iPaperWidth = value; }
        }

        /// <summary>
        /// Get or set the printer paper length.
        /// </summary>
        /// <remarks></remarks>
        public int PrinterPaperLength
        {
            get { return m_Printer.iPaperLength; }
            set { m_Printer.iPaperLength = value; }
        }

        /// <summary>
        /// Get or set the printer definition file name.
        /// </summary>
        /// <remarks></remarks>
        public string PrinterDefinitionFileName
        {
            get { return m_Printer.PDF; }
            set { m_Printer.PDF = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the host printing uses the host character density.
        /// </summary>
        /// <remarks></remarks>
        public bool UsePrinterHostCharacterDensity
        {
            get { return m_Printer.bCharDensity; }
            set { m_Printer.bCharDensity = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the host printing uses the host paper size.
        /// </summary>
        /// <remarks></remarks>
        public bool UsePrinterHostPaperSize
        {
            get { return m_Printer.bHostPaperSize; }
            set { m_Printer.bHostPaperSize = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether host printing prints to file.
        /// </summary>
        /// <remarks></remarks>
        public bool PrinterPrintToFile
        {
            get { return m_Printer.bPrintToFile; }
            set { m_Printer.bPrintToFile = value; }
        }

        /// <summary>
        /// Get a value indicating whether host printing prints to a text file.
        /// </summary>
        /// <remarks></remarks>
        public bool PrinterPrintToTextFile
        {
            // A text file means print-to-file is on and the file type is 0; any other file type
            // returns false.
            get { return m_Printer.bPrintToFile && m_Printer.sFileType == 0; }
        }

        /// <summary>
        /// Get or set a value indicating whether host printing overwrites an existing file.
        /// </summary>
        /// <remarks>Otherwise, data is appended to the existing file.</remarks>
        public bool PrinterOverwriteFile
        {
            get { return m_Printer.bOverwriteFile; }
            set { m_Printer.bOverwriteFile = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the connection allows anonymous FTP.
        /// </summary>
        /// <remarks></remarks>
        public bool FtpAnonymousSignon
        {
            get { return m_FileTransfer.bAnonymous; }
            set { m_FileTransfer.bAnonymous = value; }
        }

        /// <summary>
        /// Get or set the FTP email address.
        /// </summary>
        /// <remarks></remarks>
        public string FtpEmailAddress
        {
            get { return m_FileTransfer.emailAddress; }
            set { m_FileTransfer.emailAddress = value; }
        }

        /// <summary>
        /// Get or set a value indicating whether the FTP mode is passive.
        /// </summary>
        /// <remarks></remarks>
        public bool FtpPassiveMode
        {
            get { return m_FileTransfer.bPassive; }
            set { m_FileTransfer.bPassive = value; }
        }

        /// <summary>
        /// Get or set the FTP start folder.
        /// </summary>
        /// <remarks></remarks>
        public string FtpStartFolder
        {
            get { return m_FileTransfer.initialPath; }
            set { m_FileTransfer.initialPath = value; }
        }

        /// <summary>
        /// Get the connections in the connection group.
        /// </summary>
        /// <remarks></remarks>
        public IList<string> Group
        {
            // AsReadOnly returns a wrapper over the live list, so later group changes show through
            // it, but callers must use AddToGroup and RemoveFromGroup to change it.
            get { return m_Group.Connections.AsReadOnly(); }
        }

        /// <summary>
        /// Get the regional information.
        /// </summary>
        /// <remarks></remarks>
        public RegionInfo RegionInfo
        {
            get { return m_RegionInfo; }
        }

        #endregion

        #region Group Methods

        /// <summary>
        /// Add an item to the connection group.
        /// </summary>
        /// <param name="name">Item name to add.</param>
        /// <remarks></remarks>
        public virtual void AddToGroup(string name)
        {
            // Duplicates are not checked here; only Deserialize filters entries, and it does so
            // just for the connection's own name.
            m_Group.Connections.Add(name);
        }

        /// <summary>
        /// Remove an item from the connection group.
        /// </summary>
        /// <param name="name">Item name to remove.</param>
        /// <remarks></remarks>
        public virtual void RemoveFromGroup(string name)
        {
            // Removes only the first entry equal to the name, using ordinal string equality; a
            // missing name changes nothing.
            m_Group.Connections.Remove(name);
        }

        /// <summary>
        /// Reorder the connection group.
        /// </summary>
        /// <param name="oldIndex">Old index.</param>
        /// <param name="newIndex">New index.</param>
        /// <remarks></remarks>
        public virtual void ReorderGroup(int oldIndex, int newIndex)
        {
            // Moves one entry by removing it and reinserting it at newIndex of the shortened list;
            // for example, [A,B,C] with oldIndex 0 and newIndex 2 becomes [B,C,A]. Out-of-range
            // indexes return without a change.
            var group = m_Group.Connections;
            if (oldIndex < 0 || oldIndex >= group.Count)
            {
                return;
            }

            if (newIndex < 0 || newIndex > group.Count)
            {
                return;
            }

            var text = group[oldIndex];
            group.RemoveAt(oldIndex);
            group.Insert(newIndex, text);
        }

        #endregion

        #region File Transfer Methods

        /// <summary>
        /// Get or set a value indicating whether the FTP downloads libraries to the local cache at signon.
        /// </summary>
        /// <remarks></remarks>
        public bool FtpAutoDownload
        {
            // Deserialize sets this to false before reading, so a record without the property
            // loads as false even though new connections default to true.
            get { return m_FileTransfer.bDownloadLibraries; }
            set { m_FileTransfer.bDownloadLibraries = value; }
        }

        /// <summary>
        /// Get the FTP libraries downloaded at signon.
        /// </summary>
        /// <remarks></remarks>
        public virtual IList<FtpLibrary> FtpLibraries
        {
            // Read-only wrapper over the live library list; changes go through AddNewFtpLibrary,
            // DeleteFtpLibrary or a reload.
            get { return m_FileTransfer.pLibraries.AsReadOnly(); }
        }

        /// <summary>
        /// Get the FTP list formats.
        /// </summary>
        /// <remarks></remarks>
        public virtual IList<FtpListFormat> FtpListFormats
        {
            // Read-only wrapper over the live list-format list, changed through
            // AddNewFtpListFormat or DeleteFtpListFormat.
            get { return m_FileTransfer.pListFormats.AsReadOnly(); }
        }

        #endregion

        #region Serialisation

        /// <summary>
        /// Deserializes connection details.
        /// </summary>
        /// <param name="buffer">Serialized connection details.</param>
        /// <returns>The number of parameters.</returns>
        /// <remarks></remarks>
        public virtual int Deserialize(byte[] buffer)
        {
            var properties = 0;
            // An empty buffer returns 0 and leaves the profile exactly as it was, lists included.
            if (buffer.Length == 0)
            {
                return 0;
            }

            // The lists are cleared before reading so that stored entries replace the current
            // ones; any later early return leaves them partly filled.
            m_FileTransfer.pListFormats.Clear();
            m_FileTransfer.pLibraries.Clear();
            m_Group.Connections.Clear();

            var bufferReader = new BufferReader(new MemoryStream(buffer));
            // A fixed-size CONREC header comes first. It carries the record flags and sProps, the
            // number of properties that follow.
            var rec = MarshalHelper.RawDeserialize<CONREC>(bufferReader.ReadBlock(Marshal.SizeOf(typeof(CONREC))));
            m_Flags = rec.dwFlags;
            // Clearing the lower 16 bits drops in-memory markers such as COF_TEMP, so they never
            // come from stored data.
            m_Flags &= ~COF_TEMPFLAGS;
            // Auto-download is turned off up front, so it is true only when the record says so.
            m_FileTransfer.bDownloadLibraries = false;
            // Regional changes are collected on a local copy and stored only after the loop, so an
            // early return inside the loop keeps the previous m_RegionInfo.
            var info = m_RegionInfo;
            using (var propertyReader = new PropertyReader(bufferReader))
            {
                // Counts down the properties declared in the header. The list-format pair below
                // consumes two of them in one pass.
                for (var i = rec.sProps; i > 0; i--)
                {
                    // A buffer that ends before the declared count stops the loop early without
                    // failing; the result then counts only the properties actually read.
                    if (propertyReader.Eof())
                    {
                        break;
                    }

                    var propertyHeader = propertyReader.NextHeader();
                    // Every header is counted, including codes that no case handles; those change
                    // nothing but still add to the result.
                    properties++;
                    switch (propertyHeader.Code())
                    {
                        case CP_DESCRIPTION:
                            m_Name = propertyHeader.ReadText();
                            break;
                        case CP_ICONFILE:
                            m_Icon = propertyHeader.ReadText();
                            break;
                        case CP_CONNECTION:
                            m_ConnectionType = (ConnectionTypes)propertyHeader.ReadShort();
                            break;
                        case CP_DEVICE:
                            m_DeviceName = propertyHeader.ReadText();
                            break;
                        case CP_AUTOINCDEVICE:
                            m_AutoIncrementDevice = propertyHeader.ReadBool();
                            break;
                        case CP_USEBATCH:
                            m_UseBatchMode = propertyHeader.ReadBool();
                            break;
                        case CP_SCREENSIZE:
                            m_ScreenSize = (ScreenSizes)propertyHeader.ReadShort();
                            break;
                        case CP_TIMEOUT:
                            m_TimeoutSeconds = propertyHeader.ReadShort();
                            break;
                        case CP_LOCALE:
                            // The locale is read as a short and cast to uint before the region
                            // update.
                            RegionInfo.UpdateLocale(ref info, (uint)propertyHeader.ReadShort());
                            break;
                        case CP_PREFERREDNLV:
                            m_NLV = propertyHeader.ReadShort();
                            break;
                        case CP_HOSTCODEPAGE:
                            RegionInfo.UpdateHostCodePage(ref info, propertyHeader.ReadShort());
                            break;
                        case CP_CALENDAR:
                            RegionInfo.UpdateCalendar(ref info, propertyHeader.ReadShort());
                            break;
                        case CP_DATEFORMAT:
                            RegionInfo.UpdateDateFormat(ref info, propertyHeader.ReadText());
                            break;
                        case CP_NUMERICFORMAT:
                            RegionInfo.UpdateNumericFormat(ref info, propertyHeader.ReadText());
                            break;
                        case CP_CURRENCY:
                            RegionInfo.UpdateCurrency(ref info, propertyHeader.ReadText());
                            break;
                        case CP_DECIMALSEP:
                            RegionInfo.UpdateDecimal(ref info, propertyHeader.ReadText());
                            break;
                        case CP_THOUSANDSEP:
                            RegionInfo.UpdateThousand(ref info, propertyHeader.ReadText());
                            break;
                        case CP_NEGATIVE:
                            RegionInfo.UpdateNegative(ref info, propertyHeader.ReadText());
                            break;
                        case CP_USECOMMON:
                            m_UseCommonCredentials = propertyHeader.ReadBool();
                            break;
                        case CP_USEKERBEROS:
                            m_UseKerberos = propertyHeader.ReadBool();
                            break;
                        case CP_AUTOSIGNON:
                            m_AutoSignon = propertyHeader.ReadBool();
                            break;
                        case CP_CASESENSITIVE:
                            m_CaseSensitivePassword = propertyHeader.ReadBool();
                            break;
                        case CP_USERNAME:
                            m_Username = propertyHeader.ReadText();
                            break;
                        // Passwords are stored encoded and are decoded only when long enough.
                        case CP_PASSWORD:
                        {
                            var text = propertyHeader.ReadText();
                            text = text.TrimEnd(Array.Empty<char>());
                            // Text shorter than 40 characters after trimming is ignored, and the
                            // current password stays. Because Deserialize never clears m_Password,
                            // copying from a source without a stored password keeps the target's
                            // old one.
                            if (text.Length >= 40)
                            {
                                Crypt.DecodePassword(ref text);
                                m_Password = text;
                                // The confirmation gets the same decoded text so that the loaded
                                // profile validates.
                                PasswordConfirmation = text;
                            }

                            break;
                        }
                        case CP_GROUP:
                        {
                            var connectionName = propertyHeader.ReadText();
                            // A group entry matching this connection's own name, ignoring case, is
                            // dropped. This relies on CP_DESCRIPTION having been read first, which
                            // is the order Serialize writes.
                            if (string.Compare(connectionName, Name, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                m_Group.Connections.Add(connectionName);
                            }

                            break;
                        }
                        // The address property sets both address and addressEx, applying
                        // environment expansion to the second value read.
                        case CP_TCPIP_ADDRESS:
                            m_Tcpip.address = propertyHeader.ReadText();
                            m_Tcpip.addressEx = Environment.ExpandEnvironmentVariables(propertyHeader.ReadText());
                            break;
                        case CP_TCPIP_SECURITY:
                            m_Tcpip.iSecurity = propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_VERIFY:
                            m_Tcpip.iVerify = propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_DEVICETYPE:
                            m_Tcpip.iDeviceType = propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_FTP_PORT:
                            // Ports are stored as shorts and cast back to ushort, which keeps the
                            // bit pattern; for example, 60000 is written as -5536 and read back as
                            // 60000.
                            m_Tcpip.sFTPPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_FTPS_PORT:
                            m_Tcpip.sFTPSPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_FTP_SECURE:
                            m_Tcpip.bFTPSecure = propertyHeader.ReadBool();
                            break;
                        case CP_TCPIP_TELNET_PORT:
                            m_Tcpip.sTelnetPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_TELNETS_PORT:
                            m_Tcpip.sTelnetSPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_TELNET_SECURE:
                            m_Tcpip.bTelnetSecure = propertyHeader.ReadBool();
                            break;
                        case CP_TCPIP_DRDA_PORT:
                            m_Tcpip.sDRDAPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_DRDAS_PORT:
                            m_Tcpip.sDRDASPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_DRDA_SECURE:
                            m_Tcpip.bDRDASecure = propertyHeader.ReadBool();
                            break;
                        case CP_TCPIP_CENTRAL_PORT:
                            m_Tcpip.sCentralPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_CENTRALS_PORT:
                            m_Tcpip.sCentralSPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_CENTRAL_SECURE:
                            m_Tcpip.bCentralSecure = propertyHeader.ReadBool();
                            break;
                        case CP_TCPIP_RPC_PORT:
                            m_Tcpip.sRPCPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_RPCS_PORT:
                            m_Tcpip.sRPCSPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_RPC_SECURE:
                            m_Tcpip.bRPCSecure = propertyHeader.ReadBool();
                            break;
                        case CP_TCPIP_SIGNON_PORT:
                            m_Tcpip.sSignonPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_SIGNONS_PORT:
                            m_Tcpip.sSignonSPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_SIGNON_SECURE:
                            m_Tcpip.bSignonSecure = propertyHeader.ReadBool();
                            break;
                        case CP_TCPIP_OPENLOOK_PORT:
                            m_Tcpip.sOpenlookPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_OPENLOOKS_PORT:
                            m_Tcpip.sOpenlookSPort = (ushort)propertyHeader.ReadShort();
                            break;
                        case CP_TCPIP_OPENLOOK_SECURE:
                            m_Tcpip.bOpenlookSecure = propertyHeader.ReadBool();
                            break;
                        case CP_PRINTER_NAME:
                            m_Printer.printer = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_DEVICE:
                            m_Printer.device = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_MFRTYPMDL:
                            m_Printer.mfrtypmdl = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_FONTSIZE:
                            m_Printer.fontSize = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_FORMFEED:
                            m_Printer.formFeed = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_PAPERSOURCE1:
                            m_Printer.sPaperSource1 = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_PAPERSOURCE2:
                            m_Printer.sPaperSource2 = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_ENVELOPE:
                            m_Printer.sEnvelope = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_MSGQNAME:
                            m_Printer.MSGQName = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_MSGQLIBRARY:
                            m_Printer.MSGQLib = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_WSCSTNAME:
                            m_Printer.WSCSTName = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_WSCSTLIBRARY:
                            m_Printer.WSCSTLib = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_TRANSFORM:
                            m_Printer.transform = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_ASCII899:
                            m_Printer.ASCII899 = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_ORIENTATION:
                            m_Printer.orientation = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_PAPERSIZE:
                            m_Printer.sPaperSize = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_SCSFONTSIZE:
                            m_Printer.sSCSFontSize = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_LEFTMARGIN:
                            m_Printer.LeftMargin = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_RIGHTMARGIN:
                            m_Printer.RightMargin = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_TOPMARGIN:
                            m_Printer.TopMargin = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_BOTTOMMARGIN:
                            m_Printer.BottomMargin = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_PRINTTOFILE:
                            // The print-to-file and overwrite flags are read through ReadValue
                            // cast to short, and any non-zero value counts as true.
                            m_Printer.bPrintToFile = (short)propertyHeader.ReadValue() != 0;
                            break;
                        case CP_PRINTER_OVERWRITEFILE:
                            m_Printer.bOverwriteFile = (short)propertyHeader.ReadValue() != 0;
                            break;
                        case CP_PRINTER_FILENAME:
                            m_Printer.FileName = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_FILETYPE:
                            m_Printer.sFileType = propertyHeader.ReadShort();
                            break;
                        case CP_PRINTER_FONTNAME:
                            m_Printer.FontName = propertyHeader.ReadText();
                            break;
                        case CP_PRINTER_PAPERLENGTH:
                            // Paper length and width use the long property type on both read and
                            // write.
                            m_Printer.iPaperLength = propertyHeader.ReadLong();
                            break;
                        case CP_PRINTER_PAPERWIDTH:
                            m_Printer.iPaperWidth = propertyHeader.ReadLong();
                            break;
                        case CP_PRINTER_CHARDENSITY:
                            m_Printer.bCharDensity = propertyHeader.ReadBool();
                            break;
                        case CP_PRINTER_HOSTPAPERSIZE:
                            m_Printer.bHostPaperSize = propertyHeader.ReadBool();
                            break;
                        case CP_PRINTER_PDF:
                            m_Printer.PDF = propertyHeader.ReadText();
                            break;
                        case CP_FTP_ANONYMOUS:
                            m_FileTransfer.bAnonymous = propertyHeader.ReadBool();
                            break;
                        case CP_FTP_EMAILADDRESS:
                            m_FileTransfer.emailAddress = propertyHeader.ReadText();
                            break;
                        case CP_FTP_PASSIVEMODE:
                            m_FileTransfer.bPassive = propertyHeader.ReadBool();
                            break;
                        case CP_FTP_INITIALPATH:
                            m_FileTransfer.initialPath = propertyHeader.ReadText();
                            break;
                        case CP_FTP_DOWNLOADLIBS:
                            m_FileTransfer.bDownloadLibraries = propertyHeader.ReadBool();
                            break;
                        // A list format is stored as two adjacent properties: the folder text and
                        // then its CP_LISTFORMAT_FORMAT value.
                        case CP_LISTFORMAT_FOLDER:
                        {
                            var ftpListFormat = new FtpListFormat
                            {
                                FtpFolder = propertyHeader.ReadText()
                            };
                            // If the folder is the last declared property, the format cannot
                            // follow, so the whole record is treated as invalid and 0 is returned.
                            if (i <= 1)
                            {
                                DebugSingleton.Trace("Invalid connection");
                                return 0;
                            }

                            propertyHeader = propertyReader.NextHeader();
                            // Consuming the second header here also uses up one declared property.
                            // For example, sProps 3 holding a description and one folder/format
                            // pair ends with i at 0 and returns 2.
                            i--;
                            // Any code other than the format right after a folder makes the record
                            // invalid.
                            if (propertyHeader.Code() != CP_LISTFORMAT_FORMAT)
                            {
                                DebugSingleton.Trace("Invalid connection");
                                return 0;
                            }

                            ftpListFormat.FtpListFormatType = (FtpFormatReturnType)propertyHeader.ReadShort();
                            AddListFormat(ftpListFormat);
                            break;
                        }
                        case CP_LIBRARYLIST:
                            // Each library property appends one FtpLibrary, in stored order and
                            // without checking for duplicates.
                            AddLibrary(propertyHeader.ReadText());
                            break;
                    }
                }
            }

            // The collected regional changes are stored in one step.
            m_RegionInfo = info;

            // Groups skip these checks. For any other type, an empty name, an empty address or a
            // zero port makes the method return 0 even though the fields have already been loaded.
            if (m_ConnectionType != ConnectionTypes.Group)
            {
                if (string.IsNullOrEmpty(m_Name))
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (string.IsNullOrEmpty(m_Tcpip.address))
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                // Twelve ports are checked here: the plain and secure FTP, Telnet, Central, RPC,
                // Signon and OpenLook ports. As ushort values, only 0 can fail the check.
                if (m_Tcpip.sFTPPort < 1 || m_Tcpip.sFTPPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sFTPSPort < 1 || m_Tcpip.sFTPSPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sTelnetPort < 1 || m_Tcpip.sTelnetPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sTelnetSPort < 1 || m_Tcpip.sTelnetSPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sCentralPort < 1 || m_Tcpip.sCentralPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sCentralSPort < 1 || m_Tcpip.sCentralSPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sRPCPort < 1 || m_Tcpip.sRPCPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sRPCSPort < 1 || m_Tcpip.sRPCSPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sSignonPort < 1 || m_Tcpip.sSignonPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sSignonSPort < 1 || m_Tcpip.sSignonSPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sOpenlookPort < 1 || m_Tcpip.sOpenlookPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }

                if (m_Tcpip.sOpenlookSPort < 1 || m_Tcpip.sOpenlookSPort > 65535)
                {
                    DebugSingleton.Trace("Invalid connection");
                    return 0;
                }
            }

            // A positive count means success, and the list-format pair counts as one; callers
            // treat 0 as a failed load.
            return properties;
        }

        /// <summary>
        /// Serializes connection details.
        /// </summary>
        /// <returns>Serialized connection details.</returns>
        /// <remarks></remarks>
        public virtual byte[] Serialize()
        {
            // Properties are written to this body buffer first, because the CONREC header needs
            // the final property count and is placed in front of it afterwards.
            var writer = new BufferWriter();
            using (var propertyWriter = new PropertyWriter(writer))
            {
                // The description is written before the group entries so that Deserialize can
                // compare each group name with Name.
                propertyWriter.WriteText(CP_DESCRIPTION, m_Name);
                propertyWriter.WriteText(CP_ICONFILE, m_Icon);
                propertyWriter.WriteShort(CP_CONNECTION, (short)m_ConnectionType);
                // A group writes only its member names after the common header fields; TCP/IP,
                // printer, FTP, regional and sign-on data are not stored.
                if (m_ConnectionType == ConnectionTypes.Group)
                {
                    foreach (var text in m_Group.Connections)
                    {
                        propertyWriter.WriteText(CP_GROUP, text);
                    }
                }
                else
                {
                    // Only the raw address is written; Deserialize rebuilds addressEx by
                    // expansion.
                    propertyWriter.WriteText(CP_TCPIP_ADDRESS, m_Tcpip.address);
                    propertyWriter.WriteShort(CP_TCPIP_SECURITY, (short)m_Tcpip.iSecurity);
                    propertyWriter.WriteShort(CP_TCPIP_VERIFY, (short)m_Tcpip.iVerify);
                    // The ushort ports are cast to short, which keeps the bits; Deserialize casts
                    // them back.
                    propertyWriter.WriteShort(CP_TCPIP_FTP_PORT, (short)m_Tcpip.sFTPPort);
                    propertyWriter.WriteShort(CP_TCPIP_FTPS_PORT, (short)m_Tcpip.sFTPSPort);
                    propertyWriter.WriteBool(CP_TCPIP_FTP_SECURE, m_Tcpip.bFTPSecure);
                    propertyWriter.WriteShort(CP_TCPIP_TELNET_PORT, (short)m_Tcpip.sTelnetPort);
                    propertyWriter.WriteShort(CP_TCPIP_TELNETS_PORT, (short)m_Tcpip.sTelnetSPort);
                    propertyWriter.WriteBool(CP_TCPIP_TELNET_SECURE, m_Tcpip.bTelnetSecure);
                    propertyWriter.WriteShort(CP_TCPIP_DRDA_PORT, (short)m_Tcpip.sDRDAPort);
                    propertyWriter.WriteShort(CP_TCPIP_DRDAS_PORT, (short)m_Tcpip.sDRDASPort);
                    propertyWriter.WriteBool(CP_TCPIP_DRDA_SECURE, m_Tcpip.bDRDASecure);
                    propertyWriter.WriteShort(CP_TCPIP_CENTRAL_PORT, (short)m_Tcpip.sCentralPort);
                    propertyWriter.WriteShort(CP_TCPIP_CENTRALS_PORT, (short)m_Tcpip.sCentralSPort);
                    propertyWriter.WriteBool(CP_TCPIP_CENTRAL_SECURE, m_Tcpip.bCentralSecure);
                    propertyWriter.WriteShort(CP_TCPIP_RPC_PORT, (short)m_Tcpip.sRPCPort);
                    propertyWriter.WriteShort(CP_TCPIP_RPCS_PORT, (short)m_Tcpip.sRPCSPort);
                    propertyWriter.WriteBool(CP_TCPIP_RPC_SECURE, m_Tcpip.bRPCSecure);
                    propertyWriter.WriteShort(CP_TCPIP_SIGNON_PORT, (short)m_Tcpip.sSignonPort);
                    propertyWriter.WriteShort(CP_TCPIP_SIGNONS_PORT, (short)m_Tcpip.sSignonSPort);
                    propertyWriter.WriteBool(CP_TCPIP_SIGNON_SECURE, m_Tcpip.bSignonSecure);
                    propertyWriter.WriteShort(CP_TCPIP_OPENLOOK_PORT, (short)m_Tcpip.sOpenlookPort);
                    propertyWriter.WriteShort(CP_TCPIP_OPENLOOKS_PORT, (short)m_Tcpip.sOpenlookSPort);
                    propertyWriter.WriteBool(CP_TCPIP_OPENLOOK_SECURE, m_Tcpip.bOpenlookSecure);
                    propertyWriter.WriteShort(CP_TCPIP_DEVICETYPE, (short)m_Tcpip.iDeviceType);
                    propertyWriter.WriteText(CP_PRINTER_NAME, m_Printer.printer);
                    propertyWriter.WriteText(CP_PRINTER_DEVICE, m_Printer.device);
                    propertyWriter.WriteText(CP_PRINTER_MFRTYPMDL, m_Printer.mfrtypmdl);
                    propertyWriter.WriteText(CP_PRINTER_FONTSIZE, m_Printer.fontSize);
                    propertyWriter.WriteText(CP_PRINTER_FORMFEED, m_Printer.formFeed);
                    propertyWriter.WriteShort(CP_PRINTER_PAPERSOURCE1, m_Printer.sPaperSource1);
                    propertyWriter.WriteShort(CP_PRINTER_PAPERSOURCE2, m_Printer.sPaperSource2);
                    propertyWriter.WriteShort(CP_PRINTER_ENVELOPE, m_Printer.sEnvelope);
                    propertyWriter.WriteText(CP_PRINTER_MSGQNAME, m_Printer.MSGQName);
                    propertyWriter.WriteText(CP_PRINTER_MSGQLIBRARY, m_Printer.MSGQLib);
                    propertyWriter.WriteText(CP_PRINTER_WSCSTNAME, m_Printer.WSCSTName);
                    propertyWriter.WriteText(CP_PRINTER_WSCSTLIBRARY, m_Printer.WSCSTLib);
                    propertyWriter.WriteText(CP_PRINTER_TRANSFORM, m_Printer.transform);
                    propertyWriter.WriteText(CP_PRINTER_ASCII899, m_Printer.ASCII899);
                    propertyWriter.WriteShort(CP_PRINTER_ORIENTATION, m_Printer.orientation);
                    propertyWriter.WriteShort(CP_PRINTER_PAPERSIZE, m_Printer.sPaperSize);
                    propertyWriter.WriteShort(CP_PRINTER_SCSFONTSIZE, m_Printer.sSCSFontSize);
                    propertyWriter.WriteText(CP_PRINTER_LEFTMARGIN, m_Printer.LeftMargin);
                    propertyWriter.WriteText(CP_PRINTER_RIGHTMARGIN, m_Printer.RightMargin);
                    propertyWriter.WriteText(CP_PRINTER_TOPMARGIN, m_Printer.TopMargin);
                    propertyWriter.WriteText(CP_PRINTER_BOTTOMMARGIN, m_Printer.BottomMargin);
                    propertyWriter.WriteBool(CP_PRINTER_PRINTTOFILE, m_Printer.bPrintToFile);
                    propertyWriter.WriteBool(CP_PRINTER_OVERWRITEFILE, m_Printer.bOverwriteFile);
                    propertyWriter.WriteText(CP_PRINTER_FILENAME, m_Printer.FileName);
                    propertyWriter.WriteShort(CP_PRINTER_FILETYPE, m_Printer.sFileType);
                    propertyWriter.WriteText(CP_PRINTER_FONTNAME, m_Printer.FontName);
                    propertyWriter.WriteLong(CP_PRINTER_PAPERLENGTH, m_Printer.iPaperLength);
                    propertyWriter.WriteLong(CP_PRINTER_PAPERWIDTH, m_Printer.iPaperWidth);
                    propertyWriter.WriteBool(CP_PRINTER_CHARDENSITY, m_Printer.bCharDensity);
                    propertyWriter.WriteBool(CP_PRINTER_HOSTPAPERSIZE, m_Printer.bHostPaperSize);
                    propertyWriter.WriteText(CP_PRINTER_PDF, m_Printer.PDF);
                    propertyWriter.WriteBool(CP_FTP_ANONYMOUS, m_FileTransfer.bAnonymous);
                    propertyWriter.WriteText(CP_FTP_EMAILADDRESS, m_FileTransfer.emailAddress);
                    propertyWriter.WriteBool(CP_FTP_PASSIVEMODE, m_FileTransfer.bPassive);
                    propertyWriter.WriteText(CP_FTP_INITIALPATH, m_FileTransfer.initialPath);
                    propertyWriter.WriteBool(CP_FTP_DOWNLOADLIBS, m_FileTransfer.bDownloadLibraries);
                    // Each folder is immediately followed by its format, the adjacency Deserialize
                    // requires.
                    foreach (var ftpListFormat in m_FileTransfer.pListFormats)
                    {
                        propertyWriter.WriteText(CP_LISTFORMAT_FOLDER, ftpListFormat.FtpFolder);
                        propertyWriter.WriteShort(CP_LISTFORMAT_FORMAT, (short)ftpListFormat.FtpListFormatType);
                    }

                    foreach (var ftpLibrary in m_FileTransfer.pLibraries)
                    {
                        propertyWriter.WriteText(CP_LIBRARYLIST, ftpLibrary.Library);
                    }
                }

                if (m_ConnectionType != ConnectionTypes.Group)
                {
                    // The device name is written only when it is non-empty, so loading such a
                    // record keeps whatever device name the target already had.
                    if (!string.IsNullOrEmpty(m_DeviceName))
                    {
                        propertyWriter.WriteText(CP_DEVICE, m_DeviceName);
                    }

                    propertyWriter.WriteBool(CP_AUTOINCDEVICE, m_AutoIncrementDevice);
                    propertyWriter.WriteBool(CP_USEBATCH, m_UseBatchMode);
                    propertyWriter.WriteShort(CP_SCREENSIZE, (short)m_ScreenSize);
                    propertyWriter.WriteShort(CP_TIMEOUT, m_TimeoutSeconds);
                    // The locale is truncated to a short on write, matching the short read in
                    // Deserialize.
                    propertyWriter.WriteShort(CP_LOCALE, (short)m_RegionInfo.Locale);
                    propertyWriter.WriteShort(CP_PREFERREDNLV, m_NLV);
                    // The client code page is always written as the fixed value 1200, not taken
                    // from m_RegionInfo.
                    propertyWriter.WriteShort(CP_CLIENTCODEPAGE, (short)1200);
                    propertyWriter.WriteShort(CP_HOSTCODEPAGE, m_RegionInfo.HostCodePage);
                    propertyWriter.WriteShort(CP_CALENDAR, m_RegionInfo.Calendar);
                    propertyWriter.WriteText(CP_DATEFORMAT, m_RegionInfo.DateFormat);
                    propertyWriter.WriteText(CP_NUMERICFORMAT, m_RegionInfo.NumericFormat);
                    propertyWriter.WriteText(CP_CURRENCY, m_RegionInfo.Currency);
                    propertyWriter.WriteText(CP_DECIMALSEP, m_RegionInfo.Decimal);
                    propertyWriter.WriteText(CP_THOUSANDSEP, m_RegionInfo.Thousand);
                    propertyWriter.WriteText(CP_NEGATIVE, m_RegionInfo.Negative);
                    propertyWriter.WriteBool(CP_USECOMMON, m_UseCommonCredentials);
                    propertyWriter.WriteBool(CP_USEKERBEROS, m_UseKerberos);
                    propertyWriter.WriteBool(CP_AUTOSIGNON, m_AutoSignon);
                    propertyWriter.WriteBool(CP_CASESENSITIVE, m_CaseSensitivePassword);
                    // The user id and password are omitted when empty, so a reader keeps its
                    // existing values for them.
                    if (!string.IsNullOrEmpty(m_Username))
                    {
                        propertyWriter.WriteText(CP_USERNAME, m_Username);
                    }

                    if (!string.IsNullOrEmpty(m_Password))
                    {
                        var text2 = m_Password;
                        // The password is encoded in place on a local copy, so m_Password itself
                        // stays plain.
                        Crypt.EncodePassword(ref text2);
                        propertyWriter.WriteText(CP_PASSWORD, text2);
                    }
                }

                var bufferWriter = new BufferWriter();
                // The mask 4294901760U is 0xFFFF0000 and keeps only the upper 16 flag bits; for
                // example, flags 0x00018000 are written as 0x00010000.
                var conrec = new CONREC
                {
                    sSize = (short)Marshal.SizeOf(typeof(CONREC)),
                    dwFlags = m_Flags & 4294901760U,
                    sProps = (short)propertyWriter.PropertiesWrittenCount
                };
                // The header goes first and the body follows, which is the order Deserialize
                // reads: a CONREC-sized block, then the properties.
                bufferWriter.Write(MarshalHelper.RawSerialize(conrec));
                bufferWriter.Write(writer.Buffer);
                return bufferWriter.Buffer;
            }
        }

        #endregion

        #region IEquatable<Connection> Members

        /// <summary>
        /// Compares almost every setting field by field. Group members, addressEx, the expanded
        /// device name, flags, the client code page, the password confirmation and IsChanged are
        /// not part of the comparison.
        /// </summary>
        public bool Equals(Connection other)
        {
            if (other == null)
            {
                return false;
            }

            // Names and icons are compared with string equality, which is ordinal and
            // case-sensitive.
            if (m_Name != other.m_Name || m_ConnectionType != other.m_ConnectionType || m_Icon != other.m_Icon)
            {
                return false;
            }

            // The device names are compared through their trimmed getters, so values that differ
            // only in surrounding spaces count as equal; DeviceType also maps a stored 90 before
            // comparing.
            if (m_Tcpip.address != other.m_Tcpip.address || m_DeviceName != other.m_DeviceName ||
                PrinterDeviceName != other.PrinterDeviceName || m_AutoIncrementDevice != other.m_AutoIncrementDevice ||
                m_UseBatchMode != other.m_UseBatchMode || DeviceType != other.DeviceType ||
                m_ScreenSize != other.m_ScreenSize || m_TimeoutSeconds != other.m_TimeoutSeconds ||
                Security != other.Security || Verify != other.Verify)
            {
                return false;
            }

            if (FTPPort != other.FTPPort || FTPSecurePort != other.FTPSecurePort ||
                IsFTPSecure != other.IsFTPSecure || TelnetPort != other.TelnetPort ||
                TelnetSecurePort != other.TelnetSecurePort || IsTelnetSecure != other.IsTelnetSecure ||
                DRDAPort != other.DRDAPort || DRDASecurePort != other.DRDASecurePort ||
                IsDRDASecure != other.IsDRDASecure || CentralPort != other.CentralPort ||
                CentralSecurePort != other.CentralSecurePort || IsCentralSecure != other.IsCentralSecure ||
                RPCPort != other.RPCPort || RPCSecurePort != other.RPCSecurePort || IsRPCSecure != other.IsRPCSecure ||
                SignonPort != other.SignonPort || SignonSecurePort != other.SignonSecurePort ||
                IsSignonSecure != other.IsSignonSecure || OpenlookPort != other.OpenlookPort ||
                OpenlookSecurePort != other.OpenlookSecurePort || IsOpenlookSecure != other.IsOpenlookSecure)
            {
                return false;
            }

            // All printer settings are compared whatever the device type, using the translated
            // property values rather than the raw text codes.
            if (IsPrinterDevice != other.IsPrinterDevice || PrinterName != other.PrinterName ||
                PrinterMessageQueueName != other.PrinterMessageQueueName ||
                PrinterMessageQueueLibrary != other.PrinterMessageQueueLibrary || UsePrinterHPT != other.UsePrinterHPT ||
                PrinterManufacturerMakeModel != other.PrinterManufacturerMakeModel ||
                PrinterFontSize != other.PrinterFontSize || PrinterFormFeed != other.PrinterFormFeed ||
                PrinterPaperSource1 != other.PrinterPaperSource1 ||
                PrinterPaperSource2 != other.PrinterPaperSource2 || PrinterEnvelope != other.PrinterEnvelope ||
                PrinterCodePage899Support != other.PrinterCodePage899Support ||
                PrinterWorkstationCustomizationName != other.PrinterWorkstationCustomizationName ||
                PrinterWorkstationCustomizationLibrary != other.PrinterWorkstationCustomizationLibrary ||
                PrinterPaperSize != other.PrinterPaperSize || PrinterPaperLength != other.PrinterPaperLength ||
                PrinterPaperWidth != other.PrinterPaperWidth || UsePrinterHostPaperSize != other.UsePrinterHostPaperSize ||
                PrinterDefinitionFileName != other.PrinterDefinitionFileName ||
                PrinterLeftMargin != other.PrinterLeftMargin || PrinterRightMargin != other.PrinterRightMargin ||
                PrinterTopMargin != other.PrinterTopMargin || PrinterBottomMargin != other.PrinterBottomMargin ||
                PrinterFontName != other.PrinterFontName || PrinterSCSFontSize != other.PrinterSCSFontSize ||
                UsePrinterHostCharacterDensity != other.UsePrinterHostCharacterDensity ||
                PrinterOrientation != other.PrinterOrientation ||
                PrinterPrintToFile != other.PrinterPrintToFile || PrinterFileName != other.PrinterFileName ||
                PrinterOverwriteFile != other.PrinterOverwriteFile || PrinterFileType != other.PrinterFileType)
            {
                return false;
            }

            if (FtpAnonymousSignon != other.FtpAnonymousSignon || FtpEmailAddress != other.FtpEmailAddress ||
                FtpPassiveMode != other.FtpPassiveMode || FtpStartFolder != other.FtpStartFolder ||
                FtpAutoDownload != other.FtpAutoDownload)
            {
                return false;
            }

            // SequenceEqual is order-sensitive and uses the element types' own equality, so the
            // same formats in a different order make the connections unequal.
            if (!m_FileTransfer.pListFormats.SequenceEqual(other.m_FileTransfer.pListFormats))
            {
                return false;
            }

            if (!m_FileTransfer.pLibraries.SequenceEqual(other.m_FileTransfer.pLibraries))
            {
                return false;
            }

            // The regional fields are compared through their properties, and the credentials
            // through the raw fields, with the password compared in plain text.
            return Locale == other.Locale && m_NLV == other.m_NLV && HostCodePage == other.HostCodePage &&
                   Calendar == other.Calendar && DateFormat == other.DateFormat &&
                   NumericFormat == other.NumericFormat && DecimalSymbol == other.DecimalSymbol &&
                   ThousandsSymbol == other.ThousandsSymbol && NegativeSymbol == other.NegativeSymbol &&
                   CurrencySymbol == other.CurrencySymbol && m_UseCommonCredentials == other.m_UseCommonCredentials &&
                   m_UseKerberos == other.m_UseKerberos && m_AutoSignon == other.m_AutoSignon &&
                   m_CaseSensitivePassword == other.m_CaseSensitivePassword && m_Username == other.m_Username &&
                   m_Password == other.m_Password;
        }

        #endregion

        #region XML Serialisation

        /// <summary>
        /// Creates an XML element from a connection object.
        /// </summary>
        /// <returns>Connection element.</returns>
        /// <remarks></remarks>
        public XElement ToXElement()
        {
            // Enum values such as Type are written by name through ToString, which is what the XML
            // constructor's EnumHelper parsing expects.
            var xelement = new XElement(CSP_CONNECTION, new XAttribute("name", Name),
                new XElement("Type", ConnectionType));

            if (!string.IsNullOrEmpty(Icon))
            {
                xelement.Add(new XElement("Icon", Icon));
            }

            // A group writes only its member names and returns before any TCP/IP or other
            // sections.
            if (m_ConnectionType == ConnectionTypes.Group)
            {
                var groupsElement = new XElement("Groups");
                foreach (var value in Group)
                {
                    groupsElement.Add(new XElement("Group", value));
                }

                xelement.Add(groupsElement);
                return xelement;
            }

            // The element names and attributes here must stay in step with the XML constructor,
            // which requires every one of them once the TCPIP element exists.
            xelement.Add(new XElement("TCPIP",
                new XElement("Address", InternetAddress),
                new XElement("DisplayDevice", DeviceName),
                new XElement("PrinterDevice", PrinterDeviceName),
                new XElement("AutoIncrement", AutoIncrementDevice),
                new XElement("BatchMode", UseBatchMode),
                new XElement("DeviceType", DeviceType),
                new XElement("ScreenSize", ScreenSize),
                new XElement("Timeout", TimeoutSeconds),
                new XElement("Security", Security),
                new XElement("Certificate", Verify),
                new XElement("FTP", new XAttribute("port", FTPPort), new XAttribute("ports", FTPSecurePort),
                    new XAttribute("secure", IsFTPSecure)),
                new XElement("Telnet", new XAttribute("port", TelnetPort), new XAttribute("ports", TelnetSecurePort),
                    new XAttribute("secure", IsTelnetSecure)),
                new XElement("DRDA", new XAttribute("port", DRDAPort), new XAttribute("ports", DRDASecurePort),
                    new XAttribute("secure", IsDRDASecure)),
                new XElement("Central", new XAttribute("port", CentralPort), new XAttribute("ports", CentralSecurePort),
                    new XAttribute("secure", IsCentralSecure)),
                new XElement("RPC", new XAttribute("port", RPCPort), new XAttribute("ports", RPCSecurePort),
                    new XAttribute("secure", IsRPCSecure)),
                new XElement("Signon", new XAttribute("port", SignonPort), new XAttribute("ports", SignonSecurePort),
                    new XAttribute("secure", IsSignonSecure)),
                new XElement("Openlook", new XAttribute("port", OpenlookPort),
                    new XAttribute("ports", OpenlookSecurePort), new XAttribute("secure", IsOpenlookSecure))));

            // The Printer section is written only for printer devices; reading XML without it
            // leaves the printer defaults in place.
            if (IsPrinterDevice)
            {
                var printerElement = new XElement("Printer", new XElement("Name", PrinterName),
                    new XElement("MSGQName", PrinterMessageQueueName),
                    new XElement("MSGQLib", PrinterMessageQueueLibrary), new XElement("HPT", UsePrinterHPT));
                // Only the sub-element matching UsePrinterHPT is written, and the reader also
                // picks the sub-element from that flag.
                if (UsePrinterHPT)
                {
                    printerElement.Add(new XElement("HostPrintTransform", new XElement("Manufacturer", PrinterManufacturerMakeModel),
                        new XElement("FontSize", PrinterFontSize), new XElement("FormFeed", PrinterFormFeed),
                        new XElement("PaperSource1", PrinterPaperSource1),
                        new XElement("PaperSource2", PrinterPaperSource2), new XElement("Envelope", PrinterEnvelope),
                        new XElement("CodePage899", PrinterCodePage899Support),
                        new XElement("WSCSTName", PrinterWorkstationCustomizationName),
                        new XElement("WSCSTLib", PrinterWorkstationCustomizationLibrary)));
                }
                else
                {
                    printerElement.Add(new XElement("SCS",
                        new XElement("Paper", new XAttribute("size", PrinterPaperSize), new XAttribute("length", PrinterPaperLength),
                            new XAttribute("width", PrinterPaperWidth)),
                        new XElement("UseHostPaperSize", UsePrinterHostPaperSize),
                        new XElement("DefinitionFile", PrinterDefinitionFileName),
                        new XElement("Margin", new XAttribute("left", PrinterLeftMargin),
                            new XAttribute("right", PrinterRightMargin), new XAttribute("top", PrinterTopMargin),
                            new XAttribute("bottom", PrinterBottomMargin)), new XElement("Font",
                            new XAttribute("name", PrinterFontName), new XAttribute("size", PrinterSCSFontSize),
                            new XAttribute("maintainDensity", UsePrinterHostCharacterDensity)),
                        new XElement("Orientation", PrinterOrientation),
                        new XElement("Output", new XAttribute("printToFile", PrinterPrintToFile),
                            new XAttribute("fileName", PrinterFileName), new XAttribute("overwrite", PrinterOverwriteFile),
                            new XAttribute("fileType", PrinterFileType))));
                }

                xelement.Add(printerElement);
            }

            var ftpElement = new XElement("FTP", new XElement("Anonymous", FtpAnonymousSignon),
                new XElement("Email", FtpEmailAddress), new XElement("Passive", FtpPassiveMode),
                new XElement("InitialPath", FtpStartFolder), new XElement("AutoDownload", FtpAutoDownload));
            var listFormatsElement = new XElement("ListFormats");
            foreach (var ftpListFormat in m_FileTransfer.pListFormats)
            {
                // The format type is written as an integer because the reader parses it with
                // int.Parse, not by enum name.
                listFormatsElement.Add(new XElement("ListFormat", new XAttribute("folder", ftpListFormat.FtpFolder),
                    new XAttribute("type", (int)ftpListFormat.FtpListFormatType)));
            }

            ftpElement.Add(listFormatsElement);
            var librariesElement = new XElement("Libraries");
            foreach (var ftpLibrary in m_FileTransfer.pLibraries)
            {
                librariesElement.Add(new XElement("Library", ftpLibrary.Library));
            }

            ftpElement.Add(librariesElement);
            xelement.Add(ftpElement);
            // Regional values are written from the properties, with the host code page under the
            // CCSID element name that the reader expects.
            xelement.Add(new XElement("Regional", new XElement("Locale", Locale), new XElement("NLV", NLV),
                new XElement("CCSID", HostCodePage), new XElement("Calendar", Calendar),
                new XElement("DateFormat", DateFormat), new XElement("NumericFormat", NumericFormat),
                new XElement("Symbols", new XAttribute("decimal", DecimalSymbol), new XAttribute("thousand", ThousandsSymbol),
                    new XAttribute("negative", NegativeSymbol), new XAttribute("currency", CurrencySymbol))));

            var signonElement = new XElement("Signon", new XElement("UseCommon", UseCommonCredentials),
                new XElement("UseKerberos", UseKerberos), new XElement("AutoSignon", AutoSignon),
                new XElement("CaseSensitive", CaseSensitivePassword));
            // Empty credentials are left out; the reader treats Username and Password as optional.
            if (!string.IsNullOrEmpty(Username))
            {
                signonElement.Add(new XElement("Username", Username));
            }

            if (!string.IsNullOrEmpty(Password))
            {
                var text = Password;
                // The password is encoded on a local copy before it is written.
                Crypt.EncodePassword(ref text);
                signonElement.Add(new XElement("Password", text));
            }

            xelement.Add(signonElement);
            return xelement;
        }

        #endregion

        #region ICopyable Members

        /// <summary>
        /// Copy a connection into this one.
        /// </summary>
        /// <param name="connection">Connection to copy.</param>
        /// <remarks></remarks>
        public void Copy(Connection connection)
        {
            // Copies by writing the source to the binary record and reading it back. Only what
            // Serialize writes is transferred, and Deserialize leaves untouched anything the
            // record omits.
            Deserialize(connection.Serialize());
        }

        /// <summary>
        /// Copies from a copyable item.
        /// </summary>
        /// <param name="item">The item to copy.</param>
        /// <remarks></remarks>
        public void CopyFrom(ICopyable item)
        {
            // Items that are not connections are ignored without an error.
            if (item is Connection connection)
            {
                Copy(connection);
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        /// <remarks></remarks>
        object ICloneable.Clone()
        {
            // Explicit interface form that returns the typed Clone result as object.
            return Clone();
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns>An cloned object.</returns>
        /// <remarks></remarks>
        public Connection Clone()
        {
            // The clone starts from user-default-locale defaults and then takes everything the
            // binary record carries. For a group source, its TCP/IP and other sections stay at
            // those defaults, and event handlers and errors are not carried.
            var connection = new Connection();
            connection.Copy(this);
            return connection;
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// Re-expands the device name.
        /// </summary>
        /// <remarks></remarks>
        public virtual void ExpandDeviceName()
        {
            // Printer device types expand the printer device name; every other type expands the
            // display device name.
            if (DeviceType == ConnectionDevices.Printer3270 || DeviceType == ConnectionDevices.Printer5250)
            {
                m_DeviceNameExpanded = ExpandDeviceName(PrinterDeviceName);
                return;
            }

            m_DeviceNameExpanded = ExpandDeviceName(DeviceName);
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        /// <remarks></remarks>
        public override string ToString()
        {
            // Returns Name as is, so a connection built from XML without a name attribute yields
            // null.
            return Name;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Get the validation errors.
        /// </summary>
        /// <remarks></remarks>
        public virtual IDictionary<string, string> Errors
        {
            // The live dictionary is returned, so callers see and can change the current errors;
            // Validate clears it at the start of each run.
            get { return m_Errors; }
        }

        /// <summary>
        /// Validate the connection object.
        /// </summary>
        /// <returns>True if the connection is valid, else false.</returns>
        /// <remarks></remarks>
        public Boolean Validate()
        {
            // Errors are cleared first so that each run reports only the current problems.
            Errors.Clear();
            InnerValidate();
            // The event is raised after every validation, including one with no errors, and
            // subscribers receive the same dictionary.
            if (ValidationOccurred != null)
            {
                ValidationOccurred(this, new ValidationArgs(Errors));
            }

            // True exactly when InnerValidate recorded no errors.
            return Errors.Count == 0;
        }

        /// <summary>
        /// Inner validation routine.
        /// </summary>
        /// <remarks></remarks>
        protected virtual void InnerValidate()
        {
            // Groups have nothing to validate here and always pass.
            if (ConnectionType == ConnectionTypes.Group)
            {
                return;
            }

            // Uses the trimmed address, so an address of only spaces counts as missing.
            if (string.IsNullOrEmpty(InternetAddress))
            {
                Errors["InternetAddress"] = "Internet address is mandatory.";
            }

            // Printer types also need a non-blank printer device name; display types have no
            // device-name requirement.
            if (DeviceType == ConnectionDevices.Printer5250 || DeviceType == ConnectionDevices.Printer3270)
            {
                if (string.IsNullOrEmpty(PrinterDeviceName))
                {
                    Errors["PrinterDeviceName"] = "Device name is mandatory for printer connections.";
                }
            }

            // A mismatch is recorded under both the password and confirmation keys so that both
            // fields can show the message.
            if (Password != PasswordConfirmation)
            {
                var text = "Password confirmation does not match.";
                Errors[CSP_PASSWORD] = text;
                Errors["PasswordConfirmation"] = text;
            }
        }

        /// <summary>
        /// Event raised when a validation error occurs.
        /// </summary>
        /// <remarks></remarks>
        public virtual event EventHandler<ValidationArgs> ValidationOccurred;

        #endregion

        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="obj">An object to compare, or a null reference.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the value parameter.
        /// </returns>
        /// <exception cref="InvalidOperationException">Thrown if item is not a connection object.</exception>
        /// <remarks></remarks>
        public virtual int CompareTo(object obj)
        {
            // Orders connections by name using ordinal, case-sensitive comparison; null or any
            // non-connection argument throws InvalidOperationException.
            if (obj is Connection connection)
            {
                return string.CompareOrdinal(Name, connection.Name);
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Use the local IE email settings as defaults.
        /// </summary>
        /// <remarks></remarks>
        private void SetFileTransferDefaults()
        {
            // Reads a string from the current user's registry and, only when it exists, uses it as
            // the default FTP email address.
            const RegistrySection currentUser = RegistrySection.CurrentUser;
            if (new Registry().TryGetValue(currentUser,
                "Software\\Microsoft\\Internet Account Manager\\Accounts\\00000001",
                "SMTP Email Address", RegistryType.String, out var value))
            {
                // The registry value replaces the empty address set in the constructor.
                m_FileTransfer.emailAddress = value.ToString();
            }
        }

        #region Add and Delete Extended Properties

        /// <summary>
        /// Add an FTP list format to the collection.
        /// </summary>
        /// <remarks></remarks>
        public void AddNewFtpListFormat()
        {
            // Appends a placeholder entry for the caller to edit; duplicate folder names are not
            // checked.
            var ftpListFormat = new FtpListFormat
            {
                FtpFolder = "New Folder",
                FtpListFormatType = FtpFormatReturnType.OS400
            };
            m_FileTransfer.pListFormats.Add(ftpListFormat);
        }

        /// <summary>
        /// Add a new FTP library to the collection.
        /// </summary>
        /// <remarks></remarks>
        public void AddNewFtpLibrary()
        {
            // Appends a placeholder library name, again without a duplicate check.
            m_FileTransfer.pLibraries.Add(new FtpLibrary("NewLibrary.Lib"));
        }

        /// <summary>
        /// Delete an FTP list format from the collection.
        /// </summary>
        /// <param name="ftpListformat">The FTP list format to delete.</param>
        /// <remarks></remarks>
        public void DeleteFtpListFormat(string ftpListformat)
        {
            // Removes only the first list format whose folder equals the given text, using
            // case-sensitive ordinal equality.
            var pListFormats = m_FileTransfer.pListFormats;
            for (var i = 0; i < pListFormats.Count; i++)
            {
                if (pListFormats[i].FtpFolder == ftpListformat)
                {
                    pListFormats.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Delete an FTP library from the collection.
        /// </summary>
        /// <param name="ftpLibrary">The library to delete.</param>
        /// <remarks></remarks>
        public void DeleteFtpLibrary(string ftpLibrary)
        {
            // Removes the first library with an ordinally equal name. The return right after
            // Remove keeps the foreach from moving on over a list that has just changed.
            foreach (var library in m_FileTransfer.pLibraries)
            {
                if (string.CompareOrdinal(library.Library, ftpLibrary) == 0)
                {
                    m_FileTransfer.pLibraries.Remove(library);
                    return;
                }
            }
        }

        /// <summary>
        /// Add an FTP list format to the connection.
        /// </summary>
        /// <param name="listFormat">List format to add.</param>
        /// <remarks></remarks>
        private void AddListFormat(FtpListFormat listFormat)
        {
            // Used by the XML constructor and Deserialize to append loaded formats without any
            // check.
            m_FileTransfer.pListFormats.Add(listFormat);
        }

        /// <summary>
        /// Add an FTP library to the connection.
        /// </summary>
        /// <param name="sLibrary">The library to add.</param>
        /// <remarks></remarks>
        private void AddLibrary(string sLibrary)
        {
            // Wraps the text in an FtpLibrary and appends it; used when loading from XML or binary
            // data.
            m_FileTransfer.pLibraries.Add(new FtpLibrary(sLibrary));
        }

        #endregion

        /// <summary>
        /// The expand device name routine.
        /// </summary>
        /// <param name="deviceName">Device name to expand.</param>
        /// <returns>The expanded device name.</returns>
        /// <remarks></remarks>
        private string ExpandDeviceName(string deviceName)
        {
            // Expands environment variables and then removes every whitespace character.
            var text = Environment.ExpandEnvironmentVariables(deviceName);
            if (text.Any(char.IsWhiteSpace))
            {
                text = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            }

            // The result is cut to at most 10 characters; for example, "AB CD123456789" becomes
            // "ABCD123456789" and then "ABCD123456".
            return text.Substring(0, Math.Min(10, text.Length));
        }
    }
}
