using ixrinia.Resources;

namespace ixrinia.Utilities

{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// One row of the built-in calendar table. Locale 0 matches any locale in
    /// EnumInternalCalendarInfo, and iCharset 0 means IsValidCalendar skips the code page check.
    /// </summary>
    internal class CALENDARDESC
    {
        public uint Calendar;
        public string Text;
        public Strings Id;
        public uint Locale;
        public string pszEraString;
        public string pszAltEraString;
        public string pszEngEraString;
        public string pszAltEngEraString;
        public string pszYearString;
        public string pszMonthString;
        public string pszDayString;
        public int iYearOffset;
        public int iCharset;
    }

    /// <summary>
    /// Answers some calendar queries from its own table (Japanese, Korean, Taiwan, Thai and
    /// Gregorian) and passes every other query to the Win32 calendar enumeration.
    /// </summary>
    public class CalendarInfo
    {
        // Calendar Type
        public const int CAL_GREGORIAN = 1;                    // Gregorian (localized) calendar
        public const int CAL_GREGORIAN_US = 2;                 // Gregorian (U.S.) calendar
        public const int CAL_JAPAN = 3;                        // Japanese Emperor Era calendar
        public const int CAL_TAIWAN = 4;                       // Republic of China Era calendar
        public const int CAL_KOREA = 5;                        // Korean Tangun Era calendar
        public const int CAL_HIJRI = 6;                        // Hijri (Arabic Lunar) calendar
        public const int CAL_THAI = 7;                         // Thai calendar
        public const int CAL_HEBREW = 8;                       // Hebrew (Lunar) calendar
        public const int CAL_GREGORIAN_ME_FRENCH = 9;          // Gregorian Middle East French calendar
        public const int CAL_GREGORIAN_ARABIC = 10;            // Gregorian Arabic calendar
        public const int CAL_GREGORIAN_XLIT_ENGLISH = 11;      // Gregorian Transliterated English calendar
        public const int CAL_GREGORIAN_XLIT_FRENCH = 12;       // Gregorian Transliterated French calendar
        public const int CAL_UMALQURA = 23;                    // Um Al Qura calendar

        // Calendar Information

