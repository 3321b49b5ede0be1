/*
 * Binds a data grid to a database table through a DbNavigator: it builds columns from the table's
 * fields, then fills one row per record. Bind connects, opens the source, rebuilds columns and
 * sets the row count, then loads records inline or on a background task. In both cases each record
 * is queued to the UI dispatcher before its cells are built. Save, add and delete move the
 * navigator to the row's record number and write through. Unbind and Dispose first cancel and wait
 * for any running load, then release the navigator.
 */
using System;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.Communications;
using ixrinia.Database;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;
using System.Windows.Threading;

namespace ixrinia.ApplicationContext
{
    public class DataGridDatabase : IDisposable
    {
        /// <summary>
        /// Raised after a record's row has been built, on whichever thread runs LoadCurrentRecord.
        /// </summary>
        public delegate void OnLoadRecordHandler(int recordNumber);
        public delegate void OnAllRecordsLoadedHandler();
        public event OnLoadRecordHandler LoadRecord;
        public event OnAllRecordsLoadedHandler AllRecordsLoaded;

        readonly DataGridShared m_Grid;
        /// <summary>
        /// Null until Bind creates it and again after Unbind or Dispose. Queued record loads check
        /// it before touching the grid.
        /// </summary>
        DbNavigator m_Navigator;

        /// <summary>
        /// Set only when Bind starts an asynchronous load.
        /// </summary>
        Task m_LoadTask;
        CancellationTokenSource m_LoadCancellationTokenSource;

        #region Properties

        /// <summary>
        /// Passed unchanged to the navigator's SetPageSize during Bind.
        /// </summary>
        public int PageSize { get; set; } = -1;
        /// <summary>
        /// Set to -1 at construction and again on each Bind.
        /// </summary>
        public int CurrentRecord { get; private set; }
        public bool IsConnected
        {
            get
            {
                if (m_Navigator == null)
                {
                    return false;
                }

                return m_Navigator.IsOpen();
            }
        }

        /// <summary>
        /// The highest record index turned into a row so far, or -1 before any record has loaded.
        /// </summary>
        public int MaxRecordLoaded { get; private set; }

        #endregion

        public DataGridDatabase(DataGridShared grid)
        {
            m_Grid = grid;
            CurrentRecord = -1;
            MaxRecordLoaded = -1;
        }

        #region Connection

        /// <summary>
        /// Binds the grid to a database table
        /// </summary>
        /// <returns>true if the database was bound, false otherwise.</returns>
        public bool Bind(bool loadOnlyColumns)
        {
            // An open navigator means the grid is already bound, so no rebinding happens.
            if (IsConnected)
            {
                return false;
            }

            if (string.IsNullOrEmpty(m_Grid.DataGridField.ConnectionString)
                || string.IsNullOrEmpty(m_Grid.DataGridField.Source))
            {
                return false;
            }

            try
            {
                // An existing navigator is reused. Unbind and Dispose null it, which forces a new
                // one on the next bind.
                if(m_Navigator == null)
                    m_Navigator = m_Grid.DataGridField.CreateDbNavigator(m_Grid.DataGridField.Server);

                // Connect to database
                m_Navigator.Connect(m_Grid.DataGridField.ConnectionString);

                // Open database table
                m_Navigator.Open(m_Grid.DataGridField.Source, m_Grid.DataGridField.CursorLocation, m_Grid.DataGridField.CursorType, m_Grid.DataGridField.LockType, m_Grid.DataGridField.CommandType);

                int nFieldCount = m_Navigator.GetFieldCount();
                // A table with no fields is unbound before the error is thrown. The catch below
                // then disposes and rethrows.
                if (nFieldCount == 0)
                {
                    Unbind();
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.DataGrid_GRIDERR_NO_DATABASE_FIELDS, new []{m_Grid.DataGridField.Source});
                }

                BindColumns(nFieldCount);

                //Start positioning from the first row and start loading from
                //after the header row if there is one.
                CurrentRecord = -1;

                MaxRecordLoaded = -1;

                // MaxRows covers the header rows plus every record, so 1 header row and 50 records
                // give 51.
                int nHeaderCount = m_Grid.Rows.HeaderCount;
                int nRecords = m_Navigator.GetTotalNumberOfRecords();

                m_Grid.Rows.MaxRows = nHeaderCount + nRecords;

                m_Navigator.SetEofAction(DatabaseEOFAction.DEOF_STAYEOF);

                m_Navigator.SetPageSize(PageSize);

                // With loadOnlyColumns set, columns and row count are ready but no records are
                // read.
                if (loadOnlyColumns)
                    return true;

                if (m_Grid.DataGridField.IsAsync)
                {
                    m_LoadCancellationTokenSource = new CancellationTokenSource();
                    m_LoadTask = Task.Run(() => LoadRecords(m_LoadCancellationTokenSource.Token));
                }
                else
                {
                    LoadRecords(CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // Any failure, including the no-fields error, cancels a running load and drops the
                // navigator before the exception propagates.
                Dispose();
                throw;
            }

            return true;
        }

        private void LoadRecords(CancellationToken cancellationToken)
        {
            // When async, this runs on a pool thread, so every grid change is queued to the UI
            // dispatcher instead of made directly.
            IDispatcher dispatcher = m_Grid.DataGridField.Screen.RuntimeEnvironment.Dispatcher;
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                // Load all records in the table
                m_Navigator.Load(
                    (rowIndex,dbRecord) =>
                    {
                        //Marshal the call to UI thread
                        dispatcher.BeginInvoke((Action) (() =>
                        {
                            // If the grid was unbound or disposed after the record was queued, the
                            // record is dropped.
                            if (m_Navigator != null)
                                LoadCurrentRecord(rowIndex, dbRecord);
                        }), DispatcherPriority.Normal);
                    },
                    cancellationToken);

                // Queued after the last record callback at the same priority, so it runs once the
                // queued records have been handled.
                dispatcher.BeginInvoke((Action)(() =>
                {
                    AllRecordsLoaded?.Invoke();
                }), DispatcherPriority.Normal);

            }
            catch (Exception ex)
            {
                // The exception is reported on the UI thread and not rethrown, so the load task
                // itself completes normally.
                dispatcher.BeginInvoke((Action)(() =>
                {
                    m_Grid.DataGridField.UpdateErrorMessageFromException(ex);
                }), DispatcherPriority.Normal);
            }
            finally
            {
                ConnectionParameters parms =
                    new ConnectionParameters(m_Grid.DataGridField.ConnectionString);

                // Runs in finally, so the elapsed time is traced whether the load succeeded or
                // failed.
                DebugSingleton.Trace(LogCategory.DatabaseDetail, $"DataGridDatabase.Bind({parms.ToString("Password")}) '{stopWatch.ElapsedMilliseconds}' elpased.");
            }
        }

