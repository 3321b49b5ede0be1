using System;

namespace ixrinia.Utilities
{
    /// <summary>
    /// The regional settings of a host session: the Windows locale, the client (ANSI) and host
    /// (EBCDIC) code pages, the calendar and the date and number formats. Built from a locale, then
    /// changed setting by setting with the Update methods.
    /// </summary>
    public struct RegionInfo
    {
        public uint Locale;
        public short ClientCodePage;
        public short HostCodePage;
        public short Calendar;
        public string DateFormat;
        public string NumericFormat;
        public string Currency;
        public string Decimal;
        public string Thousand;
        public string Negative;

        /// <summary>
        /// The settings of the user's default locale.
        /// </summary>
        public RegionInfo() : this(LocaleInfo.GetUserDefaultLCID())
        {
        }

        /// <summary>
        /// The defaults of the locale: its ANSI code page, the EBCDIC code page that goes with
        /// it, its calendar and formats.
        /// </summary>
        public RegionInfo(uint locale)
        {
            Locale = locale;
            ClientCodePage = (short)ReadNumber(locale, LocaleInfo.LOCALE_IDEFAULTANSICODEPAGE, 1252);
            HostCodePage = (short)CodePage.GetDefaultECP(ClientCodePage);
            Calendar = (short)ReadNumber(locale, LocaleInfo.LOCALE_ICALENDARTYPE, CalendarInfo.CAL_GREGORIAN);
            DateFormat = Read(locale, LocaleInfo.LOCALE_SSHORTDATE).Replace('M', 'm');
            NumericFormat = Read(locale, LocaleInfo.LOCALE_SNUMERICFORMAT);
            Currency = Read(locale, LocaleInfo.LOCALE_SCURRENCY);
            Decimal = Read(locale, LocaleInfo.LOCALE_SDECIMAL);
            Thousand = Read(locale, LocaleInfo.LOCALE_STHOUSAND);
            Negative = Read(locale, LocaleInfo.LOCALE_SNEGATIVESIGN);
        }

        private static string Read(uint locale, uint lcType)
        {
            return LocaleInfo.GetLocaleInfo(locale, lcType, out var value, 128) == 0 || value == null ? string.Empty : value;
        }

        private static int ReadNumber(uint locale, uint lcType, int defaultValue)
        {
            return int.TryParse(Read(locale, lcType), out var number) && number != 0 ? number : defaultValue;
        }

        /// <summary>
        /// Takes over every default of the new locale.
        /// </summary>
        public static void UpdateLocale(ref RegionInfo info, uint locale)
        {
            info = new RegionInfo(locale);
        }

        public static RegionInfo UpdateLocale(RegionInfo info, uint locale)
        {
            UpdateLocale(ref info, locale);
            return info;
        }

        public static void UpdateClientCodePage(ref RegionInfo info, short codePage) => info.ClientCodePage = codePage;

        public static void UpdateHostCodePage(ref RegionInfo info, short codePage) => info.HostCodePage = codePage;

        public static void UpdateCalendar(ref RegionInfo info, short calendar) => info.Calendar = calendar;

        public static void UpdateDateFormat(ref RegionInfo info, string dateFormat) => info.DateFormat = dateFormat;

        public static void UpdateNumericFormat(ref RegionInfo info, string numericFormat) => info.NumericFormat = numericFormat;

        public static void UpdateCurrency(ref RegionInfo info, string currency) => info.Currency = currency;

        public static void UpdateDecimal(ref RegionInfo info, string decimalSymbol) => info.Decimal = decimalSymbol;

        public static void UpdateThousand(ref RegionInfo info, string thousandSymbol) => info.Thousand = thousandSymbol;

        public static void UpdateNegative(ref RegionInfo info, string negativeSymbol) => info.Negative = negativeSymbol;
    }
}
