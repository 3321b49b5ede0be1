using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Conversion class, between the System.DateTime structure and 
    /// the OLE date variable format. The OLE Automation DATE type
    /// is a floating point number of days since 12:00 midnight
    /// on December 31 in the year 1899.
    /// </summary>
    /// <remarks>
    /// The OLE Automation date is a floating point number that stores
    /// an integral number of days since midnight on 1899-12-31, and the
    /// fractional part of the number as a fraction of the day.  That is,
    /// the OLE Automation date is to a day what a DateTime value is to a
    /// tick.
    /// This definition implies that OLE Automation dates are the Number of
    /// Days from December 31, 1899, with fraction signifying the time of day.  
    /// There is also the negative date Number of Days from January 1, 1900 
    /// (for example, -2 is January 1, 1900), however that negative scheme is
    /// implemented by redirecting through Jan 1, 1900 so that negative dates 
    /// around 1900 are easily handled by subtracting any amount of days from
    /// Jan 1, 1900.
    /// Thus we can have number of days since Dec 31 1899, and then number 
    /// of days since Jan 01 1900.  Since Jan 01 1900 minus (all) the pervious
    /// days is Dec 31 1899 we end up with one contiguous time representation.
    /// </remarks>
    public class DateTimeConverter
    {
        // to read time structure out of a datetime value
        [StructLayout(LayoutKind.Sequential)]
        public class SYSTEMTIME
        {
            /// <summary>
            /// Eight 16-bit fields in Win32 SYSTEMTIME order. The type is a class, so it is passed
            /// by reference and the [In][Out] import can fill it.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public short wYear;
            [MarshalAs(UnmanagedType.U2)]
            public short wMonth;
            [MarshalAs(UnmanagedType.U2)]
            public short wDayOfWeek;
            [MarshalAs(UnmanagedType.U2)]
            public short wDay;
            [MarshalAs(UnmanagedType.U2)]
            public short wHour;
            [MarshalAs(UnmanagedType.U2)]
            public short wMinute;
            [MarshalAs(UnmanagedType.U2)]
            public short wSecond;
            [MarshalAs(UnmanagedType.U2)]
            public short wMilliseconds;

            public SYSTEMTIME()
            {
            }

            public SYSTEMTIME(System.DateTime dt)
            {
                // Local and Unspecified values are shifted to UTC before the fields are read, so
                // every field, including wDayOfWeek, describes UTC.
                dt = dt.ToUniversalTime();

                wYear = (short)dt.Year;
                wMonth = (short)dt.Month;
                wDayOfWeek = (short)dt.DayOfWeek;
                wDay = (short)dt.Day;
                wHour = (short)dt.Hour;
                wMinute = (short)dt.Minute;
                wSecond = (short)dt.Second;
                wMilliseconds = (short)dt.Millisecond;
            }
        }

        // Layout of the OLE DECIMAL type
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public class DECIMAL
        {
            /// <summary>
            /// Field order follows the OLE DECIMAL: reserved word, scale, sign, then the high, low
            /// and middle 32 bits of the 96-bit integer.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public ushort wReserved;
            [MarshalAs(UnmanagedType.U1)]
            public byte scale;
            [MarshalAs(UnmanagedType.U1)]
            public byte sign;
            [MarshalAs(UnmanagedType.U4)]
            public uint Hi32;
            [MarshalAs(UnmanagedType.U4)]
            public uint Lo32;
            [MarshalAs(UnmanagedType.U4)]
            public uint Mid32;

            public DECIMAL()
            {
            }
        }

        /// <summary>
        /// OLE booleans: true is -1 with all bits set, and false is 0.
        /// </summary>
        const short VARIANT_TRUE = -1;
        const short VARIANT_FALSE = 0;

        #region OLE32 imports

        //------------------------------------------------------------------------------
        // Convert VariantTime to a SYSTMETIME
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VariantTimeToSystemTime(
            [In] double date,
            [In][Out] SYSTEMTIME systemTime);

        //------------------------------------------------------------------------------
        // Convert SYSTEMTIME to a VariantTime
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int SystemTimeToVariantTime(
            [In] SYSTEMTIME systemTime,
            out double date);

        //------------------------------------------------------------------------------
        // Convert boolean to a VariantTime
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarDateFromBool(
            [In] short varBool,
            out double date);

        //------------------------------------------------------------------------------
        // Convert int64 to a VariantTime
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarDateFromI8(
            [In] long varInt64,
            out double date);

        //------------------------------------------------------------------------------
        // Convert uint64 to a VariantTime
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarDateFromUI8(
            [In] ulong varUInt64,
            out double date);

        //------------------------------------------------------------------------------
        // Convert double to a VariantTime
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarDateFromR8(
            [In] double varDouble,
            out double date);

        //------------------------------------------------------------------------------
        // Convert decimal to a VariantTime
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarDateFromDec(
            [In] DECIMAL varDecimal,
            out double date);

        //------------------------------------------------------------------------------
        // Convert date to an Int32
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarI4FromDate(
            [In] double varDate,
            out int value);

        //------------------------------------------------------------------------------
        // Convert date to an Int64
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarI8FromDate(
            [In] double varDate,
            out long value);

        //------------------------------------------------------------------------------
        // Convert date to an double
        //------------------------------------------------------------------------------
        [DllImport("oleaut32.dll")]
        public static extern int VarR8FromDate(
            [In] double varDate,
            out double value);
        #endregion

        /// <summary>
        /// Turns an OLE date into a DateTime through the SYSTEMTIME fields.
        /// </summary>
        private static System.DateTime ToSystemDateTime(double date)
        {
            SYSTEMTIME st = new SYSTEMTIME();

            VariantTimeToSystemTime(date, st);

            // Milliseconds and the day of week are dropped, and the result has Kind Unspecified.
            return new System.DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond);
        }

        private static DECIMAL ToDECIMAL(decimal decimalValue)
        {
            DECIMAL aDECIMAL = new DECIMAL();
            int[] aDecimalBits = decimal.GetBits(decimalValue);

            aDECIMAL.Lo32 = (uint)aDecimalBits[0];
            aDECIMAL.Mid32 = (uint)aDecimalBits[1];
            aDECIMAL.Hi32 = (uint)aDecimalBits[2];
            // decimal.GetBits puts the sign in bit 31 and the scale in bits 16–23 of element 3.
            // Example: -1.5m gives {15, 0, 0, 0x80010000}, so Lo32 is 15, scale is 1 and sign is
            // 0x80.
            aDECIMAL.sign = (byte)((aDecimalBits[3] & 0x80000000) > 0 ? 0x80 : 0);
            aDECIMAL.scale = (byte)((aDecimalBits[3] & 0xff0000) >> 0x10);

            return aDECIMAL;
        }

        /// <summary>
        /// Local values are converted to UTC first; Utc and Unspecified values are used as they
        /// are. Milliseconds are set to zero, so the result holds whole seconds.
        /// </summary>
        private static bool TryConvert(System.DateTime dateTimeValue, out double date)
        {
            SYSTEMTIME systemTime = new SYSTEMTIME();
            System.DateTime convertTime = dateTimeValue;

            if (dateTimeValue.Kind == DateTimeKind.Local)
            {
                convertTime = dateTimeValue.ToUniversalTime();
            }

            systemTime.wYear = (short)convertTime.Year;
            systemTime.wMonth = (short)convertTime.Month;
            systemTime.wDay = (short)convertTime.Day;
            systemTime.wHour = (short)convertTime.Hour;
            systemTime.wMinute = (short)convertTime.Minute;
            systemTime.wSecond = (short)convertTime.Second;
            systemTime.wMilliseconds = 0;

            // SystemTimeToVariantTime returns a BOOL that is zero on failure. This differs from
            // the Var* calls, which return HRESULTs checked with FAILED.
            if (SystemTimeToVariantTime(systemTime, out date) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// HRESULTs are negative only on failure, so warning codes still count as success.
        /// </summary>
        private static bool SUCCEEDED(int hr)
        {
            return (hr >= 0);
        }

        private static bool FAILED(int hr)
        {
            return (hr < 0);
        }

        /// <summary>
        /// Converts the given boolean value to a date, where 
        /// True is -1, and False is 0.
        /// </summary>
        public static System.DateTime FromBool(bool value)
        {
            double date = 0;
            // Any failure returns the default DateTime (tick 0) instead of throwing.
            if (FAILED(VarDateFromBool(value ? VARIANT_TRUE : VARIANT_FALSE, out date)))
            {
                return new System.DateTime();
            }

            return ToSystemDateTime(date);
        }

        /// <summary>
        /// Converts the given Int64 value into a date.
        /// </summary>
        public static System.DateTime FromInt64(Int64 value)
        {
            double date;
            if (FAILED(VarDateFromI8(value, out date)))
            {
                return new System.DateTime();
            }

            return ToSystemDateTime(date);
        }

        /// <summary>
        /// Converts the given UInt64 into a date
        /// </summary>
        public static System.DateTime FromUInt64(UInt64 value)
        {
            double date;
            if (FAILED(VarDateFromUI8(value, out date)))
            {
                return new System.DateTime();
            }

            return ToSystemDateTime(date);
        }

        /// <summary>
        /// Converts the given double value into a date.
        /// </summary>
        public static System.DateTime FromDouble(double value)
        {
            double date;
            if (FAILED(VarDateFromR8(value, out date)))
            {
                return new System.DateTime();
            }

            return ToSystemDateTime(date);
        }

        /// <summary>
        /// Converts the given decimal instance to a DateTime.
        /// </summary>
        public static System.DateTime FromDecimal(decimal value)
        {
            double date;

            if (FAILED(VarDateFromDec(ToDECIMAL(value), out date)))
            {
                return new System.DateTime();
            }

            return ToSystemDateTime(date);
        }

        /// <summary>
        /// Converts the given DateTime into an Int32 structure
        /// </summary>
        public static bool TryConvertToInt32(System.DateTime dateTime, out Int32 value)
        {
            double date = 0;
            // value stays 0 whenever false is returned.
            value = 0;

            if (!TryConvert(dateTime, out date))
            {
                return false;
            }

            int number;
            if (FAILED(VarI4FromDate(date, out number)))
            {
                return false;
            }

            value = number;

            return true;
        }

        /// <summary>
        /// Converts the given DateTime into an Int64 structure
        /// </summary>
        public static bool TryConvertToInt64(System.DateTime dateTime, out Int64 value)
        {
            double date = 0;
            value = 0;

            if (!TryConvert(dateTime, out date))
            {
                return false;
            }

            Int64 number;
            if (FAILED(VarI8FromDate(date, out number)))
            {
                return false;
            }

            value = number;

            return true;
        }


        /// <summary>
        /// Converts the given DateTime into a double structure
        /// </summary>
        public static bool TryConvertToDouble(System.DateTime dateTimeValue, out double value)
        {
            double date = 0;
            value = 0;

            if (!TryConvert(dateTimeValue, out date))
            {
                return false;
            }

            double number;
            if (FAILED(VarR8FromDate(date, out number)))
            {
                return false;
            }

            value = number;
            return true;
        }

        public static System.DateTime Parse(string dateTimeValue)
        {
            System.DateTime dateTime;
            var result = TryParse(dateTimeValue, out dateTime);
            // Any result above zero is treated as failure and yields the default DateTime.
            if (result > 0)
            {
                return new System.DateTime();
            }
            return dateTime;
        }

        public static DateTimeResult TryParse(string dateTimeText, out System.DateTime dateTime)
        {
            dateTime = new System.DateTime();
            LDateTime ldt = new LDateTime();
            DateTimeResult result = ldt.Parse(dateTimeText, null);

            // On such a result, dateTime keeps its default value.
            if (result > 0)
                return result;

            // Only whole seconds are kept, and Kind is Unspecified.
            dateTime = new System.DateTime(ldt.Date.GetYear(), ldt.Date.GetMonth(), ldt.Date.GetDay(), ldt.Time.GetHour(),
                ldt.Time.GetMinute(), ldt.Time.GetSecond());

            return result;
        }

        /// <summary>
        /// The pattern depends on the parse result. A time-only result uses the locale time format
        /// with 'm' rewritten to 'n'. A date-only result uses the short date format with 'M'
        /// rewritten to 'm'. Any other result passes a null pattern. The locale comes from the user
        /// default LCID, not the thread culture.
        /// </summary>
        public static string ToString(System.DateTime dateTime, DateTimeResult parseResult = DateTimeResult.Ok)
        {
            LDateTime ldt = new LDateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
            string pattern = null;
            if (parseResult == DateTimeResult.TimeOnly)
            {
                LocaleInfo.GetLocaleInfo(LocaleInfo.GetUserDefaultLCID(), (uint)LCType.LOCALE_STIMEFORMAT, out pattern, 83);
                // If no pattern came back, null is passed on unchanged.
                if (pattern != null)
                    pattern = pattern.Replace('m', 'n');
            }
            else if (parseResult == DateTimeResult.DateOnly)
            {
                LocaleInfo.GetLocaleInfo(LocaleInfo.GetUserDefaultLCID(), (uint)LCType.LOCALE_SSHORTDATE, out pattern, 83);
                if (pattern != null)
                    pattern = pattern.Replace('M', 'm');
            }

            string result;
            ldt.Format(out result, pattern);
            return result;
        }
    }
}
