using System;
using ixrinia.Objects;
using ixrinia.Utilities;
namespace ixrinia.ApplicationContext.Builtin
{
    /// <summary>
    /// Provides built-in functions related to date and time operations.
    /// </summary>
    public class DateTimeFunctions
    {
        /// <summary>
        /// Converts a DateTime value to a string representation.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value and format string.</param>
        /// <returns>A Value object containing the formatted date string or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Date(FunctionArguments args)
        {
            ixrinia.Utilities.DateTime dt;
            string format;

            // A null date means the current local time, so a script can format "now" without
            // passing a value.
            if (args[0].IsDateTime)
            {
                dt = new ixrinia.Utilities.DateTime((System.DateTime)args[0]);
            }
            else if (args[0].IsNull)
            {
                dt = new ixrinia.Utilities.DateTime(System.DateTime.Now);
            }
            else
            {
                return Objects.Value.MakeError();
            }

            if (args[1].IsString)
            {
                format = (string)args[1];
            }
            else if (args[1].IsNull)
            {
                // Default long date layout used when the caller passes null for the format; the
                // token letters are whatever ixrinia.Utilities.DateTime.ToString understands.
                format = "dddd, d mmmm yyyy";
            }
            else
            {
                return Objects.Value.MakeError();
            }

            // Formatting goes through ixrinia.Utilities.DateTime, not System.DateTime.ToString,
            // so format tokens follow that type's rules.
            return Objects.Value.From(dt.ToString(format));
        }

        /// <summary>
        /// Adds a specified time interval to a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing interval type, value, and DateTime.</param>
        /// <returns>A Value object containing the new DateTime or error if operation fails.</returns>
        public static ixrinia.Objects.Value DateAdd(FunctionArguments args)
        {
            int interval;
            int value;

            if (!args[0].IsInteger)
            {
                return Objects.Value.MakeError();
            }

            if (!args[1].IsInteger)
            {
                return Objects.Value.MakeError();
            }

            if (!args[2].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            interval = (int)args[0];
            value = (int)args[1];
            System.DateTime dateTime = (System.DateTime)args[2];

            // Interval codes 0 to 7 run Year, Quarter, Month, Week, Day, Hour, Minute, Second and
            // must stay in step with DateDiff; any other code gives an error value.
            switch (interval)
            {
                case 0: // Year
                    // AddYears and AddMonths clamp to the last valid day, so 29 Feb 2024 plus one
                    // year gives 28 Feb 2025; a result outside the DateTime range throws rather
                    // than returning an error value.
                    dateTime = dateTime.AddYears(value);
                    break;
                case 1: // Quarter
                    // A quarter is three calendar months, so value 2 adds six months; value * 3
                    // and value * 7 overflow int silently for very large values.
                    dateTime = dateTime.AddMonths(value * 3);
                    break;
                case 2: // Month
                    dateTime = dateTime.AddMonths(value);
                    break;
                case 3: // Week
                    dateTime = dateTime.AddDays(value * 7);
                    break;
                case 4: // Day
                    dateTime = dateTime.AddDays(value);
                    break;
                case 5: // Hour
                    dateTime = dateTime.AddHours(value);
                    break;
                case 6: // Minute
                    dateTime = dateTime.AddMinutes(value);
                    break;
                case 7: // Second
                    dateTime = dateTime.AddSeconds(value);
                    break;
                default:
                    return Objects.Value.MakeError();
            }

            return Objects.Value.From(dateTime);
        }

        /// <summary>
        /// Calculates the difference between two DateTime values in specified units.
        /// </summary>
        /// <param name="args">Arguments containing interval type and two DateTime values.</param>
        /// <returns>A Value object containing the difference value or error if operation fails.</returns>
        public static ixrinia.Objects.Value DateDiff(FunctionArguments args)
        {
            Value result;

            if (!args[0].IsInteger)
            {
                result = Objects.Value.MakeError();
                return result;
            }

            if (!args[1].IsDateTime)
            {
                result = Objects.Value.MakeError();
                return result;
            }

            if (!args[2].IsDateTime)
            {
                result = Objects.Value.MakeError();
                return result;
            }

            int iInterval = (int)args[0];
            System.DateTime dt1 = (System.DateTime)args[1];
            System.DateTime dt2 = (System.DateTime)args[2];
            // The span runs from args[1] to args[2], so a later second date gives a positive
            // result.
            System.TimeSpan span = dt2.Subtract(dt1);

            switch (iInterval)
            {
                case 0: // Year
                    // Calendar-field differences for year, quarter and month ignore the day, so 31
                    // Dec 2023 to 1 Jan 2024 counts as one year and one month.
                    result = Objects.Value.From(DiffYears(dt2, dt1));
                    break;

                case 1: // Quarter
                    result = Objects.Value.From(DiffQuarters(dt2, dt1));
                    break;

                case 2: // Month
                    result = Objects.Value.From(DiffMonths(dt2, dt1));
                    break;

                case 3: // Week
                    // Weeks use whole elapsed days divided by 7, truncated toward zero, so 13 days
                    // is 1 week and -13 days is -1.
                    result = Objects.Value.From(DiffWeeks(dt2, dt1));
                    break;

                case 4: // Day
                    // Day, hour, minute and second counts truncate toward zero; 36 hours gives 1
                    // day, and -36 hours gives -1.
                    result = Objects.Value.From((long)span.TotalDays);
                    break;

                case 5: // Hour
                    result = Objects.Value.From((long)span.TotalHours);
                    break;

                case 6: // Minute
                    result = Objects.Value.From((long)span.TotalMinutes);
                    break;

                case 7: // Second
                    result = Objects.Value.From((long)span.TotalSeconds);
                    break;

                default:
                    result = Objects.Value.MakeError();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Extracts the day component from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the day number or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Day(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)((System.DateTime)args[0]).Day);
        }

        /// <summary>
        /// Extracts the hour component from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the hour or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Hour(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)((System.DateTime)args[0]).Hour);
        }