        /// <summary>
        /// Drops every unconfirmed column, then walks the fields. A field whose name matches an
        /// existing column by BoundName or Name updates that column; otherwise it gets a new
        /// column.
        /// </summary>
        private void BindColumns(int fieldCount)
        {
            // First, delete all unbound columns
            m_Grid.Columns.Where(column=>!column.IsConfirmed).ToList().ForEach(column=>m_Grid.Columns.Remove(column));

            int nUniqueId = 0;

// ReSharper disable once InconsistentNaming
            for (int iField = 0; iField < fieldCount; iField++)
            {
                string boundName = m_Navigator.GetFieldName(iField);
                // Fields without a name produce no column.
                if (string.IsNullOrEmpty(boundName))
                    continue;

                //A user typically bind both BoundName and Name to the same value
                DataGridColumn column = m_Grid.Columns.FindByBoundName(boundName);
                if (column != null)
                {
                    // A matched column keeps its settings apart from becoming non-deletable and
                    // taking its sort type from the field.
                    column.CanDelete = false;
                    column.SortTypeDefault = ResolveSortType(iField);

                    continue;
                }

                string text = m_Navigator.GetFieldColumnHeading(iField);
                // Feeding back the last ID means each search resumes there. The first new column
                // can receive 0 if no column uses it; once that column is inserted, the next
                // search moves past 0.
                nUniqueId = m_Grid.Columns.GetUniqueID(nUniqueId);

                int nFieldLength = m_Navigator.GetFieldLength(iField);
                // The column is at least as wide as the field name, so a 4-character field named
                // CUSTNAME gets length 8.
                nFieldLength = Math.Max(nFieldLength, boundName.Length);
                // New database columns are visible unless the user has confirmed columns and the
                // field does not ask for new database fields to be added.
                column = new DataGridColumn(m_Grid, nUniqueId, boundName)
                {
                    // The Name should match BoundName because BoundName must be unique
                    Name = boundName,
                    BoundName = boundName,
                    DataField = boundName,
                    CanDelete = false,

                    TextDefault = text.Length > 0 ? text : boundName,

                    DesignerText = text.Length > 0 ? text : boundName,

                    Length = nFieldLength,
                    WidthChars = Math.Max(nFieldLength, 1),
                    Visible = (!m_Grid.Columns.AreAnyColumnsConfirmedByUser || m_Grid.DataGridField.AddNewDatabaseFields)
                };

                column.SortTypeDefault = ResolveSortType(iField);

                //Make all database fields reside in the middle.
                m_Grid.Columns.Insert(iField, column);
            }
        }

