/*
 * Two-way enum-to-int converter for DataLinkOpenType using unboxing casts, which need an int
 * underlying type; a member worth 0 converts to 0, and 0 converts back to it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;


namespace ixrinia.Designer
{
  [ValueConversion(typeof(DataLinkOpenType), typeof(int))]
  public class DataLinkOpenTypeConverter : IValueConverter
  {

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (int)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (DataLinkOpenType)value;
    }

    #endregion
  }
}