        public const uint CAL_ICALINTVALUE = 0x00000001;         // calendar type
        public const uint CAL_SCALNAME = 0x00000002;           // native name of calendar
        public const uint CAL_IYEAROFFSETRANGE = 0x00000003;   // starting and ending year of this calendar
        public const uint CAL_SERASTRING = 0x00000004;         // era name
        public const uint CAL_SSHORTDATE = 0x00000005;         // short date format string
        public const uint CAL_SLONGDATE = 0x00000006;          // long date format string
        public const uint CAL_SDAYNAME1 = 0x00000007;          // native name for Monday
        public const uint CAL_SDAYNAME2 = 0x00000008;          // native name for Tuesday
        public const uint CAL_SDAYNAME3 = 0x00000009;          // native name for Wednesday
        public const uint CAL_SDAYNAME4 = 0x0000000a;          // native name for Thursday
        public const uint CAL_SDAYNAME5 = 0x0000000b;          // native name for Friday
        public const uint CAL_SDAYNAME6 = 0x0000000c;          // native name for Saturday
        public const uint CAL_SDAYNAME7 = 0x0000000d;          // native name for Sunday
        public const uint CAL_SABBREVDAYNAME1 = 0x0000000e;    // abbreviated name for Monday
        public const uint CAL_SABBREVDAYNAME2 = 0x0000000f;    // abbreviated name for Tuesday
        public const uint CAL_SABBREVDAYNAME3 = 0x00000010;    // abbreviated name for Wednesday
        public const uint CAL_SABBREVDAYNAME4 = 0x00000011;    // abbreviated name for Thursday
        public const uint CAL_SABBREVDAYNAME5 = 0x00000012;    // abbreviated name for Friday
        public const uint CAL_SABBREVDAYNAME6 = 0x00000013;    // abbreviated name for Saturday
        public const uint CAL_SABBREVDAYNAME7 = 0x00000014;    // abbreviated name for Sunday
        public const uint CAL_SMONTHNAME1 = 0x00000015;        // native name for January
        public const uint CAL_SMONTHNAME2 = 0x00000016;        // native name for February
        public const uint CAL_SMONTHNAME3 = 0x00000017;        // native name for March
        public const uint CAL_SMONTHNAME4 = 0x00000018;        // native name for April
        public const uint CAL_SMONTHNAME5 = 0x00000019;        // native name for May
        public const uint CAL_SMONTHNAME6 = 0x0000001a;        // native name for June
        public const uint CAL_SMONTHNAME7 = 0x0000001b;        // native name for July
        public const uint CAL_SMONTHNAME8 = 0x0000001c;        // native name for August
        public const uint CAL_SMONTHNAME9 = 0x0000001d;        // native name for September
        public const uint CAL_SMONTHNAME10 = 0x0000001e;       // native name for October
        public const uint CAL_SMONTHNAME11 = 0x0000001f;       // native name for November
        public const uint CAL_SMONTHNAME12 = 0x00000020;       // native name for December
        public const uint CAL_SMONTHNAME13 = 0x00000021;       // native name for 13th month (if any)
        public const uint CAL_SABBREVMONTHNAME1 = 0x00000022;  // abbreviated name for January
        public const uint CAL_SABBREVMONTHNAME2 = 0x00000023;  // abbreviated name for February
        public const uint CAL_SABBREVMONTHNAME3 = 0x00000024;  // abbreviated name for March
        public const uint CAL_SABBREVMONTHNAME4 = 0x00000025;  // abbreviated name for April
        public const uint CAL_SABBREVMONTHNAME5 = 0x00000026;  // abbreviated name for May
        public const uint CAL_SABBREVMONTHNAME6 = 0x00000027;  // abbreviated name for June
        public const uint CAL_SABBREVMONTHNAME7 = 0x00000028;  // abbreviated name for July
        public const uint CAL_SABBREVMONTHNAME8 = 0x00000029;  // abbreviated name for August
        public const uint CAL_SABBREVMONTHNAME9 = 0x0000002a;  // abbreviated name for September
        public const uint CAL_SABBREVMONTHNAME10 = 0x0000002b; // abbreviated name for October
        public const uint CAL_SABBREVMONTHNAME11 = 0x0000002c; // abbreviated name for November
        public const uint CAL_SABBREVMONTHNAME12 = 0x0000002d; // abbreviated name for December
        public const uint CAL_SABBREVMONTHNAME13 = 0x0000002e; // abbreviated name for 13th month (if any)
        public const uint CAL_SYEARMONTH = 0x0000002f;         // format string for year month calendar
        public const uint CAL_ITWODIGITYEARMAX = 0x00000030;   // two digit year max
        public const uint CAL_SSHORTESTDAYNAME1 = 0x00000031;  // shortest day name for Monday
        public const uint CAL_SSHORTESTDAYNAME2 = 0x00000032;  // shortest day name for Tuesday
        public const uint CAL_SSHORTESTDAYNAME3 = 0x00000033;  // shortest day name for Wednesday
        public const uint CAL_SSHORTESTDAYNAME4 = 0x00000034;  // shortest day name for Thursday
        public const uint CAL_SSHORTESTDAYNAME5 = 0x00000035;  // shortest day name for Friday
        public const uint CAL_SSHORTESTDAYNAME6 = 0x00000036;  // shortest day name for Saturday
        public const uint CAL_SSHORTESTDAYNAME7 = 0x00000037;  // shortest day name for Sunday
        public const uint CAL_SMONTHDAY = 0x00000038;          // format string for month day calendar
        public const uint CAL_SABBREVERASTRING = 0x00000039;   // abbreviated era string (e.g. "AD")
        public const uint CAL_SALTERASTRING = 0x00001000;      // alternate Era string (e.g. JPN: "㍻" for "平成")
        public const uint CAL_SENGERASTRING = 0x00001001;      // English Era string (e.g. JPN: "Heisei" for "平成")
        public const uint CAL_SALTENGERASTRING = 0x00001002;   // alternate English Era string (e.g. JPN: "H" for "平成")
        public const uint CAL_SYEARSTRING = 0x00001003;        // year string (e.g. JPN: "年")
        public const uint CAL_SMONTHSTRING = 0x00001004;       // month string (e.g. JPN: "月")
        public const uint CAL_SDAYSTRING = 0x00001005;         // day string (e.g. JPN: "日")

