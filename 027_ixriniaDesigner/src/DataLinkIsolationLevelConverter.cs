/*
 * Maps DataLinkIsolationLevel to its integer value and back by unboxing casts, valid while the
 * enum is int-based; a level whose value is 1 becomes 1, and 1 returns that level.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;


namespace ixrinia.Designer
{
  [ValueConversion(typeof(DataLinkIsolationLevel), typeof(int))]
  public class DataLinkIsolationLevelConverter : IValueConverter
  {

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (int)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (DataLinkIsolationLevel)value;
    }

    #endregion
  }
}
