using ixrinia.Fields;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents a collection of headers for a ListView control.
    /// </summary>
    [ObjectClass(ObjectClass.AP_OC_LIST_VIEW_COLUMN_HEADER)]
    public class ListViewColumnHeaderCollection : Collection, IListViewColumnHeaderCollection
    {
        internal ListViewColumnHeaderCollection()
            : base(typeof(ListViewColumnHeader))
        {
            // Every change to the collection renumbers all headers, so each Index always equals
            // the header's current position after inserts, removals and clears.
            CollectionChanged += (sender, args) => { ReindexColumnHeaders(); };
        }

        #region Implementation of IListViewColumnHeaderCollection

        IListViewColumnHeader IListViewColumnHeaderCollection.this[int index]
        {
            // Returns null rather than throwing if the item is not an IListViewColumnHeader.
            get { return this[index] as IListViewColumnHeader; }
        }

        /// <summary>
        /// Adds a column header to a ListView control.
        /// </summary>
        /// <param name="columnIndex">The index at which to insert the column header.</param>
        /// <param name="columnText">The column header text.</param>
        /// <param name="icon">The index of the icon which is displayed within the column header.</param>
        /// <param name="width">The width that the column is drawn at.</param>
        [NewlookMethod]
        public void Add(int columnIndex, string columnText, int icon, int width)
        {
            // Clamps too-large indexes to an append. For example, with 3 headers, Add(10, ...)
            // inserts at position 3. A negative index is not clamped and goes straight to Insert.
            var index = System.Math.Min(Count, columnIndex);

            // Index is set for the new header here, and the change handler then renumbers the
            // whole collection after the insert.
            Insert(index, new ListViewColumnHeader { Index = index, Text = columnText, Icon = icon, Width = width });
        }

        /// <summary>
        /// Remove all column headers from a ListView control.
        /// </summary>
        [NewlookMethod]
        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Removes the specified column header from a ListView control.
        /// </summary>
        /// <param name="columnIndex">The column header index.</param>
        [NewlookMethod]
        public void Remove(int columnIndex)
        {
            RemoveAt(columnIndex);
        }

        #endregion

        void ReindexColumnHeaders()
        {
            for (int i = 0; i < Count; i++)
                ((dynamic)this[i]).Index = i;
        }
        
        /// <inheritdoc />
        public override ObjectMetaInfo ReflectedObjectMetaInfo
        {
            get
            {
                return ObjectMetaInfoRegistry.Get(typeof(ListViewColumnHeaderCollection));
            }
        }
    }
}
