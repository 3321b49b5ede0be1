/*
 * Declares Win32 interop for reading settings of the calling thread's locale. GetThreadLocale
 * returns a locale identifier that is passed as uLocale to GetLocaleInfo, together with an LCTYPE
 * naming the setting wanted. The result is written into a caller-supplied StringBuilder whose
 * capacity in characters must be passed as cchData. LOCALE_IDEFAULTANSICODEPAGE also exists as a
 * plain int constant with the same value as the enum member.
 */
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace as400recio
{
    /// <summary>
    /// Static holder for imports and constants that keeps no state of its own; with CharSet.Unicode
    /// the GetLocaleInfo import binds the wide-character entry point.
    /// </summary>
    public static class NativeMethods
    {
        // Specifies the default ANSI code page associated with the locale. 
        // This is the ANSI code page obtained from the operating system.
        public const int LOCALE_IDEFAULTANSICODEPAGE = 0x00001004;

        // The following import gets the thread locale. Thread Locale is unique to each thread.
        // You can set the thread locale using the function SetThreadLocale()
        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern uint GetThreadLocale();

        // The following import gets the locale information. LCTYPE specifies the type of locale information to retrieve.
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetLocaleInfo(uint uLocale, LCTYPE LCType, System.Text.StringBuilder lpLCData, int cchData);

        public enum LCTYPE : int
        {
            /// <summary>
            /// 0x80000000 does not fit in a positive int, so unchecked turns it into int.MinValue
            /// with the same bit pattern; the flag asks for the locale's system default instead of
            /// values the user has changed.
            /// </summary>
            LOCALE_NOUSEROVERRIDE = unchecked((int)0x80000000),
            /// <summary>
            /// Only matters for the ANSI entry point, where strings are converted with the system
            /// ANSI code page, while this import binds the Unicode one.
            /// </summary>
            LOCALE_USE_CP_ACP = 0x40000000,
            /// <summary>
            /// Makes the function write the value as a 32-bit number instead of decimal text, and
            /// is valid only with I-prefixed types.
            /// </summary>
            LOCALE_RETURN_NUMBER = 0x20000000,
            LOCALE_ILANGUAGE = 0x00000001,
            LOCALE_SLANGUAGE = 0x00000002,
            LOCALE_SENGLANGUAGE = 0x00001001,
            LOCALE_SABBREVLANGNAME = 0x00000003,
            LOCALE_SNATIVELANGNAME = 0x00000004,
            LOCALE_ICOUNTRY = 0x00000005,
            LOCALE_SCOUNTRY = 0x00000006,
            LOCALE_SENGCOUNTRY = 0x00001002,
            LOCALE_SABBREVCTRYNAME = 0x00000007,
            LOCALE_SNATIVECTRYNAME = 0x00000008,
            LOCALE_IGEOID = 0x0000005B,
            LOCALE_IDEFAULTLANGUAGE = 0x00000009,
            LOCALE_IDEFAULTCOUNTRY = 0x0000000A,
            /// <summary>
            /// This is the OEM code page, distinct from the ANSI code page queried by the next
            /// member.
            /// </summary>
            LOCALE_IDEFAULTCODEPAGE = 0x0000000B,
            /// <summary>
            /// Same value as the standalone int constant above, so either form can be passed.
            /// </summary>
            LOCALE_IDEFAULTANSICODEPAGE = 0x00001004,
            LOCALE_IDEFAULTMACCODEPAGE = 0x00001011,
            LOCALE_SLIST = 0x0000000C,
            LOCALE_IMEASURE = 0x0000000D,
            LOCALE_SDECIMAL = 0x0000000E,
            LOCALE_STHOUSAND = 0x0000000F,
            LOCALE_SGROUPING = 0x00000010,
            LOCALE_IDIGITS = 0x00000011,
            LOCALE_ILZERO = 0x00000012,
            LOCALE_INEGNUMBER = 0x00001010,
            LOCALE_SNATIVEDIGITS = 0x00000013,
            LOCALE_SCURRENCY = 0x00000014,
            LOCALE_SINTLSYMBOL = 0x00000015,
            LOCALE_SMONDECIMALSEP = 0x00000016,
            LOCALE_SMONTHOUSANDSEP = 0x00000017,
            LOCALE_SMONGROUPING = 0x00000018,
            LOCALE_ICURRDIGITS = 0x00000019,
            LOCALE_IINTLCURRDIGITS = 0x0000001A,
            LOCALE_ICURRENCY = 0x0000001B,
            LOCALE_INEGCURR = 0x0000001C,
            LOCALE_SDATE = 0x0000001D,
            LOCALE_STIME = 0x0000001E,
            LOCALE_SSHORTDATE = 0x0000001F,
            LOCALE_SLONGDATE = 0x00000020,
            LOCALE_STIMEFORMAT = 0x00001003,
            LOCALE_IDATE = 0x00000021,
            LOCALE_ILDATE = 0x00000022,
            LOCALE_ITIME = 0x00000023,
            LOCALE_ITIMEMARKPOSN = 0x00001005,
            LOCALE_ICENTURY = 0x00000024,
            LOCALE_ITLZERO = 0x00000025,
            LOCALE_IDAYLZERO = 0x00000026,
            LOCALE_IMONLZERO = 0x00000027,
            LOCALE_S1159 = 0x00000028,
            LOCALE_S2359 = 0x00000029,
            LOCALE_ICALENDARTYPE = 0x00001009,
            LOCALE_IOPTIONALCALENDAR = 0x0000100B,
            /// <summary>
            /// Returns 0 for Monday through 6 for Sunday, unlike the day-name members, which start
            /// at 1.
            /// </summary>
            LOCALE_IFIRSTDAYOFWEEK = 0x0000100C,
            LOCALE_IFIRSTWEEKOFYEAR = 0x0000100D,

            /// <summary>
            /// Day names run from Monday for 1 to Sunday for 7, so index 1 is not Sunday.
            /// </summary>
            LOCALE_SDAYNAME1 = 0x0000002A,
            LOCALE_SDAYNAME2 = 0x0000002B,
            LOCALE_SDAYNAME3 = 0x0000002C,
            LOCALE_SDAYNAME4 = 0x0000002D,
            LOCALE_SDAYNAME5 = 0x0000002E,
            LOCALE_SDAYNAME6 = 0x0000002F,
            LOCALE_SDAYNAME7 = 0x00000030,
            LOCALE_SABBREVDAYNAME1 = 0x00000031,
            LOCALE_SABBREVDAYNAME2 = 0x00000032,
            LOCALE_SABBREVDAYNAME3 = 0x00000033,
            LOCALE_SABBREVDAYNAME4 = 0x00000034,
            LOCALE_SABBREVDAYNAME5 = 0x00000035,
            LOCALE_SABBREVDAYNAME6 = 0x00000036,
            LOCALE_SABBREVDAYNAME7 = 0x00000037,
            LOCALE_SMONTHNAME1 = 0x00000038,
            LOCALE_SMONTHNAME2 = 0x00000039,
            LOCALE_SMONTHNAME3 = 0x0000003A,
            LOCALE_SMONTHNAME4 = 0x0000003B,
            LOCALE_SMONTHNAME5 = 0x0000003C,
            LOCALE_SMONTHNAME6 = 0x0000003D,
            LOCALE_SMONTHNAME7 = 0x0000003E,
            LOCALE_SMONTHNAME8 = 0x0000003F,
            LOCALE_SMONTHNAME9 = 0x00000040,
            LOCALE_SMONTHNAME10 = 0x00000041,
            LOCALE_SMONTHNAME11 = 0x00000042,
            LOCALE_SMONTHNAME12 = 0x00000043,
            /// <summary>
            /// Names a thirteenth month for calendars that have one; for other calendars the string
            /// is empty.
            /// </summary>
            LOCALE_SMONTHNAME13 = 0x0000100E,
            LOCALE_SABBREVMONTHNAME1 = 0x00000044,
            LOCALE_SABBREVMONTHNAME2 = 0x00000045,
            LOCALE_SABBREVMONTHNAME3 = 0x00000046,
            LOCALE_SABBREVMONTHNAME4 = 0x00000047,
            LOCALE_SABBREVMONTHNAME5 = 0x00000048,
            LOCALE_SABBREVMONTHNAME6 = 0x00000049,
            LOCALE_SABBREVMONTHNAME7 = 0x0000004A,
            LOCALE_SABBREVMONTHNAME8 = 0x0000004B,
            LOCALE_SABBREVMONTHNAME9 = 0x0000004C,
            LOCALE_SABBREVMONTHNAME10 = 0x0000004D,
            LOCALE_SABBREVMONTHNAME11 = 0x0000004E,
            LOCALE_SABBREVMONTHNAME12 = 0x0000004F,
            LOCALE_SABBREVMONTHNAME13 = 0x0000100F,
            LOCALE_SPOSITIVESIGN = 0x00000050,
            LOCALE_SNEGATIVESIGN = 0x00000051,
            LOCALE_IPOSSIGNPOSN = 0x00000052,
            LOCALE_INEGSIGNPOSN = 0x00000053,
            LOCALE_IPOSSYMPRECEDES = 0x00000054,
            LOCALE_IPOSSEPBYSPACE = 0x00000055,
            LOCALE_INEGSYMPRECEDES = 0x00000056,
            LOCALE_INEGSEPBYSPACE = 0x00000057,
            LOCALE_FONTSIGNATURE = 0x00000058,
            LOCALE_SISO639LANGNAME = 0x00000059,
            LOCALE_SISO3166CTRYNAME = 0x0000005A,
            /// <summary>
            /// Yields the locale's EBCDIC code page number as decimal text.
            /// </summary>
            LOCALE_IDEFAULTEBCDICCODEPAGE = 0x00001012,
            LOCALE_IPAPERSIZE = 0x0000100A,
            LOCALE_SENGCURRNAME = 0x00001007,
            LOCALE_SNATIVECURRNAME = 0x00001008,
            LOCALE_SYEARMONTH	 = 0x00001006,
            LOCALE_SSORTNAME = 0x00001013,
            LOCALE_IDIGITSUBSTITUTION = 0x00001014
        }

    }
}
