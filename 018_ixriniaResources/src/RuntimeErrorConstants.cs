/*
 * Defines the program's numeric error codes in four families: runtime codes as integer constants
 * in a class, and three enums holding other error codes, communication codes and parser codes.
 * Nothing here runs; each member only names an integer, which callers compare against, switch on
 * or cast. The runtime family is bounded by RTE_MIN and RTE_MAX, and each bound equals a real code
 * at the end of the range. Some names recur across families with different numbers, and the parser
 * enum gives several numbers two names. A code should therefore be read together with the family
 * it came from.
 */
namespace ixrinia.Resources
{
	/// <summary>
	/// Only public int constants live here, read through the type name. The empty public
	/// constructor means an instance carries no state. Because the members are const, their values
	/// are copied into every compiled caller, so renumbering one needs those callers rebuilt before
	/// they see the new value.
	/// </summary>
	public class RuntimeErrorConstants
	{
		/// <summary>
		/// RTE_MIN and RTE_NOMEMORY are both 1000, so the lower bound is itself a live code. A test
		/// written as code &gt;= RTE_MIN counts RTE_NOMEMORY in, while code &gt; RTE_MIN would
		/// leave it out.
		/// </summary>
		public const int RTE_MIN                   = 1000;
		public const int RTE_NOMEMORY              = 1000;
		public const int RTE_NOMACRO               = 1001;
		public const int RTE_NOLABEL               = 1002;
		public const int RTE_NOASSIGN              = 1003;
		public const int RTE_CANTASSIGN            = 1004;
		public const int RTE_NOTARGET              = 1005;
		public const int RTE_EXECFAIL              = 1006;
		public const int RTE_NOKEYS                = 1007;
		public const int RTE_CANTSENDKEYS          = 1008;
		public const int RTE_NOWAVEFILE            = 1009;
		public const int RTE_NOURL                 = 1010;
		public const int RTE_NOHELPFILE            = 1011;
		public const int RTE_NORETVAR              = 1012;
		public const int RTE_NOSCREEN              = 1013;
		public const int RTE_BADSCREEN             = 1014;
		public const int RTE_INCOMPATSCREEN        = 1015;
		public const int RTE_NODDEAPPL             = 1016;
		public const int RTE_NODDETOPIC            = 1017;
		public const int RTE_NODDELINK             = 1018;
		public const int RTE_BADDDELINK            = 1019;
		public const int RTE_NODDEITEM             = 1020;
		public const int RTE_NODDEDATA             = 1021;
		public const int RTE_NODDECMD              = 1022;
		public const int RTE_DDEFAIL               = 1023;
		public const int RTE_NOCURSCR              = 1024;
		public const int RTE_BADCURSCR             = 1025;
		public const int RTE_BADCOND               = 1026;
		public const int RTE_BADPARM               = 1027;
		public const int RTE_NOPARM                = 1028;
		public const int RTE_INVALIDPARM           = 1029;
		public const int RTE_PROPFAIL              = 1030;
		public const int RTE_BADEXPR               = 1031;
		public const int RTE_CANTOPENSCR           = 1032;
		public const int RTE_BADSCRLANG            = 1033;
		public const int RTE_LOADDLLFAIL           = 1034;
		public const int RTE_CALLDLLFAIL           = 1035;
		public const int RTE_PROCDEFINED           = 1036;
		public const int RTE_PROCUNDEFINED         = 1037;
		public const int RTE_INVALIDRETURN         = 1038;
		public const int RTE_RETURNNOTALLOWED      = 1039;
		public const int RTE_INVALIDARGUMENT       = 1040;
		public const int RTE_TOOMANYARGUMENTS      = 1041;
		public const int RTE_NOTENOUGHARGUMENTS    = 1042;
		public const int RTE_RECURSIONTOODEEP      = 1043;
		public const int RTE_LITERALNOTALLOWED     = 1044;
		public const int RTE_WSDLORURL             = 1045;
		public const int RTE_INVALIDINARGUMENT     = 1046;
		public const int RTE_TOOMANYINARGUMENTS    = 1047;
		public const int RTE_NOTENOUGHINARGUMENTS  = 1048;
		public const int RTE_INVALIDOUTARGUMENT    = 1049;
		public const int RTE_TOOMANYOUTARGUMENTS   = 1050;
		public const int RTE_NOTENOUGHOUTARGUMENTS = 1051;
		public const int RTE_SOAPERROR_HIGH        = 1052;
		public const int RTE_SOAPERROR_LOW         = 1053;
		public const int RTE_DDMNOTINSTALLED       = 1054;
		public const int RTE_ADONOTINSTALLED       = 1055;
		public const int RTE_NODBCONNECTION        = 1056;
		public const int RTE_BADDBCONNECTION       = 1057;
		public const int RTE_NODBPROVIDERTYPE      = 1058;
		public const int RTE_NODBCONNECTSTRING     = 1059;
		public const int RTE_BADDBCONNECTSTRING    = 1060;
		public const int RTE_DBALREADYCONNECTED    = 1061;
		public const int RTE_DBCONNECTFAIL         = 1062;
		public const int RTE_DBDISCONNECTFAIL      = 1063;
		public const int RTE_NODBCURSORLOCATION    = 1064;
		public const int RTE_NODBCURSORTYPE        = 1065;
		public const int RTE_NODBLOCKTYPE          = 1066;
		public const int RTE_NODBCOMMANDTYPE       = 1067;
		public const int RTE_NODBSOURCE            = 1068;
		public const int RTE_NODBRECORDSET         = 1069;
		public const int RTE_NODBMODE              = 1070;
		/// <summary>
		/// This is a separate number from RTE_NODBCONNECTION at 1056, so a comparison against one
		/// of them never matches the other.
		/// </summary>
		public const int RTE_NODBCONNECTION2       = 1071;
		public const int RTE_DBALREADYOPEN         = 1072;
		public const int RTE_DBOPENFAIL            = 1073;
		public const int RTE_DBCLOSEFAIL           = 1074;
		public const int RTE_GOTOMACROSCRIPT       = 1075;
		public const int RTE_BADDBRECORDSET        = 1076;
		public const int RTE_NODBMOVEOPTION        = 1077;
		public const int RTE_BADDBMOVEOPTION       = 1078;
		public const int RTE_BADDBSEEKOPTION       = 1079;
		public const int RTE_NODBKEYVALUE          = 1080;
		public const int RTE_NODBSEEKOPTION        = 1081;
		public const int RTE_BADDBFINDOPTION       = 1082;
		public const int RTE_NODBCRITERIA          = 1083;
		public const int RTE_NODBFINDOPTION        = 1084;
		public const int RTE_DBMOVEFAIL            = 1085;
		public const int RTE_DBADDNEWFAIL          = 1086;
		public const int RTE_DBDELETEFAIL          = 1087;
		public const int RTE_DBUPDATEFAIL          = 1088;
		public const int RTE_DBCANCELUPDATEFAIL    = 1089;
		public const int RTE_DBSEEKFAIL            = 1090;
		public const int RTE_DBFINDFAIL            = 1091;
		public const int RTE_DBBEGINTRANSFAIL      = 1092;
		public const int RTE_DBCOMMITTRANSFAIL     = 1093;
		public const int RTE_DBROLLBACKTRANSFAIL   = 1094;
		/// <summary>
		/// This is the first block of FTP codes, 1095 to 1098. Later FTP codes start at 1262, so
		/// FTP failures are spread over two separate ranges.
		/// </summary>
		public const int RTE_NOFTPCONNECTION       = 1095;
		public const int RTE_NOFTPSERVER           = 1096;
		public const int RTE_BADFTPCONNECTION      = 1097;
		public const int RTE_FTPCONNECTFAIL        = 1098;
		public const int RTE_RESUMENOTINHANDLER    = 1099;
		public const int RTE_NORPCSERVER           = 1100;
		public const int RTE_NORPCCONNECTSTRING    = 1101;
		public const int RTE_RPCALREADYCONNECTED   = 1102;
		public const int RTE_RPCCONNECTFAIL        = 1103;
		public const int RTE_NORPCCONNECTION       = 1104;
		public const int RTE_BADRPCCONNECTION      = 1105;
		public const int RTE_RPCDISCONNECTFAIL     = 1106;
		public const int RTE_RPCREDEFINITION       = 1107;
		public const int RTE_RPCCALLPROCEDUREFAIL  = 1108;
		public const int RTE_RPCCALLCOMMANDFAIL    = 1109;
		public const int RTE_NOTYPENAME            = 1110;
		public const int RTE_NOTYPEELEMENT         = 1111;
		public const int RTE_INVALIDTYPEELEMENT    = 1112;
		public const int RTE_TYPEREDEFINED         = 1113;
		public const int RTE_NODIMVARIABLE         = 1114;
		public const int RTE_NODIMTYPE             = 1115;
		public const int RTE_INVALIDDIMTYPE        = 1116;
		public const int RTE_INVALIDSUBSCRIPT      = 1117;
		public const int RTE_INVALIDOBJECT         = 1118;
		public const int RTE_INVALIDMETHOD         = 1119;
		public const int RTE_METHODTOOMANYPARMS    = 1120;
		public const int RTE_METHODINVALIDPARM     = 1121;
		public const int RTE_METHODNOENOUGHPARMS   = 1122;
		/// <summary>
		/// Numbering jumps from 1122 to 1132 here, leaving 1123 through 1131 without a name even
		/// though those numbers lie between RTE_MIN and RTE_MAX.
		/// </summary>
		public const int RTE_SOAPERRORTITLE        = 1132;

