/*
 * Keeps a page of rows from a database recordset in memory and moves a cursor through it, for
 * callers that read and edit records a page at a time. A connection is made with Connect and a
 * recordset opened with Open. The Read*Record and Read*Page methods then move the recordset and
 * copy the rows they reach into the page buffer, each tagged with a zero-based record number that
 * the navigator counts itself. Value getters and setters work on the buffered copy of the current
 * record, and UpdateCurrentRecord writes changed values back to the recordset. Close and
 * Disconnect drop the recordset, the page and the cached field list, so Open must be called again
 * before reading.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    public class DbNavigator : IDisposable
    {
        /// <summary>
        /// Builds the connection in Connect from the server type and connect string.
        /// </summary>
        private readonly IDbConnectionFactory m_DbConnectionFactory;

        /// <summary>
        /// Server type handed to the factory on each Connect.
        /// </summary>
        private DBServerType m_Server;
        private int m_PageSize;
        /// <summary>
        /// Zero-based number of the row the navigator treats as current, counted by the navigator
        /// itself as it moves; -1 means none. It is matched against InnerDbRecord.m_RecordNumber to
        /// find the current page line.
        /// </summary>
        private int m_CurrentRecord;
        /// <summary>
        /// What ReadPreviousRecord does after running past the start, and what the forward reads do
        /// after running past the end.
        /// </summary>
        private DatabaseBOFAction m_BOFAction;
        private DatabaseEOFAction m_EOFAction;

        private IDbConnection m_Connection;
        private IDbRecordSet m_RecordSet;
        /// <summary>
        /// Built lazily by the Fields property; null means it has not yet been built for the open
        /// recordset.
        /// </summary>
        private List<InnerDbField> m_Fields;
        /// <summary>
        /// The page buffer. Forward reads, Load and AddNewRecord append, and backward reads insert
        /// at the front, so lines stay in reading order; GetRecord indexes it by position.
        /// </summary>
        private readonly List<InnerDbRecord> m_Records = new List<InnerDbRecord>();

        /// <summary>
        /// Raised through OnBOF, OnEOF and OnChange; the null-conditional invoke makes raising them
        /// with no handlers a no-op.
        /// </summary>
        private event Action m_OnBOF;
        private event Action m_OnEOF;
        private event Action m_OnChange;

        protected void OnBOF()
        {
            m_OnBOF?.Invoke();
        }

        protected void OnEOF()
        {
            m_OnEOF?.Invoke();
        }

        protected void OnChange()
        {
            m_OnChange?.Invoke();
        }

        /// <summary>
        /// Starts with no current record (-1) and a page of one row, moving to the first record
        /// after BOF and to the last after EOF.
        /// </summary>
        public DbNavigator(DBServerType server, IDbConnectionFactory dbConnectionFactory)
        {
            m_Server = server;
            m_DbConnectionFactory = dbConnectionFactory;
            m_BOFAction = DatabaseBOFAction.DBOF_MOVEFIRST;
            m_EOFAction = DatabaseEOFAction.DEOF_MOVELAST;
            m_PageSize = 1;
            m_CurrentRecord = -1;
        }

        /// <summary>
        /// Exceptions from Disconnect are traced and swallowed, so disposal does not throw them.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                DebugSingleton.Trace(LogCategory.ERROR, "Exception in 'DbConnectionObject.Dispose': {0}. ", e.Message);
            }
        }

        /// <summary>
        /// Any failure, whether from the factory or from opening, is rethrown as an open-databases
        /// runtime error carrying the original message.
        /// </summary>
        public void Connect(string connectString)
        {
            try
            {
                m_Connection = m_DbConnectionFactory.Create(m_Server, connectString);
                    m_Connection.Connect();
            }
            catch (Exception e)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RUNTIMEERROR_OPENDATABASESFAILED, e.Message);
            }
        }

        /// <summary>
        /// Needs Connect first, since it uses m_Connection directly. A null recordset and a
        /// DatabaseException both become a file-open error naming the source; other exceptions
        /// propagate unchanged. The enum arguments are passed as their integer values.
        /// </summary>
        public void Open(string source, DBCursorLocation cursorLocation, DBCursorType cursorType, DBLockType lockType, DBCommandType commandType)
        {
            try
            {
                m_RecordSet = m_Connection.Open(string.Empty, source, (int)cursorLocation, (int)cursorType, (int)lockType, (int)commandType);
                if (m_RecordSet == null)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RUNTIMEERROR_FILEOPEN, source);
                }
            }
            catch (DatabaseException)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RUNTIMEERROR_FILEOPEN, source);
            }
        }

        /// <summary>
        /// Loads every row with a no-op callback and no cancellation.
        /// </summary>
        public void Load()
        {
            Load((index, data) => { }, CancellationToken.None);
        }

        /// <summary>
        /// rowIndex is the recordset's own index for the row; rowData is the buffered copy, already
        /// appended to the page.
        /// </summary>
        public delegate void LoadRowDelegate(int rowIndex, InnerDbRecord rowData);

        /// <summary>
        /// Streams all rows from the recordset into the page buffer. Rows are numbered by
        /// incrementing m_CurrentRecord from its saved value, which the finally block restores even
        /// on failure or cancellation, so the cursor position is unchanged. Example: with
        /// m_CurrentRecord at -1 the rows get numbers 0, 1, 2. Throws InvalidOperationException
        /// when no recordset is open.
        /// </summary>
        public void Load(LoadRowDelegate loadRowCallback, CancellationToken cancellationToken)
        {
            var currentRow = m_CurrentRecord;
            try
            {
                if (m_RecordSet == null)
                {
                    throw new InvalidOperationException();
                }

                m_RecordSet.Load((index, data) =>
                {
                    ++m_CurrentRecord;

                    var row = new InnerDbRecord(m_CurrentRecord);
                    var dataIndex = 0;
                    // Walks Fields and data in step. A zero-length field gets an error value but
                    // still uses up its slot in data, which keeps the positions aligned.
                    foreach (var field in Fields)
                    {
                        row.m_Values.Add(field.Length == 0
                            ? Value.MakeError()
                            : data[dataIndex].Value);

                        ++dataIndex;
                    }

                    m_Records.Add(row);

                    loadRowCallback?.Invoke(index, row);
                }, cancellationToken);
            }
            finally
            {
                m_CurrentRecord = currentRow;
            }
        }

        /// <summary>
        /// A pending add or edit is committed with Update only while the connection reports Open;
        /// otherwise it is dropped with the recordset. Clearing m_Fields makes the Fields property
        /// rebuild for the next recordset.
        /// </summary>
        public void Close()
        {
            if (m_RecordSet != null && m_Connection.State.HasFlag(System.Data.ConnectionState.Open))
            {
                if (m_RecordSet.EditMode != DBEditModeConstants.NONE)
                {
                    m_RecordSet.Update();
                }
            }

            m_RecordSet = null;

            ClearRecords();
            m_Fields = null;
        }

        public void Disconnect()
        {
            // Close runs first because it reads the connection's state before committing pending
            // edits.
            Close();

            m_Connection?.Disconnect();
            m_Connection = null;
        }

        /// <summary>
        /// Only checks that a connection object was assigned, not its state.
        /// </summary>
        public bool IsConnected()
        {
            return m_Connection != null;
        }

        public bool IsOpen()
        {
            return m_RecordSet != null;
        }

        /// <summary>
        /// True when no buffered line carries the current record number, so it reflects the page
        /// buffer rather than the recordset's EOF flag; after a clear it stays true until a row is
        /// added.
        /// </summary>
        public bool IsEof()
        {
            return GetCurrentRecord() == null;
        }

        public void SetBofAction(DatabaseBOFAction action)
        {
            m_BOFAction = action;
        }

        public void SetEofAction(DatabaseEOFAction action)
        {
            m_EOFAction = action;
        }

        /// <summary>
        /// Values below 1 become 1, so 0 or -5 give a page of one row.
        /// </summary>
        public void SetPageSize(int rows)
        {
            m_PageSize = Math.Max(rows, 1);
        }

        /// <summary>
        /// Counts buffered lines, including rows added by Load or AddNewRecord.
        /// </summary>
        public int GetRecordsInCurrentPage()
        {
            return m_Records.Count;
        }

        /// <summary>
        /// The last record's number is derived as this count minus one.
        /// </summary>
        public int GetTotalNumberOfRecords()
        {
            return m_RecordSet.RecordCount;
        }

        /// <summary>
        /// Index is a position in the page buffer, not a record number; an index out of range
        /// throws.
        /// </summary>
        internal InnerDbRecord GetRecord(int index)
        {
            if (index < 0 || index >= m_Records.Count)
                throw new NewlookRuntimeException();

            return m_Records[index];
        }

        /// <summary>
        /// Linear search by record number; returns null when the current record is not buffered.
        /// </summary>
        internal InnerDbRecord GetCurrentRecord()
        {
            foreach (var record in m_Records)
            {
                if (record.m_RecordNumber == m_CurrentRecord)
                    return record;
            }

            return null;
        }

        public int GetCurrentRecordNumber()
        {
            var record = GetCurrentRecord();
            return record == null ? -1 : record.GetRecordNumber();
        }

        /// <summary>
        /// Clears the page, then moves to the first row. Status -10 means BOF, and -11 means the
        /// move failed or hit EOF, as with an empty recordset. The row is buffered only on success.
        /// OnChange is raised in every case, and the result is true only on success; on -11,
        /// m_CurrentRecord is still set to 0.
        /// </summary>
        public bool ReadFirstRecord()
        {
            var iRes = 0;

            ClearRecords();
            // BOF is already set before moving, so there is no current record.
            if (m_RecordSet.BOF)
            {
                iRes = -10;
                m_CurrentRecord = -1;
            }
            else
            {
                if (!m_RecordSet.TryMove(DBMoveOption.DBM_FIRST))
                {
                    iRes = -11;
                }

                if (m_RecordSet.EOF)
                {
                    iRes = -11;
                }

                m_CurrentRecord = 0;
            }

            if (iRes == -10)
            {
                OnBOF();
            }
            else if (iRes == -11)
            {
                OnEOF();
            }

            if (iRes == 0)
            {
                AddCurrentRecord();
            }

            OnChange();
            return iRes == 0;
        }

        /// <summary>
        /// Moves to the last row, numbered count minus one. On EOF only the ADDNEW action is acted
        /// on here: if a new row can be added it becomes current and is buffered, yet the method
        /// still returns false.
        /// </summary>
        public bool ReadLastRecord()
        {
            var iRes = 0;

            ClearRecords();
            if (m_RecordSet.EOF)
            {
                iRes = -11;
            }
            else
            {
                if (!m_RecordSet.TryMove(DBMoveOption.DBM_LAST))
                {
                    iRes = -11;
                }
                else
                {
                    m_CurrentRecord = GetTotalNumberOfRecords() - 1;
                }

                if (m_RecordSet.EOF)
                {
                    iRes = -11;
                }
            }

            var iRes2 = -1;
            if (iRes == -11)
            {
                OnEOF();
                if (m_EOFAction == DatabaseEOFAction.DEOF_ADDNEW && m_RecordSet.TryAddNew())
                {
                    m_CurrentRecord = GetTotalNumberOfRecords() - 1;
                    iRes2 = 0;
                }
            }

            if (iRes == 0 || iRes2 == 0)
            {
                AddCurrentRecord();
            }

            OnChange();
            return iRes == 0;
        }

        /// <summary>
        /// Moves one row forward, incrementing the record number. On EOF, MOVELAST returns to the
        /// last row and ADDNEW appends a row, and each sets the number to count minus one; the
        /// method still returns false then.
        /// </summary>
        public bool ReadNextRecord(bool bClear)
        {
            var iRes = 0;

            if (bClear)
            {
                ClearRecords();
            }

            if (m_RecordSet.EOF)
            {
                iRes = -11;
            }
            else
            {
                if (!m_RecordSet.TryMove(DBMoveOption.DBM_NEXT))
                {
                    iRes = -11;
                }
                else
                {
                    m_CurrentRecord++;
                }

                if (m_RecordSet.EOF)
                {
                    iRes = -11;
                }
            }

            var iRes2 = -1;
            if (iRes == -11)
            {
                OnEOF();
                if (m_EOFAction == DatabaseEOFAction.DEOF_MOVELAST)
                {
                    if (m_RecordSet.TryMove(DBMoveOption.DBM_LAST))
                    {
                        m_CurrentRecord = GetTotalNumberOfRecords() - 1;
                        iRes2 = 0;
                    }
                }
                else if (m_EOFAction == DatabaseEOFAction.DEOF_ADDNEW && m_RecordSet.TryAddNew())
                {
                    m_CurrentRecord = GetTotalNumberOfRecords() - 1;
                    iRes2 = 0;
                }
            }

            // && binds tighter than ||, so the row is buffered when the move succeeded, or when
            // recovery succeeded and bClear is set. With bClear false, as the page readers call
            // it, a recovered row is not buffered, and the false result ends their loop.
            if (iRes == 0 || iRes2 == 0 && bClear)
            {
                AddCurrentRecord();
            }

            OnChange();
            return iRes == 0;
        }

        /// <summary>
        /// Works like ReadNextRecord, but toward the start. A BOF before moving sets the number to
        /// -1, and recovery with MOVEFIRST returns to row 0. Rows are inserted at the front, so a
        /// page filled backwards stays in ascending order.
        /// </summary>
        public bool ReadPreviousRecord(bool bClear)
        {
            var iRes = 0;

            if (bClear)
            {
                ClearRecords();
            }

            if (m_RecordSet.BOF)
            {
                iRes = -10;
                m_CurrentRecord = -1;
            }
            else
            {
                if (!m_RecordSet.TryMove(DBMoveOption.DBM_PREVIOUS))
                {
                    iRes = -10;
                }
                else
                {
                    m_CurrentRecord--;
                }

                if (m_RecordSet.BOF)
                {
                    iRes = -10;
                }
            }

            var iRes2 = -1;
            if (iRes == -10)
            {
                OnBOF();
                if (m_BOFAction == DatabaseBOFAction.DBOF_MOVEFIRST && m_RecordSet.TryMove(DBMoveOption.DBM_FIRST))
                {
                    m_CurrentRecord = 0;
                    iRes2 = 0;
                }
            }

            // Same precedence as in ReadNextRecord: the row is buffered on a successful move, or
            // on a successful recovery when bClear is set.
            if (iRes == 0 || iRes2 == 0 && bClear)
            {
                AddCurrentRecord(false);
            }

            OnChange();
            return iRes == 0;
        }

        public bool ReadNextRecord()
        {
            return ReadNextRecord(true);
        }

        public bool ReadPreviousRecord()
        {
            return ReadPreviousRecord(true);
        }

        /// <summary>
        /// The loop starts at the buffered count, which is 1 after the first record, so the page
        /// ends with m_PageSize rows. Example: page size 3 reads rows 0, 1 and 2; the loop stops
        /// early at the first failed read. Returns false only when there is no first record.
        /// </summary>
        public bool ReadFirstPage()
        {
            // Clear all the lines from the current page
            ClearRecords();

            // Read the first record and check if we have one
            if (!ReadFirstRecord())
            {
                return false;
            }

            // Read the following records until the page is full
            for (var i = GetRecordsInCurrentPage(); i < m_PageSize; i++)
            {
                if (!ReadNextRecord(false))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills from the end. With page size 3 and 10 rows it buffers row 9, then inserts rows 8
        /// and 7 in front, giving 7, 8, 9 with row 7 current.
        /// </summary>
        public bool ReadLastPage()
        {
            // Clear all the lines from the current page
            ClearRecords();

            // Read the last record and check if we have one
            if (!ReadLastRecord())
            {
                return false;
            }

            // Read the previous records until the page is full 
            for (var i = GetRecordsInCurrentPage(); i < m_PageSize; i++)
            {
                if (!ReadPreviousRecord(false))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Pages overlap by one row, because the last line is kept as the first line of the new
        /// page. Example: page size 3 holding 0, 1, 2 with row 2 current; moving to row 2 takes no
        /// steps, ClearRecords(1) keeps it, and reading rows 3 and 4 gives 2, 3, 4. With an empty
        /// page the index is -1 and GetRecord throws.
        /// </summary>
        public bool ReadNextPage()
        {
            // Move to the last record of the current page
            if (!MoveToRelativeRecord(GetRecordsInCurrentPage() - 1))
            {
                return false;
            }

            // Clear all the lines and preserving the last
            ClearRecords(1);

            // Read the following records until the page is full 
            for (var i = GetRecordsInCurrentPage(); i < m_PageSize; i++)
            {
                if (!ReadNextRecord(false))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Works like ReadNextPage, but backwards. From 2, 3, 4 with row 4 current, moving to row 2
        /// walks back two steps and leaves only row 2 buffered. ClearRecords(-1) keeps it, and the
        /// backward reads insert rows 1 and 0, giving 0, 1, 2.
        /// </summary>
        public bool ReadPreviousPage()
        {
            // Move to the first record of the current page
            if (!MoveToRelativeRecord(0))
            {
                return false;
            }

            // Clear all the lines and preserving the first
            ClearRecords(-1);

            // Read the previous records until the page is full 
            for (var i = GetRecordsInCurrentPage(); i < m_PageSize; i++)
            {
                if (!ReadPreviousRecord(false))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Translates a page position into its record number, then moves there.
        /// </summary>
        public bool MoveToRelativeRecord(int iRecordIndex)
        {
            var record = GetRecord(iRecordIndex);
            if (record == null)
                throw new NewlookRuntimeException();

            return MoveToAbsoluteRecord(record.m_RecordNumber);
        }

        /// <summary>
        /// Restarts from the first record when the target is nearer the start than the current row,
        /// or when there is no current row. Example: current 10 and target 3 give 3 &lt; 7, so it
        /// restarts and walks 3 steps forward; target 8 gives 8 &lt; 2, which is false, so it walks
        /// 2 steps back. Each step's read clears the buffer, so after any step only the reached row
        /// is buffered. Returns false when a step fails, such as with a target past the last row.
        /// </summary>
        public bool MoveToAbsoluteRecord(int iRecordNumber)
        {
            // Do not start from the beginning of the RecordSet if the number of records from the 
            // current position to the requested record is lower
            if (iRecordNumber < m_CurrentRecord - iRecordNumber || m_CurrentRecord < 0)
            {
                ReadFirstRecord();
            }

            while (iRecordNumber != m_CurrentRecord)
            {
                if (iRecordNumber < m_CurrentRecord)
                {
                    ClearRecords(-(m_PageSize - 1));
                    if (!ReadPreviousRecord())
                    {
                        return false;
                    }
                }
                else
                {
                    ClearRecords(m_PageSize - 1);
                    if (!ReadNextRecord())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Throws when no recordset is open and returns false when the recordset cannot add. The
        /// new row is given number count minus one and is appended to the current page without
        /// clearing it.
        /// </summary>
        public bool AddNewRecord()
        {
            // Recordset must previously be opened
            if (!IsOpen())
            {
                throw new NewlookRuntimeException();
            }

            // Add a new record on the record set 
            if (!m_RecordSet.TryAddNew())
            {
                return false;
            }

            // Refresh the current record to the new last record and read the current record, appending 
            m_CurrentRecord = GetTotalNumberOfRecords() - 1;
            AddCurrentRecord();

            OnChange();
            return true;
        }

        /// <summary>
        /// Writes the buffered current line back to the recordset. If the current record is not
        /// buffered there is nothing to write, and it returns true. Each field's buffered value is
        /// compared with the recordset's current value, and only differing values are assigned; a
        /// conversion or assignment failure is logged and that field is skipped. Returns true when
        /// no change is left unsaved.
        /// </summary>
        public bool UpdateCurrentRecord()
        {
            // Find the current record on the current display lines
            InnerDbRecord currentRecord = null;
            for (var i = 0; i < GetRecordsInCurrentPage(); i++)
            {
                var record = GetRecord(i);
                if (record.m_RecordNumber != m_CurrentRecord)
                    continue;

                currentRecord = record;
                break;
            }

            if (currentRecord == null)
                return true;

            // Update the current record variables with the ones in the display lines
            var bModified = false;
            // Relies on buffered values being in Fields order, which is how AddCurrentRecord and
            // Load build them.
            for (var i = 0; i < Fields.Count; i++)
            {
                var field = Fields[i];

                try
                {
                    var oldValue = Value.Converter.ToValue(field.Field.Value);
                    var newValue = currentRecord.GetValue(i);
                    if (oldValue != newValue)
                    {
                        field.Field.Value = newValue;
                        bModified = true;
                    }
                }
                catch (NewlookRuntimeException e)
                {
                    using (DebugSingleton.UseScope(LogCategory.ERROR))
                    {
                        DebugSingleton.Trace("'SetFieldValue' failed for column '{0}'.", field.Field.Name);
                        DebugSingleton.Trace("Failed with error: {0}.", e.Message);
                    }
                }
            }

            // In add mode a change is saved with TryUpdate. In edit mode a change is saved, and an
            // unchanged record has its edit cancelled. In any other mode a change is not saved
            // here, and the method returns false.
            switch (m_RecordSet.EditMode)
            {
                case DBEditModeConstants.DB_EDIT_MODE_ADD:

                    if (bModified && m_RecordSet.TryUpdate())
                    {
                        bModified = false;
                    }
                    break;

                case DBEditModeConstants.DB_EDIT_MODE_EDIT:

                    if (bModified)
                    {
                        if (m_RecordSet.TryUpdate())
                        {
                            bModified = false;
                        }
                    }
                    else if (m_RecordSet.TryCancelUpdate())
                    {
                        bModified = false;
                    }
                    break;
            }

            return !bModified;
        }

        /// <summary>
        /// Throws when no recordset is open and otherwise only asks the recordset to delete; the
        /// page buffer keeps the deleted row's line until the next read.
        /// </summary>
        public bool DeleteCurrentRecord()
        {
            if (!IsOpen())
            {
                throw new NewlookRuntimeException();
            }

            return m_RecordSet.TryDelete();
        }

        /// <summary>
        /// Returns the default Value when no recordset is open or the property is absent.
        /// </summary>
        public Value RecordsetInfo(DbRecordSetProperty code)
        {
            if (m_RecordSet != null && m_RecordSet.Properties.TryGetValue(code, out var value))
            {
                return value;
            }

            return default;
        }

        /// <summary>
        /// Fields is empty when no recordset is open, so any index throws then.
        /// </summary>
        private InnerDbField GetField(int index)
        {
            if (index < 0 || index >= Fields.Count)
                throw new NewlookRuntimeException();
            return Fields[index];
        }

        private InnerDbField FindField(string name)
        {
            return FindField(name, out _);
        }

        /// <summary>
        /// Exact, case-sensitive name match; with duplicate names the first one wins. fieldIndex
        /// stays -1 when no field matches.
        /// </summary>
        private InnerDbField FindField(string name, out int fieldIndex)
        {
            fieldIndex = -1;
            for (var i = 0; i < Fields.Count; i++)
            {
                var field = Fields[i];
                if (field.Name != name)
                    continue;

                fieldIndex = i;
                return field;
            }

            return null;
        }

        public int GetFieldCount()
        {
            return Fields.Count;
        }

        public bool HasField(string name)
        {
            return FindField(name) != null;
        }

        public int GetFieldIndex(string name)
        {
            var field = FindField(name, out var fieldIndex);
            return field == null ? -1 : fieldIndex;
        }

        public string GetFieldName(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Name;
        }

        public string GetFieldColumnHeading(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.ColumnHeading;
        }

        public int GetFieldDefinedSize(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.DefinedSize;
        }

        public int GetFieldLength(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Length;
        }

        public DBFieldTypes GetFieldType(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.Type;
        }

        public object GetValue(int fieldIndex)
        {
            return Value.Converter.ToObject(GetFieldValue(fieldIndex));
        }

        /// <summary>
        /// Reads from the buffered copy of the current record; returns the default Value when that
        /// record is not buffered.
        /// </summary>
        public Value GetFieldValue(int fieldIndex)
        {
            var record = GetCurrentRecord();
            return record == null ? default : record.GetValue(fieldIndex);
        }

        public object GetValue(int iRecord, int fieldIndex)
        {
            return Value.Converter.ToObject(GetFieldValue(iRecord, fieldIndex));
        }

        /// <summary>
        /// iRecord is a page position, not a record number.
        /// </summary>
        public Value GetFieldValue(int iRecord, int fieldIndex)
        {
            var record = GetRecord(iRecord);
            return record == null ? default : record.GetValue(fieldIndex);
        }

        public void SetValue(int fieldIndex, object value)
        {
            SetFieldValue(fieldIndex, Value.Converter.ToValue(value));
        }

        /// <summary>
        /// Changes only the buffered line; the recordset sees the change after UpdateCurrentRecord.
        /// When no current record is buffered the call does nothing.
        /// </summary>
        public void SetFieldValue(int fieldIndex, Value value)
        {
            var record = GetCurrentRecord();
            if (record == null)
                return;
            record.SetValue(fieldIndex, value);
        }

        public bool FieldHasPrecision(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.HasPrecision;
        }

        public int GetFieldPrecision(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.Precision;
        }

        public bool FieldHasNumericScale(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.HasNumericScale;
        }

        public int GetFieldNumericScale(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.NumericScale;
        }

        public Value GetRecordSetInfo(DbRecordSetProperty recordSetInfo)
        {
            return RecordsetInfo(recordSetInfo);
        }

        public string GetFieldInfo(int fieldIndex, DbFieldProperty fieldInfo)
        {
            var field = GetField(fieldIndex);
            return (string)field.Field.Properties[fieldInfo];
        }

        public bool FieldHasCCSID(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.HasCCSID;
        }

        public bool IsKeyField(int fieldIndex)
        {
            var field = GetField(fieldIndex);
            return field.Field.IsKey;
        }

        /// <summary>
        /// Removes page lines while keeping some at one end. A positive iPreserve keeps that many
        /// lines at the end, a negative one keeps that many at the start, and zero clears all.
        /// Example: with five lines, iPreserve 1 removes positions 0 to 3 and keeps 4, and -1
        /// removes positions 1 to 4. Counts larger than the page keep every line.
        /// </summary>
        private void ClearRecords(int iPreserve = 0)
        {
            // Update the iStart and iEnd variables to not spare any records   
            var iStart = 0;
            var iEnd = GetRecordsInCurrentPage();
            if (iPreserve < 0)
            {
                iStart = Math.Min(Math.Abs(iPreserve), iEnd);
            }
            else
            {
                iEnd = Math.Max(iEnd - iPreserve, 0);
            }

            var count = iEnd - iStart;
            m_Records.RemoveRange(iStart, count);
        }

        /// <summary>
        /// Snapshots the recordset's current row into a line numbered m_CurrentRecord. Zero-length
        /// fields and values that fail to convert are stored as error values, keeping one value per
        /// field. With bAppend false the line is inserted at the front, as backward reads need.
        /// </summary>
        private void AddCurrentRecord(bool bAppend = true)
        {
            var record = new InnerDbRecord(m_CurrentRecord);

            foreach (var field in Fields)
            {
                if (field.Length == 0)
                {
                    record.m_Values.Add(Value.MakeError()); // VariantType = VT.Error
                }
                else
                {
                    try
                    {
                        record.m_Values.Add(Value.Converter.ToValue(field.Field.Value));
                    }
                    catch (Exception e)
                    {
                        using (DebugSingleton.UseScope(LogCategory.ERROR))
                        {
                            DebugSingleton.Trace("'AddCurrentRecord' failed for column '{0}'.", field.Field.Name);
                            DebugSingleton.Trace("Failed with error: {0}.", e.Message);
                        }

                        record.m_Values.Add(Value.MakeError()); // VariantType = VT.Error
                    }
                }
            }

            if (bAppend)
            {
                m_Records.Add(record);
            }
            else
            {
                m_Records.Insert(0, record);
            }
        }

        /// <summary>
        /// Goes straight to the connection and does not touch the navigator's recordset or page.
        /// </summary>
        public IDbRecordSet OpenSchema(SchemaQueryType queryType = SchemaQueryType.SCHEMA_DEFAULT)
        {
            return m_Connection.OpenSchema(queryType);
        }

        /// <summary>
        /// Built once per opened recordset from CreateField and cached in m_Fields. With no
        /// recordset, a new empty list is returned each time and nothing is cached. Length is taken
        /// from the field's defined size.
        /// </summary>
        private List<InnerDbField> Fields
        {
            get
            {
                if (m_RecordSet == null)
                    return new List<InnerDbField>();

                if (m_Fields == null)
                {
                    m_Fields = new List<InnerDbField>();

                    for (var i = 0; i < m_RecordSet.Fields.Count; i++)
                    {
                        var field = m_RecordSet.CreateField(i);
                        // The source is read before Disconnect because Disconnect clears the
                        // recordset; the error then reports it.
                        if (field == null)
                        {
                            var source = m_RecordSet.Source;
                            Disconnect();
                            throw new NewlookRuntimeEnumException<RuntimeErrors>(
                                RuntimeErrors.RUNTIMEERROR_FILEOPEN, source);
                        }

                        var innerField = new InnerDbField
                        {
                            Field = field, Name = field.Name, Length = field.DefinedSize
                        };

                        m_Fields.Add(innerField);
                    }
                }

                return m_Fields;
            }
        }

        /// <summary>
        /// A Length of 0 marks a column whose values are buffered as error values.
        /// </summary>
        public class InnerDbField
        {
            public IDbField Field { get; set; }
            public int Length { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// One buffered row: its navigator record number and one value per field, in Fields order.
        /// GetValues returns the live list, not a copy.
        /// </summary>
        public class InnerDbRecord
        {
            internal int m_RecordNumber;
            internal List<Value> m_Values = new List<Value>();

            public InnerDbRecord(int iRecord)
            {
                m_RecordNumber = iRecord;
            }

            public int GetRecordNumber()
            {
                return m_RecordNumber;
            }

            public IList<Value> GetValues()
            {
                return m_Values;
            }

            /// <summary>
            /// Bounds are checked against the values held, not against the field count.
            /// </summary>
            public Value GetValue(int fieldIndex)
            {
                if (fieldIndex < 0 || fieldIndex >= m_Values.Count)
                    throw new NewlookRuntimeException();

                return m_Values[fieldIndex];
            }

            public void SetValue(int fieldIndex, Value value)
            {
                if (fieldIndex < 0 || fieldIndex >= m_Values.Count)
                    throw new NewlookRuntimeException();

                m_Values[fieldIndex] = value;
            }
        }
    }
}
