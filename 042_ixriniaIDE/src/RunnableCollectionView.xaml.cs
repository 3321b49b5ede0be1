/*
 * Code-behind for a GridView list of runnables: double-clicking a row asks the view model to open
 * the selection, and clicking a column header sorts the list's default collection view. m_Columns
 * maps each localized header caption to a bound property path, so sorting only works for headers
 * whose text matches one of those captions. Clicking the same header again flips the direction,
 * and the arrow template follows the most recently clicked header. Once the list has loaded it is
 * sorted by name, ascending.
 */
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Resources;

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Controls;
using System.Windows.Data;

namespace ixrinia.IDE
{
    /// <summary>
    /// RunnableCollectionView.xaml 的交互逻辑
    /// </summary>
    public partial class RunnableCollectionView : UserControl
    {
        /// <summary>
        /// The last clicked header and its direction are kept between clicks to decide whether to
        /// toggle; starting at null and Ascending means the first click on any header sorts
        /// ascending.
        /// </summary>
        GridViewColumnHeader m_LastHeaderClicked = null;
        ListSortDirection m_LastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// The localized name caption serves as both a dictionary key and the initial sort key.
        /// </summary>
        private string ColumnName { get { return UIStrings.Name; } }

        /// <summary>
        /// Keys are header captions exactly as displayed and values are property paths for
        /// SortDescription; Dictionary.Add throws on a duplicate key, so two captions with the same
        /// text would make the constructor throw.
        /// </summary>
        private Dictionary<string, string> m_Columns = new Dictionary<string, string>();

        public RunnableCollectionView()
        {
            InitializeComponent();

            m_Columns.Add(ColumnName, "Name");
            m_Columns.Add(UIStrings.Revision, "Properties.Revision");
            m_Columns.Add(UIStrings.Author, "Properties.Author");
            m_Columns.Add(UIStrings.DateCreated, "Properties.DateCreated");
            m_Columns.Add(UIStrings.DateLastModified, "Properties.DateModified");

            // The initial sort sets neither an arrow template nor m_LastHeaderClicked, so a first
            // click on the Name header sorts ascending again rather than toggling.
            this.runnablesListView.Loaded += delegate (object source, RoutedEventArgs args)
            {
                Sort(ColumnName, ListSortDirection.Ascending);
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            runnablesListView.Focus();
        }

        private void RunnablesListView_DblClick(object sender, RoutedEventArgs e)
        {
            // Walks up from the click source and ignores double-clicks that land inside a column
            // header, so double-clicking a header never opens items; Handled is set only when the
            // open path is taken.
            if (TryFindParent<GridViewColumnHeader>(e.OriginalSource as DependencyObject) == null)
            {
                var viewModel = this.DataContext as RunnableCollectionViewModel;
                if (viewModel != null)
                    viewModel.Open();
                e.Handled = true;
            }
        }

        private void RunnablesListView_GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null)
                return;

            // The padding header is the filler to the right of the last real column and has
            // nothing to sort.
            if (headerClicked.Role == GridViewColumnHeaderRole.Padding)
                return;

            ListSortDirection direction;
            if (headerClicked != m_LastHeaderClicked)
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                if (m_LastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
            }

            // If the header content is not a string, sortBy is null and Sort merely clears the
            // existing sort, yet the arrow is still set below.
            var sortBy = headerClicked.Column.Header as string;
            Sort(sortBy, direction);

            if (direction == ListSortDirection.Ascending)
                headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
            else
                headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;

            // Remove arrow from previously sorted header  
            if (m_LastHeaderClicked != null && m_LastHeaderClicked != headerClicked)
            {
                m_LastHeaderClicked.Column.HeaderTemplate = null;
            }

            m_LastHeaderClicked = headerClicked;
            m_LastDirection = direction;
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // GetDefaultView returns null for a null ItemsSource, so sorting before the source is
            // set does nothing.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(runnablesListView.ItemsSource);

            if (dataView == null)
                return;

            // Clearing comes before the key checks, so an empty or unmapped caption leaves the
            // list unsorted rather than keeping the previous order. For example, the Revision
            // caption maps to "Properties.Revision" and sorts on that path.
            dataView.SortDescriptions.Clear();

            if (string.IsNullOrEmpty(sortBy))
                return;

            string sortColumn = null;
            if (!m_Columns.TryGetValue(sortBy, out sortColumn))
                return;

            SortDescription sd = new SortDescription(sortColumn, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        /// <summary>
        /// Starts at the parent of current, so current itself is never tested, and returns the
        /// nearest ancestor of type T, or null at the root. VisualTreeHelper.GetParent needs a
        /// non-null Visual or Visual3D.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject current) where T : class
        {
            DependencyObject parent = VisualTreeHelper.GetParent(current);
            if (parent == null)
                return null;
            var result = parent as T;
            if (result != null)
                return result;
            return TryFindParent<T>(parent);
        }
    }
}
