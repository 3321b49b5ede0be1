/*
 * Wraps a numeric locale id and reads its settings through LocaleInfo and CalendarInfo on every
 * property access. Nothing is cached except the id and the display name. The static helpers
 * perform the lookups and turn a lookup that returns 0 into -1 for numbers or an empty string for
 * text. Equality and hashing depend only on the id. LOCALEENTRY groups one locale's ids, names and
 * code-page values with links to the previous and next entries.
 */
using System;
using System.Linq;

namespace ixrinia.Utilities
{
    public class Locale
    {
        #region Constructors

        public Locale(string displayName, uint lcid)
        {
            m_displayName = displayName;
            m_lcid = lcid;
        }

        /// <summary>
        /// m_lcid must be set before EnglishName is read, because that property looks up this id. A
        /// failed lookup leaves the display name empty.
        /// </summary>
        public Locale(uint lcid)
        {
            m_lcid = lcid;
            m_displayName = this.EnglishName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Uses the same validity check, with flag 1, as LDateTime's constructors.
        /// </summary>
        public static bool IsValidInstalledLocale(uint lcid) => LocaleInfo.IsValidLocale(lcid, 1);


        // Current display name
        public string DisplayName => m_displayName;


        // Locale name in English. This name keeps unchanged regardless of UI locale.
        public string EnglishName => Locale.GetDefaultEnglishName(m_lcid);


        // Locale name in English. This name keeps unchanged regardless of UI locale.
        // This is abbreviated English name.
        public string AbbreviatedEnglishName => Locale.GetDefaultAbbreviatedEnglishName(m_lcid);


        /// <summary>
        /// The unchecked cast lets ids above int.MaxValue become negative, for example 0x80000000
        /// becomes -2147483648, without an overflow exception.
        /// </summary>
        public int Id => unchecked((int)m_lcid);


        public int DefaultNlv => Locale.GetDefaultNlv(m_lcid);


        public int DefaultCodepage => Locale.GetDefaultCodepage(m_lcid);


        public int DefaultCalendar => Locale.GetDefaultCalendar(m_lcid);


        public string DefaultDateFormat => Locale.GetDefaultDateFormat(m_lcid);


        public string DefaultNumericFormat => Locale.GetDefaultNumericFormat(m_lcid);


        public string DefaultCurrencySymbol => Locale.GetDefaultCurrencySymbol(m_lcid);


        public string DefaultNegativeSymbol => Locale.GetDefaultNegativeSymbol(m_lcid);


        public string DefaultThousandsSymbol => Locale.GetDefaultThousandsSymbol(m_lcid);


        public string DefaultDecimalSymbol => Locale.GetDefaultDecimalSymbol(m_lcid);


        public uint LocaleGroup => LocaleInfo.GetLocaleGroup(m_lcid);


        public static uint UserDefaultLCID => LocaleInfo.GetUserDefaultLCID();


        public static uint AllLocales => LocaleInfo.MAKELCID(LocaleInfo.MAKELANGID(1023u, 63u), LocaleInfo.SORT_DEFAULT);

        #endregion

        #region Methods

        /// <summary>
        /// Reference equality is tested first, then type, then id. Two objects with different
        /// display names but the same id are therefore equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
                return true;

            if (!typeof(Locale).IsInstanceOfType(obj))
                return false;

            var locale = obj as Locale;
            if (locale == null)
                return false;

            return this.Id == locale.Id;
        }

        /// <summary>
        /// Uses the id as the hash, which stays consistent with Equals.
        /// </summary>
        public override int GetHashCode() => this.Id;

        /// <summary>
        /// Returns the display name, which is empty when the constructor's English-name lookup
        /// failed.
        /// </summary>
        public override string ToString() => m_displayName;

        #endregion

        #region Static Methods

        public static int GetDefaultNlv(uint lcid)
        {
            // Returns -1 on a failed lookup. Text that is not an integer makes int.Parse throw
            // FormatException.
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_INLV, out var Buffer, 128) == 0)
                return -1;

            return int.Parse(Buffer);
        }

        /// <summary>
        /// Win32's API GetLocaleInfo
        /// </summary>
        public static int GetDefaultCodepage(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_IDEFAULTEBCDICCODEPAGE, out var Buffer, 128) == 0)
                return -1;

            return int.Parse(Buffer);
        }


        /// <summary>
        /// Win32's API GetLocaleInfo
        /// </summary>
        public static int GetDefaultCalendar(uint lcid)
        {
            // Converts the locale's calendar-type string into a calendar id, returning -1 when the
            // lookup fails.
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_ICALENDARTYPE, out var pszBuffer, 128) == 0)
                return -1;

            return CalendarInfo.StringToCalendar(pszBuffer);
        }


        /// <summary>
        /// GetDefaultDateFormat
        /// </summary>
        public static string GetDefaultDateFormat(uint lcid)
        {
            // Unlike LDateTime.SetFormat, there is no fallback to the locale short-date pattern
            // when the calendar entry is empty, and month letters are not rewritten.
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_ICALENDARTYPE, out var Buffer, 128) == 0)
                return string.Empty;

            int calendarId = CalendarInfo.StringToCalendar(Buffer);

            return CalendarInfo.GetCalendarInfo(lcid, (uint)calendarId, CalendarInfo.CAL_SSHORTDATE).FirstOrDefault().Value;
        }


        /// <summary>
        /// GetDefaultNumericFormat
        /// </summary>
        public static string GetDefaultNumericFormat(uint lcid)
        {
            // All of the text helpers below follow the same pattern: a failed lookup returns an
            // empty string, otherwise the raw locale value is returned.
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_SNUMERICFORMAT, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }


        /// <summary>
        /// GetDefaultCurrencySymbol
        /// </summary>
        public static string GetDefaultCurrencySymbol(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_SCURRENCY, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }


        /// <summary>
        /// GetDefaultNegativeSymbol
        /// </summary>
        public static string GetDefaultNegativeSymbol(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_SNEGATIVESIGN, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }


        /// <summary>
        /// GetDefaultThousandsSymbol
        /// </summary>
        public static string GetDefaultThousandsSymbol(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_STHOUSAND, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }


        /// <summary>
        /// GetDefaultDecimalSymbol
        /// </summary>
        public static string GetDefaultDecimalSymbol(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_SDECIMAL, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }


        /// <summary>
        /// GetDefaultEnglishName
        /// </summary>
        public static string GetDefaultEnglishName(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_SENGLANGUAGE, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }


        /// <summary>
        /// GetDefaultAbbreviatedEnglishName
        /// </summary>
        public static string GetDefaultAbbreviatedEnglishName(uint lcid)
        {
            if (LocaleInfo.GetLocaleInfo(lcid, LocaleInfo.LOCALE_SABBREVLANGNAME, out var pszBuffer, 128) == 0)
                return string.Empty;

            return pszBuffer;
        }

        #endregion

        #region Member Variables

        private string m_displayName;
        private uint m_lcid;

        #endregion
    }

    #region Auxiliary Data Structures

    /// <summary>
    /// A node in a doubly linked list of locale entries, chained through pNext and pPrev.
    /// </summary>
    internal class LOCALEENTRY
    {
        public uint Locale;
        public ushort PrimaryLangId;
        public ushort SubLangId;

        public string pszLang;
        public string pszCountry;
        public string pszDesc;

        public int iEBCDICCP;
        public int iNLV;

        public LOCALEENTRY pNext;
        public LOCALEENTRY pPrev;
    }

    #endregion
}
