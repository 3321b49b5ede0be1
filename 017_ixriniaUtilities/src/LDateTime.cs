/*
 * Holds a date and a time under one locale and calendar and converts them to and from text using a
 * token-based pattern. Every constructor path resolves the locale and calendar ids, builds the
 * LDate and LTime parts from them and calls SetFormat, which derives the default date, time and
 * combined patterns. Format and Parse fall back to those patterns when no pattern is passed.
 * Format walks the pattern and appends the value for each token it recognises. Parse first tries
 * the whole text as a date or a time alone, then splits it at separator tokens produced by
 * getNextToken and tries each date/time pairing. Compare orders instances field by field and backs
 * Equals and all six comparison operators.
 */
using System;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Instances are mutable. Parse overwrites the held date and time in place, but only on a
    /// successful path, so a result of Error leaves the previous values unchanged.
    /// </summary>
    public class LDateTime
    {
        /// <summary>
        /// Returns the held LDate object itself, so calls made on it change this instance,
        /// including its hash code.
        /// </summary>
        public LDate Date => m_Date;

        public LTime Time => m_Time;

        /// <summary>
        /// Chains to the (locale, calendar) constructor with the user defaults, so validation and
        /// the building of parts happen there before the second SetFormat call.
        /// </summary>
        public LDateTime() : this(LocaleInfo.GetUserDefaultLCID(), CalendarInfo.GetUserDefaultCALID())
        {
            SetFormat();
        }

        /// <summary>
        /// Chains to the default constructor, so the year, month and day are read in the user's
        /// default calendar.
        /// </summary>
        public LDateTime(int year, int month, int day, int hour, int minute, int second) : this()
        {
            m_Date.SetDate(year, month, day);
            m_Time.SetTime(hour, minute, second);
        }

        /// <summary>
        /// These initial objects are replaced in the (locale) and (locale, calendar) constructors,
        /// and every constructor path reaches one of those two.
        /// </summary>
        private readonly LDate m_Date = new LDate();
        private readonly LTime m_Time = new LTime();

        /// <summary>
        /// The user defaults here are overwritten in each constructor that takes a locale, after
        /// that locale and calendar have been checked.
        /// </summary>
        private readonly uint m_Locale = LocaleInfo.GetUserDefaultLCID();
        private readonly uint m_Calendar = CalendarInfo.GetUserDefaultCALID();

        /// <summary>
        /// SetFormat fills these three patterns. Format uses only the combined pattern, while Parse
        /// uses all three.
        /// </summary>
        private string m_DefaultDateFormat;
        private string m_DefaultTimeFormat;
        private string m_DefaultDateTimeFormat;

        public LDateTime(uint locale)
        {
            // An id that fails this check falls back to the user default locale instead of raising
            // an error.
            if (LocaleInfo.IsValidLocale(locale, 1))
                m_Locale = locale;
            else
                m_Locale = LocaleInfo.GetUserDefaultLCID();


            // The calendar comes from the locale's own calendar-type string. If the lookup returns
            // 0, the code uses the Gregorian id.
            if (LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_ICALENDARTYPE, out var pszBuffer, 81) == 0)
                m_Calendar = (uint)CalendarInfo.CAL_GREGORIAN;
            else
                m_Calendar = (uint)CalendarInfo.StringToCalendar(pszBuffer);

            // This must run after both ids are resolved, because LDate and LTime take them here
            // and SetFormat reads them next.
            m_Date = new LDate(m_Locale, m_Calendar);
            m_Time = new LTime(m_Locale);

            SetFormat();
        }

        public LDateTime(uint locale, uint calendar)
        {
            if (LocaleInfo.IsValidLocale(locale, 1))
                m_Locale = locale;
            else
                m_Locale = LocaleInfo.GetUserDefaultLCID();


            // An invalid calendar falls back to the user default calendar, not to the calendar
            // that the chosen locale prefers.
            if (CalendarInfo.IsValidCalendar(calendar, 1))
                m_Calendar = calendar;
            else
                m_Calendar = CalendarInfo.GetUserDefaultCALID();

            m_Date = new LDate(m_Locale, m_Calendar);
            m_Time = new LTime(m_Locale);

            SetFormat();
        }

        #region Operators 

        /// <summary>
        /// All operators delegate to Compare, which reads both operands, so neither side may be
        /// null.
        /// </summary>
        public static bool operator ==(LDateTime dt1, LDateTime dt2) => LDateTime.Compare(dt1, dt2) == 0;

        public static bool operator !=(LDateTime dt1, LDateTime dt2) => LDateTime.Compare(dt1, dt2) != 0;

        public static bool operator >(LDateTime dt1, LDateTime dt2) => LDateTime.Compare(dt1, dt2) > 0;

        public static bool operator >=(LDateTime dt1, LDateTime dt2) => LDateTime.Compare(dt1, dt2) >= 0;

        public static bool operator <(LDateTime dt1, LDateTime dt2) => LDateTime.Compare(dt1, dt2) < 0;

        public static bool operator <=(LDateTime dt1, LDateTime dt2) => LDateTime.Compare(dt1, dt2) <= 0;

        #endregion

        public override bool Equals(object obj)
        {
            // A null argument or an unrelated type gives false. Subclasses of LDateTime pass this
            // check.
            if (!typeof(LDateTime).IsInstanceOfType(obj))
                return false;

            var dt = (LDateTime)obj;

            return (LDateTime.Compare(this, dt) == 0);
        }

        /// <summary>
        /// XOR of the six fields keeps the hash consistent with Equals, because instances that
        /// compare equal have identical fields. Locale and calendar are ignored by both.
        /// </summary>
        public override int GetHashCode() => this.Date.GetYear() ^ this.Date.GetMonth() ^ this.Date.GetDay() ^
                                               this.Time.GetHour() ^ this.Time.GetMinute() ^ this.Time.GetSecond();

        public void SetFormat(string pszFormat = null)
        {
            // An explicit pattern becomes the date, time and combined pattern alike, so Parse then
            // applies it to both halves of a split.
            if (pszFormat != null)
            {
                m_DefaultDateFormat = pszFormat;
                m_DefaultTimeFormat = pszFormat;
                m_DefaultDateTimeFormat = pszFormat;
                return;
            }

            // Takes the first short-date entry that the calendar reports for this locale.
            m_DefaultDateFormat = CalendarInfo.GetCalendarInfo(m_Locale, m_Calendar, CalendarInfo.CAL_SSHORTDATE).FirstOrDefault().Value;

            // A missing or empty calendar pattern falls back to the locale's own short-date
            // pattern.
            if (string.IsNullOrEmpty(m_DefaultDateFormat))
            {
                LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_SSHORTDATE, out m_DefaultDateFormat, 81);
            }

            // Month letters are lowered to m. Format matches month tokens without regard to case.
            m_DefaultDateFormat = m_DefaultDateFormat.Replace('M', 'm');

            LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_STIMEFORMAT, out m_DefaultTimeFormat, 81);
            // In Format, m means month and n means minute, so a locale time pattern such as
            // "HH:mm:ss" becomes "HH:nn:ss" here.
            m_DefaultTimeFormat = m_DefaultTimeFormat.Replace('m', 'n');

            // For example, a date pattern "dd/mm/yyyy" and a time pattern "HH:nn:ss" give
            // "dd/mm/yyyy HH:nn:ss".
            m_DefaultDateTimeFormat = m_DefaultDateFormat + " " + m_DefaultTimeFormat;
        }

        /// <summary>
        /// Writes the formatted text to pszBuffer. A null pattern means the combined default built
        /// by SetFormat.
        /// </summary>
        public bool Format(out string pszBuffer, string pszFormat = null)
        {
            if (pszFormat == null)
            {
                pszFormat = m_DefaultDateTimeFormat;
            }

            m_Date.GetDate(out int year, out int month, out int day);
            m_Time.GetTime(out int hour, out int minute, out int second);
            int msec = 0;

            // The era offset is added to the year in every y token, and the era names feed the g
            // and gg tokens.
            m_Date.GetEraInfo(year, out int yearOffset, out var eraNames, out var eraShortNames);

            // For calendar id 3, when the era-adjusted year exceeds 99, the year is zeroed and
            // both era names are cleared, so y tokens print only the offset and g tokens print
            // nothing.
            if (m_Calendar == 3u && year + yearOffset > 99)
            {
                year = 0;
                eraNames = string.Empty;
                eraShortNames = string.Empty;
            }

            bool pmTime;
            if (hour >= 12) pmTime = true;
            else pmTime = false;

            // Hours are mapped to a 12-hour clock: 0 becomes 12, 12 stays 12 with pmTime set, 13
            // becomes 1 and 23 becomes 11.
            int hour12 = hour % 12;
            if (hour12 == 0) hour12 = 12;

            var pszFmtChar = pszFormat.ToCharArray();
            var iFormat = new StringIterator(pszFmtChar);

            // Concatenating onto null yields the appended text, so the result builds up from the
            // first token. An empty pattern leaves pszBuffer null.
            pszBuffer = null;

            // Tokens are tested longest first, so "dddd" is not read as two "dd" tokens. Date
            // letters compare without case. h and H compare ordinally so that they select the
            // 12-hour or 24-hour clock. n, s and f use the default culture-sensitive,
            // case-sensitive comparison.
            while ((bool)iFormat)
            {
                if (string.Compare(iFormat.ToString(), 0, "dddd", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // GetWeekDay indexes the day-name arrays directly, so it is zero-based.
                    pszBuffer += m_Date.LongDayNames[m_Date.GetWeekDay()];
                    iFormat += 4;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ddd", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Only the first three characters of the short day name are emitted.
                    pszBuffer += m_Date.ShortDayNames[m_Date.GetWeekDay()].Substring(0, 3);
                    iFormat += 3;
                }
                else if (string.Compare(iFormat.ToString(), 0, "dd", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{day:D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "d", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{day:D1}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "jjj", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The jjj, jj and j tokens print the same GetJulian value, padded to at least
                    // three, two or one digits respectively.
                    pszBuffer += $"{m_Date.GetJulian():D3}";
                    iFormat += 3;
                }
                else if (string.Compare(iFormat.ToString(), 0, "jj", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{m_Date.GetJulian():D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "j", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{m_Date.GetJulian():D1}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "mmmm", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The month is 1-based and the name arrays are 0-based, so month 1 reads
                    // element 0.
                    pszBuffer += m_Date.LongMonthNames[month - 1];
                    iFormat += 4;
                }
                else if (string.Compare(iFormat.ToString(), 0, "mmm", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Only the first three characters of the short month name are emitted.
                    pszBuffer += m_Date.ShortMonthNames[month - 1].Substring(0, 3);
                    iFormat += 3;
                }
                else if (string.Compare(iFormat.ToString(), 0, "mm", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{month:D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "m", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{month:D1}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "q", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{m_Date.GetQuarter():D1}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ww", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // ww prints the week number unpadded. The single w prints the zero-based
                    // weekday plus one, so a GetWeekDay of 0 prints "1".
                    pszBuffer += $"{m_Date.GetWeek()}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "w", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += $"{m_Date.GetWeekDay() + 1}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "gg", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += eraNames;
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "g", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    pszBuffer += eraShortNames;
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "yyyy", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // yyyy pads to four digits, for example 2024 with offset 0 gives "2024". Under
                    // calendar id 3 with an era name present, it pads to only two.
                    if (m_Calendar == 3u && eraNames.Length > 0)
                        pszBuffer += $"{year + yearOffset:D2}";
                    else
                        pszBuffer += $"{year + yearOffset:D4}";

                    iFormat += 4;
                }
                else if (string.Compare(iFormat.ToString(), 0, "yy", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Only the last two digits are printed: 2024 gives "24" and 2005 gives "05".
                    pszBuffer += $"{(year + yearOffset) % 100:D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "y", 0, 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // A lone y prints the same value as the j tokens, not a year.
                    pszBuffer += $"{m_Date.GetJulian()}";
                    iFormat += 1;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "hh", 0, 2) == 0)
                {
                    // The 12-hour value is padded, so 9 gives "09" and 0 o'clock gives "12".
                    pszBuffer += $"{hour12:D2}";
                    iFormat += 2;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "h", 0, 1) == 0)
                {
                    pszBuffer += $"{hour12}";
                    iFormat += 1;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "HH", 0, 2) == 0)
                {
                    pszBuffer += $"{hour:D2}";
                    iFormat += 2;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "H", 0, 1) == 0)
                {
                    pszBuffer += $"{hour}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "nn", 0, 2) == 0)
                {
                    pszBuffer += $"{minute:D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "n", 0, 1) == 0)
                {
                    pszBuffer += $"{minute}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ss", 0, 2) == 0)
                {
                    pszBuffer += $"{second:D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "s", 0, 1) == 0)
                {
                    pszBuffer += $"{second}";
                    iFormat += 1;
                }
                else if (string.Compare(iFormat.ToString(), 0, "fffffffff", 0, 9) == 0)
                {
                    // Each shorter f run divides msec by a further power of ten, keeping the
                    // leading digits of a nine-digit value.
                    pszBuffer += $"{msec:D9}";
                    iFormat += 9;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ffffffff", 0, 8) == 0)
                {
                    pszBuffer += $"{(msec / 10):D8}";
                    iFormat += 8;
                }
                else if (string.Compare(iFormat.ToString(), 0, "fffffff", 0, 7) == 0)
                {
                    pszBuffer += $"{(msec / 100):D7}";
                    iFormat += 7;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ffffff", 0, 6) == 0)
                {
                    pszBuffer += $"{(msec / 1000):D6}";
                    iFormat += 6;
                }
                else if (string.Compare(iFormat.ToString(), 0, "fffff", 0, 5) == 0)
                {
                    pszBuffer += $"{(msec / 10000):D5}";
                    iFormat += 5;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ffff", 0, 4) == 0)
                {
                    pszBuffer += $"{(msec / 100000):D4}";
                    iFormat += 4;
                }
                else if (string.Compare(iFormat.ToString(), 0, "fff", 0, 3) == 0)
                {
                    pszBuffer += $"{(msec / 1000000):D3}";
                    iFormat += 3;
                }
                else if (string.Compare(iFormat.ToString(), 0, "ff", 0, 2) == 0)
                {
                    pszBuffer += $"{(msec / 10000000):D2}";
                    iFormat += 2;
                }
                else if (string.Compare(iFormat.ToString(), 0, "f", 0, 1) == 0)
                {
                    pszBuffer += $"{(msec / 100000000):D1}";
                    iFormat += 1;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "tt", 0, 2) == 0)
                {
                    // tt and AM/PM emit the full designator, and am/pm emits it lowercased. t, A/P
                    // and a/p use the single-letter designators in the same way.
                    pszBuffer += (pmTime ? m_Time.PM : m_Time.AM);
                    iFormat += 2;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "AM/PM", 0, 5) == 0)
                {
                    pszBuffer += (pmTime ? m_Time.PM : m_Time.AM);
                    iFormat += 5;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "am/pm", 0, 5) == 0)
                {
                    pszBuffer += (pmTime ? m_Time.PM : m_Time.AM).ToLower();
                    iFormat += 5;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "t", 0, 1) == 0)
                {
                    pszBuffer += (pmTime ? m_Time.P : m_Time.A);
                    iFormat += 1;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "A/P", 0, 3) == 0)
                {
                    pszBuffer += (pmTime ? m_Time.P : m_Time.A);
                    iFormat += 3;
                }
                else if (string.CompareOrdinal(iFormat.ToString(), 0, "a/p", 0, 3) == 0)
                {
                    pszBuffer += (pmTime ? m_Time.P : m_Time.A).ToLower();
                    iFormat += 3;
                }
                else
                {
                    // Any character that starts no token is copied literally and the iterator
                    // moves one step, so separators, spaces and other letters such as 'x' pass
                    // through unchanged.
                    pszBuffer = pszBuffer + ((char)iFormat) + "";
                    iFormat++;
                }
            }
            //Things From the Format String that need to Represent Time
            //      F       h       H       N       n       S       s       T       t
            //Things From the Format String that need to Represent a Date
            //      D       d       G       g       J       j       M       m       Q       q       W       w       Y       y
            return false;
        }

        /// <summary>
        /// Returns which parts were recognised. Only the successful paths call SetDate and SetTime.
        /// </summary>
        public DateTimeResult Parse(string text, string pszFormat = null)
        {
            var pszTextChar = text.ToCharArray();
            var iBuffer = new StringIterator(pszTextChar);
            // Each token is written here by getNextToken and terminated with '\0'. The buffer has
            // room for 82 characters.
            var pszEraName = new char[Math.Max(81, 81) + 1];

            string pszDate;
            string pszCalFormat;
            string pszTimeFormat;

            ushort nCurrentPosn = 0;
            ushort nStartPosn = 0;
            ushort nEndPosn = 0;

            bool notDate = false;
            bool notTime = false;

            // With an explicit pattern, the same string is used for the whole text and for both
            // halves of any split.
            if (pszFormat != null)
            {
                pszCalFormat = pszFormat;
                pszTimeFormat = pszFormat;
            }
            else
            {
                pszFormat = m_DefaultDateTimeFormat;
                pszCalFormat = m_DefaultDateFormat;
                pszTimeFormat = m_DefaultTimeFormat;
            }

            int calYear, calMonth, calDay;

            // With no time letters in the pattern, the whole text is tried as a date, and success
            // sets the time to 00:00:00. Failure sets notDate, which skips the repeat of this
            // attempt at the end.
            if ((pszFormat.IndexOf('F') < 0) && (pszFormat.IndexOf('f') < 0) && (pszFormat.IndexOf('H') < 0) &&
                (pszFormat.IndexOf('h') < 0) && (pszFormat.IndexOf('N') < 0) && (pszFormat.IndexOf('n') < 0) &&
                (pszFormat.IndexOf('S') < 0) && (pszFormat.IndexOf('s') < 0) && (pszFormat.IndexOf('T') < 0) &&
                (pszFormat.IndexOf('t') < 0))
            {
                //Time isn't here. Just see if Date is.

                if (m_Date.StringToDate(pszTextChar.MakeString(), pszFormat, out calYear, out calMonth, out calDay, out pszDate) != 0)
                {
                    notDate = true;
                }
                else
                {
                    m_Date.SetDate(calYear, calMonth, calDay);
                    m_Time.SetTime(0, 0, 0);

                    return DateTimeResult.DateOnly;
                }
            }

            int hour, minute, second, msec;

            // With no date letters in the pattern, the whole text is tried as a time, and success
            // pins the date to LDate.MinYear-01-01. Failure sets notTime for the same reason as
            // notDate.
            if ((pszFormat.IndexOf('D') < 0) && (pszFormat.IndexOf('d') < 0) && (pszFormat.IndexOf('G') < 0) &&
                (pszFormat.IndexOf('g') < 0) && (pszFormat.IndexOf('J') < 0) && (pszFormat.IndexOf('j') < 0) &&
                (pszFormat.IndexOf('M') < 0) && (pszFormat.IndexOf('m') < 0) && (pszFormat.IndexOf('Q') < 0) &&
                (pszFormat.IndexOf('q') < 0) && (pszFormat.IndexOf('W') < 0) && (pszFormat.IndexOf('w') < 0) &&
                (pszFormat.IndexOf('Y') < 0) && (pszFormat.IndexOf('y') < 0))
            {
                //Date isn't here. Just see if Time is.

                if (m_Time.StringToTime(pszTextChar.MakeString(), pszFormat, out hour, out minute, out second, out msec, out pszDate) != 0)
                {
                    notTime = true;
                }
                else
                {
                    m_Date.SetDate(LDate.MinYear, 1, 1);
                    m_Time.SetTime(hour, minute, second);

                    return DateTimeResult.TimeOnly;
                }
            }

            //break down the text into blocks delimited by space and comma.

            nCurrentPosn = 0;
            // nStartPosn and nEndPosn mark the current token's span within text, which the loop
            // uses to cut the text around it.
            getNextToken(ref iBuffer, ref nCurrentPosn, pszEraName, ref nStartPosn, ref nEndPosn);

            // An empty token ends the loop.
            while (pszEraName[0] != '\0')
            {
                // At each separator token, Text1 is the text before the token and Text2 the text
                // after it. For example, with "5/1 9:00", the "/" gives "5" and "1 9:00", and the
                // space gives "5/1" and "9:00". The first split whose halves both parse wins.
                if (string.CompareOrdinal(pszEraName.MakeString(), " ") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), ",") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), @"\") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), "/") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), ".") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), "-") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), "&") == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), m_Date.DateSeperator) == 0 ||
                    string.CompareOrdinal(pszEraName.MakeString(), m_Time.TimeSeperator) == 0)
                {
                    var Text1 = new string(text.ToCharArray(), 0, nStartPosn);
                    var Text2 = new string(text.ToCharArray(), nEndPosn, text.Length - nEndPosn);

                    // The date-then-time order is tried first, then time-then-date, each half with
                    // its own pattern.
                    if ((m_Date.StringToDate(Text1, pszCalFormat, out calYear, out calMonth, out calDay, out pszDate) == 0) &&
                        (m_Time.StringToTime(Text2, pszTimeFormat, out hour, out minute, out second, out msec, out pszDate) == 0))
                    {
                        m_Date.SetDate(calYear, calMonth, calDay);
                        m_Time.SetTime(hour, minute, second);

                        return DateTimeResult.Ok;
                    }
                    else if ((m_Time.StringToTime(Text1, pszTimeFormat, out hour, out minute, out second, out msec, out pszDate) == 0) &&
                        (m_Date.StringToDate(Text2, pszCalFormat, out calYear, out calMonth, out calDay, out pszDate) == 0))
                    {
                        m_Date.SetDate(calYear, calMonth, calDay);
                        m_Time.SetTime(hour, minute, second);

                        return DateTimeResult.Ok;
                    }
                }

                getNextToken(ref iBuffer, ref nCurrentPosn, pszEraName, ref nStartPosn, ref nEndPosn);
            }

            // When no split works, the whole text is tried as a date and then as a time, unless
            // that attempt already failed above.
            if (!notDate)
            {
                if (m_Date.StringToDate(pszTextChar.MakeString(), pszCalFormat, out calYear, out calMonth, out calDay, out pszDate) == 0)
                {
                    m_Date.SetDate(calYear, calMonth, calDay);
                    m_Time.SetTime(0, 0, 0);

                    return DateTimeResult.DateOnly;
                }
            }

            if (!notTime)
            {
                if (m_Time.StringToTime(pszTextChar.MakeString(), pszTimeFormat, out hour, out minute, out second, out msec, out pszDate) == 0)
                {
                    m_Date.SetDate(LDate.MinYear, 1, 1);
                    m_Time.SetTime(hour, minute, second);

                    return DateTimeResult.TimeOnly;
                }
            }

            // Reached only when no attempt succeeded, so the held values stay as they were.
            return DateTimeResult.Error;
        }

        /// <summary>
        /// Reads one token starting at ppszBuffer and advances both the iterator and nCurrentPosn
        /// past it. The token text is written into pszToken, and its span within the source text is
        /// returned as nStartPosn and nEndPosn, with the end exclusive.
        /// </summary>
        private void getNextToken(ref StringIterator ppszBuffer, ref ushort nCurrentPosn, char[] pszToken,
            ref ushort nStartPosn, ref ushort nEndPosn)
        {
            // The separators come from newly constructed default LDate and LTime objects rather
            // than from m_Date and m_Time.
            var T = new LTime();
            var D = new LDate();
            var dateSep = D.DateSeperator;
            var timeSep = T.TimeSeperator;
            var iToken = new StringIterator(pszToken);

            // A run of spaces collapses to a one-character " " token whose span still covers the
            // whole run. For example, three spaces at index 1 give start 1 and end 4.
            if ((char)ppszBuffer == 0x20)
            {
                // space

                nStartPosn = nCurrentPosn;

                while ((char)ppszBuffer == 0x20)
                {
                    ppszBuffer++;
                    nCurrentPosn++;
                }

                iToken.Value = ' ';
                iToken++;

                nEndPosn = nCurrentPosn;
            }
            else if ((char)ppszBuffer == ',' || (char)ppszBuffer == '\'' || (char)ppszBuffer == '/' || (char)ppszBuffer == '.' || (char)ppszBuffer == ':' || (char)ppszBuffer == '-' || (char)ppszBuffer == '&')
            {
                //user defined separators

                nStartPosn = nCurrentPosn;

                // Each fixed punctuation character forms a one-character token on its own.
                iToken.Value = (char)ppszBuffer++;
                iToken++;
                nEndPosn = ++nCurrentPosn;
            }
            else if (string.CompareOrdinal(ppszBuffer.ToString(), 0, dateSep, 0, dateSep.Length) == 0)
            {
                //locale specific date separator

                nStartPosn = nCurrentPosn;

                // A multi-character locale separator is copied whole, and the position moves by
                // its length.
                iToken.Copy(ppszBuffer.ToString(), dateSep.Length);
                iToken += dateSep.Length;
                ppszBuffer = ppszBuffer + dateSep.Length;
                nCurrentPosn = (ushort)(nCurrentPosn + dateSep.Length);
                nEndPosn = nCurrentPosn;
            }
            else if (string.CompareOrdinal(ppszBuffer.ToString(), 0, timeSep, 0, timeSep.Length) == 0)
            {
                //locale specific time separator

                nStartPosn = nCurrentPosn;

                iToken.Copy(ppszBuffer.ToString(), timeSep.Length);
                iToken += timeSep.Length;
                ppszBuffer = ppszBuffer + timeSep.Length;
                nCurrentPosn = (ushort)(nCurrentPosn + timeSep.Length);
                nEndPosn = nCurrentPosn;
            }
            else if (char.IsDigit((char)ppszBuffer))
            {
                // Consecutive digits form a single token, so "2024" is read as one token rather
                // than four.
                nStartPosn = nCurrentPosn;

                while (char.IsDigit((char)ppszBuffer))
                {
                    iToken.Value = (char)ppszBuffer++;
                    iToken++;
                    nEndPosn = ++nCurrentPosn;
                }
            }
            else if (char.IsLetter((char)ppszBuffer))
            {
                // Consecutive letters form a single token, such as a month name or a designator.
                nStartPosn = nCurrentPosn;

                while (char.IsLetter((char)ppszBuffer))
                {
                    iToken.Value = (char)ppszBuffer++;
                    iToken++;
                    nEndPosn = ++nCurrentPosn;
                }
            }
            else
            {
                // Any other characters are gathered until '.', ':', '&', the time separator, a
                // letter or a digit. If nothing is gathered, the token is empty and Parse's loop
                // stops.
                nStartPosn = nCurrentPosn;

                while ((bool)ppszBuffer &&
                    ((char)ppszBuffer != '.') && ((char)ppszBuffer != ':') && ((char)ppszBuffer != '&') &&
                    (string.CompareOrdinal(ppszBuffer.ToString(), 0, timeSep, 0, timeSep.Length) != 0) &&
                    (char.IsLetterOrDigit((char)ppszBuffer) == false))
                {
                    iToken.Value = (char)ppszBuffer++;
                    iToken++;
                    nEndPosn = ++nCurrentPosn;
                }
            }

            // The terminator marks where the token ends, so Parse's MakeString and the empty-token
            // test see only this token.
            iToken.Value = '\0';
        }

        /// <summary>
        /// Compares the raw field values in the order year, month, day, hour, minute, second, and
        /// ignores locale and calendar. For example, 2024-03-01 00:00:00 against 2024-02-28
        /// 23:59:59 returns 1 at the month step without reading the time.
        /// </summary>
        public static int Compare(LDateTime dt1, LDateTime dt2)
        {
            dt1.Date.GetDate(out int year1, out int month1, out int day1);
            dt2.Date.GetDate(out int year2, out int month2, out int day2);

            if (year1 < year2)
                return -1;
            if (year1 > year2)
                return 1;
            if (month1 < month2)
                return -1;
            if (month1 > month2)
                return 1;
            if (day1 < day2)
                return -1;
            if (day1 > day2)
                return 1;

            dt1.Time.GetTime(out int hr1, out int min1, out int sec1);
            dt2.Time.GetTime(out int hr2, out int min2, out int sec2);

            if (hr1 < hr2)
                return -1;
            if (hr1 > hr2)
                return 1;
            if (min1 < min2)
                return -1;
            if (min1 > min2)
                return 1;
            if (sec1 < sec2)
                return -1;
            if (sec1 > sec2)
                return 1;

            return 0;
        }
    }
}
