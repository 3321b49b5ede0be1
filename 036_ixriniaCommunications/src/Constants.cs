/*
 * Gathers the numeric codes used by the communications layer into one class of compile-time
 * constants. These are function codes for the emulator and network-library calls, the return and
 * error codes those calls can yield, and assorted global values: buffer sizes, screen-size
 * selectors, field syntax edit values, database mode flags and one-byte AID values. Nothing here
 * holds state or runs at startup. Every member is a const, so each value is copied into the
 * compiled code of whatever references it, and a changed value only reaches other assemblies once
 * they are rebuilt.
 */
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.Version;

namespace ixrinia.Communications
{
  /// <summary>
  /// Declared as an ordinary class, but it has no instance members, so every value is read as
  /// Constants.Name without creating an instance.
  /// </summary>
  public class Constants
  {
    #region EMULATOR FUNCTIONS

    // Function codes
    public const int EFC_CONNECTPS =      1;
    /// <summary>
    /// The emulator codes run from 1 to 106 with gaps (10, 16, 17 and 19, for example, have no
    /// constant). They reuse the same small numbers as the NLEFC codes below, so a bare number such
    /// as 3 is only meaningful once it is known which of the two groups it comes from.
    /// </summary>
    public const int EFC_DISCONNECTPS =   2;
    public const int EFC_SENDKEY =        3;
    public const int EFC_WAIT =           4;
    public const int EFC_COPYPS =         5;
    public const int EFC_SEARCHPS =       6;
    public const int EFC_GETCURSOR =      7;
    public const int EFC_COPYPSTOSTR =    8;
    public const int EFC_SETSESSIONPARMS= 9;
    public const int EFC_RESERVE =        11;
    public const int EFC_RELEASE =        12;
    public const int EFC_COPYOIA =        13;
    public const int EFC_GETFIELDATTR =   14;
    public const int EFC_COPYSTRTOPS =    15;
    public const int EFC_PAUSE =          18;
    public const int EFC_GETSYSTEM =      20;
    public const int EFC_RESETSYSTEM =    21;
    public const int EFC_GETSESSIONSTATUS=22;
    public const int EFC_STARTHOSTNOTIFY= 23;
    public const int EFC_GETHOSTUPDATE =  24;
    public const int EFC_STOPHOSTNOTIFY = 25;
    public const int EFC_SEARCHFIELD=30;
    public const int EFC_FINDFIELDPOS=31;
    public const int EFC_FINDFIELDLEN=32;
    public const int EFC_COPYSTRTOFIELD=33;
    public const int EFC_COPYFIELDTOSTR=34;
    public const int EFC_SETCURSOR=      40;
    public const int EFC_STARTCLOSEINT=  41;
    public const int EFC_GETCLOSEINT=    42;
    public const int EFC_STOPCLOSEINT=   43;
    public const int EFC_STARTKEYINT=    50;
    public const int EFC_GETKEY=         51;
    public const int EFC_POSTINTSTATUS=  52;
    public const int EFC_STOPKEYINT=     53;
    public const int EFC_SENDFILE=90;
    public const int EFC_RECEIVEFILE=91;
    public const int EFC_CONVERTPOS=99;
    /// <summary>
    /// The window-related codes start at 101, above every other emulator code, so they form a block
    /// of their own from 101 to 106.
    /// </summary>
    public const int EFC_CONNECTWIN =    101;
    public const int EFC_DISCONNECTWIN = 102;
    public const int EFC_GETWINCOORDS =  103;
    public const int EFC_GETWINSTATUS =  104;
    public const int EFC_CHANGESWITCHLIST = 105;
    public const int EFC_CHANGEPSWINNAME = 106;
    #endregion

    #region NETWORK LIBRARY FUNCTIONS