        /// <summary>
        /// Both sentinels equal uint.MaxValue, the value EnumInternalCalendarInfo treats as "match
        /// any" for locale and calendar.
        /// </summary>
        public const uint ENUM_ALL_CALENDARS = 0xffffffff;     // enumerate all CALIDs
        public const uint ENUM_ALL_LOCALES = 0xffffffff;     // enumerate all Locales

        public const uint CAL_INSTALLED = 0x00000001;         // installed base types
        public const uint CAL_SUPPORTED = 0x00000002;         // optional types

        /// <summary>
        /// The order of the rows matters: lookups take the first match, so TranslateCalendarInfo
        /// returns the charset of the first row with a given calendar id.
        /// </summary>
        private static CALENDARDESC[] CalendarDesc;

        static CalendarInfo()
        {
            // iYearOffset relates the calendar year to the Gregorian year; for Thai, 2024 + 543 =
            // 2567. Only rows with a nonzero Id get Text, so only they are listed for CAL_SCALNAME
            // and CAL_ICALINTVALUE.
            CalendarDesc = new CALENDARDESC[] {
                new CALENDARDESC{ Calendar = CAL_GREGORIAN, Text = null, Id = Strings.KSAMPLE_GREGORIAN, Locale = 0, pszEraString = "CE", pszAltEraString = null, pszEngEraString = "AD", pszAltEngEraString = null, pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = 0, iCharset = 0 },
                new CALENDARDESC{ Calendar = CAL_GREGORIAN_US, Text = null, Id = Strings.KSAMPLE_GREGORIAN_US, Locale = 1041, pszEraString = "CE", pszAltEraString = null, pszEngEraString = "AD", pszAltEngEraString = null, pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = 0, iCharset = 0 },
                new CALENDARDESC{ Calendar = CAL_JAPAN,     Text = null, Id = Strings.KSAMPLE_JAPAN,     Locale = 1041, pszEraString = "平成", pszAltEraString = "㍻", pszEngEraString = "Heisei", pszAltEngEraString = "H", pszYearString = "年", pszMonthString = "月", pszDayString = "日", iYearOffset = -1988, iCharset = 128 },
                new CALENDARDESC{ Calendar = CAL_JAPAN, Text = null, Id = 0, Locale = 1041, pszEraString = "昭和", pszAltEraString = "㍼", pszEngEraString = "Showa", pszAltEngEraString = "S", pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = -1925, iCharset = 128 },
                new CALENDARDESC{ Calendar = CAL_JAPAN, Text = null, Id = 0, Locale = 1041, pszEraString = "大正", pszAltEraString = "㍽", pszEngEraString = "Taisho", pszAltEngEraString = "T", pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = -1911, iCharset = 128 },
                new CALENDARDESC{ Calendar = CAL_JAPAN, Text = null, Id = 0, Locale = 1041, pszEraString = "明治", pszAltEraString = "㍾", pszEngEraString = "Meiji", pszAltEngEraString = "M", pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = -1867, iCharset = 128 },
                new CALENDARDESC{ Calendar = CAL_GREGORIAN_US, Text = null, Id = 0, Locale = 1042, pszEraString = "CE", pszAltEraString = null, pszEngEraString = "AD", pszAltEngEraString = null, pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = 0, iCharset = 0 },
                new CALENDARDESC{ Calendar = CAL_KOREA,     Text = null, Id = Strings.KSAMPLE_KOREA,     Locale = 1042, pszEraString = "단기", pszAltEraString = null, pszEngEraString = "Tangun", pszAltEngEraString = null, pszYearString = "년", pszMonthString = "월", pszDayString = "일", iYearOffset = 2333, iCharset = 129 },
                new CALENDARDESC{ Calendar = CAL_GREGORIAN_US, Text = null, Id = 0, Locale = 1028, pszEraString = "CE", pszAltEraString = null, pszEngEraString = "AD", pszAltEngEraString = null, pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = 0, iCharset = 0 },
                new CALENDARDESC{ Calendar = CAL_TAIWAN,    Text = null, Id = Strings.KSAMPLE_TAIWAN,    Locale = 1028, pszEraString = "中華民國", pszAltEraString = "民國", pszEngEraString = null, pszAltEngEraString = null, pszYearString="年", pszMonthString = "月", pszDayString = "日", iYearOffset = -1911, iCharset = 136 },
                new CALENDARDESC{  Calendar = CAL_THAI,      Text = null, Id= Strings.KSAMPLE_THAI,       Locale = 1054, pszEraString = "พ.ศ.", pszAltEraString = null, pszEngEraString = "BE", pszAltEngEraString = null, pszYearString = null, pszMonthString = null, pszDayString = null, iYearOffset = 543, iCharset = 222 },
            };

            // Text loads once in the static constructor, so a later change of UI language is not
            // reflected until the process restarts.
            foreach (var calendarDesc in CalendarDesc)
            {
                // Load the string
                if (calendarDesc.Id != 0)
                {
                    // Load the string
                    calendarDesc.Text = StringResource.Load<Strings>(calendarDesc.Id);
                }
            }
        }

