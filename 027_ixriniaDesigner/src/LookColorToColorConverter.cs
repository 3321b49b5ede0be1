using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
  /// <summary>
  /// Shows a colour property (a LookColor) in a colour picker (a Color) and gives the picked colour
  /// back as a LookColor.
  /// </summary>
  [ValueConversion(typeof(LookColor), typeof(Color))]
  public class LookColorToColorConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (value as LookColor).ToMediaColor();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value is Color color ? color.ToLookColor() : Binding.DoNothing;
    }
  }
}