		/// <summary>
		/// This stands alone between 1133 and 1179, and none of the other numbers in that stretch
		/// has a constant.
		/// </summary>
		public const int RTE_CANNOTCREATECONTROL   = 1160;
		
		/// <summary>
		/// The transaction codes run without gaps from 1180 to 1192. Several of their names
		/// reappear in the Errors enum at different numbers, so the two cannot be swapped by name.
		/// </summary>
		public const int RTE_UNKNOWNTRANS          = 1180;
		public const int RTE_TRANSFAILED           = 1181;
		public const int RTE_TRANSTIMEDOUT         = 1182;
		public const int RTE_TRANSUNKNOWNARG       = 1183;
		public const int RTE_TRANSMISSINGARG       = 1184;
		public const int RTE_TRANSTOOMANYARGS      = 1185;
		public const int RTE_TRANSARGNOTNAMED      = 1186;
		public const int RTE_TRANSMACROABORTED     = 1187;
		public const int RTE_UNKNOWNNEXTSTEP       = 1188;
		public const int RTE_WRONGTRANSSCREEN      = 1189;
		public const int RTE_CANTSTARTTRANS        = 1190;
		public const int RTE_CANTDETERMINEPATH     = 1191;
		public const int RTE_UNKNOWNTRANSERROR     = 1192;