    // Function codes
    public const int NLEFC_CREATESESSION= 1;
    /// <summary>
    /// The network library codes are numbered contiguously from 1 to 32 with no gaps, so a new code
    /// added at the end would take 33.
    /// </summary>
    public const int NLEFC_DESTROYSESSION=2;
    public const int NLEFC_INITIALISE=    3;
    public const int NLEFC_FINALISE=      4;
    public const int NLEFC_GETFIELDINFO=  5;
    public const int NLEFC_GETERRORLINE=  6;
    public const int NLEFC_TRACEAPIS=     7;
    public const int NLEFC_TRACEDATASTREAM=8;
    public const int NLEFC_GETPS=         9;
    public const int NLEFC_USELINE25=     10;
    public const int NLEFC_GETHOSTLICENSE=11;
    public const int NLEFC_FREEHOSTLICENSE=12;
    public const int NLEFC_CHECKHOSTLICENSE=13;
    public const int NLEFC_CLEARUPDATE=   14;
    public const int NLEFC_GETHOMEPOS=    15;
    public const int NLEFC_RECVWAITING=   16;
    public const int NLEFC_RESTOREENTRYFLDS=17;
    public const int NLEFC_CREATEPRTSESSION=18;
    public const int NLEFC_DESTROYPRTSESSION=19;
    public const int NLEFC_GETPRINTUPDATE=20;
    public const int NLEFC_USERVERIFYCERT= 21;
    public const int NLEFC_USERVERIFYPRTCERT=22;
    public const int NLEFC_GETCIPHERINFO=  23;
    public const int NLEFC_GETCERTINFO=    24;
    public const int NLEFC_GETPRINTCIPHERINFO=25;
    public const int NLEFC_GETPRINTCERTINFO=26;
    public const int NLEFC_TRUSTCERT=       27;
    public const int NLEFC_TRUSTPRINTCERT=  28;
    public const int NLEFC_TRACEPRTDATASTREAM=29;
    public const int NLEFC_GETSCS          =30;
    public const int NLEFC_SCSPRTCOMPLETE  =31;
    public const int NLEFC_SETKEEPALIVE    =32;
    #endregion

    #region RETURN CODES

    /// <summary>
    /// ERC_OK is zero, so success is a test against zero. Note that 3 has no constant in this
    /// block, which jumps from 2 to 4.
    /// </summary>
    public const int ERC_OK               =0;
    public const int ERC_INVALIDPS        =1;
    public const int ERC_INVALIDPARM      =2;
    public const int ERC_PSBUSY           =4;
    public const int ERC_PSOTHER          =5;
    public const int ERC_DATAERROR        =6;
    public const int ERC_INVALIDPOS       =7;
    public const int ERC_INVALIDFNC       =8;
    public const int ERC_SYSTEMERROR      =9;
    public const int ERC_NOFUNCTION       =10;
    public const int ERC_NORESOURCE       =11;
    public const int ERC_NOSESSION        =12;
    public const int ERC_PRTSESSIONERROR  =13;
    public const int ERC_SCSPRINTERROR    =14;

    /// <summary>
    /// These values form a separate block from 21 to 26, clear of the 0–14 block above, so a caller
    /// can tell the two apart by range alone.
    /// </summary>
    public const int ERC_OIAUPDATED       =21;
    public const int ERC_PSUPDATED        =22;
    public const int ERC_BOTHUPDATED      =23;
    public const int ERC_NOSTARTNOTIFY    =24;
    public const int ERC_SCSUPDATED       =25;
    public const int ERC_PRTUPDATED       =26;

    // Communications errors
    public const int NLERC_USERCANCELLED      =100;
    /// <summary>
    /// The NLERC groups occupy separate ranges (100–110, 150–200, 300–305 and 1000–1026), and none
    /// of them overlaps the ERC values. One int can therefore carry a code from any group, with the
    /// group following from its range.
    /// </summary>
    public const int NLERC_NOWINSOCK          =101;
    public const int NLERC_WRONGWINSOCK       =102;
    public const int NLERC_SESSIONEXISTS      =103;
    public const int NLERC_NOFIELD            =104;
    public const int NLERC_ENTRYPOINTNOTFOUND =105;
    public const int NLERC_NOXLATETABLE       =106;
    public const int NLERC_CANTSETOPTIONS     =107;
    public const int NLERC_NORECVWAITING      =108;
    /// <summary>
    /// 109 has no constant; the value after NORECVWAITING jumps straight to 110.
    /// </summary>
    public const int NLERC_CANTLOADDLL        =110;


