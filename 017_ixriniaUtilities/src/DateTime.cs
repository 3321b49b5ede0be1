/*
 * Wraps System.DateTime in a reference type with an optional culture, and formats and parses it
 * with its own pattern letters instead of .NET's. ToString(format) scans a pattern left to right,
 * tries longer tokens before shorter ones and appends the matching parts; in this scheme m is
 * month, n minute, lower-case h a 24-hour hour and upper-case H a 12-hour hour.
 * ConvertToDotNetFormatString maps these letters to .NET ones, and ConvertToParseFormat trims them
 * further for TryParseExact, with a culture-based TryParse as fallback. The Add methods return new
 * instances without the culture. Comparisons work on the wrapped value and accept null operands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Diagnostics;

namespace ixrinia.Utilities
{

    public class DateTime
    {
        /// <summary>
        /// Wrapped value. The parameterless, culture-only and failed string constructors leave it
        /// at tick 0, midnight on 0001-01-01.
        /// </summary>
        private System.DateTime m_DateTime;
        /// <summary>
        /// Null means the thread's current culture; the Culture getter fills it on first read,
        /// which also changes what Equals compares.
        /// </summary>
        private CultureInfo m_Culture;

        #region Constructors
        public DateTime()
        {
            m_DateTime = new System.DateTime(0);
            m_Culture = null;
        }

        public DateTime(CultureInfo culture)
        {
            m_DateTime = new System.DateTime(0);
            m_Culture = culture;
        }

        public DateTime(System.DateTime dt)
        {
            m_DateTime = dt;
            m_Culture = null;
        }

        public DateTime(System.DateTime dt, CultureInfo culture)
        {
            m_DateTime = dt;
            m_Culture = culture;
        }

        public DateTime(string str)
        {
            // Parses with the current culture. On failure TryParse leaves the field at its
            // default, so unparsable or null text gives tick 0 instead of an exception.
            System.DateTime.TryParse(str, out this.m_DateTime);
            this.m_Culture = null;
        }

        public DateTime(DateTime dt)
        {
            m_DateTime = dt.m_DateTime;
            m_Culture = dt.m_Culture;
        }
        #endregion

        #region static properties
        public static DateTime Now
        {
            get
            {
                // Local time with no culture attached; Culture resolves later from the reading
                // thread.
                return new DateTime(System.DateTime.Now);
            }
        }
        #endregion
        #region Public Properties
        public CultureInfo Culture
        {
            get
            {
                // The culture is fixed on first read, so later changes to the thread culture do
                // not affect this instance.
                if (m_Culture == null)
                {
                    m_Culture = Thread.CurrentThread.CurrentCulture;
                }
                return m_Culture;
            }
        }
        public System.DateTime Date
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Date;
            }
        }

        public int Day
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Day;
            }
        }

        public System.DayOfWeek DayOfWeek
        {
            [DebuggerStepThrough()]
            get
            {
                return (m_DateTime.DayOfWeek);
            }
        }

        public int DayOfYear
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.DayOfYear;
            }
        }

        public int Hour
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Hour;
            }
        }

        public DateTimeKind Kind
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Kind;
            }
        }

        public int Millisecond
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Millisecond;
            }
        }

        public int Minute
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Minute;
            }
        }

        public int Month
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Month;
            }
        }

        public int Quarter
        {
            get
            {
                // Months 1 to 3 give 1 and months 4 to 6 give 2; November gives (11-1)/3+1 = 4.
                return (m_DateTime.Month - 1) / 3 + 1;
            }
        }

        public int Second
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Second;
            }
        }

        public long Ticks
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Ticks;
            }
        }

        public int Week
        {
            [DebuggerStepThrough()]
            get
            {
                // Counts seven-day blocks from 1 January whatever the weekday: days 1 to 7 give 1,
                // day 8 gives 2, day 365 gives 53.
                return (this.m_DateTime.DayOfYear - 1) / 7 + 1;
            }
        }

        public int Year
        {
            [DebuggerStepThrough()]
            get
            {
                return m_DateTime.Year;
            }
        }

        #endregion

        #region Public methods

        public DateTime AddDays(double days)
        {
            return new DateTime(m_DateTime.AddDays(days));
        }

        public DateTime AddHours(double hours)
        {
            return new DateTime(m_DateTime.AddHours(hours));
        }

        public DateTime AddMilliseconds(double milliseconds)
        {
            return new DateTime(m_DateTime.AddMilliseconds(milliseconds));
        }

        public DateTime AddMinutes(double minutes)
        {
            return new DateTime(m_DateTime.AddMinutes(minutes));
        }

        public DateTime AddMonths(int months)
        {
            return new DateTime(m_DateTime.AddMonths(months));
        }

        public DateTime AddSeconds(double seconds)
        {
            return new DateTime(m_DateTime.AddSeconds(seconds));
        }

        public DateTime AddTicks(long ticks)
        {
            return new DateTime(m_DateTime.AddTicks(ticks));
        }

        public DateTime AddYears(int years)
        {
            return new DateTime(m_DateTime.AddYears(years));
        }

        public bool IsDaylightSavingTime()
        {
            return m_DateTime.IsDaylightSavingTime();
        }

        /// <summary>
        /// The format uses this class's letters and is converted by ConvertToParseFormat first. On
        /// failure dateTime stays null and false is returned. NoCurrentDateDefault makes text with
        /// only a time get the date 0001-01-01 instead of today.
        /// </summary>
        public static bool TryParse(string text, string format, out DateTime dateTime)
        {
            CultureInfo provider = Thread.CurrentThread.CurrentCulture;

            dateTime = null;

            string dateTimeParseFormat = ConvertToParseFormat(format);



            System.DateTime internalDateTime;
            bool success;

            success = System.DateTime.TryParseExact(
                text,
                dateTimeParseFormat,
                provider,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault,
                out internalDateTime);

            if (success == false)
            {
                // as a fallback, we try to use the current culture regional settings
                success = System.DateTime.TryParse(
                    text,
                    provider,
                    DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault,
                    out internalDateTime);

                if (success == false)
                {
                    return success;
                }
            }

            // The result carries no culture, even though the thread culture was used to parse it.
            dateTime = new DateTime(internalDateTime);

            return true;
        }

        /// <summary>
        /// Returns the first character that is neither a letter nor a digit: "dd.mm.yyyy" gives
        /// ".", "yyyymmdd" gives "/". A space or colon found first is returned as well.
        /// </summary>
        public static string GetDateSeparator(string format)
        {
            string formatString = format;

            for (int i = 0; i < formatString.Length; i++)
            {
                char formatChar = formatString[i];
                if (!Char.IsLetterOrDigit(formatChar)) // is found some character that is not a letter nor a digit, then it is the date separator
                {
                    return formatChar.ToString();
                }
            }
            // if nothing was found, we return "/" as the format separator
            return "/";

        }

        /// <summary>
        /// Never fails: text that neither parse accepts yields the current local time instead.
        /// </summary>
        public static DateTime Parse(string text, string format)
        {
            DateTime returnValue = new DateTime();

            if (!TryParse(text, format, out returnValue))
            {
                returnValue = new DateTime(System.DateTime.Now);
            }

            return returnValue;
        }
        
        /// <summary>
        /// A null format takes the short date pattern of a new DateTimeFormatInfo, which is
        /// culture-independent and not this instance's Culture.
        /// </summary>
        public string ToString(string format)
        {
            if (format == null)
            {
                DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
                format = dtfi.ShortDatePattern;
            }

            StringBuilder output = new StringBuilder();


            // Each branch consumes exactly the length of its token, and branches are ordered long
            // to short, so "dddd" is not read as "dd" twice. Most tokens ignore case; the h, H and
            // AM/PM forms do not. For example, "dd/mm/yyyy" on 5 March 2024 gives "05/03/2024".
            int i = 0;
            while (i < format.Length)
            {
                if (this.Matches(format, i, "dddd", true)) // 'Wednesday'
                {
                    // Day and month names come from System.DateTime formatting with the thread's
                    // current culture, not from this instance's Culture.
                    output.Append(m_DateTime.ToString("dddd"));
                    i += 4;
                }
                else if (this.Matches(format, i, "ddd", true)) // 'Wed'
                {
                    output.Append(m_DateTime.ToString("ddd"));
                    i += 3;
                }
                else if (this.Matches(format, i, "dd", true)) // '20' - day of month
                {
                    output.Append(m_DateTime.ToString("dd"));
                    i += 2;
                }
                else if (this.Matches(format, i, "d", true))
                {
                    // A single d is not padded: day 5 prints "5".
                    output.Append(m_DateTime.Day.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "jjj", true)) // '011'
                {
                    // Day of year padded to three digits: 11 January prints "011", and "jj" would
                    // print "11".
                    output.Append(m_DateTime.DayOfYear.ToString("000"));
                    i += 3;
                }
                else if (this.Matches(format, i, "jj", true)) // '11'
                {
                    output.Append(m_DateTime.DayOfYear.ToString("00"));
                    i += 2;
                }
                else if (this.Matches(format, i, "j", true)) // '11'
                {
                    output.Append(m_DateTime.DayOfYear.ToString());
                    i += 1;
                }

                else if (this.Matches(format, i, "mmmm", true))
                {
                    output.Append(m_DateTime.ToString("MMMM"));
                    i += 4;
                }
                else if (this.Matches(format, i, "mmm", true))
                {
                    output.Append(m_DateTime.ToString("MMM"));
                    i += 3;
                }
                else if (this.Matches(format, i, "mm", true))
                {
                    // Month number padded to two digits: March prints "03"; single m prints "3".
                    output.Append(m_DateTime.Month.ToString("00"));
                    i += 2;
                }
                else if (this.Matches(format, i, "m", true))
                {
                    output.Append(m_DateTime.Month.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "q", true))
                {
                    output.Append(this.Quarter.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "ww", true))
                {
                    // Week number from Week, not padded: day of year 40 prints "6".
                    output.Append(this.Week.ToString());
                    i += 2;
                }
                else if (this.Matches(format, i, "w", true))
                {
                    // Sunday prints 1 and Saturday 7, because System.DayOfWeek counts Sunday as 0.
                    int dayOfWeek = ((int)this.DayOfWeek) + 1;
                    output.Append(dayOfWeek.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "gg", true))
                {
                    output.Append(m_DateTime.ToString("gg"));
                    i += 2;
                }
                else if (this.Matches(format, i, "g", true))
                {
                    // A single g prints the same era name as gg.
                    output.Append(m_DateTime.ToString("gg"));
                    i += 1;
                }
                else if (this.Matches(format, i, "yyyy", true))
                {
                    output.Append(m_DateTime.ToString("yyyy"));
                    i += 4;
                }
                else if (this.Matches(format, i, "yy", true))
                {
                    output.Append(m_DateTime.ToString("yy"));
                    i += 2;
                }
                else if (this.Matches(format, i, "y", true))
                {
                    output.Append(m_DateTime.DayOfYear.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "hh", false)) // 24 hour format '20'
                {
                    output.Append(m_DateTime.Hour.ToString("00"));
                    i += 2;
                }
                else if (this.Matches(format, i, "h", false))
                {
                    output.Append(m_DateTime.Hour.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "HH", false)) // 12 hour format '08'
                {
                    // Maps to a 12-hour clock where both 0 and 12 become 12: hour 13 gives "01",
                    // hour 0 gives "12".
                    int hour = m_DateTime.Hour % 12;
                    if (hour == 0)
                    {
                        hour = 12;
                    }
                    output.Append(hour.ToString("00"));
                    i += 2;
                }
                else if (this.Matches(format, i, "H", false))
                {
                    int hour = m_DateTime.Hour % 12;
                    if (hour == 0)
                    {
                        hour = 12;
                    }
                    output.Append(hour.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "nn", true)) // min
                {
                    output.Append(m_DateTime.Minute.ToString("00"));
                    i += 2;
                }
                else if (this.Matches(format, i, "n", true)) // min
                {
                    output.Append(m_DateTime.Minute.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "ss", true)) // secs
                {
                    output.Append(m_DateTime.Second.ToString("00"));
                    i += 2;
                }
                else if (this.Matches(format, i, "s", true))
                {
                    output.Append(m_DateTime.Second.ToString());
                    i += 1;
                }
                else if (this.Matches(format, i, "fffffffff", true)) // fractions of seconds
                {
                    output.Append(m_DateTime.ToString("FFFFFFFFF"));
                    i += 9;
                }
                else if (this.Matches(format, i, "ffffffff", true))
                {
                    output.Append(m_DateTime.ToString("FFFFFFFF"));
                    i += 8;
                }
                else if (this.Matches(format, i, "fffffff", true))
                {
                    output.Append(m_DateTime.ToString("FFFFFFF"));
                    i += 7;
                }
                else if (this.Matches(format, i, "ffffff", true))
                {
                    output.Append(m_DateTime.ToString("FFFFFF"));
                    i += 6;
                }
                else if (this.Matches(format, i, "fffff", true))
                {
                    output.Append(m_DateTime.ToString("FFFFF"));
                    i += 5;
                }
                else if (this.Matches(format, i, "ffff", true))
                {
                    output.Append(m_DateTime.ToString("FFFF"));
                    i += 4;
                }
                else if (this.Matches(format, i, "fff", true))
                {
                    // Upper-case F specifiers drop trailing zeros, so 500 ms under "fff" prints
                    // "5" and a zero fraction prints nothing.
                    output.Append(m_DateTime.ToString("FFF"));
                    i += 3;
                }
                else if (this.Matches(format, i, "ff", true))
                {
                    output.Append(m_DateTime.ToString("FF"));
                    i += 2;
                }
                else if (this.Matches(format, i, "f", true))
                {
                    // The % prefix makes the lone F a custom specifier; a one-letter format string
                    // alone would be read as a standard format.
                    output.Append(m_DateTime.ToString("%F"));
                    i += 1;
                }
                else if (this.Matches(format, i, "tt", true)) // am/pm Designator
                {
                    // Designators are always the English letters shown, never the culture's; t and
                    // tt also match T and TT.
                    output.Append(m_DateTime.Hour < 12 ? "AM" : "PM");
                    i += 2;
                }
                else if (this.Matches(format, i, "t", true))
                {
                    output.Append(m_DateTime.Hour < 12 ? "A" : "P");
                    i += 1;
                }
                else if (this.Matches(format, i, "AM/PM", false)) // am/pm Designator
                {
                    output.Append(m_DateTime.Hour < 12 ? "AM" : "PM");
                    i += 5;
                }
                else if (this.Matches(format, i, "am/pm", false)) // am/pm Designator
                {
                    output.Append(m_DateTime.Hour < 12 ? "am" : "pm");
                    i += 5;
                }
                else if (this.Matches(format, i, "A/P", false)) // a/p Designator
                {
                    output.Append(m_DateTime.Hour < 12 ? "A" : "P");
                    i += 3;
                }
                else if (this.Matches(format, i, "a/p", false)) // a/p Designator
                {
                    output.Append(m_DateTime.Hour < 12 ? "a" : "p");
                    i += 3;
                }
                else
                {
                    // Every other character, including separators and spaces, is copied as is.
                    // There is no quoting, so letters such as d inside literal text are always
                    // read as tokens.
                    output.Append(format.Substring(i++, 1));
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Builds a pattern from this instance's Culture LCID and the user's calendar id: the first
        /// CalendarInfo entry's Value, or the locale short date through LocaleInfo when that is
        /// empty. It then appends the locale time format rewritten into this class's letters and
        /// formats with the combined pattern.
        /// </summary>
        public override string ToString()
        {
            int localeID = this.Culture.LCID;
            uint calendarId = CalendarInfo.GetUserDefaultCALID();

            string longDatePattern = CalendarInfo.GetCalendarInfo((uint)localeID, calendarId, (uint)CalendarInfoType.ICALINFO).FirstOrDefault().Value;

            // Fall back
            if (string.IsNullOrEmpty(longDatePattern))
                LocaleInfo.GetLocaleInfo((uint)localeID, (uint)LCType.LOCALE_SSHORTDATE, out longDatePattern, 100);

            // We assume that an upper case 'M' will always mean Month
            longDatePattern = longDatePattern.Replace('M', 'm');

            string tShortTimePattern;
            LocaleInfo.GetLocaleInfo((uint)localeID, (uint)LCType.LOCALE_STIMEFORMAT, out tShortTimePattern, 100);

            // We assume that a lower case 'm' will always mean minutes
            tShortTimePattern = tShortTimePattern.Replace('m', 'n');
            // Swap 'h' and 'H', because here lower case is 24-hour and upper case 12-hour.
            tShortTimePattern = new string(tShortTimePattern.Select(c => c == 'h' ? 'H' : (c == 'H' ? 'h' : c)).ToArray());
            return ToString(longDatePattern + " " + tShortTimePattern);
        }

        /// <summary>
        /// Returns false when the token would run past the end: at index 8 of a 10-character
        /// format, "yyyy" needs 8 &lt;= 6 and fails. Otherwise it does an ordinal comparison,
        /// ignoring case only when asked.
        /// </summary>
        private bool Matches(string format, int index, string match, bool ignoreCase)
        {
            if (index > format.Length - match.Length)
            {
                return false;
            }
            if (String.Compare(format.Substring(index, match.Length), match, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public System.DateTime ToSystemDateTime()
        {
            return m_DateTime;
        }

        /// <summary>
        /// Only the Kind flag changes; the ticks are not converted, so 10:00 Unspecified becomes
        /// 10:00 Utc.
        /// </summary>
        public System.DateTime ToSystemDateTime(DateTimeKind kind)
        {
            return System.DateTime.SpecifyKind(m_DateTime, kind);
        }

        #endregion

        #region Public static methods
        /// <summary>
        /// Maps each character on a separate copy, so every one is judged by its original value: h
        /// and H swap, m becomes M, n or N becomes m, f becomes F, and upper-case D, G, S, T and Y
        /// become lower case. "dd/mm/yyyy hh:nn" becomes "dd/MM/yyyy HH:mm".
        /// </summary>
        public static string ConvertToDotNetFormatString(string format)
        {
            char[] formatArray = format.ToCharArray();
            char[] dotnetFormatCharArray = format.ToCharArray();

            for (int i = 0; i < format.Length; i++)
            {
                switch (formatArray[i])
                {
                    case 'D':
                        dotnetFormatCharArray[i] = 'd';
                        break;
                    case 'f':
                        dotnetFormatCharArray[i] = 'F';
                        break;
                    case 'G':
                        dotnetFormatCharArray[i] = 'g';
                        break;
                    case 'h':
                        dotnetFormatCharArray[i] = 'H';
                        break;
                    case 'H':
                        dotnetFormatCharArray[i] = 'h';
                        break;
                    case 'm':
                        dotnetFormatCharArray[i] = 'M';
                        break;
                    case 'n':
                        dotnetFormatCharArray[i] = 'm';
                        break;
                    case 'N':
                        dotnetFormatCharArray[i] = 'm';
                        break;
                    case 'S':
                        dotnetFormatCharArray[i] = 's';
                        break;
                    case 'T':
                        dotnetFormatCharArray[i] = 't';
                        break;
                    case 'Y':
                        dotnetFormatCharArray[i] = 'y';
                        break;
                    default:
                        break;
                }
            }

            string dotnetFormatString = new string(dotnetFormatCharArray);

            // Replace AMERICAN 'am/pm' with something closer the .NET 't' and 'tt' short/long formats
            if (dotnetFormatString.IndexOf("A/P", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                dotnetFormatString = dotnetFormatString.Replace("A/P", "t");
            }
            if (dotnetFormatString.IndexOf("AM/PM", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                dotnetFormatString = dotnetFormatString.Replace("AM/PM", "tt");
            }

            return dotnetFormatString;
        }

        /// <summary>
        /// Removes one letter from the first "dd" unless it starts "ddd", from the first "MM"
        /// unless it starts "MMM", and from the first hh or HH of either case. .NET single-letter
        /// specifiers accept one or two digits, so "dd/mm/yyyy hh:nn" becomes "d/M/yyyy H:mm" and
        /// accepts both "5/3/2024 9:07" and "05/03/2024 09:07". Minutes stay two-digit.
        /// </summary>
        private static string ConvertToParseFormat(string format)
        {
            string dateTimeParseFormat = ConvertToDotNetFormatString(format);

            int index;

            if ((index = dateTimeParseFormat.IndexOf("dd", 0)) >= 0)
            {
                // The length check stops Substring from running past the end when "dd" is the last
                // two characters.
                if (index > dateTimeParseFormat.Length - 3 ||
                    dateTimeParseFormat.Substring(index, 3) != "ddd")
                {
                    dateTimeParseFormat = dateTimeParseFormat.Remove(index, 1);
                }
            }

            if ((index = dateTimeParseFormat.IndexOf("MM", 0)) >= 0)
            {
                if (index > dateTimeParseFormat.Length - 3 ||
                    dateTimeParseFormat.Substring(index, 3) != "MMM")
                {
                    dateTimeParseFormat = dateTimeParseFormat.Remove(index, 1);
                }
            }

            if ((index = dateTimeParseFormat.IndexOf("hh", 0, StringComparison.CurrentCultureIgnoreCase)) >= 0)
            {
                dateTimeParseFormat = dateTimeParseFormat.Remove(index, 1);
            }

            return dateTimeParseFormat;
        }
        #endregion

        #region operators & Comparison

        /// <summary>
        /// A null argument sorts before this instance; otherwise only the wrapped values are
        /// compared, and culture plays no part.
        /// </summary>
        public int CompareTo(DateTime dt)
        {
            if (dt == null)
            {
                return 1;
            }
            return m_DateTime.CompareTo(dt.m_DateTime);
        }

        public static bool operator >(DateTime dt1, DateTime dt2)
        {
            // Uses the overloaded == below, so instances with equal wrapped values return false
            // here even when their cultures differ.
            if (dt1 == dt2)
            {
                return false;
            }

            if (dt1 == null)
            {
                return true;
            }
            if (dt2 == null)
            {
                return false;
            }

            return dt1.m_DateTime > dt2.m_DateTime;
        }

        public static bool operator <(DateTime dt1, DateTime dt2)
        {
            if (dt1 == dt2)
            {
                return false;
            }

            if (dt1 == null)
            {
                return false;
            }
            if (dt2 == null)
            {
                return true;
            }

            return dt1.m_DateTime < dt2.m_DateTime;
        }

        public static bool operator ==(DateTime dt1, DateTime dt2)
        {
            // object.Equals is true for the same reference or two nulls, and otherwise calls the
            // virtual Equals, which also checks culture. Equal ticks with different cultures fail
            // here and are settled by the tick comparison at the end, so == ignores culture.
            if (object.Equals(dt1, dt2))
            {
                return true;
            }
            // object.Equals is used instead of == null because == here would call this same
            // operator again and recurse.
            if (object.Equals(dt1, null) || object.Equals(dt2, null))
            {
                return false;
            }

            return dt1.m_DateTime == dt2.m_DateTime;
        }

        public static bool operator !=(DateTime dt1, DateTime dt2)
        {
            return !(dt1 == dt2);
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                return true;
            }
            DateTime dt = obj as DateTime;
            {
                if (dt == null)
                {
                    return false;
                }
                if (this == null)
                {
                    return false;
                }
                // Unlike ==, this also requires the same culture reference, with two nulls
                // counting as the same. Reading Culture fills the field, so it can turn a true
                // result into false.
                if (dt.m_DateTime == this.m_DateTime && dt.m_Culture == this.m_Culture)
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the wrapped value, so instances that are Equal, with the same value and
            // culture, always hash alike.
            return m_DateTime.GetHashCode();
        }
        #endregion
    }

}