        /// <summary>
        /// Serializes use of the shared GlobalCalendarInfo list, which the static callback fills
        /// during enumeration.
        /// </summary>
        private static object LockObject = new object();

        #region Calendar Info Enumerator

        /// <summary>
        /// The signature of the native callback. The string arrives as UTF-16 to match the W entry
        /// point.
        /// </summary>
        private delegate bool EnumCalendarInfoEx([MarshalAs(UnmanagedType.LPWStr)] string lpCalendarInfoString, uint Calendar);

        [DllImport("kernel32.dll", EntryPoint = "EnumCalendarInfoExW")]
        private static extern bool _EnumCalendarInfoEx(EnumCalendarInfoEx pCalInfoEnumProc, uint Locale, uint Calendar, uint CalType);

        /// <summary>
        /// Replaced on every Win32 enumeration. A list returned earlier is not changed by later
        /// calls.
        /// </summary>
        private static List<KeyValuePair<uint, string>> GlobalCalendarInfo = new List<KeyValuePair<uint, string>>();

        /// <summary>
        /// Reads LOCALE_ICALENDARTYPE as a decimal string. If the call returns 0, this falls back
        /// to Gregorian.
        /// </summary>
        public static uint GetUserDefaultCALID()
        {
            string result = null;

            // Get our user default calendar id
            if (LocaleInfo.GetLocaleInfo(LocaleInfo.GetUserDefaultLCID(), LocaleInfo.LOCALE_ICALENDARTYPE, out result, 81) != 0)
            {
                // uint.Parse throws if the locale returns text that is not a plain number.
                return uint.Parse(result);
            }

            return (uint)CAL_GREGORIAN;
        }

        private static uint GetSystemDefaultCALID()
        {
            string result = null;

            // Get our system default calendar id
            if (LocaleInfo.GetLocaleInfo(LocaleInfo.GetSystemDefaultLCID(), LocaleInfo.LOCALE_ICALENDARTYPE, out result, 81) != 0)
            {
                return uint.Parse(result);
            }

            return (uint)CAL_GREGORIAN;
        }