    // License manager errors
    public const int NLERC_CANTCALLCENTSERV   =150;
    public const int NLERC_INVALIDCLIENT      =151;
    public const int NLERC_INVALIDHANDLE      =152;
    public const int NLERC_INVALIDPRDID       =153;
    public const int NLERC_INVALIDRELEASE     =154;
    public const int NLERC_INVALIDFEATURE     =155;
    public const int NLERC_USAGELIMITREACHED  =156;
    public const int NLERC_LICENSEKEYINVALID  =157;
    public const int NLERC_CANTGETLICENSE     =158;
    public const int NLERC_USERIDUNKNOWN      =159;
    public const int NLERC_USERIDSUSPENDED    =160;
    public const int NLERC_PASSWORDINCORRECT  =161;
    public const int NLERC_PASSWORDEXPIRED    =162;
    public const int NLERC_PASSWORDTOOLONG    =163;
    public const int NLERC_PASSWORDTOOSHORT   =164;
    public const int NLERC_PASSWORDCHARREPEAT =165;
    public const int NLERC_PASSWORDADJDIGITS  =166;
    public const int NLERC_PASSWORDCHARREPEATCONSEC=167;
    public const int NLERC_PASSWORDUSEDBEFORE =168;
    public const int NLERC_PASSWORDNEEDSONENUM=169;
    public const int NLERC_PASSWORDINVALIDCHAR=170;
    public const int NLERC_PASSWORDINVALIDWORD=171;
    public const int NLERC_PASSWORDHASUSERID  =172;
    public const int NLERC_PASSWORDONEMORETRY =173;
    public const int NLERC_PASSWORDCHARSAMEASLAST=174;
    public const int NLERC_CANTCALLSIGNONSERV =175;
    public const int NLERC_GETLICENSEINTERNALERR=176;
    public const int NLERC_FREELICENSEINTERNALERR=177;
    public const int NLERC_CHECKLICENSEINTERNALERR=178;
    public const int NLERC_INVALIDREQUEST        =179;
    public const int NLERC_ERRORCALLINGUSEREXIT  =180;
    public const int NLERC_REJECTEDBYEXITPROGRAM =181;
    public const int NLERC_REQUESTLICENSEERROR   =182;
    public const int NLERC_RELEASELICENSEERROR   =183;
    public const int NLERC_RETRIEVELICENSEINFOERROR=184;
    public const int NLERC_LICENSEINFONOTFOUND   =185;
    public const int NLERC_LICENSEINFONOTAVAILABLE=186;
    public const int NLERC_RELEASEHANDLEDOESNTMATCH=187;
    public const int NLERC_EXPIRATIONDATEREACHED=188;
    public const int NLERC_MORETHANONERELEASEFOUND=189;
    public const int NLERC_INCORRECTRELEASEFORMAT =190;
    /// <summary>
    /// LICMGRNOTFOUND stands apart at 200, leaving 191 to 199 without constants in this block.
    /// </summary>
    public const int NLERC_LICMGRNOTFOUND         =200;


    // Printing Error
    public const int NLERC_PRTDEVERROR                   = 300;
    public const int NLERC_PRTDEVNAMEERROR               = 301;
    public const int NLERC_MFRTYPMDLERROR                = 302;
    public const int NLERC_NODEFAULTPRINTER              = 303;
    public const int NLERC_PRINTERDISCONNECTED           = 304;
    public const int NLERC_UNABLETOLOCATEMFRTYPMDL       = 305;

    // SCS Device manager errors
    public const int NLERC_NOMATCHINGDEVICE   =1000;
    public const int NLERC_DEVDESCNOTFOUND    =1001;
    public const int NLERC_CNTLDESCNOTFOUND   =1002;
    public const int NLERC_DAMAGEDDEVDESC     =1003;
    public const int NLERC_DEVOFFLINE         =1004;
    public const int NLERC_DEVNOTAVAIL        =1005;
    public const int NLERC_DEVNOTVALID        =1006;
    public const int NLERC_VLICINITFAILED     =1007;
    public const int NLERC_APPCFAILURE        =1008;
    public const int NLERC_CNTLNOTVALID       =1009;
    public const int NLERC_NOTAPPCDEV         =1010;
    public const int NLERC_NOTAUTHORISED      =1011;
    public const int NLERC_JOBCANCELLED       =1012;
    public const int NLERC_OBJECTDAMAGED      =1013;
    public const int NLERC_COMMSERR           =1014;
    public const int NLERC_SNANAK             =1015;
    public const int NLERC_INVALIDSUR         =1016;
    public const int NLERC_CREATEDEVFAILED    =1017;
    public const int NLERC_CHANGEDEVFAILED    =1018;
    public const int NLERC_VARYFAILED         =1019;
    public const int NLERC_S36STARTUP         =1020;
    public const int NLERC_REJECTED           =1021;
    public const int NLERC_SECURITYERR        =1022;
    public const int NLERC_AUTOSIGNONFAILED   =1023;
    public const int NLERC_AUTOCONFIGFAILED   =1024;
    public const int NLERC_WRONGVERSION       =1025;
    public const int NLERC_UNKNOWNHOSTERR     =1026;
    #endregion