        #endregion

        public void Unbind()
        {
            // Cancelled first, so that no background load is still reading when the navigator is
            // closed.
            CancelOutstandingLoadTask();

            if (m_Navigator != null)
            {
                if (m_Navigator.IsOpen())
                {
                    // Save current row's data
                    m_Navigator.UpdateCurrentRecord();
                    m_Navigator.Close();
                }
                if (m_Navigator.IsConnected())
                {
                    m_Navigator.Disconnect();
                }
                m_Navigator.Dispose();
                m_Navigator = null;
            }
        }

        DataGridColumnSortType ResolveSortType(int fieldIndex)
        {
            DataGridColumnSortType sortType = DataGridColumnSortType.Flat;

            // Numeric database types sort as Numeric, and every other type sorts as Flat.
            DBFieldTypes type = m_Navigator.GetFieldType(fieldIndex);
            switch (type)
            {
                case DBFieldTypes.Decimal:
                case DBFieldTypes.BigInt:
                case DBFieldTypes.Double:
                case DBFieldTypes.Currency:
                case DBFieldTypes.Integer:
                case DBFieldTypes.Numeric:
                case DBFieldTypes.Single:
                case DBFieldTypes.SmallInt:
                case DBFieldTypes.TinyInt:
                case DBFieldTypes.UnsignedBigInt:
                case DBFieldTypes.UnsignedInt:
                case DBFieldTypes.UnsignedSmallInt:
                case DBFieldTypes.UnsignedTinyInt:
                case DBFieldTypes.VarNumeric:
                    sortType = DataGridColumnSortType.Numeric;
                    break;
                default:
                    break;
            }

            return sortType;
        }
        #region Record logic
        
        /// <summary>
        /// Moves to the first record in the set.  If there are no
        /// records in the set then EOF is set.
        /// </summary>
        public bool ReadFirstRecord()
        {
            // Returns false when not connected or when the navigator cannot move. Landing on EOF
            // after a successful move is treated as an error.
            if (!IsConnected)
            {
                return false;
            }

            if (!m_Navigator.ReadFirstRecord())
            {
                return false;
            }

            if (m_Navigator.IsEof())
            {
                throw new NewlookRuntimeException();
            }

            return true;
        }

        /// <summary>
        /// Moves to the next record in the set.
        /// </summary>
        public bool ReadNextRecord()
        {
            if (!IsConnected)
            {
                return false;
            }

            if (!m_Navigator.ReadNextRecord())
            {
                return false;
            }

            if (m_Navigator.IsEof())
            {
                throw new NewlookRuntimeException();
            }

            return true;
        }

        void LoadCurrentRecord(int recordIndex, DbNavigator.InnerDbRecord currentDbRecord)
        {
            // Create row
            DataGridRow row = m_Grid.Rows.Find(recordIndex);
            // A record that already has a row is refilled there. Otherwise a new row is appended
            // at the end.
            if (row == null)
                row = m_Grid.Rows.Create(m_Grid.Rows.Count, false);

            foreach (DataGridColumn column in m_Grid.Columns)
            {
                string dataField = column.DataField;
                if (string.IsNullOrEmpty(dataField))
                {
                    // Columns without a DataField still get an empty cell, so every row has one
                    // cell per column.
                    m_Grid.CreateCell(row, column, column.Length, String.Empty);
                }
                else
                {
                    if (!m_Navigator.HasField(dataField))
                    {
                        // A DataField the table does not have yields an error cell instead of an
                        // exception.
                        m_Grid.CreateErrorCell(row, column, Strings.RES_IDS_DG_CELL_INVALID_COLUMN_DB);
                    }
                    else
                    {
                        int fieldIndex = m_Navigator.GetFieldIndex(dataField);
                        Value fieldValue = currentDbRecord.GetValue(fieldIndex);
                        var screen = m_Grid.DataGridField.Screen;
                        // A null value becomes empty text. Each database cell gets a fresh
                        // screen-wide field ID, and cells holding error values are disabled.
                        DataGridCell newCell = m_Grid.CreateCell(row, column, column.Length, fieldValue.IsNull ? String.Empty : (string)fieldValue);
                        newCell.FieldID = screen.CreateUniqueFieldID();
                        if (fieldValue.IsError)
                        {
                            newCell.Enabled = false;
                        }
                    }
                }
            }

            // Rows can arrive in any order, so only a higher index raises the maximum.
            MaxRecordLoaded = Math.Max(MaxRecordLoaded, recordIndex);
            //Inform scripting or legacy lfs
            LoadRecord?.Invoke(recordIndex);
        }

