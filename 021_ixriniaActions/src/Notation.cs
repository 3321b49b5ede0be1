using System.Globalization;
using System.Linq;
using ixrinia.Objects;
using ixrinia.Runtime;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.Actions
{
    /// <summary>
    /// The number notation values are shown to the user in.
    /// </summary>
    public interface INotation
    {
        string DecimalSymbol { get; }
    }

    public static class NotationExtensions
    {
        /// <summary>
        /// The first global object that gives a notation; without one, the current culture's.
        /// </summary>
        public static INotation Notation(this IGlobalObjectCollection globals)
        {
            return globals?.Globals.OfType<INotation>().FirstOrDefault() ?? new CultureNotation();
        }

        /// <summary>
        /// The value as text; a number with no fraction loses its decimal symbol and zeros
        /// ("12.00" gives "12"), so the user edits the whole number.
        /// </summary>
        public static string RemoveDecimalPoint(this Value value, string decimalSymbol)
        {
            string text = value.ToString();
            switch ((ValueType)value.Type)
            {
                case ValueType.Double:
                case ValueType.Decimal:
                case ValueType.Currency:
                    int point = string.IsNullOrEmpty(decimalSymbol) ? -1 : text.LastIndexOf(decimalSymbol, System.StringComparison.Ordinal);
                    if (point >= 0 && text.Substring(point + decimalSymbol.Length).All(c => c == '0'))
                    {
                        return text.Substring(0, point);
                    }
                    break;
            }
            return text;
        }

        private class CultureNotation : INotation
        {
            public string DecimalSymbol => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }
    }
}
