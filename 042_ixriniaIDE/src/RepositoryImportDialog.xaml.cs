/*
 * Code-behind for an import dialog that keeps the list box of imported items scrolled to new
 * entries: the constructor subscribes to the list's collection-change notifications, and each Add
 * scrolls the first added item into view.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using ixrinia;
using ixrinia.ApplicationContext;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Application = System.Windows.Application;

namespace ixrinia.IDE
{
    public partial class RepositoryImportDialog
    {
        public RepositoryImportDialog()
        {
            InitializeComponent();

            ((INotifyCollectionChanged)lbImportedItems.Items).CollectionChanged += OnListBoxCollectionChanged;
        }

        private void OnListBoxCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                lbImportedItems.ScrollIntoView(e.NewItems[0]);
            }
        }
    }
}