        /// <summary>
        /// Returns the charset of the first table row with this calendar id, or 0 if no row
        /// matches.
        /// </summary>
        public static int TranslateCalendarInfo(uint Calendar)
        {
            int charSet = 0;

            foreach (var calendarDesc in CalendarDesc)
            {
                if (Calendar == calendarDesc.Calendar)
                {
                    // Translate our character set to our target code page for this ACTID
                    charSet = calendarDesc.iCharset;
                    break;
                }
            }

            return charSet;
        }

        /// <summary>
        /// Only calendars in the table can be valid, whatever Windows itself supports.
        /// </summary>
        public static bool IsValidCalendar(uint Calendar, uint dwFlags)
        {
            foreach (var calendarDesc in CalendarDesc) // Limit Scope For Calendar Identifier
            {
                if (calendarDesc.Calendar == Calendar)
                {
                    // Either flag is enough; these flags do not change the result in any other
                    // way.
                    if (CAL_INSTALLED == (dwFlags & CAL_INSTALLED) ||
                    CAL_SUPPORTED == (dwFlags & CAL_SUPPORTED))
                    {
                        // If our current OS is not Windows NT based
                        if (Win32Pinvoke.VersionInfo.dwPlatformId != 2)
                        {
                            // Translate our character set to our target code page for this ACTID
                            int charSet = TranslateCalendarInfo(Calendar);

                            // No character support?
                            if (charSet == 0)
                            {
                                // Success
                                return true;
                            }

                            // Retrieve the code page for this resource
                            int codePage = CodePage.TranslateACPInfo((int)CodePage.GetACP());

                            // Check if character set is different
                            if (charSet != codePage)
                            {
                                // Failed; our code page does not include this character set
                                return false;
                            }
                        }

                        // Success
                        return true;
                    }
                }
            }

            // The id is not in the table, or neither flag bit was set.
            return false;
        }

        /// <summary>
        /// These CalType values come from the internal table. All others go to EnumCalendarInfoExW.
        /// </summary>
        public static IEnumerable<KeyValuePair<uint, string>> EnumCalendarInfo(uint Locale, uint Calendar, uint CalType)
        {
            switch (CalType)
            {
                case CAL_ICALINTVALUE: // calendar type
                case CAL_SCALNAME: // native name of calendar
                case CAL_IYEAROFFSETRANGE: // starting and ending year of this calendar
                case CAL_SERASTRING: // era name
                case CAL_SALTERASTRING: // alternate Era string (e.g. JPN: "㍻" for "平成")
                case CAL_SENGERASTRING: // English Era string (e.g. JPN: "Heisei" for "平成")
                case CAL_SALTENGERASTRING: // alternate English Era string (e.g. JPN: "H" for "平成")
                case CAL_SYEARSTRING: // year string (e.g. JPN: "年")
                case CAL_SMONTHSTRING: // month string (e.g. JPN: "月")
                case CAL_SDAYSTRING: // day string (e.g. JPN: "日")
                    // Enumerate our internal calendar locale information
                    return EnumInternalCalendarInfo(Locale, Calendar, CalType);
            }

            // Return the results
            return EnumWin32CalendarInfo(Locale, Calendar, CalType);
        }

        /// <summary>
        /// Returning true asks Windows to continue the enumeration.
        /// </summary>
        private static bool EnumCalendarInfoCallback(string calendarInfoString, uint calendar)
        {
            // Register calendar info in global list
            GlobalCalendarInfo.Add(new KeyValuePair<uint, string>(calendar, calendarInfoString));

            // Return success
            return true;
        }

        /// <summary>
        /// The list is fully built inside the lock before it is returned, because the native call
        /// is synchronous.
        /// </summary>
        private static IEnumerable<KeyValuePair<uint, string>> EnumWin32CalendarInfo(uint Locale, uint Calendar, uint CalType)
        {
            // Synchronize with lock object
            lock (LockObject)
            {
                // Reset our global calendar information
                GlobalCalendarInfo = new List<KeyValuePair<uint, string>>();

                // Enumerate the calendar information
                try
                {
                    _EnumCalendarInfoEx(EnumCalendarInfoCallback, Locale, Calendar, CalType);
                }
                catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
                {
                    // No kernel32 (Mono outside Windows): the .NET culture data answers instead.
                    GlobalCalendarInfo = ManagedCalendarInfo(Locale, Calendar, CalType);
                }

                // Return our global results
                return GlobalCalendarInfo;
            }
        }

