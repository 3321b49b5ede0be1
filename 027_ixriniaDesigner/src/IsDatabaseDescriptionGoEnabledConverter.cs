/*
 * Enables Go only when the first bound value is a non-blank string; null, empty or whitespace-only
 * text yields false, and any further values are ignored. It is one-way: ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;


namespace ixrinia.Designer
{
  public class IsDatabaseDescriptionGoEnabledConverter : IMultiValueConverter
  {

    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      string connectionString = (string) values[0];
      if ((connectionString == null) || (connectionString.Trim().Length == 0))
        return false;

      return true;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
