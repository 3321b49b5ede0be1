using System;
using System.Globalization;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Reads numbers typed with a digit grouping symbol.
    /// </summary>
    public static class NumberFormatter
    {
        /// <summary>
        /// Reads text as a number, the grouping symbol allowed between digits ("1,234.5" with ",").
        /// The decimal symbol is "," when the grouping symbol is "." and "." otherwise. Returns
        /// false, with 0, for text that is not a number.
        /// </summary>
        public static bool ValidateAndConvert(string text, string digitGroupingSymbol, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberGroupSeparator = string.IsNullOrEmpty(digitGroupingSymbol) ? "," : digitGroupingSymbol;
            format.NumberDecimalSeparator = format.NumberGroupSeparator == "." ? "," : ".";

            return double.TryParse(text.Trim(), NumberStyles.Number, format, out value);
        }

        /// <summary>
        /// Formats a number with a picture such as "#,##0.00" (a .NET custom numeric format: ","
        /// and "." stand for the grouping and decimal places, which take the given symbols). An
        /// empty picture gives the general form. Returns false, with empty text, when the text
        /// would not fit in maxLength characters or when the picture is invalid (that throws
        /// instead with throwOnError).
        /// </summary>
        public static bool Format(string picture, double value, out string text, int maxLength, string decimalSymbol, string digitGroupingSymbol, bool throwOnError)
        {
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            if (!string.IsNullOrEmpty(decimalSymbol))
            {
                format.NumberDecimalSeparator = decimalSymbol;
            }
            if (!string.IsNullOrEmpty(digitGroupingSymbol))
            {
                format.NumberGroupSeparator = digitGroupingSymbol;
            }

            try
            {
                text = value.ToString(picture ?? string.Empty, format);
            }
            catch (FormatException) when (!throwOnError)
            {
                text = string.Empty;
                return false;
            }

            if (text.Length >= maxLength)
            {
                text = string.Empty;
                return false;
            }
            return true;
        }
    }
}