        /// <summary>
        /// The date formats and the day and month names of a locale's Gregorian calendar from the
        /// .NET culture data; nothing for other calendars and other information types.
        /// </summary>
        private static List<KeyValuePair<uint, string>> ManagedCalendarInfo(uint Locale, uint Calendar, uint CalType)
        {
            var results = new List<KeyValuePair<uint, string>>();
            if ((Calendar != CAL_GREGORIAN && Calendar != ENUM_ALL_CALENDARS) || !LocaleInfo.TryGetCulture(Locale, out var culture))
            {
                return results;
            }

            var format = culture.DateTimeFormat;
            string value = null;
            if (CalType == CAL_SSHORTDATE) value = format.ShortDatePattern;
            else if (CalType == CAL_SLONGDATE) value = format.LongDatePattern;
            else if (CalType == CAL_SYEARMONTH) value = format.YearMonthPattern;
            else if (CalType == CAL_SMONTHDAY) value = format.MonthDayPattern;
            else if (CalType == CAL_ITWODIGITYEARMAX) value = format.Calendar.TwoDigitYearMax.ToString();
            // Win32 counts the days from Monday, .NET from Sunday.
            else if (CalType >= CAL_SDAYNAME1 && CalType <= CAL_SDAYNAME7) value = format.DayNames[(CalType - CAL_SDAYNAME1 + 1) % 7];
            else if (CalType >= CAL_SABBREVDAYNAME1 && CalType <= CAL_SABBREVDAYNAME7) value = format.AbbreviatedDayNames[(CalType - CAL_SABBREVDAYNAME1 + 1) % 7];
            else if (CalType >= CAL_SSHORTESTDAYNAME1 && CalType <= CAL_SSHORTESTDAYNAME7) value = format.ShortestDayNames[(CalType - CAL_SSHORTESTDAYNAME1 + 1) % 7];
            else if (CalType >= CAL_SMONTHNAME1 && CalType <= CAL_SMONTHNAME13) value = format.MonthNames[CalType - CAL_SMONTHNAME1];
            else if (CalType >= CAL_SABBREVMONTHNAME1 && CalType <= CAL_SABBREVMONTHNAME13) value = format.AbbreviatedMonthNames[CalType - CAL_SABBREVMONTHNAME1];

            if (!string.IsNullOrEmpty(value))
            {
                results.Add(new KeyValuePair<uint, string>(CAL_GREGORIAN, value));
            }
            return results;
        }

