/*
 * Holds a data grid's rows as a list of slots that may stay empty (null) until a row is created on
 * demand. A second map, keyed by each row's Row number, serves Find. Create and Insert pad the
 * list with nulls up to the requested slot, raise MaxRows and register the row in that map. They
 * also raise a create notification through the shared grid object; Create can also raise
 * HeaderCount. Changes set ReIndexRequired, and Reindex then renumbers every row's Index and Line
 * and relinks repeated cells. Sort reorders blocks of rows by the current sort column and then
 * reindexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Collection of data grid rows.
    /// </summary>
    [DataContract(Name = "DataGridRows", Namespace = "http://schemas.datacontract.org/2004/07/ixrinia.Fields")]
    public class DataGridRows : Collection, IDataGridRows, IEnumerable<IDataGridRow>, IEnumerable
    {
        /// <summary>
        /// The base collection is typed to DataGridRow; the shared grid object supplies field
        /// settings, columns, subfile data and the notification events used throughout.
        /// </summary>
        internal DataGridRows
        (
            DataGridShared grid
        ) : base(typeof(DataGridRow))
        {
            m_Grid        = grid;
            DefaultHeight = 0;
        }

        public int DefaultHeight { get; set; }

        /// <summary>
        /// Count of leading slots treated as header rows; Create can raise it, while Remove and
        /// RemoveAll lower it.
        /// </summary>
        public int HeaderCount
        {
            get => m_HeaderRows;
            set => m_HeaderRows = value;
        }

        public bool IsSortAscending
        {
            get => m_SortAscending;
            set => m_SortAscending = value;
        }

        public int MaxRows
        {
            get => m_MaxRows;
            set => m_MaxRows = value;
        }

        /// <summary>
        /// Setting true asks every non-null row to raise change notifications for its cells'
        /// ForeColor and BackColor; setting false only clears the flag, which Reindex does before
        /// it renumbers.
        /// </summary>
        internal bool ReIndexRequired
        {
            get => m_ReindexRows;

            set
            {
                m_ReindexRows = value;

                if (m_ReindexRows)
                    TriggerPropertyChangedInCells(nameof(DataGridCell.ForeColor),
                        nameof(DataGridCell.BackColor));
            }
        }

        public DataGridColumn SortColumn
        {
            get => m_SortColumn;
            set => m_SortColumn = value;
        }

        IDataGridRow IDataGridRows.this[int rowIndex] => this[rowIndex];

        /// <summary>
        /// An empty slot at a non-negative index is filled through Create, as a header row when the
        /// index is below HeaderCount; with HeaderCount 2, reading this[1] on an empty slot creates
        /// a header row and this[5] a regular one.
        /// </summary>
        public DataGridRow this[int rowIndex]
        {
            get
            {
                var row = (DataGridRow) base[rowIndex];

                var isHeaderRow = rowIndex < HeaderCount;

                if (row == null && rowIndex >= 0)
                    row = Create(rowIndex, isHeaderRow);

                return row;
            }
        }

        /// <summary>
        /// Both enumerators walk the base list in slot order, so empty slots can come through; the
        /// trigger helpers at the end filter them out.
        /// </summary>
        IEnumerator<IDataGridRow> IEnumerable<IDataGridRow>.GetEnumerator() =>
            new CastEnumerator<IDataGridRow>(base.GetEnumerator());

        public new IEnumerator<DataGridRow> GetEnumerator() =>
            new CastEnumerator<DataGridRow>(base.GetEnumerator());

        /// <summary>
        /// Pads with nulls until Count equals rowIndex, so the new row lands exactly at that slot:
        /// with Count 3 and rowIndex 5, two nulls are added, then the row goes in at slot 5.
        /// </summary>
        public DataGridRow Create
        (
            int  rowIndex,
            bool header
        )
        {
            while (rowIndex > Count)
                Add(null);

            var row = new DataGridRow(m_Grid, rowIndex);

            // An existing entry at the slot is replaced rather than shifted down; it leaves the
            // map first so Find stops returning it.
            if (rowIndex < Count)
            {
                RemoveFromRowMap(Get(rowIndex));
                RemoveAt(rowIndex);
            }

            Insert(rowIndex, row);

            row.Header = header;

            // HeaderCount becomes the larger of the host field's OutCount and rowIndex + 1; with
            // OutCount 2 and rowIndex 0 it is 2.
            if (header)
            {
                var outCountOfDataGridField = m_Grid.DataGridField.HostField.OutCount;
                m_HeaderRows = Math.Max(outCountOfDataGridField, rowIndex + 1);
            }

            m_MaxRows = Math.Max(m_MaxRows, rowIndex + 1);

            // A row whose Row key is already in the map is not registered, so Find keeps returning
            // the earlier row.
            AddToRowMap(row);

            // The notification comes after the row is inserted and mapped, so a handler reading
            // the collection sees the new row.
            m_Grid.OnRowNotify(DataGridNotify.NOTIFY_CREATE, row, 0);

            return row;
        }

        /// <summary>
        /// Fills empty header slots first. It then fills empty regular slots up to Count when
        /// columns are hidden. When columns are shown and the subfile is a host subfile, it instead
        /// creates any missing rows up to MaxRows and autofills each. Every path ends with a forced
        /// reindex.
        /// </summary>
        public void CreateAllRows()
        {
            for (var i = 0; i < HeaderCount; i++)
                if (Get(i) == null)
                    Create(i, true);

            /* Create regular rows if hidden */
            if (!m_Grid.DataGridField.ShowColumns)
            {
                for (var i = HeaderCount; i < Count; i++)
                    if (Get(i) == null)
                        Create(i, false);
            }
            else

                /* Autofill non-protecting columns of the host subfiles if any */
            if (m_Grid.Subfile.IsHostSubfile)
            {
                // This pass runs to MaxRows through the shared grid's Rows collection, whereas the
                // hidden-columns pass stops at Count.
                for (var i = 0; i < m_Grid.Rows.MaxRows; i++)
                {
                    var isHeaderRow = i < m_Grid.Rows.HeaderCount;

                    var row = m_Grid.Rows.Get(i) ?? m_Grid.Rows.Create(i, isHeaderRow);

                    row.AutoFill();
                }
            }

            // Reindex returns at once when the flag is clear, so it is set here first; setting it
            // also sends the color notifications.
            ReIndexRequired = true;
            Reindex();
        }

        IDataGridRow IDataGridRows.Insert(int iRowIndex) => Insert(iRowIndex);

        /// <summary>
        /// Unlike Create, this shifts rows at and after the slot down instead of replacing one. Row
        /// is set to the slot count before insertion, so its map key can differ from its slot: with
        /// Count 4, Insert(2) puts a row keyed 4 at slot 2. The header flag follows HeaderCount,
        /// which itself is left unchanged.
        /// </summary>
        public DataGridRow Insert
        (
            int iRowIndex
        )
        {
            while (iRowIndex > Count)
                Add(null);

            var row = new DataGridRow(m_Grid, iRowIndex)
            {
                Header = (iRowIndex < HeaderCount),
                Row    = Count
            };
            // Two arguments select the base collection's Insert, not this method.
            Insert(iRowIndex, row);

            m_MaxRows = Math.Max(m_MaxRows, iRowIndex + 1);

            AddToRowMap(row);

            // Cells with empty text and the column's length are made only while columns are shown;
            // no Reindex runs here, the flag is only set.
            if (m_Grid.DataGridField.ShowColumns)
                foreach (var dataGridColumn in m_Grid.Columns)
                    m_Grid.CreateCell(row, dataGridColumn, dataGridColumn.Length, string.Empty);

            m_Grid.OnRowNotify(DataGridNotify.NOTIFY_CREATE, row, 0);

            ReIndexRequired = true;

            return row;
        }

        /// <summary>
        /// Out-of-range indexes return false with nothing changed. The remove notification goes out
        /// while the row is still in the list. MaxRows drops by one, and HeaderCount drops too when
        /// the slot was a header slot.
        /// </summary>
        public bool Remove
        (
            int iRowIndex
        )
        {
            if (iRowIndex < 0 || iRowIndex >= Count)
                return (false);

            var row = Get(iRowIndex);

            m_Grid.OnRowNotify(DataGridNotify.NOTIFY_REMOVE, row, 0);

            RemoveAt(iRowIndex);

            RemoveFromRowMap(row);

            m_MaxRows--;

            if (iRowIndex < m_HeaderRows)
                m_HeaderRows--;

            ReIndexRequired = true;

            return (true);
        }

        void IDataGridRows.RemoveAll() => RemoveAll(true);

        /// <summary>
        /// Sends one remove notification with a null row. It then removes from the end so slots not
        /// yet visited keep their indexes, stopping at the first header slot when headers are kept.
        /// With 2 headers, 5 slots and removeHeaders false, slots 4, 3 and 2 go, leaving MaxRows 2.
        /// The map is cleared entirely, kept header rows included.
        /// </summary>
        public void RemoveAll
        (
            bool removeHeaders
        )
        {
            m_Grid.OnRowNotify(DataGridNotify.NOTIFY_REMOVE, null, 0);

            for (var index = Count - 1; index >= 0; index--)
            {
                /* Skip header rows unless requested */
                if (index < m_HeaderRows && !removeHeaders)
                    break;

                RemoveAt(index);
            }

            if (removeHeaders)
                m_HeaderRows = 0;

            m_MaxRows = m_HeaderRows;

            ClearRowMap();
        }

        IDataGridRow IDataGridRows.Find(int iRow) => Find(iRow);

        /// <summary>
        /// Looks up by Row key, not by slot position; an unmapped key yields null.
        /// </summary>
        public DataGridRow Find
        (
            int iRow
        )
        {
            return GetRowFromMap(iRow);
        }

        IDataGridRow IDataGridRows.Get(int index) => Get(index);

        /// <summary>
        /// Returns null both for an out-of-range index and for an empty slot, never throwing.
        /// </summary>
        public DataGridRow Get
        (
            int iIndex
        ) => (iIndex >= 0 && iIndex < Count)
            ? (DataGridRow)base[iIndex]
            : null;

        internal void AddToRowMap
        (
            DataGridRow row
        ) 
        {
            if (row != null && !m_SortedRows.ContainsKey(row.Row))
                m_SortedRows.Add(row.Row, row);
        }

        internal void RemoveFromRowMap
        (
            DataGridRow row
        )
        {
            if (row != null)
                m_SortedRows.Remove(row.Row);
        }

        /// <summary>
        /// The base list is already empty when RemoveAll runs, so its loop removes nothing; it
        /// still sends the remove notification and resets HeaderCount and MaxRows to 0.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            ClearRowMap();
            RemoveAll(removeHeaders: true);
        }

        private void ClearRowMap()
        {
            m_SortedRows.Clear();
        }

        internal DataGridRow GetRowFromMap
        (
            int iRow
        ) => m_SortedRows.TryGetValue(iRow, out var row) ?
            row :
            (DataGridRow) null;

        internal void Reindex()
        {
            if (!ReIndexRequired)
                return;

            ReIndexRequired = false;

            var displayIndex = 0;
            var lineIndex    = 0;

            for (; displayIndex < Count; displayIndex++)
            {
                var row = Get(displayIndex);

                if (row != null)
                {
                    // The previous Index is kept so a row that moved can be detected below.
                    var rowIndex = row.Index;

                    row.Index = displayIndex;

                    if (row.Header)
                    {
                        row.Line = 0;
                        AdjustCells(row);
                    }
                    else if (row.Visible)
                    {
                        row.Line = lineIndex++;

                        // For host subfiles, heights stay with positions rather than rows: if row
                        // A with Index 3 now sits at slot 1, it swaps heights with the visible row
                        // at slot 3, and that row's Index is set back to 3.
                        if (m_Grid.Subfile.IsHostSubfile)
                            /*
                             * A subfile with no virtual text fields;	remap it.
                             */
                            if (displayIndex != rowIndex)
                            {
                                var oldRow = Get(rowIndex);

                                if (oldRow != null)
                                {
                                    /*
                                     * Only swap heights of visible rows, because
                                     * row 0 could be a header row with a height
                                     * of 0 but more rows could follow.
                                     */
                                    if (oldRow.Visible)
                                    {
                                        var iHeightTemp = oldRow.Height;
                                        oldRow.Height  = row.Height;
                                        row.Height     = iHeightTemp;
                                    }

                                    oldRow.Index = rowIndex;
                                }
                            }

                        AdjustCells(row);
                    }
                }
                else
                    lineIndex++;
            }
        }

        /************************************************************************/

        /*      - Adjust cell repeat                                                   */

        /************************************************************************/
        private void AdjustCells
        (
            DataGridRow row
        )
        {
            foreach (DataGridCell cell in row)
            {
                AdjustRepeatedCell(cell);

                if (m_Grid.DataGridField.UseHostColors)
                    cell.SelectColors();
            }
        }

        /// <summary>
        /// Links the cell and the cell found by FindRepeatCell to each other; when none is found,
        /// the cell's own link becomes null.
        /// </summary>
        private void AdjustRepeatedCell
        (
            DataGridCell cell
        )
        {
            var repeatedCell = cell.FindRepeatCell();

            cell.RepeatCell = repeatedCell;

            if (repeatedCell != null)
                repeatedCell.RepeatCell = cell;
        }

        /// <summary>
        /// Returns false with nothing changed when the column is missing, columns are hidden, or
        /// the column is disabled or not sortable. A sortOrder of -1 flips direction on the same
        /// column, or switches column and keeps the direction. Any other value sets the direction:
        /// 0 is ascending, anything else descending.
        /// </summary>
        public bool Sort
        (
            int columnIndex,
            int sortOrder
        )
        {
            var column = m_Grid.Columns[columnIndex];
            if (column == null)
                return false;

            if (!m_Grid.DataGridField.ShowColumns)
                return false;

            if (!column.Enabled)
                return false;

            if (!column.AllowSort)
                return false;

            var prevSortColumn = m_SortColumn;

            if (sortOrder == -1)
            {
                if (m_SortColumn == column)
                    m_SortAscending = !m_SortAscending;
                else
                    m_SortColumn = column;
            }
            else
            {
                m_SortColumn    = column;
                m_SortAscending = (sortOrder == 0);
            }

            /* Sort it once in the new direction */
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo((int)m_Grid.Locale);
            // Rows move in blocks of FoldCount slots and only each block's first row is compared:
            // with FoldCount 2 and HeaderCount 1, slots 1 and 3 are compared and the pairs 1–2 and
            // 3–4 swap together.
            var iRowStep   = m_Grid.Subfile.FoldCount;

            var bSorted = false;

            // Passes repeat until one makes no swap; the loop bound keeps iRow2 below Count.
            while (!bSorted)
            {
                bSorted = true;
                for (var iRow1 = HeaderCount; iRow1 < Count - iRowStep; iRow1 += iRowStep)
                {
                    var iRow2 = iRow1 + iRowStep;

                    var row1 = Get(iRow1);
                    var row2 = Get(iRow2);

                    if (SortPredicate(row1, row2, cultureInfo))
                        if (iRow2 < Items.Count)
                        {
                            Swap(iRow1, iRow2);

                            for (var i = 1; i < iRowStep; i++)
                                if (iRow2 + i < Items.Count)
                                    Swap(iRow1 + i, iRow2 + i);
                            bSorted = false;
                        }
                }
            }

            /* Redraw grid */
            ReIndexRequired = true;

            Reindex();

            // The column-level IsSortAscending flag is set to true on both the previous and the
            // current sort column; the direction used here stays in m_SortAscending.
            if (prevSortColumn != null)
                prevSortColumn.IsSortAscending = true;
            
            m_SortColumn.IsSortAscending = true;

            return (true);
        }

        /// <summary>
        /// True means the pair must be swapped. False when both rows are null, either is a header
        /// or excluded, there is no sort column, or row1 lacks a cell in it. A null row2, or a row2
        /// without the cell, returns true, so such rows move ahead of rows that have the cell. Text
        /// compares ordinally ignoring case.
        /// </summary>
        private bool SortPredicate
        (
            DataGridRow row1,
            DataGridRow row2,
            System.Globalization.CultureInfo cultureInfo
        )
        {
            DataGridCell cell1 = null;
            DataGridCell cell2 = null;

            var result = true;

            if (row1 == null && row2 == null)
                return false;

            /* Don't permute header rows no matter what */
            if (row1 != null)
                if (row1.Header || row1.ExcludeFromSort)
                    return false;

            if (row2 != null)
                if (row2.Header || row2.ExcludeFromSort)
                    return false;

            var column = SortColumn;
            if (column == null)
                return false;

            cell1 = row1?.FindCellByColumnID(column.ColumnID);
            cell2 = row2?.FindCellByColumnID(column.ColumnID);

            if (cell1 == null)
                return false;

            if (cell2 == null)
                result = true;
            else
            {
                if (IsSortAscending)
                {
                    if (column.SortType == DataGridColumnSortType.Numeric)
                        result = sortNumerically(cell1, cell2);
                    else
                        result = (string.Compare(cell1.Text, cell2.Text,
                            cultureInfo,
                            System.Globalization.CompareOptions.OrdinalIgnoreCase) > 0);
                }
                else
                {
                    if (column.SortType == DataGridColumnSortType.Numeric)
                        result = sortNumerically(cell2, cell1);
                    else
                        result = (string.Compare(cell1.Text, cell2.Text,
                            cultureInfo,
                            System.Globalization.CompareOptions.OrdinalIgnoreCase) < 0);
                }
            }

            return (result);
        }

        /// <summary>
        /// True when cell1's value exceeds cell2's. A blank cell1 gives false and a blank cell2
        /// true. A trailing minus moves to the front, so "12-" parses as -12. Text that fails to
        /// parse falls back to its leading digits ("12abc" gives 12), else 0.
        /// </summary>
        private bool sortNumerically
        (
            DataGridCell cell1,
            DataGridCell cell2
        )
        {
            var text1 = cell1.Text.TrimStart().TrimEnd();
            var text2 = cell2.Text.TrimStart().TrimEnd();

            if (text1.Length == 0)
                return (false);

            if (text2.Length == 0)
                return (true);

            if (text1[text1.Length - 1] == '-')
            {
                text1 = text1.Remove(text1.Length - 1);
                text1 = '-' + text1;
            }

            if (text2[text2.Length - 1] == '-')
            {
                text2 = text2.Remove(text2.Length - 1);
                text2 = '-' + text2;
            }

            double dbl2;
            if (!double.TryParse(text2, out dbl2))
                if (!double.TryParse(new string(text2.ToCharArray().TakeWhile(c => char.IsNumber(c)).ToArray()),
                    out dbl2))
                    dbl2 = 0;

            double dbl1;
            if (!double.TryParse(text1, out dbl1))
                if (!double.TryParse(new string(text1.ToCharArray().TakeWhile(c => char.IsNumber(c)).ToArray()),
                    out dbl1))
                    dbl1 = 0.0;

            return (dbl1 > dbl2);
        }

        /// <summary>
        /// Skips empty slots before asking each row to raise the change notifications for its
        /// cells.
        /// </summary>
        internal void TriggerPropertyChangedInCells(params string[] propertyNames) =>
            this.Where(row => row != null)
                .Select(row => row as DataGridRow)
                .ForEach(row => row.TriggerPropertyChangedInCells(propertyNames));

        /// <summary>
        /// Like the cell version, this skips null slots.
        /// </summary>
        internal void TriggerPropertyChangedInRows(string propertyName) =>
            (this.Cast<DataGridRow>())
                .Where(row => row != null)
                .Select(row => row as DataGridRow)
                .ForEach(row => row.TriggerPropertyChanged(propertyName));

        private readonly DataGridShared       m_Grid;
        private int                           m_HeaderRows;
        private int                           m_MaxRows;
        private bool                          m_ReindexRows;
        private DataGridColumn                m_SortColumn;
        private bool                          m_SortAscending = true;

        /// <summary>
        /// Map from Row number to row, kept in key order and independent of slot order; it backs
        /// Find.
        /// </summary>
        private readonly SortedDictionary<int, DataGridRow> m_SortedRows = new SortedDictionary<int, DataGridRow>();
    }
}
