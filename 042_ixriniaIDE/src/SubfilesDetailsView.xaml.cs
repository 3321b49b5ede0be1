/*
 * Code-behind for the subfiles details view. Once loaded, it sorts the list's items by the
 * property named in a resource string, and it moves focus to the search-string box when a new or
 * duplicate item is created.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using ixrinia.Controls;

namespace ixrinia.IDE
{
    public partial class SubfilesDetailsView : System.Windows.Controls.UserControl
    {
        public SubfilesDetailsView()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the sort is added only once even if the control is loaded
            // again.
            this.Loaded -= OnLoaded;
            if (!this.IsLoaded)
            {
                return;
            }
            // The explicit cast throws if the default view is not a ListCollectionView; a null
            // view skips the sort.
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(lvSubMarkers.ItemsSource);
            if (collectionView != null)
            {
                // The property name used for sorting comes from a resource string rather than a
                // literal.
                collectionView.SortDescriptions.Add(new SortDescription(ixrinia.Resources.UIStrings.SearchString, ListSortDirection.Ascending));
            }
        }

        void OnNewOrDuplicateClicked(object sender, EventArgs e)
        {
            // Puts the cursor in the search-string box so that typing can start at once.
            propertiesView.txtSearchString.Focus();
        }
    }
}
