/*
 * Builds, once per process, the lists that locale and regional settings offer. Instance creates
 * the single LocaleList on its first call. The constructor fills Locales with a catch-all entry,
 * then one group entry per language, then the specific locales. It also gathers one Calendar per
 * calendar id and derives each format and symbol list from the specific locales alone.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A calendar offered in lists: its calendar id (CAL_*) and its sample text.
    /// </summary>
    public class Calendar
    {
        /// <summary>
        /// Pairs the text shown in a list with its numeric id; ToString returns DisplayName, so
        /// list controls show the text.
        /// </summary>
        public Calendar(string displayName, int id)
        {
            DisplayName = displayName;
            Id = id;
        }

        public override string ToString() => DisplayName;

        public readonly string DisplayName;
        public readonly int Id;
    }

    /// <summary>
    /// The locales and the regional choices (calendars, date and numeric formats, symbols) that
    /// connection and screen settings offer. Built once, on first use.
    /// </summary>
    public class LocaleList
    {
        private static LocaleList s_instance;

        public static LocaleList Instance() => s_instance ?? (s_instance = new LocaleList());

        private LocaleList()
        {
            // "All Locales" and one "(All)" entry per language stand for groups of locales; then
            // every specific locale, by name.
            Locales = new List<Locale> { new Locale("All Locales", Locale.AllLocales) };
            Locales.AddRange(CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .Where(culture => culture.LCID != LocaleInfo.LOCALE_INVARIANT && culture.LCID < 0x400)
                .Select(culture => new Locale(culture.EnglishName + " (All)", (uint)culture.LCID))
                .OrderBy(locale => locale.DisplayName));
            // Each LCID is kept once even where several cultures carry it, each description comes
            // from LocaleInfo.GetLocaleDescription, and the list is then sorted by that text.
            var specific = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture => (uint)culture.LCID)
                .Where(lcid => lcid != LocaleInfo.LOCALE_USER_DEFAULT && lcid != 0x1000)
                .Distinct()
                .Select(lcid => new Locale(LocaleInfo.GetLocaleDescription(lcid), lcid))
                .OrderBy(locale => locale.DisplayName)
                .ToList();
            Locales.AddRange(specific);

            // Entries are grouped by calendar id and the first name seen for an id is used, so a
            // calendar listed for many locales appears only once.
            Calendars = CalendarInfo.EnumCalendarInfo(CalendarInfo.ENUM_ALL_LOCALES, CalendarInfo.ENUM_ALL_CALENDARS, CalendarInfo.CAL_SCALNAME)
                .GroupBy(entry => entry.Key)
                .Select(group => new Calendar(group.First().Value, (int)group.Key))
                .ToList();
            // Only the specific locales feed these lists; the group entries and the catch-all
            // entry add nothing to them.
            DateFormats = Distinct(specific.Select(locale => locale.DefaultDateFormat));
            NumericFormats = Distinct(specific.Select(locale => locale.DefaultNumericFormat));
            DecimalSymbols = Distinct(specific.Select(locale => locale.DefaultDecimalSymbol));
            CurrencySymbols = Distinct(specific.Select(locale => locale.DefaultCurrencySymbol));
            ThousandsSymbols = Distinct(specific.Select(locale => locale.DefaultThousandsSymbol));
            NegativeSymbols = Distinct(specific.Select(locale => locale.DefaultNegativeSymbol));
        }

        public List<Locale> Locales { get; }

        public List<Calendar> Calendars { get; }

        public List<string> DateFormats { get; }

        public List<string> NumericFormats { get; }

        public List<string> DecimalSymbols { get; }

        public List<string> CurrencySymbols { get; }

        public List<string> ThousandsSymbols { get; }

        public List<string> NegativeSymbols { get; }

        private static List<string> Distinct(IEnumerable<string> values)
        {
            // Drops null and empty values, removes duplicates and sorts the rest; for example "b",
            // "", "a", "b" gives "a", "b".
            return values.Where(value => !string.IsNullOrEmpty(value)).Distinct().OrderBy(value => value).ToList();
        }
    }
}
