/*
 * Shows a to-do list of XML elements, lets the user hide finished items and reorder the list by
 * clicking column headers. The check box handler and the sort both work on the same default
 * collection view of the list's ItemsSource, so the filter and the sort or grouping apply
 * together. Each sort first clears any earlier grouping and sort descriptions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Xml;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ToDoList.xaml
    /// </summary>
    public partial class ToDoList : UserControl
    {
        public ToDoList()
        {
            InitializeComponent();
        }

        private void ShowAll_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(lvToDoList.ItemsSource);
                // A null filter shows every item; unchecked, items marked Done are hidden.
                if (chkShowAll.IsChecked == true)
                {
                    view.Filter = null;
                }
                else
                {
                    view.Filter = ToDo_Filter;
                }
                view.Refresh();
            }
        }

        private bool ToDo_Filter(object item)
        {
            XmlElement listItem = (XmlElement)item;
            string status = listItem.GetAttribute("Status");
            // A missing Status attribute reads as an empty string, so such items stay visible.
            if (status == "Done")
            {
                return false;
            }
            return true;
        }

        private void Column_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            if (header != null && header.Column != null)
            {
                using (new WaitCursor())
                {
                    string colHeader = header.Column.Header as string;
                    // The sort direction is always ascending, so clicking the same header again
                    // does not reverse the order.
                    Sort(colHeader.Trim(), ListSortDirection.Ascending);
                }
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(lvToDoList.ItemsSource);
            view.GroupDescriptions.Clear();
            view.SortDescriptions.Clear();
            // Description groups by the Group attribute and adds no sort; the @ prefix names an
            // XML attribute of each element.
            if (sortBy == "Description")
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("@Group"));
            }
            else
            {
                if (sortBy == "")
                {
                    sortBy = "Status";
                }
                // For example, a header of " Due " is trimmed to "Due" and sorts by "@Due".
                view.SortDescriptions.Add(new SortDescription("@" + sortBy, direction));
            }
            view.Refresh();
        }
    }
}
