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
    }
}
