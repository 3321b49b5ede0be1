using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ixrinia.Utilities;

/// <summary>
/// A date with the names of its locale, converted to and from text with the product's date
/// format tokens (case does not matter):
/// d, dd (day), ddd, dddd (day name), m, mm (month), mmm, mmmm (month name), y (day of year),
/// yy, yyyy (year), j, jj, jjj (day of year), q (quarter), w (weekday 1-7), ww (week),
/// g, gg (era). Any other character is a separator.
/// </summary>
public class LDate
{
    /// <summary>
    /// The first year a date can have.
    /// </summary>
    public const int MinYear = 100;

    public const int MaxYear = 9999;

    /// <summary>
    /// The max length of a string that represents a date
    /// </summary>
    public const int MaxDateLength = 81;

    private readonly uint m_Locale;
    private readonly uint m_Calendar;
    private readonly CultureInfo m_Culture;
    private int m_Year = MinYear;
    private int m_Month = 1;
    private int m_Day = 1;

    public LDate() : this(LocaleInfo.GetUserDefaultLCID(), CalendarInfo.GetUserDefaultCALID())
    {
    }

    public LDate(uint locale, uint calendar)
    {
        m_Locale = locale;
        m_Calendar = calendar;
        try
        {
            m_Culture = locale == LocaleInfo.LOCALE_USER_DEFAULT ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo((int)locale);
        }
        catch (ArgumentException)
        {
            m_Culture = CultureInfo.CurrentCulture;
        }
    }

    #region names

    private DateTimeFormatInfo Format => m_Culture.DateTimeFormat;

    /// <summary>
    /// Day names, Sunday first (index <see cref="GetWeekDay"/>).
    /// </summary>
    public IList<string> LongDayNames => Format.DayNames;

    public IList<string> ShortDayNames => Format.AbbreviatedDayNames;

    /// <summary>
    /// Month names, January first.
    /// </summary>
    public IList<string> LongMonthNames => Format.MonthNames;

    public IList<string> ShortMonthNames => Format.AbbreviatedMonthNames;

    public string DateSeperator => Format.DateSeparator;

    #endregion

    #region value

    public void SetDate(int year, int month, int day)
    {
        m_Year = year;
        m_Month = month;
        m_Day = day;
    }

    /// <summary>
    /// Returns whether the stored parts make a valid date.
    /// </summary>
    public bool GetDate(out int year, out int month, out int day)
    {
        year = m_Year;
        month = m_Month;
        day = m_Day;
        return IsValidDate(year, month, day);
    }

    public int GetYear() => m_Year;

    public int GetMonth() => m_Month;

    public int GetDay() => m_Day;

    private System.DateTime Value => IsValidDate(m_Year, m_Month, m_Day) ? new System.DateTime(m_Year, m_Month, m_Day) : new System.DateTime(MinYear, 1, 1);

    /// <summary>
    /// 0 for Sunday to 6 for Saturday.
    /// </summary>
    public int GetWeekDay() => (int)Value.DayOfWeek;

    /// <summary>
    /// The day of the year, 1 for January 1.
    /// </summary>
    public int GetJulian() => Value.DayOfYear;

    public int GetQuarter() => (Value.Month - 1) / 3 + 1;

    /// <summary>
    /// The week of the year by the locale's first day of week; the week of January 1 is 1.
    /// </summary>
    public int GetWeek() => Format.Calendar.GetWeekOfYear(Value, CalendarWeekRule.FirstDay, Format.FirstDayOfWeek);

    public static bool IsValidDate(int year, int month, int day)
    {
        return year >= 1 && year <= MaxYear && month >= 1 && month <= 12 && day >= 1 && day <= System.DateTime.DaysInMonth(year, month);
    }

    /// <summary>
    /// The era of the year in this date's calendar: the number to add to a Gregorian year to
    /// get the era year, and the era's long and short names (empty for the Gregorian calendar).
    /// </summary>
    public void GetEraInfo(int year, out int yearOffset, out string eraNames, out string eraShortNames)
    {
        yearOffset = 0;
        eraNames = string.Empty;
        eraShortNames = string.Empty;
        var calendar = EraCalendar();
        if (calendar == null)
        {
            return;
        }

        var date = IsValidDate(year, m_Month, m_Day) ? new System.DateTime(year, m_Month, m_Day) : new System.DateTime(Math.Max(1, Math.Min(year, MaxYear)), 7, 1);
        if (date < calendar.MinSupportedDateTime || date > calendar.MaxSupportedDateTime)
        {
            return;
        }

        yearOffset = calendar.GetYear(date) - year;
        var era = calendar.GetEra(date);
        var format = (DateTimeFormatInfo)Format.Clone();
        try
        {
            format.Calendar = calendar;
            eraNames = format.GetEraName(era);
            eraShortNames = format.GetAbbreviatedEraName(era);
        }
        catch (ArgumentException)
        {
        }
    }

