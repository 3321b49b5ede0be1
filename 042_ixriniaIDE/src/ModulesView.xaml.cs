/*
 * Multi-value converter that returns the localized "Active" label when its two bound values are
 * equal strings, and an empty string otherwise. It only converts one way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Resources;

namespace ixrinia.IDE
{
    public class CompareStringsConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must supply exactly two values; any other count throws.
            if (values.Length != 2)
            {
                throw new InvalidOperationException();
            }
            // Values that are not strings become null here, so two non-string values compare equal
            // and yield the label.
            string left = values[0] as string;
            string right = values[1] as string;

            if (left != right)
            {
                return "";
            }

            // The resource string is read on the first match and then kept in a static field that
            // all instances share.
            if (s_Active == null)
            {
                s_Active = ixrinia.Resources.UIStrings.Active;
            }
            return s_Active;
        }

        private static string s_Active;

        /// <summary>
        /// One-way only; any write-back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
