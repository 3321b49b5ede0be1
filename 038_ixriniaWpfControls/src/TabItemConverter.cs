/*
 * Unwraps a TabItem to its Content only when the requested type is TabPageViewModel; any other
 * type, or a value that is not a TabItem, passes through unchanged. ConvertBack applies the same
 * rule, so a TabItem holding a view model becomes that view model in either direction.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class TabItemConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object obj, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (type == typeof(TabPageViewModel))
            {
                TabItem tabItem = obj as TabItem;
                if (tabItem != null)
                    return tabItem.Content;
            }
            return obj;
        }
        public object ConvertBack(object obj, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (type == typeof(TabPageViewModel))
            {
                TabItem tabItem = obj as TabItem;
                if (tabItem != null)
                    return tabItem.Content;
            }
            return obj;
        }
        #endregion
    }
}
