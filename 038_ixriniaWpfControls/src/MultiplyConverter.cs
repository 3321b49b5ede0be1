/*
 * Value converter that multiplies doubles for WPF bindings; only the Convert directions work, and
 * both ConvertBack methods throw NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace ixrinia.WpfControls
{
    public class MultiplyConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a double leaves the product at 1, so the result is then the
            // parameter alone, or 1 when there is no usable parameter.
            double retval = 1;

            double d;
            if (value is double)
            {
                d = (double)value;
                retval = d;
            }

            // Example: a value of 200.0 with parameter "0.5" gives 100, and "1,000" parses as 1000
            // because thousands separators are allowed; a string that fails to parse is ignored.
            string s = parameter as string;
            if (s != null)
            {
                double p;
                // The string parameter is parsed with the invariant culture, not the culture
                // passed in.
                if (double.TryParse(s, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out p))
                    parameter = p;
            }

            double d2;
            if (parameter is double)
            {
                d2 = (double)parameter;
                retval *= d2;
            }
            return retval;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double retval = 1;

            // Entries that are not doubles are skipped, and an empty array yields 1.
            foreach (object value in values)
            {
                if (value is double)
                {
                    double d = (double)value;
                    retval *= d;
                }
            }
            return retval;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
