/*
 * ListViewItemCollection holds list view rows and subscribes to the column header collection so
 * that every row's cells follow column changes. Each column add, remove or move is replayed on
 * every row at the same index, and removing the last column or a reset drops all rows. The
 * scripting Add requires at least one column, builds a row with one empty cell per column, and
 * puts the text into cell 0.
 */
using System;
using System.Collections.Specialized;
using ixrinia.Fields;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    // Variables And Properties
    [ObjectClassAttribute(ObjectClass.ListViewItemCollection)]
    public class ListViewItemCollection : Collection, IListViewItemCollection
    {
        private ListViewField ListViewField { get; set; }
        private ListViewColumnHeaderCollection ColumnHeaders { get; set; }

        // Constructors and Destructors
        internal ListViewItemCollection(ListViewField listViewField, ListViewColumnHeaderCollection columnHeaders)
            : base(typeof(ListViewItem))
        {
            ListViewField = listViewField;
            ColumnHeaders = columnHeaders;
            // Column changes made after construction are mirrored into the rows through this
            // handler.
            ColumnHeaders.CollectionChanged += OnColumnHeadersCollectionChanged;
        }

        // Properties
        IListViewItem IListViewItemCollection.this[int index] => this[index] as IListViewItem;

        // Methods
        private void OnColumnHeadersCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ListViewItem item in this)
                    {
                        // Inserts an empty cell at the new column's index in each row.
                        item.InsertColumn(args.NewStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ListViewItem item in this)
                    {
                        item.RemoveColumn(args.OldStartingIndex);
                    }
                    // With no columns left, rows have no cells to show, so all rows are removed.
                    if (ColumnHeaders.Count == 0)
                    {
                        Clear();
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    foreach (ListViewItem item in this)
                    {
                        item.Move(args.OldStartingIndex, args.NewStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset gives no indexes to replay, so every row is dropped.
                    Clear();
                    break;
            }
        }

        #region Scripting Interface Methods
        [NewlookMethod]
        public void Add(int index, string text, int icon=-1, int smallIcon=-1)
        {
            // Checked before the row is built, so nothing is created when it throws.
            if (ColumnHeaders.Count <= 0)
            {
                throw new InvalidOperationException("Columns must exist before items can be added.");
            }

            var item = new ListViewItem(ListViewField);
            // A negative argument keeps the row's -1 default.
            if (icon >= 0)
            {
                item.Icon = icon;
            }
            if (smallIcon >= 0)
            {
                item.SmallIcon = smallIcon;
            }
            // With three columns the row gets three cells. Text is then stored in the first cell.
            for (var i = 0; i < ColumnHeaders.Count; i++)
            {
                item.Add(new ListViewItem.ListViewSubItem(item));
            }
            item.Text = text;

            // A negative or out-of-range index appends. For example, with two rows, index 5
            // appends and index 1 inserts before the current second row.
            if (index < 0 || index >= Count)
            {
                Add(item);
            }
            else
            {
                Insert(index, item);
            }
        }

        [NewlookMethod]
        public override void Clear()
        {
            // Only forwards to the base class so the method can carry the scripting attribute.
            base.Clear();
        }

        [NewlookMethod]
        public void Remove(int index)
        {
            RemoveAt(index);
        }
        #endregion

        // Properties
        public override ObjectMetaInfo ReflectedObjectMetaInfo => ObjectMetaInfoRegistry.Get(typeof(ListViewItemCollection));
    }
}
