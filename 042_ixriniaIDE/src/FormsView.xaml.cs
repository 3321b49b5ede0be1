/*
 * Code-behind for the forms list view, handling sorting, scrolling, double-clicks and the
 * form-verification prompt. Clicking a column header looks up that header's text in _columns to
 * get a property path, then sorts the default collection view of formsListView by it. The last
 * clicked header and direction are kept, so clicking the same header again reverses the order and
 * moves the arrow template. Double-clicks are only let through when the mouse is over the selected
 * item. A preview handler for the VerifyForms command clears the view model's ShouldVerifyForms
 * flag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using ixrinia.Resources;

namespace ixrinia.IDE
{
	/// <summary>
	/// Interaction logic for FormsView.xaml
	/// </summary>
	public partial class FormsView : UserControl
	{
        /// <summary>
        /// The header that carries the sort arrow. It is compared by reference on the next click to
        /// decide between toggling the direction and starting a new ascending sort.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Maps each column's header text to the binding path used as the sort property. Sort is
        /// keyed by the header text, so a header with no entry here cannot be sorted.
        /// </summary>
        private Dictionary<string, string> _columns = new Dictionary<string,string>();

        public FormsView()
		{
            // The map is filled before InitializeComponent, so it is ready for any header click.
            // Dictionary.Add throws if two of these header strings are equal.
            _columns.Add(UIStrings.Name, "ScreenID.Name");
            _columns.Add(UIStrings.Revision, "ScreenID.Revision");
            _columns.Add(UIStrings.Author, "ScreenID.Author");
            _columns.Add(UIStrings.DateCreated, "ScreenID.DateCreated");
            _columns.Add(UIStrings.DateLastModified, "ScreenID.DateModified");

			InitializeComponent();

            // The preview handler runs before the command executes, for VerifyForms commands
            // routed through this control.
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecutedEvent);
		}

        private void FormsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var view = sender as Selector;
            // The item is only scrolled into view when exactly one item was added to the
            // selection, not for multi-select changes.
            if (view is ListView && e.AddedItems.Count == 1)
            {
                object item = e.AddedItems[0];
                (view as ListView).ScrollIntoView(item);
            }
        }

        private void FormsListView_GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null) { return; }
            // The padding header fills the space to the right of the last column and has no
            // Column, so it is ignored.
            if (headerClicked.Role == GridViewColumnHeaderRole.Padding) { return; }

            ListSortDirection direction;
            // Example: clicking Name gives Ascending, clicking Name again gives Descending, and
            // then clicking Author restarts at Ascending.
            if (headerClicked != _lastHeaderClicked)
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                if (_lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
            }

            // The header text is used as the key into _columns.
            string sortBy = headerClicked.Column.Header as string;
            Sort(sortBy, direction);

            if (direction == ListSortDirection.Ascending)
            {
                headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
            }
            else
            {
                headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
            }

            // Remove arrow from previously sorted header  
            if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
            {
                // Clearing the previous header's template removes its arrow, so only the current
                // sort column shows one.
                _lastHeaderClicked.Column.HeaderTemplate = null;
            }

            _lastHeaderClicked = headerClicked;
            _lastDirection = direction;
        }

        private void FormsImageListBox_DoubleClickHandler(object sender, RoutedEventArgs e)
        {
            ListBox imageView = sender as ListBox;
            // With nothing selected, the event is left unhandled.
            if (imageView.SelectedValue == null) { return; }
            var listBoxItem = imageView.ItemContainerGenerator.ContainerFromIndex(imageView.SelectedIndex) as ListBoxItem;
            if (listBoxItem != null)
            {
                // A double-click on the selected item is left to continue routing. Anywhere else,
                // such as empty space, or when the item's container has not been generated, it is
                // marked handled below.
                if (listBoxItem.IsMouseOver) { return; }
            }

            e.Handled = true;
        }

        private void FormsListView_DoubleClickHandler(object sender, RoutedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView.SelectedValue == null) { return; }
            var listBoxItem = listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex) as ListViewItem;
            if (listBoxItem != null)
            {
                if (listBoxItem.IsMouseOver) { return; }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Running VerifyForms from inside this view hides the verify prompt by clearing the flag
        /// that NotifyViewAfterMoved sets after a reorder.
        /// </summary>
        private void OnPreviewExecutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == DeveloperCommands.VerifyForms)
            {
                var viewModel = this.DataContext as FormsViewModel;
                viewModel.ShouldVerifyForms = false;
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            var dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(formsListView.ItemsSource);

            // Any existing sort is cleared first. A header with no text or no _columns entry
            // therefore leaves the list unsorted instead of keeping the old order.
            dataView.SortDescriptions.Clear();
            if (string.IsNullOrEmpty(sortBy))
            {
                return;
            }

            string propName = null;

            if (!_columns.TryGetValue(sortBy, out propName))
            {
                return;
            }

            SortDescription sd = new SortDescription(propName, direction);
            dataView.SortDescriptions.Add(sd);
            // The view is refreshed so the list reorders at once with the new sort.
            dataView.Refresh();
        }

        private void SnapshotsListBox_SelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            var view = sender as Selector;
            if (view is ListBox && e.AddedItems.Count == 1)
            {
                object item = e.AddedItems[0];
                (view as ListBox).ScrollIntoView(item);
            }
        }
	}
}