		/// <summary>
		/// The RPC sign-on codes start at 1200, after an unnamed stretch from 1193 to 1199.
		/// </summary>
		public const int RTE_RPCINVALIDSTARTREQUESTID   = 1200;
		public const int RTE_RPCINVALIDUSERID           = 1201;
		public const int RTE_RPCINVALIDPASSWORD         = 1202;
		public const int RTE_RPCINVALIDREPLYINDICATOR   = 1203;
		public const int RTE_RPCINVALIDSTARTSERVERREQ = 1204;
		public const int RTE_RPCUSERIDUNKNOWN           = 1205;
		public const int RTE_RPCUSERIDREVOKED           = 1206;
		public const int RTE_RPCINCORRECTPASSWORD       = 1207;
		public const int RTE_RPCPROFILEREVOKED          = 1208;
		public const int RTE_RPCPASSWORDEXPIRED         = 1209;
		public const int RTE_RPCUNKNOWNSTARTJOBRESPONSE = 1210;
		/// <summary>
		/// This jumps from 1210 to 1220, so 1211 through 1219 carry no name.
		/// </summary>
		public const int RTE_RPCLIMITEDUSER             = 1220;
		
		/// <summary>
		/// Numbering resumes without a gap at 1221 and runs to 1244 in this RPC block.
		/// </summary>
		public const int RTE_RPCINVALIDEXCHANGEATTRIBUTEREQ = 1221;
		public const int RTE_RPCINVALIDDATASTREAMLEVEL      = 1222;
		public const int RTE_RPCINVALIDVERSION              = 1223;
		public const int RTE_RPCINVALIDCCSID                = 1224;
		public const int RTE_RPCINVALIDNLV                  = 1225;
		public const int RTE_RPCNLVNOINSTALL                = 1226;
		public const int RTE_RPCRETRIEVEPRODCUTERR          = 1227;
		public const int RTE_RPCADDNLVLIBERR                = 1228;
		public const int RTE_RPCUNABLETOPROCESSREQ          = 1229;
		public const int RTE_RPCINVALIDLENGTH               = 1230;
		public const int RTE_RPCINVALIDSERVERID             = 1231;
		public const int RTE_RPCINCOMPLETEDATA              = 1232;
		public const int RTE_RPCHOSTERR                     = 1233;
		public const int RTE_RPCPROCESSEXITERR              = 1234;
		public const int RTE_RPCINVALIDREQUEST              = 1235;
		public const int RTE_RPCINVALIDPARM                 = 1236;
		public const int RTE_RPCEXCEEDMAX                   = 1237;
		public const int RTE_RPCCALLUSEREXITERR             = 1238;
		public const int RTE_RPCREQDENIED                   = 1239;
		public const int RTE_RPCCMDFAIL                     = 1240;
		public const int RTE_RPCUNABLETORESOLVE             = 1241;
		public const int RTE_RPCCALLPRGERR                  = 1242;
		public const int RTE_RPCUNKNOWNSERVERRESPONSE       = 1243;
		public const int RTE_RPCINVALIDREQUESTID            = 1244;
		/// <summary>
		/// 1245 is skipped, so the database codes in this block start at 1246 and run to 1261.
		/// </summary>
		public const int RTE_DBSERVERERROR                  = 1246;
		public const int RTE_DBCCSIDNOTAVAILABLE            = 1247;
		public const int RTE_DBILLEGALPATHNAME              = 1248;
		public const int RTE_DBNORECORDS                    = 1249;
		public const int RTE_DBBOF                          = 1250;
		public const int RTE_DBEOF                          = 1251;
		public const int RTE_DBACCESSDENIED                 = 1252;
		public const int RTE_DBRECORDNOTINITIALIZED         = 1253;
		public const int RTE_DBRECORDDELETED                = 1254;
		public const int RTE_DBEDITINPROGRESS               = 1255;
		public const int RTE_DBFILENOTKEYED                 = 1256;
		public const int RTE_DBTOOFEWKEYFIELDS              = 1257;
		public const int RTE_DBTOOMANYKEYFIELDS             = 1258;
		public const int RTE_DBTRANSINPROGRESS              = 1259;
		public const int RTE_DBNOTRANSINPROGRESS            = 1260;
		public const int RTE_DBNOTSUPPORTED                 = 1261;

