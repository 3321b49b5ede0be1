/*
 * Gathers named integer constants for DDM terms in one class that has no instance members, so they
 * are read by name, as in DDMTerm.S38OPEN. Every field is const, so its value is compiled into
 * each caller as a literal, and changing a value requires rebuilding the code that uses it. Most
 * values are written in hexadecimal, but a few are decimal, so a value seen in one base must be
 * converted before it is compared with another.
 */
namespace as400recio
{
	public class DDMTerm
	{
		public const int ACCORD = 0x1162;
		public const int ACCSEC = 0x106D;
		public const int ACCSECRD = 0x14AC;
		public const int AGENT = 0x1403;
		public const int AGNPRMRM = 0x1232;
		public const int ALTINDF = 0x1423;
		/// <summary>
		/// BYTDR, BYTSTRDR and CHRSTRDR are written in decimal, as are CODPNTDR and NAMDR below,
		/// while the values around them are hexadecimal; for example, 67 equals 0x43. SXXPUTDR is a
		/// name ending in DR that is still hexadecimal.
		/// </summary>
		public const int BYTDR = 67;
		public const int BYTSTRDR = 68;
		public const int CHRSTRDR = 9;
		public const int CMBACCAM = 0x1405;
		public const int CMBKEYAM = 0x1406;
		public const int CMBRNBAM = 0x1407;
		public const int CMDCHKRM = 0x1254;
		public const int CMDCMPRM = 0x124B;
		public const int CMDNSPRM = 0x1250;
		public const int CMMCTLTYP = 0x11BA;
		public const int CMMUOW = 0x105A;
		public const int CMNAPPC = 0x1444;
		public const int CMNTCPIP = 0x1474;
		public const int CODPNTDR = 100;
		public const int DCLFIL = 0x102C;
		public const int DCLNAM = 0x1136;
		public const int DCLNAMRM = 0x1256;
		public const int DICTIONARY = 0x1458;
		public const int DIRECTORY = 0x1457;
		public const int DIRFIL = 0x140C;
		public const int DRCAM = 0x1419;
		public const int DRCNAM = 0x1165;
		public const int DUPDCLRM = 0x1255;
		public const int ENDUOWRM = 0x220C;
		public const int FILISOLVL = 0x1472;
		public const int FILNAM = 0x110E;
		public const int EXCSAT = 0x1041;
		public const int EXCSATRD = 0x1443;
		public const int KEYFIL = 0x141E;
		public const int KEYORD = 0x145D;
		public const int LCKMGR = 0x1422;
		public const int LUWHLDCSR = 0x11B5;
		public const int MGRLVLLS = 0x1404;
		public const int NAMDR = 102;
		public const int PASSWORD = 0x11A1;
		public const int PRCCNVRM = 0x1245;
		public const int PRMNSPRM = 0x1251;
		public const int RDB = 0x240F;
		public const int RECCNT = 0x111A;
		public const int RECAL = 0x1430;
		public const int RECORD = 0x144A;
		public const int RELKEYAM = 0x1432;
		public const int RELRNBAM = 0x1433;
		public const int RLLBCKUOW = 0x105B;
		public const int RLSFILLK = 0x1143;
		public const int RNBORD = 0x145E;
		public const int RNDKEYAM = 0x1434;
		public const int RNDRNBAM = 0x1435;
		public const int RQSFILLK = 0x1145;
		public const int RSCLMTRM = 0x1233;
		public const int RSCRCVM = 0x14A0;
		public const int RTNINA = 0x1155;
		public const int SECCHK = 0x106E;
		public const int SECCHKRD = 0x1219;
		public const int SECMEC = 0x11A2;
		public const int SECMGR = 0x1440;
		public const int SEQFIL = 0x143B;
		public const int SQLAM = 0x2407;
		public const int SRVCLSNM = 0x1147;
		public const int SRVDGN = 0x1153;
		public const int STRAM = 0x1463;
		public const int STRFIL = 0x1465;
		public const int STRCMMCTL = 0x105C;
		public const int SUPERVISOR = 0x143C;
		public const int SVRCOD = 0x1149;
		public const int SYNTAXRM = 0x124C;
		public const int SYSCMDMGR = 0x147F;
		/// <summary>
		/// The constants whose names begin with S38 take values from 0xD002 to 0xD406, as does
		/// SXXPUTDR at 0xD01C, which keeps them apart from the 0x1xxx and 0x2xxx values used by the
		/// other names.
		/// </summary>
		public const int S38ALCOB = 0xD002;
		public const int S38BUF = 0xD405;
		public const int S38CLOSE = 0xD004;
		public const int S38CLOST = 0xD121;
		public const int S38CMD = 0xD006;
		public const int S38CMDST = 0xD103;
		public const int S38CTLL = 0xD105;
		public const int S38DEL = 0xD007;
		public const int S38DLCOB = 0xD008;
		public const int S38FEOD = 0xD00B;
		public const int S38GET = 0xD00C;
		public const int S38GETD = 0xD00D;
		public const int S38GETK = 0xD00E;
		public const int S38GETM = 0xD00F;
		public const int S38IOFB = 0xD402;
		public const int S38LCNRD = 0xD406;
		public const int S38LRLS = 0xD115;
		public const int S38LRQS = 0xD10B;
		public const int S38LWAIT = 0xD10C;
		public const int S38MDATA = 0xD10E;
		public const int S38MFILE = 0xD111;
		public const int S38MID = 0xD112;
		public const int S38MTEXT = 0xD116;
		public const int S38MTYPE = 0xD117;
		public const int S38MSGRM = 0xD201;
		public const int S38OPEN = 0xD011;
		public const int S38OPNFB = 0xD404;
		public const int S38OPTL = 0xD119;
		public const int S38PUT = 0xD012;
		public const int S38PUTM = 0xD013;
		public const int S38UFCB = 0xD11F;
		public const int S38UPDAT = 0xD019;
		public const int SXXPUTDR = 0xD01C;
		public const int ULDRECF = 0x1040;
		public const int UOWDSP = 0x2115;
		public const int USRID = 0x11A0;
		public const int VALNSPRM = 0x1252;
	}
}