        /// <summary>
        /// Determines if a year is a leap year based on a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing boolean indicating leap year status or error if operation fails.</returns>
        public static ixrinia.Objects.Value IsLeapYear(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From(System.DateTime.IsLeapYear(((System.DateTime)args[0]).Year));
        }

        /// <summary>
        /// Calculates the Julian day from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the Julian day number or error if operation fails.</returns>
        public static ixrinia.Objects.Value Julian(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)GetJulian((System.DateTime)args[0]));
        }

        /// <summary>
        /// Extracts the minute component from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the minute or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Minute(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)((System.DateTime)args[0]).Minute);
        }

        /// <summary>
        /// Extracts the month component from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the month number or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Month(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)((System.DateTime)args[0]).Month);
        }

        /// <summary>
        /// Returns the current date and time.
        /// </summary>
        /// <param name="args">Unused function arguments.</param>
        /// <returns>A Value object containing the current DateTime.</returns>
        public static ixrinia.Objects.Value Now(FunctionArguments args)
        {
            return Objects.Value.From(System.DateTime.Now);
        }

        /// <summary>
        /// Extracts the second component from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the second or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Second(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)((System.DateTime)args[0]).Second);
        }

        /// <summary>
        /// Converts a DateTime value to a time-only string representation.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value and format string.</param>
        /// <returns>A Value object containing the formatted time string or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Time(FunctionArguments args)
        {
            ixrinia.Utilities.DateTime dt;
            string pLook;

            if (args[0].IsDateTime)
            {
                dt = new ixrinia.Utilities.DateTime((System.DateTime)args[0]);
            }
            else if (args[0].IsNull)
            {
                dt = new ixrinia.Utilities.DateTime(System.DateTime.Now);
            }
            else
            {
                return Objects.Value.MakeError();
            }

            if (args[1].IsString)
            {
                pLook = (string)args[1];
            }
            else if (args[1].IsNull)
            {
                pLook = "hh:nn:ss";
            }
            else
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From(dt.ToString(pLook));
        }

        /// <summary>
        /// Calculates the week number from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the week number or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Week(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)GetWeek((System.DateTime)args[0]));
        }

        /// <summary>
        /// Calculates the weekday number (1-7) from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the weekday number or error if conversion fails.</returns>
        public static ixrinia.Objects.Value WeekDay(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            // Shifts the 0-based weekday to the 1 to 7 range the script function reports.
            return Objects.Value.From((long)(GetWeekDay((System.DateTime)args[0]) + 1));
        }

        /// <summary>
        /// Extracts the year component from a DateTime value.
        /// </summary>
        /// <param name="args">Arguments containing the DateTime value.</param>
        /// <returns>A Value object containing the year or error if conversion fails.</returns>
        public static ixrinia.Objects.Value Year(FunctionArguments args)
        {
            if (!args[0].IsDateTime)
            {
                return Objects.Value.MakeError();
            }

            return Objects.Value.From((long)((System.DateTime)args[0]).Year);
        }

        /// <summary>
        /// Calculates the difference in years between two DateTime values.
        /// </summary>
        /// <param name="d1">First DateTime value.</param>
        /// <param name="d2">Second DateTime value.</param>
        /// <returns>The difference in years as an integer.</returns>
        private static int DiffYears(System.DateTime d1, System.DateTime d2)
        {
            int Year1 = d1.Year;
            int Year2 = d2.Year;

            // Only the year numbers are compared, so 1 Jan and 31 Dec of the same year differ by
            // zero.
            return Year1 - Year2;
        }

        /// <summary>
        /// Calculates the difference in quarters between two DateTime values.
        /// </summary>
        /// <param name="d1">First DateTime value.</param>
        /// <param name="d2">Second DateTime value.</param>
        /// <returns>The difference in quarters as an integer.</returns>
        private static int DiffQuarters(System.DateTime d1, System.DateTime d2)
        {
            // Month 1 to 12 maps to quarter 1 to 4, for example month 5 gives (4 / 3) + 1 = 2.
            int Q1 = (d1.Month - 1) / 3 + 1;
            int Q2 = (d2.Month - 1) / 3 + 1;
            int Year1 = d1.Year;
            int Year2 = d2.Year;

            // Quarters are counted on a single scale of year * 4 + quarter, so Q4 2023 to Q1 2024
            // is 1.
            return (Q1 - Q2) + (Year1 - Year2) * 4;
        }

        /// <summary>
        /// Calculates the difference in months between two DateTime values.
        /// </summary>
        /// <param name="d1">First DateTime value.</param>
        /// <param name="d2">Second DateTime value.</param>
        /// <returns>The difference in months as an integer.</returns>
        private static int DiffMonths(System.DateTime d1, System.DateTime d2)
        {
            int Month1 = d1.Month;
            int Month2 = d2.Month;
            int Year1 = d1.Year;
            int Year2 = d2.Year;

            return (Month1 - Month2) + (Year1 - Year2) * 12;
        }

        /// <summary>
        /// Calculates the difference in weeks between two DateTime values.
        /// </summary>
        /// <param name="d1">First DateTime value.</param>
        /// <param name="d2">Second DateTime value.</param>
        /// <returns>The difference in weeks as an integer.</returns>
        private static int DiffWeeks(System.DateTime d1, System.DateTime d2)
        {
            System.TimeSpan result = d1.Subtract(d2);
            // TimeSpan.Days holds whole days only, so partial days are dropped before dividing by
            // 7.
            return result.Days / 7;
        }

        /// <summary>
        /// Converts a date to a Julian day number.
        /// </summary>
        /// <param name="iYear">Year component.</param>
        /// <param name="iMonth">Month component.</param>
        /// <param name="iDay">Day component.</param>
        /// <returns>The Julian day number as a long value.</returns>
        private static long DateToLong(int iYear, int iMonth, int iDay)
        {
            int A, B;
            int Y = iYear;
            int M = iMonth;
            int D = iDay;

            // Adjust for negative years
            if (Y < 0)
            {
                // Shifts negative years up by one so the year before 1 maps to 0 on the
                // astronomical scale this formula uses.
                Y++;
            }

            // Calculate correction for non-positive years
            float C = (float)((Y > 0) ? 0 : 0.75);
            // January and February are counted as months 13 and 14 of the previous year so the
            // leap day falls at the end of the counting year.
            if (M <= 2)
            {
                Y--;
                M += 12;
            }

            B = 0;
            // Packs the date as yyyymmdd so one compare tests for on or after 15 Oct 1582; only
            // then is the Gregorian correction B applied, earlier dates stay on the Julian
            // calendar.
            if ((Y * 10000 + M * 100 + D) >= 15821015)
            {
                A = Y / 100;
                B = 2 - A + A / 4;
            }

            // Calculate final Julian day
            return (long)(365.25 * Y - C) + (long)(30.6001 * (M + 1)) + D + 1720995L + B;
        }

        /// <summary>
        /// Converts a DateTime to its Julian day number within the current year.
        /// </summary>
        /// <param name="dateTime">The DateTime to convert.</param>
        /// <returns>The Julian day number as an integer.</returns>
        private static int GetJulian(System.DateTime dateTime)
        {
            long lDateJul = DateToLong(dateTime.Year, dateTime.Month, dateTime.Day);
            long lFYJul = DateToLong(dateTime.Year, 1, 1);
            // Despite the name, this returns the day of the year, 1 for 1 Jan up to 365 or 366,
            // since both counts come from the same day-number scale.
            return (int)(lDateJul - lFYJul + 1);
        }

        /// <summary>
        /// Calculates the week number for a given DateTime within the year.
        /// </summary>
        /// <param name="dateTime">The DateTime to evaluate.</param>
        /// <returns>The week number as an integer.</returns>
        private static int GetWeek(System.DateTime dateTime)
        {
            // Weeks are fixed 7-day blocks from 1 Jan, not ISO weeks, so days 1 to 7 are week 1
            // and 31 Dec can be week 53.
            return ((GetJulian(dateTime) - 1) / 7) + 1;
        }

        /// <summary>
        /// Gets the weekday number (0-6) for a DateTime value.
        /// </summary>
        /// <param name="dateTime">The DateTime to evaluate.</param>
        /// <returns>The weekday number as an integer (0 = Sunday, 1 = Monday, ..., 6 = Saturday).</returns>
        private static int GetWeekDay(System.DateTime dateTime)
        {
            // Adding one to the day number and taking it modulo 7 yields 0 to 6 with the mapping
            // described above; WeekDay then adds 1 to report 1 to 7.
            return (int)((DateToLong(dateTime.Year, dateTime.Month, dateTime.Day) + 1) % 7);
        }
    }
}