    #region GLOBAL VALUES

    /// <summary>
    /// Seven consecutive values from 1 to 7 with no gaps. A new entry given a value already in 1–7
    /// would be indistinguishable from an existing one.
    /// </summary>
    public const int HEXP_P5250 =1;
    public const int HEXP_HPT   =2;
    public const int HEXP_SCS   =3;
    public const int HEXP_ASCII =4;
    public const int HEXP_EBC   =5;
    public const int HEXP_UNI   =6;
    public const int HEXP_DBGP  =7;


    // Indication that a character is not related to a DBCS field.
    public const ushort DBCS_SO = 0xffff;
    /// <summary>
    /// DBCS_SO and DBCS_SI are the two largest ushort values, 65535 and 65534, and differ only in
    /// their lowest bit.
    /// </summary>
    public const ushort DBCS_SI = 0xfffe;

    /// <summary>
    /// UNSETENDPOS is an int holding 0xffff, the same number (65535) as DBCS_SO. Code that compares
    /// a value against one of them must know which kind of value it holds, since both comparisons
    /// would match.
    /// </summary>
    public const int UNSETENDPOS= 0xffff;

    // Sizes of various buffers
    public const int INBUFSIZE   =4096;   // input buffer size
    /// <summary>
    /// Both buffer sizes are 4096. DSPTBUFFSIZE below is 0x4000, which is 16384, four times either
    /// of them.
    /// </summary>
    public const int OUTBUFSIZE  =4096;   // output buffer size
    public const int DSPTBUFFSIZE=0x4000; // size of DSP TEXT attribute buffer

    // Some constants
    public const int SS_24X80 =0;  // 24x80 screen size
    /// <summary>
    /// The screen-size values are selectors, 0 and 1, not dimensions; the rows and columns appear
    /// only in the names.
    /// </summary>
    public const int SS_27X132=1;  // 27x132 screen size

    // Network return codes
    public const int NRC_NO_MEMORY =-1;   // no memory for structs etc. (fatal!)
    /// <summary>
    /// The network return codes are negative, running from -1 down to -11, which keeps them apart
    /// from the zero-or-positive ERC and NLERC codes above.
    /// </summary>
    public const int NRC_STARTUP_FAILED =-2;  // winstartup() failed
    public const int NRC_BAD_WINSOCK_VERSION =-3; // winsock version not supported
    public const int NRC_KEYFAIL =-4; // cannot read winsock version from registry
    public const int NRC_LOCKED  =-5; // another program is directly using winsock
    public const int NRC_BAD_GET_SERV = -6;   // gethostbyname() failed
    public const int NRC_NO_CONNECT = -7; // no connection with server
    public const int NRC_NO_DATA_REC = -8;    // no data received from server
    public const int NRC_BAD_STATE = -9;  // the connection is not in the right state for this request
    public const int NRC_INV_CONNECT_REQ = -10;  // connect the socket, first
    public const int NRC_NO_SEND_DATA =-11;   // no data to be send to server

    // Field syntax edit values
    public const int FSE_AlphabeticShift =0;
    /// <summary>
    /// The field syntax edit values run from 0 to 7. That is exactly the range of the three-bit
    /// FieldShiftEdit section that FieldFormatWordHelper creates with a maximum of 7.
    /// </summary>
    public const int FSE_AlphabeticOnly  =1;
    public const int FSE_Numericshift    =2;
    public const int FSE_NumericOnly     =3;
    public const int FSE_KatakanaShift   =4;
    public const int FSE_DigitsOnly      =5;