    private Calendar EraCalendar()
    {
        switch ((int)m_Calendar)
        {
            case CalendarInfo.CAL_JAPAN: return new JapaneseCalendar();
            case CalendarInfo.CAL_TAIWAN: return new TaiwanCalendar();
            case CalendarInfo.CAL_KOREA: return new KoreanCalendar();
            case CalendarInfo.CAL_THAI: return new ThaiBuddhistCalendar();
            default: return null;
        }
    }

    #endregion

    #region format tokens

    private enum TokenKind
    {
        Literal,
        Day,
        DayName,
        Month,
        MonthName,
        Year,
        Julian,
        Quarter,
        Week,
        WeekDay,
        Era,
    }

    private struct Token
    {
        public TokenKind Kind;
        public int Width;
        public string Text;
    }

    private static List<Token> Tokenize(string format)
    {
        var tokens = new List<Token>();
        int i = 0;
        while (i < format.Length)
        {
            var c = char.ToLowerInvariant(format[i]);
            int run = 1;
            while (i + run < format.Length && char.ToLowerInvariant(format[i + run]) == c)
            {
                run++;
            }

            TokenKind kind;
            switch (c)
            {
                case 'd': kind = run >= 3 ? TokenKind.DayName : TokenKind.Day; run = Math.Min(run, 4); break;
                case 'm': kind = run >= 3 ? TokenKind.MonthName : TokenKind.Month; run = Math.Min(run, 4); break;
                case 'y': kind = run == 1 ? TokenKind.Julian : TokenKind.Year; run = run >= 3 ? 4 : run; break;
                case 'j': kind = TokenKind.Julian; run = Math.Min(run, 3); break;
                case 'q': kind = TokenKind.Quarter; run = 1; break;
                case 'w': kind = run >= 2 ? TokenKind.Week : TokenKind.WeekDay; run = Math.Min(run, 2); break;
                case 'g': kind = TokenKind.Era; run = Math.Min(run, 2); break;
                default:
                    tokens.Add(new Token { Kind = TokenKind.Literal, Width = 1, Text = format[i].ToString() });
                    i++;
                    continue;
            }

            tokens.Add(new Token { Kind = kind, Width = run, Text = format.Substring(i, run) });
            i += run;
        }

        return tokens;
    }

    private string DefaultFormat()
    {
        string format = null;
        if (LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_SSHORTDATE, out format, MaxDateLength) == 0 || string.IsNullOrEmpty(format))
        {
            format = "mm/dd/yyyy";
        }