        /// <summary>
        /// Makes the navigator move to the last record when it reaches EOF.
        /// </summary>
        public void SetEOFAction()
        {
            m_Navigator.SetEofAction(DatabaseEOFAction.DEOF_MOVELAST);
        }

        /// <summary>
        /// Adds the current record to the database and makes it the current record.
        /// </summary>
        /// <returns>true if the record was added, false otherwise.</returns>
        public bool SaveRecord(int recordId)
        {
            // A record ID of -1 fails. A missing or unchanged row counts as saved with nothing
            // written.
            if (!IsConnected)
            {
                return false;
            }

            if (recordId == -1)
            {
                return false;
            }

            DataGridRow row;
            //Skip if the row was not changed, or deleted
            if ((row = m_Grid.Rows.Find(recordId)) == null)
                return true;

            if (!row.Changed)
                return true;

            // Move to the record being saved
            if (!m_Navigator.MoveToAbsoluteRecord(recordId))
            {
                return false;
            }

            // Make sure we are not positioned on EOF
            if (m_Navigator.IsEof())
            {
                throw new NewlookRuntimeException();
            }

            bool bSave = false;

            foreach (DataGridCell cell in row)
            {
                if (cell.IsChanged)
                {
                    string dataField = cell.ColumnPtr.DataField;
                    if (!string.IsNullOrEmpty(dataField) && m_Navigator.HasField(dataField))
                    {
                        string text = cell.Text;
                        int fieldIndex = m_Navigator.GetFieldIndex(dataField);
                        // Only cells whose text differs from the stored value are written. bSave
                        // records whether any were, so UpdateCurrentRecord runs only when needed.
                        if (((string)m_Navigator.GetValue(fieldIndex)) != text)
                        {
                            m_Navigator.SetValue(fieldIndex, text);
                            bSave = true;
                        }
                    }
                }
            }

            // Save the record to the database
            if (bSave && (!m_Navigator.UpdateCurrentRecord()))
            {
                return false;
            }

            // Mark row as saved
            row.Changed = false;

            // Mark all cells as saved
            foreach (DataGridCell cell in row)
            {
                cell.IsChanged = false;
            }

            return true;
        }

        /// <summary>
        /// Adds a new record to the set.
        /// </summary>
        public bool AddRecord()
        {
            if (!IsConnected)
            {
                return false;
            }

            // Physically create new record in database
            if (!m_Navigator.AddNewRecord())
            {
                return false;
            }

            // Make sure we are not positioned on EOF
            if (m_Navigator.IsEof())
            {
                throw new NewlookRuntimeException();
            }

            // The new record is loaded into the grid at its record number, which normally appends
            // a row.
            int recordIndex = m_Navigator.GetCurrentRecordNumber();
            LoadCurrentRecord(recordIndex, m_Navigator.GetCurrentRecord());
            return true;
        }

        /// <summary>
        /// Deletes the current record
        /// </summary>
        /// <returns>true if the record was deleted, false otherwise.</returns>
        public bool DeleteRecord(int recordIndex)
        {
            if (!IsConnected)
            {
                return false;
            }

            DataGridRow row = m_Grid.Rows.Find(recordIndex);
            if (row == null)
            {
                return false;
            }

            if (!m_Navigator.MoveToAbsoluteRecord(recordIndex))
            {
                return false;
            }

            // Delete the record from the database
            if (!m_Navigator.DeleteCurrentRecord())
            {
                return false;
            }

            // Delete the row from the grid.
            m_Grid.Rows.Remove(row.Index);

            // Redefine the logical row number for remaining records.
            for (int index = 0; index < m_Grid.Rows.Count; index++)
            {
                row = m_Grid.Rows.Get(index);
                if (row.Row > recordIndex)
                {
                    row.Row--;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Unlike Unbind, this neither saves the current record nor closes or disconnects
        /// explicitly; it only cancels loading and disposes the navigator.
        /// </summary>
        public void Dispose()
        {
            CancelOutstandingLoadTask();

            if (m_Navigator != null)
            {
                m_Navigator.Dispose();
                m_Navigator = null;
            }
        }

        private void CancelOutstandingLoadTask()
        {
            // Wait blocks the caller until the background load has observed the cancellation and
            // returned.
            if (m_LoadTask != null && !m_LoadTask.IsCompleted)
            {
                m_LoadCancellationTokenSource.Cancel();
                m_LoadTask.Wait();
            }
        }
    }
}