        /// <summary>
        /// This is a lazy iterator, so each enumeration of the result repeats the filtering,
        /// including the IsValidCalendar checks.
        /// </summary>
        private static IEnumerable<KeyValuePair<uint, string>> EnumInternalCalendarInfo(uint Locale, uint Calendar, uint CalType)
        {
            // Enumerate our internal calendar descriptions
            foreach (var calendarDesc in CalendarDesc)
            {
                // Determine if this calendar is valid
                if (IsValidCalendar(calendarDesc.Calendar, CAL_INSTALLED))
                {
                    // Determine if we have additional calendar information to enumerate
                    if (((CalType != CalendarInfo.CAL_ICALINTVALUE) &&
                        (CalType != CalendarInfo.CAL_SCALNAME)) ||
                        (!String.IsNullOrWhiteSpace(calendarDesc.Text)))
                    {
                        // Determine if our calendar locale matches that of the calendar provided
                        if ((Locale == uint.MaxValue) ||
                            (calendarDesc.Locale == 0) ||
                            (calendarDesc.Locale == Locale))
                        {
                            // Determine if our calendar desc matches that of the calendar provided
                            if ((Calendar == uint.MaxValue) ||
                                (calendarDesc.Calendar == Calendar))
                            {
                                // Determine the type of calendar information we want
                                switch (CalType)
                                {
                                    // The value is the calendar id in decimal, which
                                    // StringToCalendar parses back.
                                    case CAL_ICALINTVALUE: // calendar type
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, calendarDesc.Calendar.ToString());
                                        break;

                                    // Sample of the calendar
                                    case CAL_SCALNAME:
                                        // The filter above already guarantees that Text is
                                        // non-blank here.
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, calendarDesc.Text);
                                        break;

                                    // A null table entry becomes an empty string, so callers never
                                    // get null for the era and name fields.
                                    case CAL_SERASTRING:	// Era string (e.g. "CE")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszEraString) ? calendarDesc.pszEraString : string.Empty));
                                        break;

                                    case CAL_SALTERASTRING:		// Alternate Era string (e.g. JPN: "㍻" for "平成")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszAltEraString) ? calendarDesc.pszAltEraString : string.Empty));
                                        break;

                                    case CAL_SENGERASTRING:		// English Era string (e.g. JPN: "Heisei" for "平成")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszEngEraString) ? calendarDesc.pszEngEraString : string.Empty));
                                        break;

                                    case CAL_SALTENGERASTRING:	// Alternate English Era string (e.g. JPN: "H" for "平成")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszAltEngEraString) ? calendarDesc.pszAltEngEraString : string.Empty));
                                        break;

                                    case CAL_SYEARSTRING:		// Year string (e.g. JPN: "年")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszYearString) ? calendarDesc.pszYearString : string.Empty));
                                        break;

                                    case CAL_SMONTHSTRING:		// Month string (e.g. JPN: "月")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszMonthString) ? calendarDesc.pszMonthString : string.Empty));
                                        break;

                                    case CAL_SDAYSTRING:		// Day string (e.g. JPN: "日")
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, (!String.IsNullOrEmpty(calendarDesc.pszDayString) ? calendarDesc.pszDayString : string.Empty));
                                        break;

                                    // Only the single offset is returned as text, for example
                                    // "-1988" for Heisei. No ending year is given.
                                    case CAL_IYEAROFFSETRANGE:	// Starting and ending year of this calendar
                                        yield return new KeyValuePair<uint, string>(calendarDesc.Calendar, calendarDesc.iYearOffset.ToString());
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// There are up to four tries: the requested locale; the locale of the first table row for
        /// this calendar (1033 if there is none); Gregorian in the requested locale; and Gregorian
        /// for 1033.
        /// </summary>
        public static IEnumerable<KeyValuePair<uint, string>> GetCalendarInfo(uint Locale, uint Calendar, uint CalType)
        {
            var results = EnumCalendarInfo(Locale, Calendar, CalType);

            // Count() runs the query in full. Lazy internal results are enumerated again when the
            // caller reads them.
            if (results.Count() <= 0)
            {
                // Translate the information for a U.S. culture
                results = EnumCalendarInfo(CalendarDesc.Where(calendarDesc => calendarDesc.Calendar == Calendar).Select(calendarDesc => calendarDesc.Locale).DefaultIfEmpty(1033u /* United States */).FirstOrDefault(), Calendar, CalType);
            }

            if (results.Count() <= 0)
            {
                // Translate for a non localized culture
                results = EnumCalendarInfo(Locale, CAL_GREGORIAN, CalType);
            }

            if (results.Count() <= 0)
            {
                // Translate for a U.S. culture
                results = EnumCalendarInfo(1033 /* United States */, CAL_GREGORIAN, CalType);
            }

            // Return our results
            return results;
        }

        /// <summary>
        /// Throws on null or non-numeric input, with no fallback.
        /// </summary>
        public static int StringToCalendar(string calendarString)
        {
            // Convert the string to calendar
            return int.Parse(calendarString);
        }

        #endregion

    }
}