    /// <summary>
    /// IO and SignedNumeric continue the sequence at 6 and 7. A value of 8 or more would no longer
    /// fit in that three-bit section.
    /// </summary>
    public const int FSE_IO              =6;
    public const int FSE_SignedNumeric   =7;

    /// <summary>
    /// The DBMODE values are bit flags. READWRITE is READ | WRITE (1 | 2 = 3), and SHAREEXCLUSIVE
    /// is SHAREDENYREAD | SHAREDENYWRITE (4 | 8 = 12). An access flag and a share flag can
    /// therefore be OR'd into one value, for example READWRITE | SHAREDENYNONE = 3 | 16 = 19.
    /// </summary>
    public const int DBMODE_READ           = 1;
    public const int DBMODE_WRITE          = 2;
    public const int DBMODE_READWRITE      = 3;
    public const int DBMODE_SHAREDENYREAD  = 4;
    public const int DBMODE_SHAREDENYWRITE = 8;
    public const int DBMODE_SHAREEXCLUSIVE = 12;
    public const int DBMODE_SHAREDENYNONE  = 16;

    /// <summary>
    /// The DBXACT levels sit at 0x100, 0x1000 and 0x10000, all above the bits the DBMODE values use
    /// (every one is below 0x20). One of them can be OR'd with a DBMODE value without overlap,
    /// while DBXACT_NONE adds no bits at all.
    /// </summary>
    public const int DBXACT_NONE           = 0;
    public const int DBXACT_READUNCOMMITTED= 0x100;
    public const int DBXACT_READCOMMITTED  = 0x1000;
    public const int DBXACT_REPEATABLEREAD = 0x10000;

    // Cursors supported for macros
    public const byte AID_CLEAR   = 0xbd;
    /// <summary>
    /// The AID constants are typed byte, unlike the int constants elsewhere in the class, so they
    /// can be stored straight into a byte buffer without a cast.
    /// </summary>
    public const byte AID_ENTER   = 0xf1;
    public const byte AID_HELP    = 0xf3;
    public const byte AID_ROLLDOWN= 0xf4;
    public const byte AID_ROLLUP  = 0xf5;
    public const byte AID_PRINT   = 0xf6;
    public const byte AID_RECBKSPC= 0xf8;
    public const byte AID_SLPENTER= 0x3f;
    public const byte AID_FWDEDGETRIG = 0x50;
    public const byte AID_PA1     = 0x6c;
    public const byte AID_PA2     = 0x6e;
    public const byte AID_PA3     = 0x6b;
    /// <summary>
    /// AID_NONE, 0x60, differs from every other AID value listed here.
    /// </summary>
    public const byte AID_NONE    = 0x60;
    /// <summary>
    /// CF1 to CF12 are consecutive from 0x31, so CFn equals 0x31 + n - 1 for n up to 12; for
    /// example CF10 = 0x31 + 9 = 0x3a.
    /// </summary>
    public const byte AID_CF1     = 0x31;
    public const byte AID_CF2     = 0x32;
    public const byte AID_CF3     = 0x33;
    public const byte AID_CF4     = 0x34;
    public const byte AID_CF5     = 0x35;
    public const byte AID_CF6     = 0x36;
    public const byte AID_CF7     = 0x37;
    public const byte AID_CF8     = 0x38;
    public const byte AID_CF9     = 0x39;
    public const byte AID_CF10    = 0x3a;
    public const byte AID_CF11    = 0x3b;
    public const byte AID_CF12    = 0x3c;
    /// <summary>
    /// The numbering restarts at 0xb1 for CF13 to CF24, so CFn equals 0xb1 + n - 13 here; for
    /// example CF20 = 0xb1 + 7 = 0xb8. Carrying the first formula past CF12 would give the wrong
    /// bytes.
    /// </summary>
    public const byte AID_CF13    =0xb1;
    public const byte AID_CF14    =0xb2;
    public const byte AID_CF15    =0xb3;
    public const byte AID_CF16    =0xb4;
    public const byte AID_CF17    =0xb5;
    public const byte AID_CF18    =0xb6;
    public const byte AID_CF19    =0xb7;
    public const byte AID_CF20    =0xb8;
    public const byte AID_CF21    =0xb9;
    public const byte AID_CF22    =0xba;
    public const byte AID_CF23    =0xbb;
    public const byte AID_CF24    =0xbc;
    #endregion
  }
}