        return format.Replace('M', 'm');
    }

    #endregion

    #region conversion

    /// <summary>
    /// Writes the date with the format (the locale's short date format when null). Returns
    /// Invalid, with an empty text, for a date that does not exist or a text longer than
    /// <paramref name="cbSize"/> - 1.
    /// </summary>
    public DateResult DateToString(int nYear, int nMonth, int nDay, string pszFormat, out string pszDate, int cbSize = MaxDateLength)
    {
        pszDate = string.Empty;
        if (!IsValidDate(nYear, nMonth, nDay))
        {
            return DateResult.Invalid;
        }

        var date = new LDate(m_Locale, m_Calendar);
        date.SetDate(nYear, nMonth, nDay);
        date.GetEraInfo(nYear, out var yearOffset, out var eraName, out var eraShortName);
        var year = nYear + yearOffset;

        var builder = new StringBuilder();
        foreach (var token in Tokenize(pszFormat ?? DefaultFormat()))
        {
            switch (token.Kind)
            {
                case TokenKind.Literal: builder.Append(token.Text); break;
                case TokenKind.Day: builder.Append(token.Width == 2 ? nDay.ToString("D2") : nDay.ToString()); break;
                case TokenKind.DayName: builder.Append(token.Width == 4 ? date.LongDayNames[date.GetWeekDay()] : date.ShortDayNames[date.GetWeekDay()]); break;
                case TokenKind.Month: builder.Append(token.Width == 2 ? nMonth.ToString("D2") : nMonth.ToString()); break;
                case TokenKind.MonthName: builder.Append(token.Width == 4 ? date.LongMonthNames[nMonth - 1] : date.ShortMonthNames[nMonth - 1]); break;
                case TokenKind.Year: builder.Append(token.Width == 2 ? (year % 100).ToString("D2") : year.ToString("D4")); break;
                case TokenKind.Julian: builder.Append(date.GetJulian().ToString("D" + token.Width)); break;
                case TokenKind.Quarter: builder.Append(date.GetQuarter()); break;
                case TokenKind.Week: builder.Append(date.GetWeek()); break;
                case TokenKind.WeekDay: builder.Append(date.GetWeekDay() + 1); break;
                case TokenKind.Era: builder.Append(token.Width == 2 ? eraName : eraShortName); break;
            }
        }

        if (cbSize > 0 && builder.Length >= cbSize)
        {
            return DateResult.Invalid;
        }

        pszDate = builder.ToString();
        return DateResult.Ok;
    }

    /// <summary>
    /// Reads a date written in the format (the locale's short date format when null). Any
    /// separator in the text matches a separator of the format, and separators may be left out
    /// between numbers. <paramref name="pszAutoFormat"/> is the format the text was actually
    /// written in (for example "d-m-yy" for "1-2-24" read with "dd/mm/yyyy").
    /// Returns Ok, SuccessTwoDigitYear when a four-digit year was given with two digits,
    /// WarningBadValues when the day or month is out of range, Invalid when the text does not
    /// fit the format, or Error for an empty text.
    /// </summary>
    public DateResult StringToDate(string pszDate, string pszFormat, out int pnYear, out int pnMonth, out int pnDay, out string pszAutoFormat)
    {
        var today = System.DateTime.Today;
        pnYear = today.Year;
        pnMonth = today.Month;
        pnDay = 1;
        pszAutoFormat = pszFormat;
        if (string.IsNullOrWhiteSpace(pszDate))
        {
            return DateResult.Error;
        }

        var tokens = Tokenize(pszFormat ?? DefaultFormat());
        var text = pszDate.Trim();
        var auto = new StringBuilder();
        var pos = 0;
        var julian = 0;
        var twoDigitYear = false;
        var hasDay = false;

        for (int t = 0; t < tokens.Count; t++)
        {
            var token = tokens[t];
            var nextIsNumber = t + 1 < tokens.Count && tokens[t + 1].Kind != TokenKind.Literal;
            switch (token.Kind)
            {
                case TokenKind.Literal:
                    if (pos < text.Length && !char.IsLetterOrDigit(text[pos]))
                    {
                        auto.Append(text[pos]);
                        pos++;
                    }
                    else if (pos < text.Length && char.IsLetter(text[pos]) && !char.IsLetterOrDigit(token.Text[0]))
                    {
                        return DateResult.Invalid;
                    }

                    break;
                case TokenKind.Day:
                case TokenKind.Month:
                case TokenKind.Year:
                case TokenKind.Julian:
                case TokenKind.Quarter:
                case TokenKind.Week:
                case TokenKind.WeekDay:
                {
                    var maxDigits = token.Kind == TokenKind.Year ? (nextIsNumber ? token.Width : 4)
                        : token.Kind == TokenKind.Julian ? 3 : token.Kind == TokenKind.Quarter || token.Kind == TokenKind.WeekDay ? 1 : 2;
                    var start = pos;
                    while (pos < text.Length && pos - start < maxDigits && char.IsDigit(text[pos]))
                    {
                        pos++;
                    }

                    if (pos == start)
                    {
                        return DateResult.Invalid;
                    }

                    var digits = pos - start;
                    var number = int.Parse(text.Substring(start, digits), CultureInfo.InvariantCulture);
                    switch (token.Kind)
                    {
                        case TokenKind.Day:
                            pnDay = number;
                            hasDay = true;
                            auto.Append(digits == 2 ? "dd" : "d");
                            break;
                        case TokenKind.Month:
                            pnMonth = number;
                            auto.Append(digits == 2 ? "mm" : "m");
                            break;
                        case TokenKind.Year:
                            if (digits <= 2)
                            {
                                number = m_Culture.Calendar.ToFourDigitYear(number);
                                twoDigitYear = token.Width != 2;
                                auto.Append("yy");
                            }
                            else
                            {
                                auto.Append("yyyy");
                            }

                            pnYear = number;
                            break;
                        case TokenKind.Julian:
                            julian = number;
                            auto.Append(token.Text);
                            break;
                        default:
                            auto.Append(token.Text);
                            break;
                    }

                    break;
                }
                case TokenKind.MonthName:
                case TokenKind.DayName:
                case TokenKind.Era:
                {
                    var start = pos;
                    while (pos < text.Length && (char.IsLetter(text[pos]) || text[pos] == '.'))
                    {
                        pos++;
                    }

                    if (pos == start)
                    {
                        return DateResult.Invalid;
                    }

                    if (token.Kind == TokenKind.MonthName)
                    {
                        var month = FindMonth(text.Substring(start, pos - start).TrimEnd('.'));
                        if (month == 0)
                        {
                            return DateResult.Invalid;
                        }

                        pnMonth = month;
                    }

                    auto.Append(token.Text);
                    break;
                }
            }
        }

        if (pos < text.Length)
        {
            return DateResult.Invalid;
        }

        pszAutoFormat = auto.ToString();
        if (julian > 0 && !hasDay)
        {
            if (julian > (System.DateTime.IsLeapYear(pnYear) ? 366 : 365))
            {
                return DateResult.WarningBadValues;
            }

            var date = new System.DateTime(pnYear, 1, 1).AddDays(julian - 1);
            pnMonth = date.Month;
            pnDay = date.Day;
        }

        if (!IsValidDate(pnYear, pnMonth, pnDay))
        {
            return DateResult.WarningBadValues;
        }

        return twoDigitYear ? DateResult.SuccessTwoDigitYear : DateResult.Ok;
    }

    private int FindMonth(string name)
    {
        for (int i = 0; i < 12; i++)
        {
            if (string.Equals(LongMonthNames[i], name, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(ShortMonthNames[i], name, StringComparison.CurrentCultureIgnoreCase) ||
                (name.Length >= 3 && LongMonthNames[i].StartsWith(name, StringComparison.CurrentCultureIgnoreCase)))
            {
                return i + 1;
            }
        }

        return 0;
    }

    #endregion
}