		/// <summary>
		/// These FTP codes continue straight on from the database block at 1262, rather than from
		/// the earlier FTP codes at 1095 to 1098.
		/// </summary>
		public const int RTE_NOFTPCONNECTSTRING             = 1262;
		public const int RTE_FTPALREADYCONNECTED            = 1263;
		public const int RTE_BADFTPCONNECTSTRING            = 1264;
		public const int RTE_NOFTPSOURCE                    = 1265;
		public const int RTE_NOFTPPATH                      = 1266;
		public const int RTE_NOFTPWAITTYPE                  = 1267;
		public const int RTE_NOFTPOVERWRITE                 = 1268;
		public const int RTE_NOFTPDOWNLOADFOLDER            = 1269;
		public const int RTE_FTPCREATEFOLDERFAIL            = 1270;
		public const int RTE_NOFTPLIBRARY                   = 1271;
		public const int RTE_NOFTPLIBRARYTYPE               = 1272;
		public const int RTE_NOFTPLIBRARYDESC               = 1273;
		public const int RTE_FTPCREATELIBRARYFAIL           = 1274;
		public const int RTE_FTPDELETEFAIL                  = 1275;
		public const int RTE_NOFTPNEWNAME                   = 1276;
		public const int RTE_FTPRENAMEFAIL                  = 1277;
		public const int RTE_NOFTPCOMMAND                   = 1278;
		public const int RTE_FTPQUOTEFAIL                   = 1279;
		public const int RTE_FTPSERVERERROR                 = 1280;
		public const int RTE_FTPQUOTEERROR                  = 1281;
		/// <summary>
		/// From here the numbers no longer follow one subject. Script, FTP, HTTP, control and DLL
		/// codes sit side by side, so a code's meaning comes from its name and not from its
		/// position in the block.
		/// </summary>
		public const int RTE_CANTREDECLARE                  = 1282;
		public const int RTE_RAISENOTINHANDLER              = 1283;
		public const int RTE_FTPTCPIPERROR                  = 1284;
		public const int RTE_FTPCHANGEFOLDERFAIL            = 1285;
		public const int RTE_FTPUPLOADFAIL                  = 1286;
		public const int RTE_FTPDOWNLOADFAIL                = 1287;
		public const int RTE_FTPNEWFOLDERFAIL               = 1288;
		public const int RTE_FTPNEWLIBRARYFAIL              = 1289;
		public const int RTE_FTPNEWFILEFAIL                 = 1290;
		public const int RTE_FTPNEWMEMBERFAIL               = 1291;
		public const int RTE_FTPGETFAIL                     = 1292;
		public const int RTE_FTPPUTFAIL                     = 1293;
		public const int RTE_HTTPGETFAIL                    = 1294;
		public const int RTE_HTTPPUTFAIL                    = 1295;
		public const int RTE_NOHTTPWAITTYPE                 = 1296;
		public const int RTE_NOHTTPSOURCE                   = 1297;
		public const int RTE_NOHTTPTARGET                   = 1298;
		public const int RTE_NOFTPTARGET                    = 1299;
		public const int RTE_SCRIPTERROR                    = 1300;
		public const int RTE_CANNOTDELETECONTROL            = 1301;
		public const int RTE_ACTIONNOTALLOWED               = 1302;
		public const int RTE_DBACTIONNOTALLOWED             = 1303;
		public const int RTE_ACTIONNOTSUPPORTED             = 1304;
		public const int RTE_INVALIDCONTROL                 = 1305;
		public const int RTE_INVALIDCONTROLNAME             = 1306;
		public const int RTE_INVALIDCONTROLTYPE             = 1307;
		public const int RTE_SCRIPTNOTALLOWED               = 1308;
		public const int RTE_INTERNALERROR    				= 1309;
		public const int RTE_CALLDLLEXCEPTION               = 1310;

