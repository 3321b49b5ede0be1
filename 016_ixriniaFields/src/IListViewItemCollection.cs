/*
 * A non-generic IList of list view items with a typed indexer. Add places an item with its text at
 * an index, and icon and smallIcon default to 0.
 */
using System;
using System.Collections;

namespace ixrinia.Fields
{
    public interface IListViewItemCollection : IList
    {
        void Add(Int32 index, String text, Int32 icon = 0, Int32 smallIcon = 0);
        void Remove(Int32 index);
        IListViewItem this[Int32 index] { get; }
    }
}
