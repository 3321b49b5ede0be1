using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.Controls
{
    /// <summary>
    /// The mouse arguments of a double click in a ListView, with the row clicked (null when the
    /// click was not on a row, e.g. on a column header).
    /// </summary>
    public class ListViewItemButtonEventArgs : MouseButtonEventArgs
    {
        public ListViewItemButtonEventArgs(MouseButtonEventArgs e, ListViewItem item)
            : base(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice)
        {
            Item = item;
            RoutedEvent = e.RoutedEvent;
            // The first Source set is also the OriginalSource.
            Source = e.OriginalSource;
        }

        public ListViewItem Item { get; }
    }

    /// <summary>
    /// A ListView that reports double clicks with the row clicked, and finds the row of an item.
    /// </summary>
    public class ListView : System.Windows.Controls.ListView
    {
        public event EventHandler<ListViewItemButtonEventArgs> ItemDoubleClick;

        /// <summary>
        /// The row of item, or null while it has none (e.g. scrolled out with virtualisation).
        /// </summary>
        public ListViewItem GetListViewItem(object item)
        {
            return ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
        }

        public ListViewItem GetListViewItem(int index)
        {
            return ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            var item = e.OriginalSource is DependencyObject source ? ContainerFromElement(this, source) as ListViewItem : null;
            ItemDoubleClick?.Invoke(this, new ListViewItemButtonEventArgs(e, item));
        }
    }
}
