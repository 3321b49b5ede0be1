/*
 * Adds an attached ScrollToValue property for ListView. Whenever its value changes, the list
 * scrolls that item into view.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities.UI.Behaviours
{
    public static class ListViewBehaviours
    {
        /// <summary>
        /// The default is null. The callback runs only when the value actually changes, so setting
        /// the same item again does not scroll again.
        /// </summary>
        public static readonly DependencyProperty ScrollToValueProperty = DependencyProperty.RegisterAttached("ScrollToValue", typeof(object), typeof(ListViewBehaviours), new PropertyMetadata(null, OnSelectedValueChange));
        public static void SetScrollToValue(DependencyObject source, object value)
        {
            source.SetValue(ScrollToValueProperty, value);
        }

        static void OnSelectedValueChange(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The cast makes this usable only on ListView elements; any other element throws here.
            ListView listView = (ListView)dependencyObject;
            listView.ScrollIntoView(args.NewValue);
        }
    }
}
