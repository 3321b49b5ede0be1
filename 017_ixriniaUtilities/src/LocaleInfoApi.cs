/*
 * Answers Win32-style locale queries from .NET CultureInfo data. Each query first resolves the
 * LCID through TryGetCulture, which maps 0 and the user default to the current culture and the
 * system default to the installed UI culture. GetLocaleInfo then clears the flag bits and asks
 * GetValue for the text of the LCTYPE. GetValue reads the culture's date, number, text and region
 * data, and answers the two product-specific types from the s_Nlvs table and the number
 * separators. A null from GetValue, like an unknown LCID, makes the call return 0; the bit helpers
 * only split and join LCID fields.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Locale information in the form of the Win32 GetLocaleInfo family (LCIDs and LCTYPE
    /// numbers), answered from the .NET culture data so that it works the same everywhere. Two
    /// product-specific LCTYPEs give a locale's default NLV and numeric format.
    /// </summary>
    public static class LocaleInfo
    {
        #region constants

        /// <summary>
        /// Pseudo-LCIDs: TryGetCulture treats 0x0400 like 0 as the current culture and 0x0800 as
        /// the installed UI culture, while 0x007F has no case there and goes to GetCultureInfo as a
        /// plain number.
        /// </summary>
        public const uint LOCALE_USER_DEFAULT = 0x0400;
        public const uint LOCALE_SYSTEM_DEFAULT = 0x0800;
        public const uint LOCALE_INVARIANT = 0x007F;
        public const uint SORT_DEFAULT = 0x0;

        /// <summary>
        /// Flag bits that may be ORed into an LCTYPE; GetLocaleInfo clears all three before the
        /// lookup, so they change nothing and numbers still come back as text.
        /// </summary>
        public const uint LOCALE_NOUSEROVERRIDE = 0x80000000;
        public const uint LOCALE_USE_CP_ACP = 0x40000000;
        public const uint LOCALE_RETURN_NUMBER = 0x20000000;

        /// <summary>
        /// Each LCTYPE is also offered as a uint constant with the same value as its LCType member,
        /// for callers that pass plain numbers.
        /// </summary>
        public const uint LOCALE_ILANGUAGE = (uint)LCType.LOCALE_ILANGUAGE;
        public const uint LOCALE_SLANGUAGE = (uint)LCType.LOCALE_SLANGUAGE;
        public const uint LOCALE_SENGLANGUAGE = (uint)LCType.LOCALE_SENGLANGUAGE;
        public const uint LOCALE_SABBREVLANGNAME = (uint)LCType.LOCALE_SABBREVLANGNAME;
        public const uint LOCALE_SNATIVELANGNAME = (uint)LCType.LOCALE_SNATIVELANGNAME;
        public const uint LOCALE_SCOUNTRY = (uint)LCType.LOCALE_SCOUNTRY;
        public const uint LOCALE_SENGCOUNTRY = (uint)LCType.LOCALE_SENGCOUNTRY;
        public const uint LOCALE_SABBREVCTRYNAME = (uint)LCType.LOCALE_SABBREVCTRYNAME;
        public const uint LOCALE_IDEFAULTCODEPAGE = (uint)LCType.LOCALE_IDEFAULTCODEPAGE;
        public const uint LOCALE_IDEFAULTANSICODEPAGE = (uint)LCType.LOCALE_IDEFAULTANSICODEPAGE;
        public const uint LOCALE_IDEFAULTEBCDICCODEPAGE = (uint)LCType.LOCALE_IDEFAULTEBCDICCODEPAGE;
        public const uint LOCALE_SLIST = (uint)LCType.LOCALE_SLIST;
        public const uint LOCALE_SDECIMAL = (uint)LCType.LOCALE_SDECIMAL;
        public const uint LOCALE_STHOUSAND = (uint)LCType.LOCALE_STHOUSAND;
        public const uint LOCALE_SCURRENCY = (uint)LCType.LOCALE_SCURRENCY;
        public const uint LOCALE_SDATE = (uint)LCType.LOCALE_SDATE;
        public const uint LOCALE_STIME = (uint)LCType.LOCALE_STIME;
        public const uint LOCALE_SSHORTDATE = (uint)LCType.LOCALE_SSHORTDATE;
        public const uint LOCALE_SLONGDATE = (uint)LCType.LOCALE_SLONGDATE;
        public const uint LOCALE_STIMEFORMAT = (uint)LCType.LOCALE_STIMEFORMAT;
        public const uint LOCALE_IDATE = (uint)LCType.LOCALE_IDATE;
        public const uint LOCALE_S1159 = (uint)LCType.LOCALE_S1159;
        public const uint LOCALE_S2359 = (uint)LCType.LOCALE_S2359;
        public const uint LOCALE_ICALENDARTYPE = (uint)LCType.LOCALE_ICALENDARTYPE;
        public const uint LOCALE_IFIRSTDAYOFWEEK = (uint)LCType.LOCALE_IFIRSTDAYOFWEEK;
        public const uint LOCALE_SPOSITIVESIGN = (uint)LCType.LOCALE_SPOSITIVESIGN;
        public const uint LOCALE_SNEGATIVESIGN = (uint)LCType.LOCALE_SNEGATIVESIGN;
        public const uint LOCALE_SISO639LANGNAME = (uint)LCType.LOCALE_SISO639LANGNAME;
        public const uint LOCALE_SISO3166CTRYNAME = (uint)LCType.LOCALE_SISO3166CTRYNAME;
        public const uint LOCALE_SNAME = (uint)LCType.LOCALE_SNAME;
        public const uint LOCALE_INLV = (uint)LCType.LOCALE_INLV;
        public const uint LOCALE_SNUMERICFORMAT = (uint)LCType.LOCALE_SNUMERICFORMAT;

        #endregion

        /// <summary>
        /// Per ANSI code page: a locale, the host EBCDIC CCSID and the NLV to use when the
        /// locale of the machine cannot be matched.
        /// </summary>
        public static readonly FALLBACKLOCALEINFO[] FallbackLocaleInfo =
        {
            Fallback(1252, 0x0409, 37, 2924),
            Fallback(1250, 0x0405, 870, 2975),
            Fallback(1251, 0x0419, 1025, 2979),
            Fallback(1253, 0x0408, 875, 2957),
            Fallback(1254, 0x041F, 1026, 2956),
            Fallback(1255, 0x040D, 424, 2961),
            Fallback(1256, 0x0401, 420, 2954),
            Fallback(1257, 0x0425, 1122, 2902),
            Fallback(1258, 0x042A, 1130, 2905),
            Fallback(874, 0x041E, 838, 2972),
            Fallback(932, 0x0411, 930, 2962),
            Fallback(936, 0x0804, 935, 2989),
            Fallback(949, 0x0412, 933, 2986),
            Fallback(950, 0x0404, 937, 2987),
        };

        /// <summary>
        /// Builds one fallback entry: the code page goes to iACP, and the locale, EBCDIC code page
        /// and NLV go into the nested LOCALEINFO.
        /// </summary>
        private static FALLBACKLOCALEINFO Fallback(int acp, uint locale, int ebcdicCodePage, int nlv)
        {
            return new FALLBACKLOCALEINFO
            {
                iACP = acp,
                Info = new LOCALEINFO { Locale = locale, iEBCDICCP = ebcdicCodePage, iNLV = nlv },
            };
        }

        /// <summary>
        /// The NLV of a language (by culture name, then by two-letter language).
        /// </summary>
        private static readonly (string Name, int Nlv)[] s_Nlvs =
        {
            ("pt-BR", 2980), ("fr-CA", 2981), ("fr-BE", 2966), ("nl-BE", 2963), ("zh-TW", 2987), ("zh-HK", 2987),
            ("en", 2924), ("fr", 2928), ("de", 2929), ("it", 2932), ("es", 2931), ("pt", 2922), ("nl", 2923),
            ("fi", 2925), ("da", 2926), ("nb", 2933), ("nn", 2933), ("no", 2933), ("sv", 2937), ("is", 2958),
            ("ar", 2954), ("tr", 2956), ("el", 2957), ("he", 2961), ("ja", 2962), ("th", 2972), ("bg", 2974),
            ("cs", 2975), ("hu", 2976), ("pl", 2978), ("ru", 2979), ("ko", 2986), ("zh", 2989), ("ro", 2992),
            ("sk", 2994), ("sq", 2995), ("et", 2902), ("lt", 2903), ("lv", 2904), ("vi", 2905), ("sl", 2911),
            ("hr", 2912), ("mk", 2913), ("sr", 2914),
        };

        #region LCID helpers

        /// <summary>
        /// Reads the culture of the current thread, so a thread that changes CurrentCulture gets a
        /// different LCID.
        /// </summary>
        public static uint GetUserDefaultLCID()
        {
            return (uint)CultureInfo.CurrentCulture.LCID;
        }

        /// <summary>
        /// Uses the installed UI culture rather than the current one, so it does not follow changes
        /// to the thread's culture.
        /// </summary>
        public static uint GetSystemDefaultLCID()
        {
            return (uint)CultureInfo.InstalledUICulture.LCID;
        }

        /// <summary>
        /// Puts the sub-language at bit 10 and up and ORs the primary language into the low bits,
        /// e.g. (0x09, 0x01) gives (1 &lt;&lt; 10) | 9 = 0x0409; neither argument is masked, so the
        /// primary language must fit in 10 bits.
        /// </summary>
        public static uint MAKELANGID(uint primaryLanguage, uint subLanguage)
        {
            return (subLanguage << 10) | primaryLanguage;
        }

        /// <summary>
        /// The sort id goes to bits 16 and up and only the low 16 bits of the language id are kept,
        /// e.g. MAKELCID(0x0409, 0) = 0x0409.
        /// </summary>
        public static uint MAKELCID(uint languageId, uint sortId)
        {
            return (sortId << 16) | (languageId & 0xFFFF);
        }

        /// <summary>
        /// Drops the sort id by keeping the low 16 bits.
        /// </summary>
        public static uint LANGIDFROMLCID(uint lcid)
        {
            return lcid & 0xFFFF;
        }

        /// <summary>
        /// Low 10 bits, e.g. 0x0409 gives 0x09.
        /// </summary>
        public static uint PRIMARYLANGID(uint languageId)
        {
            return languageId & 0x3FF;
        }

        /// <summary>
        /// Bits 10 to 15, e.g. 0x0409 gives 1; higher bits are cleared first, so a full LCID with a
        /// sort id also works.
        /// </summary>
        public static uint SUBLANGID(uint languageId)
        {
            return (languageId & 0xFFFF) >> 10;
        }

        /// <summary>
        /// True when the locale is known (installed and supported are the same here).
        /// </summary>
        public static bool IsValidLocale(uint lcid, uint flags)
        {
            // The flags are ignored; a locale is valid exactly when TryGetCulture resolves it.
            return TryGetCulture(lcid, out _);
        }

        #endregion

        #region locale information

        /// <summary>
        /// Like Win32 GetLocaleInfo: returns the length of the text plus one, or 0 when the locale
        /// or LCTYPE is unknown or the text needs more than <paramref name="cchData"/> characters
        /// (with the terminator; 0 asks for the length only).
        /// </summary>
        public static int GetLocaleInfo(uint Locale, uint LCType, out string lpLCData, int cchData)
        {
            // Stays null unless the text fits, so a failed call or a length-only request (cchData
            // 0 or less) returns no text.
            lpLCData = null;
            if (!TryGetCulture(Locale, out var culture))
            {
                return 0;
            }

            // Flag bits are masked off first, so overrides are ignored and LOCALE_RETURN_NUMBER
            // still yields digits as text.
            var value = GetValue(culture, LCType & ~(LOCALE_NOUSEROVERRIDE | LOCALE_USE_CP_ACP | LOCALE_RETURN_NUMBER));
            // With the text ".": cchData 0 returns 2 and no text, cchData 1 returns 0 because 2 >
            // 1, and cchData 2 returns 2 with the text.
            if (value == null || (cchData > 0 && value.Length + 1 > cchData))
            {
                return 0;
            }

            if (cchData > 0)
            {
                lpLCData = value;
            }

            return value.Length + 1;
        }

        /// <summary>
        /// The Windows language group (LGRPID) of the locale, from its ANSI code page.
        /// </summary>
        public static uint GetLocaleGroup(uint lcid)
        {
            // An unknown LCID gives 0, a value no listed code page produces.
            if (!TryGetCulture(lcid, out var culture))
            {
                return 0;
            }

            // Every code page not listed falls into 15; e.g. a culture whose ANSI code page is
            // 1252 gives 1.
            switch (culture.TextInfo.ANSICodePage)
            {
                case 1252: return 1;
                case 1250: return 2;
                case 1257: return 3;
                case 1253: return 4;
                case 1251: return 5;
                case 1254: return 6;
                case 932: return 7;
                case 949: return 8;
                case 950: return 9;
                case 936: return 10;
                case 874: return 11;
                case 1255: return 12;
                case 1256: return 13;
                case 1258: return 14;
                default: return 15;
            }
        }

        /// <summary>
        /// The English description of the locale, for example "English (United States)".
        /// </summary>
        public static string GetLocaleDescription(uint lcid)
        {
            // Unknown LCIDs give an empty string, not null.
            return TryGetCulture(lcid, out var culture) ? culture.EnglishName : string.Empty;
        }

        /// <summary>
        /// Callers depend on the false result rather than an exception, and on culture being null
        /// whenever false is returned.
        /// </summary>
        internal static bool TryGetCulture(uint lcid, out CultureInfo culture)
        {
            culture = null;
            switch (lcid)
            {
                case LOCALE_USER_DEFAULT:
                case 0:
                    culture = CultureInfo.CurrentCulture;
                    return true;
                case LOCALE_SYSTEM_DEFAULT:
                    culture = CultureInfo.InstalledUICulture;
                    return true;
            }

            try
            {
                // GetCultureInfo throws CultureNotFoundException, a kind of ArgumentException, for
                // an LCID .NET does not know; that is turned into false.
                culture = CultureInfo.GetCultureInfo((int)lcid);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps one LCTYPE, already stripped of flag bits, to its text for the culture; null means
        /// the type is not handled or the culture has no such value, which GetLocaleInfo reports as
        /// 0.
        /// </summary>
        private static string GetValue(CultureInfo culture, uint lcType)
        {
            var format = culture.DateTimeFormat;
            var numbers = culture.NumberFormat;

            // The seven day-name LCTYPEs start at Monday, while .NET DayNames starts at Sunday, so
            // the offset is shifted by one modulo 7: offset 0 gives index 1 (Monday), offset 6
            // gives index 0 (Sunday).
            if (lcType >= (uint)LCType.LOCALE_SDAYNAME1 && lcType <= (uint)LCType.LOCALE_SDAYNAME1 + 6)
            {
                return format.DayNames[(lcType - (uint)LCType.LOCALE_SDAYNAME1 + 1) % 7];
            }

            // Same shift for the abbreviated day names, LCTYPEs 0x31 to 0x37.
            if (lcType >= (uint)LCType.LOCALE_SABBREVDAYNAME1 && lcType <= (uint)LCType.LOCALE_SABBREVDAYNAME1 + 6)
            {
                return format.AbbreviatedDayNames[(lcType - (uint)LCType.LOCALE_SABBREVDAYNAME1 + 1) % 7];
            }

            // The twelve month LCTYPEs map straight to MonthNames[0..11]; the thirteenth .NET
            // entry, used by 13-month calendars, is never reached.
            if (lcType >= (uint)LCType.LOCALE_SMONTHNAME1 && lcType <= (uint)LCType.LOCALE_SMONTHNAME1 + 11)
            {
                return format.MonthNames[lcType - (uint)LCType.LOCALE_SMONTHNAME1];
            }

            if (lcType >= (uint)LCType.LOCALE_SABBREVMONTHNAME1 && lcType <= (uint)LCType.LOCALE_SABBREVMONTHNAME1 + 11)
            {
                return format.AbbreviatedMonthNames[lcType - (uint)LCType.LOCALE_SABBREVMONTHNAME1];
            }

            // The day and month runs are handled above because the enum names only the first
            // member of each run.
            switch ((LCType)lcType)
            {
                case LCType.LOCALE_ILANGUAGE:
                    // Low 16 bits as four uppercase hex digits, e.g. LCID 0x0409 gives "0409".
                    return (culture.LCID & 0xFFFF).ToString("X4", CultureInfo.InvariantCulture);
                case LCType.LOCALE_SLANGUAGE:
                    return culture.DisplayName;
                case LCType.LOCALE_SENGLANGUAGE:
                    // A specific culture reports its parent's English name; neutral cultures, and
                    // cultures whose parent is the invariant culture, report their own.
                    return culture.IsNeutralCulture || culture.Parent == null || culture.Parent.Equals(CultureInfo.InvariantCulture)
                        ? culture.EnglishName
                        : culture.Parent.EnglishName;
                case LCType.LOCALE_SABBREVLANGNAME:
                    return culture.ThreeLetterWindowsLanguageName;
                case LCType.LOCALE_SNATIVELANGNAME:
                    return culture.NativeName;
                case LCType.LOCALE_SCOUNTRY:
                    // Region returns null for neutral and invariant cultures, so the region
                    // LCTYPEs then make GetLocaleInfo return 0.
                    return Region(culture)?.DisplayName;
                case LCType.LOCALE_SENGCOUNTRY:
                    return Region(culture)?.EnglishName;
                case LCType.LOCALE_SABBREVCTRYNAME:
                    return Region(culture)?.ThreeLetterWindowsRegionName;
                case LCType.LOCALE_SISO3166CTRYNAME:
                    return Region(culture)?.TwoLetterISORegionName;
                case LCType.LOCALE_SISO639LANGNAME:
                    return culture.TwoLetterISOLanguageName;
                case LCType.LOCALE_SNAME:
                    return culture.Name;
                case LCType.LOCALE_IDEFAULTCODEPAGE:
                    // Code pages and counts are formatted with the invariant culture, so the
                    // digits do not depend on the culture being asked about.
                    return culture.TextInfo.OEMCodePage.ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_IDEFAULTANSICODEPAGE:
                    return culture.TextInfo.ANSICodePage.ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_IDEFAULTMACCODEPAGE:
                    return culture.TextInfo.MacCodePage.ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_IDEFAULTEBCDICCODEPAGE:
                    return culture.TextInfo.EBCDICCodePage.ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_SLIST:
                    return culture.TextInfo.ListSeparator;
                case LCType.LOCALE_SDECIMAL:
                    return numbers.NumberDecimalSeparator;
                case LCType.LOCALE_STHOUSAND:
                    return numbers.NumberGroupSeparator;
                case LCType.LOCALE_IDIGITS:
                    return numbers.NumberDecimalDigits.ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_SCURRENCY:
                    return numbers.CurrencySymbol;
                case LCType.LOCALE_SINTLSYMBOL:
                    return Region(culture)?.ISOCurrencySymbol;
                case LCType.LOCALE_SMONDECIMALSEP:
                    return numbers.CurrencyDecimalSeparator;
                case LCType.LOCALE_SMONTHOUSANDSEP:
                    return numbers.CurrencyGroupSeparator;
                case LCType.LOCALE_ICURRDIGITS:
                    return numbers.CurrencyDecimalDigits.ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_SPOSITIVESIGN:
                    return numbers.PositiveSign;
                case LCType.LOCALE_SNEGATIVESIGN:
                    return numbers.NegativeSign;
                case LCType.LOCALE_SDATE:
                    return format.DateSeparator;
                case LCType.LOCALE_STIME:
                    return format.TimeSeparator;
                case LCType.LOCALE_SSHORTDATE:
                    return format.ShortDatePattern;
                case LCType.LOCALE_SLONGDATE:
                    return format.LongDatePattern;
                case LCType.LOCALE_STIMEFORMAT:
                    return format.LongTimePattern;
                case LCType.LOCALE_IDATE:
                    // Derived from the order of d, M and y in the short date pattern; see
                    // DateOrder.
                    return DateOrder(format.ShortDatePattern);
                case LCType.LOCALE_S1159:
                    return format.AMDesignator;
                case LCType.LOCALE_S2359:
                    return format.PMDesignator;
                case LCType.LOCALE_ICALENDARTYPE:
                    // CalendarId turns the .NET calendar object into a calendar number.
                    return CalendarId(culture.Calendar).ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_IFIRSTDAYOFWEEK:
                    // .NET counts Sunday as 0; adding 6 modulo 7 makes Monday 0 and Sunday 6, e.g.
                    // Monday (1) gives 7 % 7 = 0.
                    return (((int)format.FirstDayOfWeek + 6) % 7).ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_INLV:
                    // Looked up by culture name, then by language, with a default when neither
                    // matches; see Nlv.
                    return Nlv(culture).ToString(CultureInfo.InvariantCulture);
                case LCType.LOCALE_SNUMERICFORMAT:
                    // Builds a grouping pattern from the culture's separators, e.g. group ",",
                    // decimal "." and 2 digits give "#,##0.00"; with 0 digits the decimal part is
                    // left out, giving "#,##0".
                    return "#" + numbers.NumberGroupSeparator + "##0" +
                           (numbers.NumberDecimalDigits > 0 ? numbers.NumberDecimalSeparator + new string('0', numbers.NumberDecimalDigits) : string.Empty);
                default:
                    // Every LCTYPE without a case, including LOCALE_ICOUNTRY, gives null.
                    return null;
            }
        }

        /// <summary>
        /// Returns null instead of throwing: neutral cultures and the invariant LCID are not tried,
        /// and a name that RegionInfo rejects with ArgumentException is caught.
        /// </summary>
        private static System.Globalization.RegionInfo Region(CultureInfo culture)
        {
            try
            {
                return culture.IsNeutralCulture || culture.LCID == (int)LOCALE_INVARIANT ? null : new System.Globalization.RegionInfo(culture.Name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// 0 for month-day-year, 1 for day-month-year, 2 for year-month-day.
        /// </summary>
        private static string DateOrder(string pattern)
        {
            // IndexOf finds the first occurrence: "yyyy-MM-dd" gives year 0, month 5, day 8, so
            // "2"; "dd.MM.yyyy" has day 0 before month 3, so "1"; "M/d/yyyy" gives "0".
            var day = pattern.IndexOf('d');
            var month = pattern.IndexOf('M');
            var year = pattern.IndexOf('y');
            // The year counts as first when it comes before each of month and day that is present.
            if (year >= 0 && (year < month || month < 0) && (year < day || day < 0))
            {
                return "2";
            }

            // Anything else, including patterns without d or M, falls back to month-day-year.
            return day >= 0 && month >= 0 && day < month ? "1" : "0";
        }

        /// <summary>
        /// The calendar is tested against each class in turn; a calendar of a type with no case
        /// gets the Gregorian number.
        /// </summary>
        private static int CalendarId(Calendar calendar)
        {
            switch (calendar)
            {
                case GregorianCalendar gregorian:
                    // For the Gregorian calendar the number is the value of its
                    // GregorianCalendarTypes, so different Gregorian variants give different
                    // numbers.
                    return (int)gregorian.CalendarType;
                case JapaneseCalendar _:
                    return CalendarInfo.CAL_JAPAN;
                case TaiwanCalendar _:
                    return CalendarInfo.CAL_TAIWAN;
                case KoreanCalendar _:
                    return CalendarInfo.CAL_KOREA;
                case HijriCalendar _:
                    return CalendarInfo.CAL_HIJRI;
                case ThaiBuddhistCalendar _:
                    return CalendarInfo.CAL_THAI;
                case HebrewCalendar _:
                    return CalendarInfo.CAL_HEBREW;
                case UmAlQuraCalendar _:
                    return CalendarInfo.CAL_UMALQURA;
                default:
                    return CalendarInfo.CAL_GREGORIAN;
            }
        }

        private static int Nlv(CultureInfo culture)
        {
            // The exact culture name comes first, ignoring case, e.g. "fr-CA" gives 2981;
            // FirstOrDefault yields (null, 0) when nothing matches, which is why an NLV of 0 means
            // no match.
            var match = s_Nlvs.FirstOrDefault(entry => string.Equals(entry.Name, culture.Name, StringComparison.OrdinalIgnoreCase));
            if (match.Nlv == 0)
            {
                // Then the two-letter language, e.g. "fr-FR" has no entry of its own and gets the
                // "fr" value 2928.
                match = s_Nlvs.FirstOrDefault(entry => string.Equals(entry.Name, culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase));
            }

            // No match at all gives 2924, the same value as the "en" entry.
            return match.Nlv != 0 ? match.Nlv : 2924;
        }

        #endregion
    }

    /// <summary>
    /// The LCTYPE numbers of <see cref="LocaleInfo.GetLocaleInfo"/>.
    /// </summary>
    public enum LCType : uint
    {
        /// <summary>
        /// The public uint constants of LocaleInfo are cast from these members, so changing a
        /// number here changes both.
        /// </summary>
        LOCALE_ILANGUAGE = 0x00000001,
        LOCALE_SLANGUAGE = 0x00000002,
        LOCALE_SENGLANGUAGE = 0x00001001,
        LOCALE_SABBREVLANGNAME = 0x00000003,
        LOCALE_SNATIVELANGNAME = 0x00000004,
        LOCALE_ICOUNTRY = 0x00000005,
        LOCALE_SCOUNTRY = 0x00000006,
        LOCALE_SENGCOUNTRY = 0x00001002,
        LOCALE_SABBREVCTRYNAME = 0x00000007,
        LOCALE_IDEFAULTCODEPAGE = 0x0000000B,
        LOCALE_IDEFAULTANSICODEPAGE = 0x00001004,
        LOCALE_IDEFAULTMACCODEPAGE = 0x00001011,
        LOCALE_IDEFAULTEBCDICCODEPAGE = 0x00001012,
        LOCALE_SLIST = 0x0000000C,
        LOCALE_SDECIMAL = 0x0000000E,
        LOCALE_STHOUSAND = 0x0000000F,
        LOCALE_IDIGITS = 0x00000011,
        LOCALE_SCURRENCY = 0x00000014,
        LOCALE_SINTLSYMBOL = 0x00000015,
        LOCALE_SMONDECIMALSEP = 0x00000016,
        LOCALE_SMONTHOUSANDSEP = 0x00000017,
        LOCALE_ICURRDIGITS = 0x00000019,
        LOCALE_SDATE = 0x0000001D,
        LOCALE_STIME = 0x0000001E,
        LOCALE_SSHORTDATE = 0x0000001F,
        LOCALE_SLONGDATE = 0x00000020,
        LOCALE_STIMEFORMAT = 0x00001003,
        LOCALE_IDATE = 0x00000021,
        LOCALE_S1159 = 0x00000028,
        LOCALE_S2359 = 0x00000029,
        /// <summary>
        /// Only the first of each run of day and month names is named; GetValue accepts the next 6
        /// or 11 numbers by offset, so 0x2A to 0x30 are day names and 0x38 to 0x43 are month names.
        /// </summary>
        LOCALE_SDAYNAME1 = 0x0000002A,
        LOCALE_SABBREVDAYNAME1 = 0x00000031,
        LOCALE_SMONTHNAME1 = 0x00000038,
        LOCALE_SABBREVMONTHNAME1 = 0x00000044,
        LOCALE_SPOSITIVESIGN = 0x00000050,
        LOCALE_SNEGATIVESIGN = 0x00000051,
        LOCALE_ICALENDARTYPE = 0x00001009,
        LOCALE_IFIRSTDAYOFWEEK = 0x0000100C,
        LOCALE_SISO639LANGNAME = 0x00000059,
        LOCALE_SISO3166CTRYNAME = 0x0000005A,
        LOCALE_SNAME = 0x0000005C,

        /// <summary>The locale's default NLV (product-specific).</summary>
        LOCALE_INLV = 0x01000001,

        /// <summary>The locale's default numeric format (product-specific).</summary>
        LOCALE_SNUMERICFORMAT = 0x01000002,
    }

    /// <summary>
    /// The CALTYPE numbers of <see cref="CalendarInfo.GetCalendarInfo"/>.
    /// </summary>
    public enum CalendarInfoType : uint
    {
        /// <summary>
        /// Each member takes its number from the CalendarInfo constant of the same name, so the two
        /// cannot drift apart.
        /// </summary>
        CAL_ICALINTVALUE = CalendarInfo.CAL_ICALINTVALUE,
        CAL_SCALNAME = CalendarInfo.CAL_SCALNAME,
        CAL_IYEAROFFSETRANGE = CalendarInfo.CAL_IYEAROFFSETRANGE,
        CAL_SERASTRING = CalendarInfo.CAL_SERASTRING,
        CAL_SSHORTDATE = CalendarInfo.CAL_SSHORTDATE,
        CAL_SLONGDATE = CalendarInfo.CAL_SLONGDATE,

        /// <summary>The calendar's date format, as used for dates with times.</summary>
        ICALINFO = CAL_SSHORTDATE,
    }
}
