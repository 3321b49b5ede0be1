using System;
using System.Diagnostics;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /*
     * DataGridShared class
     */
    public class DataGridShared
    {
        /// <summary>
        /// Setting the caption raises a grid notice only when the value actually changes.
        /// </summary>
        public string CaptionText
        {
            get => m_strCaption;
            set
            {
                if (m_strCaption != value)
                {
                    m_strCaption = value;
                    OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.Caption);
                }
            }
        }

        public string DecimalSymbol { get; set; }

        public int DefaultCharWidth { get; set; }

        public bool IsReadOnly
        {
            get => m_bReadOnly;
            set
            {
                if (value != m_bReadOnly)
                {
                    m_bReadOnly = value;
                    OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.ReadOnly);
                }
            }
        }

        public uint Locale => DataGridField.Screen.LocaleID;

        /// <summary>
        /// Raises a notice on every set, even when the value is the same.
        /// </summary>
        public string OptionColumn
        {
            get => m_strOptionColumn;
            set
            {
                m_strOptionColumn = value;
                OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.OptionColumn);
            }
        }

        /** Number of two-color condition for alternating alternating
         *  background color; 0 means always use palette color 0;
         *  1 means use palette color 0 for odd rows, and 1 for even rows;
         *  2 means use color 0 for rows 1,2; color 1 for rows 3,4; and so on */
        public int RowColorRepeat
        {
            get => m_iRowColorRepeat;
            // Values below 1 are raised to 1, so 0 is never stored.
            set
            {
                value = Math.Max(value, 1);

                if (value != m_iRowColorRepeat)
                {
                    m_iRowColorRepeat = value;
                    OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.RowColorRepeat);
                }
            }
        }

        /// <summary>
        /// Raises a notice on every set, even when the value is the same.
        /// </summary>
        public bool ShowCaption
        {
            get => m_bShowCaption;
            set
            {
                m_bShowCaption = value;
                OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.ShowCaption);
            }
        }

        public bool TriStateCheckBoxes { get; set; }

        public event GridNotifyHandler GridNotify;
        public event RowNotifyHandler  RowNotify;
        public event ColumnNotifyHandler ColumnNotify;
        public event CellNotifyHandler CellNotify;

        public virtual void OnGridNotify(DataGridNotify notify, DataGridPropertyCodes propertyCode)
            => GridNotify?.Invoke(notify, propertyCode);

        public virtual void OnRowNotify(DataGridNotify notify, DataGridRow rowObj, int rowNumber)
            => RowNotify?.Invoke(notify, rowObj, rowNumber);
        
        public virtual void OnColumnNotify(DataGridNotify notify, DataGridColumn columnObj, DataGridPropertyCodes propertyCode = default)
            => ColumnNotify?.Invoke(notify, columnObj, propertyCode);
        
        public virtual void OnCellNotify(DataGridNotify notify, DataGridCell cellObj, DataGridPropertyCodes propertyCode)
            => CellNotify?.Invoke(notify, cellObj, propertyCode);

        internal DataGridField DataGridField
        {
            [DebuggerStepThrough]
            get => m_DataGridField;
        }

        /*
         * Initialization
         */
        public DataGridColumns Columns { get; }
        public DataGridRows Rows { get; }
        public DataGridSubfile Subfile { get; }

        public DataGridDatabase Database { get; }

        /*
         * Private helper
         */

        private DataGridField VerifyDataGridField(DataGridField dataGridField)
            => dataGridField ?? throw new NullReferenceException(nameof (dataGridField));

        /** Grid caption text */
        private string m_strCaption = string.Empty;
        /** TRUE if data is read-only */
        private bool m_bReadOnly;
        /** Row color repeat */
        private int m_iRowColorRepeat = 1;
        /** FALSE to not show grid caption */
        private bool m_bShowCaption = true;
        /** Name of the option column */
        private string m_strOptionColumn;

        private readonly DataGridField m_DataGridField;
        /*
         *	Constructor initializes "basic"; non-optional, only once-ever
         */
        public DataGridShared
        (
            DataGridField grid
        )
        {
            m_DataGridField = VerifyDataGridField(grid);
            Columns       = new DataGridColumns(this);
            Rows          = new DataGridRows(this);
            Subfile     = new DataGridSubfile(this);
            Database = new DataGridDatabase(this);
            TriStateCheckBoxes = false;

            DefaultCharWidth = 5;
            DecimalSymbol    = string.Empty;
        }

        /// <summary>
        /// Reuses the row's existing cell for this column when it is already of type ReturnType.
        /// Otherwise it builds one through the delegate, swapping out the old cell or adding a new
        /// one in column order. Either way, the cell is then initialised with the given length and
        /// text.
        /// </summary>
        internal DataGridCell CreateCell<ReturnType>
        (
            DataGridRow row,
            DataGridColumn column,
            int length,
            string text,
            Func<DataGridShared, DataGridRow, DataGridColumn, ReturnType> createCellDelegate
        ) where ReturnType : DataGridCell
        {
            var cell = row[column];

            /* removing a cell that exists but has the wrong type to make way for a new one */
            if (!(cell is ReturnType))
            {
                var oldCell = cell;

                cell = (DataGridCell)createCellDelegate(this, row, column);

                if (oldCell != null)
                    row.ReplaceCell(column, cell);
                else
                    /*
                     * Make sure to append the column as late as possible since the
                     * column collection may adjust column width as soon as a column
                     * is appended
                     */
                    cell.RowPtr.AddCellSortedByColumnIndex(cell);
            }

            InitialiseCell(cell, length, text);

            return cell;
        }

        internal DataGridCell CreateCell
        (
            DataGridRow row,
            DataGridColumn column,
            int iLength,
            string strText
        ) => this.CreateCell(row, column, iLength, strText, (shared, _row, _column) => new DataGridCell(shared, _row, _column));

        private void InitialiseCell
        (
            DataGridCell cell,
            int length,
            string text
        )
        {
            // The length is at least the length of the untrimmed text. Column stats and the width
            // estimate run only for a positive length. The cell stores its text with trailing
            // spaces removed.
            length = Math.Max(length, text.Length);

            var textTrimmed = text.TrimEnd(' ');

            if (length > 0)
            {
                UpdateColumnFromCell(cell, length, text);
                UpdateColumnWidthFromCell(cell, length, textTrimmed);
            }

            cell.Initialise(length, textTrimmed);
        }

        /// <summary>
        /// Header cells never change column stats. Non-empty text marks the column as used. The
        /// first positive length becomes the column's default length, and a later length that
        /// differs clears IsNeatlyAligned if the difference matters.
        /// </summary>
        private void UpdateColumnFromCell(DataGridCell cell, int length, string text)
        {
            if (cell.RowPtr.Header)
                return;

            if (text.Length > 0)
                cell.ColumnPtr.IsUsed = true;

            cell.ColumnPtr.CellCount++;
            if (cell.ColumnPtr.LengthDefault <= 0)
                /* Use the length of this cell to set the
                    * default column length */
                cell.ColumnPtr.LengthDefault = length;
            else
            {
                /* Whenever two or more unconfirmed cells have a
                    * different length, then set IsNeatlyAligned to false.
                    * The application may decide to cut off the filling
                    * blanks, if it finds all columns aligned.
                    * This frequently manifests itself as an out of
                    * range error at the end of a line. */
                if (cell.ColumnPtr.Length != length)
                    if (ColumnSizeMatters(cell, length))
                        Columns.IsNeatlyAligned = false;
            }
        }

        /// <summary>
        /// Differences in columns past 3564 are ignored. So is a protected host cell with blank
        /// text when it is the only cell in its row. On the last subfile row, a cell ending 0 to 2
        /// columns short of the window's right edge is ignored when its length is at most 3 below
        /// the column length. For example, window right 80, column 70 and length 9 give a gap of 1,
        /// so a length of 6 to 9 is ignored.
        /// </summary>
        private bool ColumnSizeMatters(DataGridCell cell, int iLength)
        {
            var doesMatter = (cell.ColumnPtr.UnfoldedHostColumn <= 3564);

            if (doesMatter)
                if (cell is DataGridHostCell dataGridHostCell)
                    if (dataGridHostCell.RowPtr?.Cells.Count == 1 &&
                        dataGridHostCell.HostField.IsProtected &&
                        string.IsNullOrWhiteSpace(dataGridHostCell.Text))
                        doesMatter = false;

            if (doesMatter)
            {
                /*
                 * Ignore the difference in length
                 * if last host cell + length is within 3 column of
                 * window width.
                 *
                 * This occurs frequently when filling a subfile
                 * with a free length field at the end.
                 */
                if (Subfile.IsHostSubfile)
                    if (cell.RowIndex == Subfile.Height - 1)
                    {
                        var hostScreen = DataGridField.Screen.HostScreen;
                        var windowRight = 
                            hostScreen.WindowColumn +
                            hostScreen.WindowWidth;

                        var cellRight = 
                            cell.ColumnPtr.UnfoldedHostColumn +
                            cell.ColumnPtr.Length;

                        var rightSideGap = windowRight - cellRight;

                        if (rightSideGap >= 0 && rightSideGap < 3 &&
                            iLength >= cell.ColumnPtr.Length - 3 && iLength <= cell.ColumnPtr.Length)
                            doesMatter = false;
                    }
            }

            return doesMatter;
        }

        /// <summary>
        /// Only unconfirmed columns with a classic layout change here. The width is the largest of
        /// the text width + 6, the current width, and length * DefaultCharWidth + 6. With the
        /// default char width of 5 and length 10, that last term is 56.
        /// </summary>
        private void UpdateColumnWidthFromCell(DataGridCell pCell, int length, string textTrimmed)
        {
            /* The unconfirmed length is no indication of how much
             * space we need, because the numeric part may just
             * be leading blanks.  So we try pretty hard to adjust.
             *
             * DataGridColumnConfirmed is FALSE until we see something
             * in the column.
             *
             * Done here so that Peek(R) can have a say about it
             * but to not unnecessarily call Peek(R) */
            if (!pCell.ColumnPtr.IsConfirmed)
            {
                if (this.DataGridField.Layout is Fields.Interfaces.IClassicFieldLayout clasicFieldBasics)
                {
                    /* Add the width of the text */
                    var width = clasicFieldBasics.CalculateTextSize(textTrimmed).Width;

                    /* Add frame width */
                    width += 6;

                    /* Add max width that we have already seen */
                    width = Math.Max(width, pCell.ColumnPtr.Width);

                    /* Add as many fixed-pitch chars as the screen is large */
                    width = Math.Max(width, length * DefaultCharWidth + 6);

                    pCell.ColumnPtr.WidthDefault = width;
                }
            }
        }

        /// <summary>
        /// Loads the text for stringId, sizes the cell to that text, and sets a red background.
        /// </summary>
        public DataGridCell CreateErrorCell
        (
            DataGridRow row,
            DataGridColumn column,
            Strings stringId
        )
        {
            var text = StringResource.Load(stringId);
            var cell = CreateCell(row, column, text.Length, text);

            /* Color error message cell red */
            if (cell != null)
            {
                var red = new LookColor(255, 0, 0);
                cell.BackColor = red;
            }

            return cell;
        }

        public DataGridCell GetCellByRowCell
        (
            int iRowIndex, 
            int iCellIndex
        ) => Rows.Get(iRowIndex)?[iCellIndex];

        /// <summary>
        /// Matches on the column's Index, not on the cell's position in the row. Returns null when
        /// no cell matches or the row is missing.
        /// </summary>
        public DataGridCell GetCellByRowColumn
        (
            int iRowIndex,
            int iColIndex
        )
        {
            var row = Rows.Get(iRowIndex);

            if (row == null)
                return null;

            for (var i = 0; i < row.Count; i++)
            {
                var cell = row[i];
                if (cell.ColumnPtr.Index == iColIndex)
                    return cell;
            }

            return null;
        }

        /// <summary>
        /// Returns false as soon as a live pseudo field linked to the host field at iFldIndex is
        /// unprotected. Otherwise the grid counts as protected, including when no such field
        /// exists.
        /// </summary>
        public static bool IsGridProtected
        (
            Screen screen,
            int iFldIndex
        )
        {
            foreach (var field in screen.Fields)
                if (!field.HostField.IsZapped)
                    if (field.Link != null)
                        if (field.Link.HostField.Index == iFldIndex)
                            if (field.HostField.Type == FieldType.Pseudo)
                                if (!field.HostField.HostAttribute.IsProtected)
                                    return false;

            return true;
        }

        public delegate void GridNotifyHandler
        (
            DataGridNotify       notify,
            DataGridPropertyCodes propertyCode
        );

        public delegate void RowNotifyHandler
        (
            DataGridNotify       notify,
            DataGridRow             rowObj,
            int                  rowNumber
        );

        public delegate void ColumnNotifyHandler
        (
            DataGridNotify       notify,
            DataGridColumn          columnObj,
            DataGridPropertyCodes propertyCode
        );

        public delegate void CellNotifyHandler
        (
            DataGridNotify       notify,
            DataGridCell            cellObj,
            DataGridPropertyCodes propertyCode
        );
    }
}
