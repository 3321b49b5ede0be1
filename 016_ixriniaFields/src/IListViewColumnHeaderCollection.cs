/*
 * A non-generic IList of column headers. Its typed get-only indexer hides IList's object indexer,
 * and Add and Remove work by column index.
 */
using System.Collections;
using System;

namespace ixrinia.Fields
{
    public interface IListViewColumnHeaderCollection : IList
    {
        void Add(Int32 columnIndex, String columnText, Int32 icon, Int32 width);
        void Remove(Int32 columnIndex);
        IListViewColumnHeader this[Int32 index] { get; }
    }
}