		/// <summary>
		/// RTE_MAX equals the last code, RTE_CALLDLLEXCEPTION at 1310. A new code given 1311 would
		/// fall outside the RTE_MIN to RTE_MAX span unless RTE_MAX is raised to match.
		/// </summary>
		public const int RTE_MAX                            = 1310;      // no error messages should be defined above this number, as this is used by
		// the getruntimeerror routine to determine if this is a runtime internal runtime error.

	    public RuntimeErrorConstants ( ) { }

	
	}
    
    /// <summary>
    /// The families do not overlap. Runtime codes use 1000-1538, parser codes 3000-3026, these
    /// codes 104, 5514-5516 and 8500-9009, and comm codes 11000-11015. A bare int therefore
    /// identifies its family, and new values should stay clear of the other ranges.
    /// </summary>
    public enum Errors {
        /// <summary>
        /// This is the lowest value in Errors. No member is 0, so default(Errors) and an unset
        /// Errors field hold 0, which Enum.IsDefined rejects and ToString prints as the digit
        /// string.
        /// </summary>
        SIDHOSTSCREENHASNOSCRNID = 104,
		/// <summary>
		/// These three printing codes, 5514 to 5516, sit on their own between 104 and the run that
		/// starts at 8500.
		/// </summary>
		SCSPRINTMARGINFORMAT = 5514,
		SCSPRINTMARGINVALUE = 5515,
		SCSPRINTFILEBLANK = 5516,
        SIDREADBORDER            = 8500,
        SIDDELBORDER             = 8501,
        SIDWRIBORDER             = 8502,
        SIDREADCHK               = 8503,
        SIDDELCHK                = 8504,
        /// <summary>
        /// 8505 is skipped, so casting 8505 to Errors gives an unnamed value.
        /// </summary>
        SIDWRICHK                = 8506,
        SIDCONNRECLEN            = 8507,
        SIDREADCONN              = 8508,
        SIDDELCONN               = 8509,
        SIDWRICONN               = 8510,
        SIDREMORICONN            = 8511,
        SID0LENSCRID             = 8512,
        SIDREADFILTER            = 8513,
        SIDDELFILTER             = 8514,
        SIDWRIFILTER             = 8515,
        SIDGWTMACLEN             = 8516,
        SIDREADMAC               = 8517,
        SIDWRIMAC                = 8518,
        SIDDELOLDMAC             = 8519,
        SIDDELOLDACT             = 8520,
        SIDREMOLDMAC             = 8521,
        SIDDRRNOTEXIST           = 8522,
        SIDWRIACCSR              = 8523,
        SIDSRRISLATERVER         = 8524,
        SIDCRENEWUR              = 8525,
        SIDWRIACCUR              = 8526,
        SIDOPENUR                = 8527,
        SIDURRISLATERVER         = 8528,
        SIDRNOTVALID             = 8529,
        SIDCLOSESR               = 8530,
        SIDCLOSEUR               = 8531,
        SIDUNLOCKSCR             = 8532,
        SIDFINDID                = 8533,
        SIDREADID                = 8534,
        SIDFINDPSREC             = 8535,
        SIDREADPSREC             = 8536,
        SIDFINDSCRPROP           = 8537,
        SIDREADSCRPROP           = 8538,
        SIDUPDATEID              = 8539,
        SIDADDPSREC              = 8540,
        SIDADDSCRINFO            = 8541,
        SIDDELSCRRECDRR          = 8542,
        SIDLOADGENREC            = 8543,
        SIDLOADPOLREC            = 8544,
        SIDLOADCATREC            = 8545,
        SIDLOADSUBREC            = 8546,
        SIDLOADCHKFDREC          = 8547,
        SIDLOADCOMREC            = 8548,
        SIDSAVEGENREC            = 8549,
        SIDSAVEPOLREC            = 8550,
        SIDSAVESUBREC            = 8551,
        SIDSAVECHKREC            = 8552,
        SIDSAVECOMREC            = 8553,
        SIDCLOSER                = 8554,
        SIDREADSCRID             = 8555,
        SIDDRROUTSYNC            = 8556,
        SIDINSSSYNCREC           = 8557,
        SIDFINDSSYNCREC          = 8558,
        SIDREADSSYNCREC          = 8559,
        SIDUPDDATESSYNCREC       = 8560,
        SIDINSUSYNCREC           = 8561,
        SIDFINDUSYNCREC          = 8562,
        SIDREADUSYNCREC          = 8563,
        SIDUPDATEUSYNCREC        = 8564,
        SIDREADSUBMK             = 8565,
        SIDDELSUBMK              = 8566,
        SIDWRISUBMK              = 8567,
        SIDSAVEDEFSCRID          = 8568,
        SIDWRICONNREC            = 8569,
        SIDDELGENREC             = 8570,
        SIDDELPOLREC             = 8571,
        SIDSAVECATREC            = 8572,
        SIDDELCATREC             = 8573,
        SIDDELSUBREC             = 8574,
        SIDDELCHKFDREC           = 8575,
        SIDSAVEKEYINFO           = 8576,
        SIDDELKEYREC             = 8577,
        SIDREADSCRFDREC          = 8578,
        SIDLOADSCRREC            = 8579,
        SIDOPENR                 = 8580,
        SIDREADCHKDFREC          = 8581,
        SIDFINDMAC               = 8582,
        SIDREADMACREC            = 8583,
        SIDFINDEXIMAC            = 8584,
        SIDINSMACREC             = 8585,
        SIDFINDGENREC            = 8586,
        SIDREADGENREC            = 8587,
        SIDREADPOL               = 8588,
        SIDFINDCATREC            = 8589,
        SIDREADCATREC            = 8590,
        SIDFINDSUBREC            = 8591,
        SIDREADSUBREC            = 8592,
        SIDFINDCHKFDREC          = 8593,
        SIDREADCHKFDREC          = 8594,
        SIDFINDCOMREC            = 8595,
        SIDREADCOMREC            = 8596,
        SIDINSIDREC              = 8597,
        SIDINSPSREC              = 8598,
        SIDFINDPROPREC           = 8599,
        SIDREADSCRPROPREC        = 8600,
        SIDINSSCRPROPREC         = 8601,
		/// <summary>
		/// These two continue the sequence directly after 8601, which makes 8500 to 8603 one
		/// unbroken run apart from 8505.
		/// </summary>
		SIDREADWEBSERVICE        = 8602,
		SIDREADTRANSACTION       = 8603,
		/// <summary>
		/// The value jumps from 8603 to 8817, and nothing in 8604 through 8816 has a name.
		/// </summary>
		SIDWRIMACTOOBIG          = 8817,
	    /// <summary>
	    /// Names 9000 to 9004 match runtime constants but the numbers do not follow a fixed offset.
	    /// UNKNOWNTRANSERROR is 9000 against 1192, a gap of 7808, while TRANSMACROABORTED is 9001
	    /// against 1187, a gap of 7814.
	    /// </summary>
	    UNKNOWNTRANSERROR        = 9000,
	    TRANSMACROABORTED        = 9001,
	    UNKNOWNNEXTSTEP          = 9002,
	    WRONGTRANSSCREEN         = 9003,
	    CANTSTARTTRANS           = 9004,
		/// <summary>
		/// The SID-style names resume at 9005 after the transaction names.
		/// </summary>
		SIDSAVEPBTNREC           = 9005,
		SIDREADPBTNREC           = 9006,
		SAVESCRNL                = 9007,
		/// <summary>
		/// Here the name is only the Errors member 9008. Numerically it is not the COM HRESULT of
		/// the same name, so the two values cannot be compared directly.
		/// </summary>
		E_INVALIDARG = 9008,
		/// <summary>
		/// This is the highest Errors value, 9009, which keeps the family below the communication
		/// codes that start at 11000.
		/// </summary>
		UnableToSaveScreen = 9009,

    }

	 
	/// <summary>
	/// OK is 0, so default(CommErrors) and an unset field equal OK. Enum.GetValues orders members
	/// by value, so OK comes before MIN_OFFSET even though it is declared after it.
	/// </summary>
	public enum CommErrors
	{
		/// <summary>
		/// MIN_OFFSET is a named member although no failure uses 10000. Casting 10000 yields
		/// MIN_OFFSET, and each failure code sits 1000 to 1015 above it; for example, CANTCONNECT
		/// 11003 is MIN_OFFSET plus 1003.
		/// </summary>
		MIN_OFFSET     = 10000,
		OK             = 0,
		/// <summary>
		/// The failure codes run from 11000 to 11015 without a gap.
		/// </summary>
		NOHLLDLL       = 11000,
        NOCOMMS        = 11001,
        NOSESSIONS     = 11002,
        CANTCONNECT    = 11003,
        STARTTIMER     = 11004,
        CANTGETPS      = 11005,
        CANTSENDKEY    = 11006,
        CANTSENDSTRING = 11007,
        CANTGETCURSOR  = 11008,
        OLDNETSOFT     = 11009,
        SENDSTRINGTOOLONG = 11010,
        CANTSETCURSOR = 11011,
		DISCONNECTED = 11012,
		/// <summary>
		/// UNKNOWN is the highest original comm code. New codes placed after it keep 11013 from
		/// landing in the middle of the list.
		/// </summary>
		UNKNOWN      = 11013,
		/// <summary>
		/// A comparison that takes UNKNOWN as the top comm code, such as code &lt;=
		/// CommErrors.UNKNOWN, leaves out 11014 and 11015.
		/// </summary>
		DisplayManagerNotFound = 11014,
		DataUnavailable = 11015,
	}
	
	
	/// <summary>
	/// Every number from 3000 to 3026 has an older name, and many of those numbers also have a PE_
	/// name. Because two names share one value, a switch cannot have case labels for both names of
	/// a number, and ToString on such a value may return either name.
	/// </summary>
	public enum ParserErrors
	{
		/// <summary>
		/// Because NOERROR is 0, default(ParserErrors) and an unset field both read as NOERROR.
		/// </summary>
		NOERROR       = 0,
		BADCHAR       = 3000,
		NOENDQUOTE    = 3001,
		NOLPAREN      = 3002,
		NORPAREN      = 3003,
		NOOPERATOR    = 3004,
		NOEXPR        = 3005,
		NONUMEXPR     = 3006,
		NOINTEXPR     = 3007,
		NOSTREXPR     = 3008,
		NOPRMEXPR     = 3009,
		NOCOMMA       = 3010,
		NOPERIOD      = 3011,
		NOOBJMEMB     = 3012,
		TOOFEWPRMS    = 3013,
		TOOMANYPRMS   = 3014,
		UNKNOWNFNC    = 3015,
		UNKNOWNOBJ    = 3016,
		UNKNOWNPRP    = 3017,
		NOTCOMPOUND   = 3018,
		TOOCOMPLEX    = 3019,
		TOOLONG       = 3020,
		HOOKFAIL      = 3021,
		VARNOTINIT    = 3022,
		NOTPRPARRAY   = 3023,
		BADARRAYSUB   = 3024,
		/// <summary>
		/// DEFAULTERRORMSG at 3025 has no PE_ alias, so it can only be referred to by this name.
		/// </summary>
		DEFAULTERRORMSG = 3025,
		CANNOTACCESSPROP = 3026,
		// Newer names of the codes above; the number in each name is its value.
		PE_3000_ExpectedOperator = 3000,
		PE_3001_UnterminatedStringConstant = 3001,
		PE_3002_ExpectedLeftParen = 3002,
		PE_3003_ExpectedRightParen = 3003,
		/// <summary>
		/// The two names for a number do not always say the same thing. 3004 is both NOOPERATOR and
		/// PE_3004_ExpectedExpression, and 3000 is both BADCHAR and PE_3000_ExpectedOperator, so
		/// the number is what identifies the error.
		/// </summary>
		PE_3004_ExpectedExpression = 3004,
		PE_3005_ExpectedObjectOrVariable = 3005,
		PE_3006_ExpectedOperand = 3006,
		/// <summary>
		/// The aliases skip from 3006 to 3010. 3007, 3008 and 3009 keep only their older names.
		/// </summary>
		PE_3010_ExpectedComma = 3010,
		PE_3011_ExpectedDot = 3011,
		PE_3013_ExpectedArgument = 3013,
		PE_3014_ExpectedEndOfFunction = 3014,
		PE_3015_UndefinedArrayOrRecord = 3015,
		PE_3016_ConflictWithArguments = 3016,
		PE_3017_MemberExpected = 3017,
		PE_3018_ApplyMethodOrProperty = 3018,
		PE_3019_ExpectedEndOfExpr = 3019,
		/// <summary>
		/// This shares 3021 with HOOKFAIL. 3020, TOOLONG, has no alias and so appears only under
		/// its older name.
		/// </summary>
		PE_3021_NotHavePermission = 3021,
		PE_3022_UndefinedVariable = 3022,
		PE_3024_ObjectIndexOutOfRange = 3024,
		/// <summary>
		/// This last alias shares 3026 with CANNOTACCESSPROP. Of the numbers 3000 to 3026, seven
		/// have no PE_ name: 3007, 3008, 3009, 3012, 3020, 3023 and 3025.
		/// </summary>
		PE_3026_ExpectedObjectReference = 3026,
		
	}
}
