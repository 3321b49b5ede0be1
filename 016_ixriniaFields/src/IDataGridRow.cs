/*
 * Describes one grid row as an enumerable of its cells, plus the collection that holds the rows. A
 * cell can be reached by position, by column object or through FindCellByColumnIndex. A row also
 * has its own colors, flags such as Visible, Enabled and Changed, and a Tag stored as a long.
 */
using System;
using System.Collections.Generic;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    public interface IDataGridRow : IObjectAccessor, IEnumerable<IDataGridCell>
    {
        IDataGridCell this[int index] { get; }
        /// <summary>
        /// Lookup by IDataGridColumn reaches a cell without knowing the column's position.
        /// </summary>
        IDataGridCell this[IDataGridColumn column] { get; }
        Utilities.LookColor BackColor { get; set; }
        Int32 Count { get; }
        Boolean Enabled { get; set; }
        Boolean ExcludeFromSort { get; set; }
        Utilities.LookColor ForeColor { get; set; }
        Int32 Index { get; set;  }
        /// <summary>
        /// IsAlternate is get-only; the alternate colors themselves live on the grid and columns as
        /// the DataAlt pair.
        /// </summary>
        Boolean IsAlternate { get; }
        Int32 Line { get; }
        Int32 Row { get; }
        long Tag { get; set;  }
        Int32 Top { get; }
        Boolean Visible { get; set;  }
        Boolean Changed { get; set;  }
        Boolean Header { get; }
        Int32 Height { get;  }

        IDataGridCell FindCellByColumnIndex(Int32 columnIndex);
        Utilities.LookColor ResolveBackColor(Boolean useGridForDefaultValues);
        Utilities.LookColor ResolveForeColor(Boolean useGridForDefaultValues);
    }
    public interface IDataGridRows : IEnumerable<IDataGridRow>
    {
        Int32 Count { get; }
        IDataGridRow this[Int32 index] { get; }
        
        /// <summary>
        /// Get takes the same Int32 as the indexer. Find's argument is named iRow, matching the
        /// row's Row property rather than Index.
        /// </summary>
        IDataGridRow Get(Int32 index);
        IDataGridRow Insert(Int32 iIndex);
        /// <summary>
        /// Remove reports a Boolean result, while RemoveAll returns nothing.
        /// </summary>
        Boolean Remove(Int32 iIndex);
        void RemoveAll();
        IDataGridRow Find(Int32 iRow);
    }
}
