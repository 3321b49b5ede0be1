/*
 * Keeps a data grid's columns in an ordered list and also in a map keyed by column ID, so Add,
 * Insert, RemoveAt and Clear update both together. Each add or insert reports NOTIFY_CREATE to the
 * shared grid. Removal first strips the column's cells from every row, then reports NOTIFY_REMOVE,
 * and only then drops the column. New column IDs come from a search for the lowest free number
 * across this grid or, on a generated form, every data-grid field. Further helpers find columns by
 * ID, name, bound name or screen overlap, hide empty or option columns, and test whether header
 * cells line up.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

using ixrinia.Fields;

using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ixrinia.Fields")]
    public class DataGridColumns : Collection, IDataGridColumns, IMove
    {
        /// <summary>
        /// Shared grid state that supplies the rows, the owning field and screen, and the column
        /// notification sink.
        /// </summary>
        readonly DataGridShared m_Grid;
        /// <summary>
        /// Mirrors the base list by ColumnID for the map lookup in GetColumnByColumnID.
        /// SortedDictionary.Add throws on a duplicate key, so a column's ID must be unique before
        /// it reaches this map.
        /// </summary>
        readonly SortedDictionary<int, DataGridColumn> m_ColumnsByColumnID = new SortedDictionary<int, DataGridColumn>();

        public DataGridColumns(DataGridShared dataGridShared) : 
            base(typeof(DataGridColumn))
        {
            m_Grid = dataGridShared;
            // Starts true and is only ever cleared, by CheckNeatlyAligned.
            IsNeatlyAligned = true;
        }

        #region Properties

        public bool IsAutoFit { get; set; }
        /// <summary>
        /// Reads the flag from the screen repository's subfile options, which must be a
        /// SubfileOptions instance or the cast throws.
        /// </summary>
        public bool IsAutoHideOptionColumn => ((SubfileOptions)m_Grid.DataGridField.Screen.Repository.Subfiles).AutoHideOptionColumn;
        public bool AreAnyColumnsConfirmedByUser => this.Any(c => c.IsConfirmed);

        /// <summary>
        /// Determines whether, at load time, the column hosts likely to be a grid that is neatly aligned. 
        /// The result will be used to quickly display the grid while columns are still being defined 
        /// in database or via scripting
        /// </summary>
        public bool IsNeatlyAligned { get; set; }

        #endregion

        #region IEnumerable<IDataGridColumn> members

        IEnumerator<IDataGridColumn> IEnumerable<IDataGridColumn>.GetEnumerator()
        {
            // Wraps the untyped base enumerator so the collection can be enumerated as the
            // interface type.
            return new CastEnumerator<IDataGridColumn>(base.GetEnumerator());
        }

        public IEnumerator<DataGridColumn> GetEnumerator()
        {
            return new CastEnumerator<DataGridColumn>(base.GetEnumerator());
        }

        #endregion

        #region IDataGridColumns members

        IDataGridColumn IDataGridColumns.this[int columnIndex] => this[columnIndex];

        public DataGridColumn this[int columnIndex] => (DataGridColumn)base[columnIndex];

        #endregion members
    
        #region Operations

        public override int Add(object _object)
        {
            // Anything that is not a DataGridColumn, including null, is rejected with a runtime
            // error instead of being stored.
            if (!(_object is DataGridColumn column))
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RUNERR_SUBFILE_WRONG_TYPE);

            Add(column);

            // Add(column) always appends, so the new column's index is the last one.
            return Count - 1;
        }

        public void Add(DataGridColumn column)
        {
            // This is a linear scan of the list. A clashing ID is replaced by searching upward
            // from it: an incoming ID 3 while 3 and 4 are taken becomes 5.
            if (FindByColumnId(column.ColumnID) != null)
            {
                //If the ColumnID is duplicated, just overwrite with a unique ID
                column.ColumnID = GetUniqueID(column.ColumnID);
            }

            base.Add(column);
            // Added only after the ID has been made unique, which keeps the map's duplicate-key
            // exception from firing here.
            m_ColumnsByColumnID.Add(column.ColumnID, column);
            m_Grid.OnColumnNotify(DataGridNotify.NOTIFY_CREATE, column);
        }

        /// <summary>
        /// Insert a column at the title bar of the data grid, and all rows normally.
        /// </summary>
        IDataGridColumn IDataGridColumns.Add(string text)
        {
            return Add(text);
        }

        IDataGridColumn IDataGridColumns.Insert(int index, string text)
        {
            return Insert(index, text);
        }

        /// <summary>
        /// Insert a column at the title bar of the data grid, and all rows normally.
        /// </summary>
        public DataGridColumn Add(string text)
        {
            // An index of -1 tells Insert to append.
            return Insert(-1, text);
        }

        public DataGridColumn Add(Func<int, string> uniqueTextFunc)
        {
            return Insert(-1, uniqueTextFunc);
        }

        public DataGridColumn Insert(int index, string text)
        {
            // The callback ignores the generated ID. It throws ArgumentException before any column
            // is built if an existing Name equals the text under an ordinal, case-insensitive
            // comparison.
            return Insert(index, columnId =>
            {
                if (this.Any(x => string.Compare(x.Name, text, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    throw new ArgumentException("Column name already exist.");
                }

                return text;
            });
        }

        public DataGridColumn Insert(int index, Func<int, string> uniqueTextFunc)
        {
            // Takes the lowest free ID starting from 1.
            int columnID = GetUniqueID();
            string text = uniqueTextFunc.Invoke(columnID);
            // Marked confirmed, so BindColumns keeps the column when it removes unconfirmed ones,
            // and HideEmptyColumns and CheckNeatlyAligned pass over it.
            DataGridColumn retColumn = new DataGridColumn(m_Grid, columnID, text)
            {
                IsConfirmed = true
            };

            // A null or empty text leaves WidthDefault as the constructor set it.
            int nLength = retColumn.Text?.Length ?? 0;
            if (nLength > 0)
            {
                retColumn.WidthDefault = retColumn.CalculateDefaultWidth(nLength);
            }

            return Insert(index, retColumn);
        }

        internal DataGridColumn Insert(int index, DataGridColumn column)
        {
            // A negative index appends. A larger index is clamped, so with 3 columns an index of
            // 10 inserts at 3.
            if (index < 0)
            {
                base.Add(column);
            }
            else
            {
                index = Math.Min(index, Count);

                base.Insert(index, column);
            }

            // Unlike Add(DataGridColumn), this path does not re-check the ID, so the caller must
            // pass a column whose ColumnID is not already mapped.
            m_ColumnsByColumnID.Add(column.ColumnID, column);
            m_Grid.OnColumnNotify(DataGridNotify.NOTIFY_CREATE, column);
            return column;
        }

        public void Remove(IDataGridColumn column)
        {
            // Removal is by the column's current Index, so the column must belong to this
            // collection.
            RemoveAt(column.Index);
        }

        public override void RemoveAt(int iColIndex)
        {
            // An out-of-range index is ignored without notifying anyone.
            if ((iColIndex < 0) || (iColIndex >= Count))
            {
                return;
            }

            DataGridColumn column = this[iColIndex];

            // RemoveColumnCells matches cells by their column's Index, which is only still correct
            // before the column leaves the list.
            RemoveColumnCells(iColIndex);   //Clear column content first

            //Notify UI that a column is about to be removed
            m_Grid.OnColumnNotify(DataGridNotify.NOTIFY_REMOVE, column);

            //Physically remove the column in internal collection
            base.RemoveAt(iColIndex);
            m_ColumnsByColumnID.Remove(column.ColumnID);
        }

        public override void Move(int oldIndex, int newIndex)
        {
            // Each row is re-sorted after the reorder, because the rows hold their own cell order.
            base.Move(oldIndex, newIndex);

            //Update DataGridRow
            foreach (DataGridRow row in m_Grid.Rows)
            {
                row.Sort();
            }
        }

        public override void Clear()
        {
            // Clears the ID map as well, but sends no remove notifications and leaves the row
            // cells untouched.
            base.Clear();
            m_ColumnsByColumnID.Clear();
        }
        
        public DataGridColumn FindByColumnId(int columnID)
        {
            // A linear scan of the list, whereas GetColumnByColumnID uses the map.
            return (DataGridColumn)this.FirstOrDefault(column => column.ColumnID == columnID);
        }

        public DataGridColumn FindByName(string name)
        {
            // Matches with the current culture, ignoring case, which differs from the ordinal
            // check in Insert.
            return (DataGridColumn)this.FirstOrDefault(column => String.Equals(column.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Tries to find the column by its BoundName property or by Name if failed
        /// </summary>
        public DataGridColumn FindByBoundName(string boundName)
        {
            // A BoundName match wins, and only when none exists does the Name match apply.
            return (DataGridColumn)(this.FirstOrDefault(column=>String.Equals(column.BoundName, boundName, StringComparison.CurrentCultureIgnoreCase))
                ?? FindByName(boundName));
        }

        /// <summary>
        /// Scores each column by the percentage of its own width that falls inside the host span,
        /// and returns the best. A used column always beats an unused one: the first used column
        /// resets the best score to 0, and once a used column has won, unused ones are skipped.
        /// Ties keep the earlier column.
        /// </summary>
        public DataGridColumn FindNearest(int hostColumn, int hostColumnLength)
        {
            double nearestOverlapPercent = 0;
            bool nearestOverlapMetVisibleColumn = false;
            DataGridColumn nearestColumn = null;

            // A non-positive span has no overlap, so no column can match.
            if (hostColumnLength <= 0)
            {
                return null;
            }

            for (int i = 0; i < Count; ++i)
            {
                DataGridColumn column = this[i];

                int columnStart = column.UnfoldedHostColumn;
                int columnLength = column.Length;
                if (columnLength <= 0)
                {
                    // A non-positive Length falls back to the text length. The clamp to 1 then
                    // keeps the percentage from dividing by zero.
                    columnLength = String.IsNullOrEmpty(column.Text) ? 0 : column.Text.Length;
                }
                columnLength = Math.Max(columnLength, 1);
                int columnEnd = columnStart + columnLength;

                columnStart = Math.Max(columnStart, hostColumn);

                // For example, a column at 10 with length 8 ends at 18, and a host span from 14 of
                // length 10 ends at 24. The overlap is min(18,24)-14 = 4, and 4*100/8 gives 50%.
                double overlapPercent = Math.Max(Math.Min(columnEnd, hostColumn + hostColumnLength) - columnStart, 0) * 100.0 / columnLength;

                if (nearestOverlapMetVisibleColumn && !column.IsUsed)
                {
                    continue;
                }

                if (!nearestOverlapMetVisibleColumn && column.IsUsed)
                {
                    nearestOverlapPercent = 0;
                }

                if (overlapPercent > nearestOverlapPercent)
                {
                    nearestOverlapPercent = overlapPercent;
                    nearestColumn = column;

                    if (column.IsUsed)
                    {
                        nearestOverlapMetVisibleColumn = true;
                    }
                }
            }

            return nearestColumn;
        }

        /// <summary>
        /// Gets a new unused column id. 
        /// Default implementation returns the next number after the highest column id currently in use.
        /// </summary>
        /// <remarks>
        /// Column ids are unique across the whole screen, even when there are multiple data grids on it.
        /// </remarks>
        /// <param name="startingColumnID">The column ID to start the search from.</param>
        public int GetUniqueID(int startingColumnID)
        {
            // Searches upward from startingColumnID for the first number no column uses. With IDs
            // {1,2,4} and a start of 1, it returns 3. If every candidate below Int32.MaxValue is
            // taken, the loop ends and Int32.MaxValue is returned.
            int columnID = -1;
            var screen = m_Grid.DataGridField.Screen;

            //Search all field names of all data grids on the screen as it is currently loaded. We can safely assume
            //that all newly created data grids can be loaded from the OSD, because they are recorded on the
            //screen before reload.
            var dataGridFields = screen.IsGeneratedForm 
                ? screen.Fields.Where(field => field.Type == ControlType.DataGrid).Select(field=>field as DataGridField).ToList()
                : new List<DataGridField> { m_Grid.DataGridField };
            // Each candidate is checked against every column of every grid in the list.
            for (columnID = startingColumnID; columnID < Int32.MaxValue; ++columnID)
            {
                bool foundUniqueName = false;
                foreach (var dataGridField in dataGridFields)
                {
                    // foundUniqueName is set true when the candidate is already in use, which
                    // stops the scans and moves to the next candidate.
                    for (int i = 0; (!foundUniqueName) && (i < dataGridField.Columns.Count); ++i)
                    {
                        if (dataGridField.Columns[i].ColumnID == columnID)
                        {
                            foundUniqueName = true;
                        }
                    }

                    if (foundUniqueName)
                        break;
                }

                if (!foundUniqueName)
                    break;
            }

            return columnID;
        }

        public int GetUniqueID()
        {
            // Starting at 1 gives positive IDs to columns created through Insert.
            return GetUniqueID(1);
        }

        internal DataGridColumn GetColumnByColumnID(int columnID)
        {
            // A map lookup that returns null when the ID is unknown.
            if (!m_ColumnsByColumnID.TryGetValue(columnID, out var column))
                return null;

            return column;
        }

        /// <summary>
        /// Uses the same overlap scoring and used-column preference as FindNearest, but walks
        /// m_Grid.Columns and skips null entries.
        /// </summary>
        internal DataGridColumn GetNearestColumnFromMap(int unfoldedHostColumn, int length)
        {
            double nearestOverlapPercent = 0;
            bool nearestOverlapMetVisibleColumn = false;
            DataGridColumn nearestColumn = null;

            if (length <= 0)
            {
                return null;
            }

            foreach (var column in m_Grid.Columns)
            {
                if (column == null)
                    continue;

                int columnLength = column.Length;
                if (columnLength <= 0)
                {
                    columnLength = String.IsNullOrEmpty(column.Text) ? 0 : column.Text.Length;
                }
                columnLength = Math.Max(columnLength, 1);

                int columnStart = column.UnfoldedHostColumn;
                int columnEnd = columnStart + columnLength;

                columnStart = Math.Max(columnStart, unfoldedHostColumn);

                double overlapPercent = Math.Max(Math.Min(columnEnd, unfoldedHostColumn + length) - columnStart, 0) * 100.0 / columnLength;

                if (nearestOverlapMetVisibleColumn && !column.IsUsed)
                {
                    continue;
                }

                if (!nearestOverlapMetVisibleColumn && column.IsUsed)
                {
                    nearestOverlapPercent = 0;
                }

                if (overlapPercent > nearestOverlapPercent)
                {
                    nearestOverlapPercent = overlapPercent;
                    nearestColumn = column;

                    if (column.IsUsed)
                    {
                        nearestOverlapMetVisibleColumn = true;
                    }
                }
            }

            return nearestColumn;
        }

        public void HideEmptyColumns()
        {
            // Runs only when the field shows columns and the subfile is a host subfile.
            if (!m_Grid.DataGridField.ShowColumns)
                return;

            if(!m_Grid.Subfile.IsHostSubfile)
                return;

            for (int index = 0; index < Count; ++index)
            {
                DataGridColumn column = this[index];
                // Hides only columns that are unused, unconfirmed and have no text, and it changes
                // only the default visibility.
                if ((!column.IsUsed) && (!column.IsConfirmed) && String.IsNullOrEmpty(column.Text))
                {
                    column.VisibleDefault = false;
                }
            }
        }

        public void HideOptionColumn()
        {
            if (!IsAutoHideOptionColumn)
                return;

            if (!m_Grid.Subfile.IsHostSubfile)
                return;

            // Prefers the field's explicit option column, and otherwise takes the first visible
            // column that is editable on the host.
            IDataGridColumn optionColumn = m_Grid.DataGridField.OptionColumnObject ?? m_Grid.Columns.FirstOrDefault(c => c.Visible && c.IsHostColumnEditable);
            if (optionColumn != null)
                optionColumn.VisibleDefault = false;
        }

        /// <summary>
        /// This check only moves one way: once IsNeatlyAligned is false, it returns false without
        /// scanning again.
        /// </summary>
        public bool CheckNeatlyAligned()
        {
            if (!IsNeatlyAligned)
                return false;

            foreach (var row in m_Grid.Rows)
            {
                if (row == null)
                    continue;

                // Only the leading header rows are checked, and the first non-header row ends the
                // scan.
                if (!row.Header)
                    break;

                foreach (var cell in row)
                {
                    if ((!cell.Visible) ||
                        (cell.ColumnPtr.IsConfirmed))
                        continue;

                    DataGridColumn nextColumn = null;
                    for (int i = 0; i < Count; ++i)
                    {
                        DataGridColumn column = this[i];
                        if (column != cell.ColumnPtr)
                            continue;

                        // Finds the next used column after this cell's column in list order,
                        // skipping unused ones.
                        ++i;
                        while(i < Count)
                        {
                            column = this[i];
                            if (!column.IsUsed)
                            {
                                ++i;
                                continue;
                            }

                            nextColumn = column;
                            break;
                        }
                        break;
                    }

                    int cellEnd = cell.HostColumn + cell.HostLength;
                    // A cell may extend up to 2 positions past the next used column's start. For
                    // example, a cell at 5 of length 10 ends at 15, which fails against a next
                    // column at 12 because 15 > 14. When there is no next column, the lifted
                    // comparison with null is false, so the check passes.
                    if (cellEnd > (nextColumn?.UnfoldedHostColumn + 2))
                    {
                        IsNeatlyAligned = false;
                        break;
                    }
                }
            }

            return IsNeatlyAligned;
        }

        void RemoveColumnCells(int iColIndex)
        {
            foreach (DataGridRow row in m_Grid.Rows)
            {
                if (row == null)
                    continue;

                // Each row is scanned from the end, and only the first matching cell is removed,
                // one per row.
                for(int i = row.Count - 1; i >= 0 ; i--)
                {
                    if (row[i].ColumnPtr.Index == iColIndex)
                    {
                        row.RemoveCell(i);
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
