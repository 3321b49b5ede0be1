/*
 * Converts between a stored integer flag and the FtpListType enum for WPF bindings. Convert maps 1
 * to USTokenElimination and every other integer to None. ConvertBack maps USTokenElimination to 1
 * and every other enum value to 0, so an input of 2 comes back as 0. Inputs of the wrong type
 * throw InvalidOperationException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using ixrinia.Communications;

namespace ixrinia.RuntimeClient
{
    [ValueConversionAttribute(typeof(int), typeof(FtpListType))]
    public class EnumFtpListFormatTypeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int))
            {
                throw new InvalidOperationException("Target must be int");
            }

            return value.Equals(1) ? FtpListType.USTokenElimination : FtpListType.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is FtpListType))
            {
                throw new InvalidOperationException("Target must be of FtpListType type");
            }

            return value.Equals(FtpListType.USTokenElimination) ? 1 : 0;
        }
    }
}
