/*
 * Wraps an already opened DDM database file handle as a record set: navigation, keyed seek, record
 * add, update and delete, and file and field metadata all pass the stored handle to Ddm.Database
 * calls, then ask DdmDatabaseConnection whether the last DDM call failed, which turns a native
 * error into an exception. Metadata is exposed through property dictionaries whose entries hold
 * resolvers, and the seek and editing operations check those entries before calling DDM. Every
 * method shares the connection and handle set by the constructor. Disconnect detaches the created
 * fields, closes the file and clears both, after which the guarded operations throw.
 */
using System;
using System.Collections.Generic;
using ixrinia.Ddm;

namespace ixrinia.Database
{
    /// <summary>
    /// IBMi Database (DDM) implementation of IDbRecordSet.
    /// </summary>
    public class DdmDatabaseRecordSet : DbRecordSet
    {
        /// <summary>
        /// Built once by Properties and reused for the life of the object; null until first read.
        /// </summary>
        IReadOnlyDictionary<DbRecordSetProperty, Objects.Value> m_PropertiesDictionary;

        /// <summary>
        /// DDM Database connection.
        /// </summary>
        internal DdmDatabaseConnection m_Connection;

        /// <summary>
        /// DDM Database handle.
        /// </summary>
        internal IntPtr m_Handle;

        /// <summary>
        /// DDM Database fields.
        /// </summary>
        internal List<DdmDatabaseField> m_Fields;

        /// <summary>
        /// Gets info from the DDM database file as an int32.
        /// </summary>
        /// <param name="code">info code.</param>
        /// <returns>int32 info.</returns>
        int GetDbInt32(FileInfoCode code)
        {
            // The int result alone cannot signal failure, so the error check on the next line is
            // what turns a failed lookup into an exception; callers such as the ISEOF resolver
            // only get a value when the query succeeded.
            int returnValue = Ddm.Database.GetFileInfoAsInt32(m_Handle, code);
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            return returnValue;
        }

        /// <summary>
        /// Returns whether editing is supported.
        /// </summary>
        /// <returns></returns>
        bool SupportsEditing()
        {
            // Editing support depends only on the mode the connection was opened with, not on the
            // file; the result feeds SUPPORTSADDNEW, SUPPORTSUPDATE and SUPPORTSDELETE, which
            // AddNew, Update and Delete check before touching the file.
            switch (m_Connection.m_Mode)
            {
                // Read-only modes and NONE refuse editing.
                case DatabaseAccessOpenMode.NONE:
                case DatabaseAccessOpenMode.READ:
                case DatabaseAccessOpenMode.READ_PASSWORD:
                case DatabaseAccessOpenMode.READ_PASSWORD_VERIFY:
                    return false;

                // Every read-write variant, including the unlock one, allows editing.
                case DatabaseAccessOpenMode.READ_WRITE:
                case DatabaseAccessOpenMode.READ_WRITE_PASSWORD:
                case DatabaseAccessOpenMode.READ_WRITE_PASSWORD_VERIFY:
                case DatabaseAccessOpenMode.READ_WRITE_UNLOCK:
                    return true;

                // Write-only modes also allow editing, so AddNew is accepted on a file opened with
                // WRITE.
                case DatabaseAccessOpenMode.WRITE:
                case DatabaseAccessOpenMode.WRITE_PASSWORD:
                case DatabaseAccessOpenMode.WRITE_PASSWORD_VERIFY:
                case DatabaseAccessOpenMode.WRITE_UNLOCK:
                    return true;

                // UNLOCK, SAVE and any mode not listed give false, so an enum member not handled
                // here is treated as read-only.
                case DatabaseAccessOpenMode.UNLOCK:
                case DatabaseAccessOpenMode.SAVE:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates a dictionary of Recordset Properties.
        /// </summary>
        /// <returns></returns>
        IReadOnlyDictionary<DbRecordSetProperty, Objects.Value> CreatePropertyDictionary()
        {
            // Most entries wrap a lambda over a DDM file-info query, while INDEX,
            // SUPPORTSMOVEPREV, CURSORLOCATION, CURSORTYPE, COMMANDTYPE, FILTER and LOCKTYPE wrap
            // fixed values; the lambdas read m_Handle when they run, so they use whatever handle
            // the object holds at that moment.
            return new DbPropertyDictionary<DbRecordSetProperty>
            {
                { DbRecordSetProperty.ISBOF, new DbValueResolver(() =>
                    {
                        // True whenever the RECORDS_BACKWARD info is positive: a value of 2 gives
                        // true, 0 or a negative value gives false.
                        return (new Objects.Value(GetDbInt32(FileInfoCode.RECORDS_BACKWARD) > 0));
                    }
                )},
                { DbRecordSetProperty.ISEOF, new DbValueResolver(() =>
                    {
                        // Same positive test, applied to RECORDS_FORWARD.
                        return (new Objects.Value(GetDbInt32(FileInfoCode.RECORDS_FORWARD) > 0));
                    }
                )},
                { DbRecordSetProperty.EDITMODE, new DbValueResolver(() =>
                    {
                        // Raw edit-mode number; Update casts the same file info to EditMode to
                        // choose between updating and adding.
                        return (new Objects.Value(GetDbInt32(FileInfoCode.EDIT_MODE)));
                    }
                )},
                { DbRecordSetProperty.NOOFFIELDS, new DbValueResolver(() =>
                    {
                        // NOOFFIELDS, NOOFKEYFIELDS and NOOFRECORDS pass the DDM counts through
                        // unchanged.
                        return (new Objects.Value(GetDbInt32(FileInfoCode.FIELD_COUNT)));
                    }
                )},
                { DbRecordSetProperty.NOOFKEYFIELDS, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(GetDbInt32(FileInfoCode.KEYFIELD_COUNT)));
                    }
                )},
                { DbRecordSetProperty.NOOFRECORDS, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(GetDbInt32(FileInfoCode.RECORD_COUNT)));
                    }
                )},
                { DbRecordSetProperty.INDEX, new DbValueResolver(new Objects.Value(false)) },
                { DbRecordSetProperty.IMMOBILEROWS, new DbValueResolver(() =>
                    {
                        // IMMOBILEROWS and SUPPORTSSEEK are exact complements over KEYFIELD_COUNT:
                        // a file with 0 key fields reports immobile rows and no seek, one with 2
                        // key fields the reverse.
                        return (new Objects.Value(GetDbInt32(FileInfoCode.KEYFIELD_COUNT) <= 0));
                    }
                )},
                { DbRecordSetProperty.SUPPORTSSEEK, new DbValueResolver(() =>
                    {
                        // Seek checks this entry first, so a file without key fields rejects every
                        // seek with NOTSUPPORTED before any DDM search.
                        return (new Objects.Value(GetDbInt32(FileInfoCode.KEYFIELD_COUNT) > 0));
                    }
                )},
                { DbRecordSetProperty.SUPPORTSMOVEPREV, new DbValueResolver(new Objects.Value(true)) },
                { DbRecordSetProperty.CURSORLOCATION, new DbValueResolver(new Objects.Value(false)) },
                { DbRecordSetProperty.CURSORTYPE, new DbValueResolver(new Objects.Value(false)) },
                { DbRecordSetProperty.COMMANDTYPE, new DbValueResolver(new Objects.Value(false)) },
                { DbRecordSetProperty.FILTER, new DbValueResolver(new Objects.Value(false)) },
                { DbRecordSetProperty.LOCKTYPE, new DbValueResolver(new Objects.Value(false)) },
                { DbRecordSetProperty.SUPPORTSADDNEW, new DbValueResolver(() =>
                    {
                        // The three edit capabilities share one source, so they always agree for a
                        // given connection mode.
                        return (new Objects.Value(SupportsEditing()));
                    }
                )},
                { DbRecordSetProperty.SUPPORTSUPDATE, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(SupportsEditing()));
                    }
                )},
                { DbRecordSetProperty.SUPPORTSDELETE, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(SupportsEditing()));
                    }
                )},
            };
        }

        #region Overrides

        /// <inheritdoc />
        public override IReadOnlyDictionary<DbRecordSetProperty, Objects.Value> Properties
        {
            get
            {
                // Lazily builds the dictionary on first access; later reads return the same
                // instance.
                return m_PropertiesDictionary ?? (m_PropertiesDictionary = CreatePropertyDictionary());
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool dispose)
        {
            // Adds nothing to base disposal; the DDM file is closed in Disconnect, not here.
            base.Dispose(dispose);
        }

        /// <inheritdoc/>
        public override IDbField CreateField(int iIndex)
        {
            // A null connection means Disconnect has already run and the handle is gone.
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // Valid indices run from 0 to FieldCount - 1; with 3 fields, index 3 or -1 is rejected
            // before any field object is built.
            if (iIndex < 0 || iIndex >= FieldCount)
                throw new DatabaseException(DbErrorCode._ERROR);

            DdmDatabaseField field = new DdmDatabaseField(this, iIndex);
            // Created fields are tracked so Disconnect can detach each one before the file is
            // closed; calling this twice for the same index adds two entries.
            m_Fields.Add(field);

            return field;
        }

        /// <summary>
        /// Get the index of a field whose Name matches the given <paramref name="name"/>. Name is case-insensitive. If the field is
        /// not found, the method returns -1.
        /// </summary>
        /// <param name="name">the name of the field to search for, case-insensitive.</param>
        /// <returns>the index of the field whose Name matches the given <paramref name="name"/>, or -1 when the field is not found.</returns>
        public virtual int GetFieldIndex(string name)
        {
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // A negative result may be a plain miss or a DDM failure; the error check tells them
            // apart, and when no error is flagged the negative value is returned unchanged to mean
            // not found.
            int retVal = Ddm.Database.GetFieldIndex(m_Handle, name);
            if (retVal < 0)
            {
                DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            }

            return retVal;
        }

        /// <inheritdoc/>
        public override IReadOnlyDictionary<DbFieldProperty, Objects.Value> GetColumnProperties(int columnIndex)
        {
            // A fresh dictionary is built on every call and not cached, unlike Properties; each
            // resolver captures columnIndex, which is not range-checked here, so a bad index is
            // left to the DDM query and the error check after it.
            return new DbPropertyDictionary<DbFieldProperty>
            {
                { DbFieldProperty.NAME, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(GetColumnName(columnIndex)));
                    }
                )},

                { DbFieldProperty.TYPE, new DbValueResolver(() =>
                    {
                        // The type arrives as a boxed int of the mapped DBTYPEENUM and goes
                        // through the value converter rather than the Value constructor.
                        return Objects.Value.Converter.ToValue(GetColumnType(columnIndex));
                    }
                )},

                { DbFieldProperty.KEYFIELD, new DbValueResolver(() =>
                    {
                        // Keyed, has-precision, has-scale, has-format and has-CCSID flags are
                        // passed on as the raw integers from DDM, not as booleans.
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.KEYED)));
                    }
                )},

                { DbFieldProperty.DEFINEDSIZE, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.LENGTH)));
                    }
                )},

                { DbFieldProperty.ACTUALSIZE, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.ACTUAL_SIZE)));
                    }
                )},

                { DbFieldProperty.ALIAS, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.ALIAS_NAME)));
                    }
                )},

                { DbFieldProperty.COLUMNHEADING, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.HEADING_TEXT)));
                    }
                )},

                { DbFieldProperty.REFERENCEDFIELD, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.REFCOL_NAME)));
                    }
                )},

                { DbFieldProperty.DDSNAME, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.DDS_NAME)));
                    }
                )},

                { DbFieldProperty.TEXT, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.DESCRIPTION)));
                    }
                )},

                { DbFieldProperty.HASPRECISION, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.HAS_PRECISION)));
                    }
                )},

                { DbFieldProperty.PRECISION, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.PRECISION)));
                    }
                )},

                { DbFieldProperty.HASSCALE, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.HAS_SCALE)));
                    }
                )},

                { DbFieldProperty.SCALE, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.SCALE)));
                    }
                )},

                { DbFieldProperty.HASFORMAT, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.HAS_FORMAT)));
                    }
                )},

                { DbFieldProperty.FORMAT, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.FORMAT)));
                    }
                )},

                { DbFieldProperty.HASCCSID, new DbValueResolver(() =>
                    {
                        return (new Objects.Value(ColumnInfoAsInt32(columnIndex, FieldInfoCode.HAS_CCSID)));
                    }
                )},

                { DbFieldProperty.CCSID, new DbValueResolver(() =>
                    {
                        // CCSID is read through the string query, while HASCCSID uses the integer
                        // query.
                        return (new Objects.Value(ColumnInfoAsString(columnIndex, FieldInfoCode.CCSID)));
                    }
                )},
            };
        }

        /// <summary>
        /// Gets field info as an int32.
        /// </summary>
        /// <param name="columnIndex">Index of column</param>
        /// <param name="fieldInfoCode">field info code</param>
        /// <returns>int32 value</returns>
        int ColumnInfoAsInt32(int columnIndex, FieldInfoCode fieldInfoCode)
        {
            int returnValue = Ddm.Database.GetFieldInfoAsInt32(m_Handle, columnIndex, fieldInfoCode);
            // Checked after every field query, so a failure on any property read throws instead of
            // handing back the returned number.
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            return returnValue;
        }

        /// <summary>
        /// Gets field info as a String.
        /// </summary>
        /// <param name="columnIndex">Index of column</param>
        /// <param name="fieldInfoCode">field info code</param>
        /// <returns></returns>
        string ColumnInfoAsString(int columnIndex, FieldInfoCode fieldInfoCode)
        {
            string returnValue = Ddm.Database.GetFieldInfoAsString(m_Handle, columnIndex, fieldInfoCode);
            // Same per-call error check as the int32 variant.
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            return returnValue;
        }

        /// <summary>
        /// Get the colum type.
        /// </summary>
        /// <param name="columnIndex">Index of column</param>
        /// <returns></returns>
        Object GetColumnType(int columnIndex)
        {
            // The native queries here run with no checks between them; only one error check runs,
            // after all queries and the type mapping.
            int ddmDataType = Ddm.Database.GetFieldInfoAsInt32(m_Handle, columnIndex, FieldInfoCode.DATA_TYPE);

            bool bIsGraphic_UCS2 = false;

            // The UCS-2 query runs only when IS_GRAPHIC exceeds the SUCCESS return code's value;
            // otherwise the flag stays false and the type is mapped as non-graphic.
            if (Ddm.Database.GetFieldInfoAsInt32(m_Handle, columnIndex, FieldInfoCode.IS_GRAPHIC) > (int)ReturnCode.SUCCESS)
            {
                bIsGraphic_UCS2 = Ddm.Database.GetFieldInfoAsInt32(m_Handle, columnIndex, FieldInfoCode.IS_UCS2) > 0;
            }

            // The DDM type code plus the UCS-2 flag select the DBTYPEENUM, which is returned as
            // its int value.
            DBTYPEENUM type = DdmDatabaseConnection.MapDDMDataType(ddmDataType, bIsGraphic_UCS2);

            DdmDatabaseConnection.ThrowIfLastDDMCallInError();

            return (int)type;
        }

        /// <summary>
        /// Get the index of the column.
        /// </summary>
        /// <param name="iIndex">Index of column</param>
        /// <returns></returns>
        String GetColumnName(int iIndex)
        {
            // Supplies the NAME entry of GetColumnProperties.
            string retVal = Ddm.Database.GetFieldInfoAsString(m_Handle, iIndex, FieldInfoCode.FIELD_NAME);
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            return retVal;
        }

        /// <inheritdoc/>
        /// <exception cref="DatabaseException">Raised when the moveOption is not supported.</exception>
        public override void Move(DBMoveOption moveOption)
        {
            // After Disconnect every move throws _ERROR here.
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // SUPPORTSMOVEPREV is registered as a fixed true, so this gate lets PREVIOUS through
            // as long as that entry stays unchanged.
            if (moveOption == DBMoveOption.PREVIOUS && !((bool) Properties[DbRecordSetProperty.SUPPORTSMOVEPREV]))
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

            switch(moveOption)
            {
                case DBMoveOption.FIRST:
                    // A non-SUCCESS return throws only when DDM has flagged a last error;
                    // otherwise the method returns normally. The other three moves follow the same
                    // pattern.
                    if (Ddm.Database.MoveFirst(m_Handle) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBMoveOption.LAST:
                    if (Ddm.Database.MoveLast(m_Handle) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBMoveOption.NEXT:
                    if (Ddm.Database.MoveNext(m_Handle) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                    
                    break;

                case DBMoveOption.PREVIOUS:
                    if (Ddm.Database.MovePrevious(m_Handle) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                    
                    break;

                default:
                    // Any option outside the four handled values is reported as a generic error,
                    // not NOTSUPPORTED.
                    throw new DatabaseException(DbErrorCode._ERROR);
            }
        }

        /// <inheritdoc />
        public override int Seek(string key, DBSeekOption seekOption)
        {
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // Seek needs key fields: the SUPPORTSSEEK resolver is true only when KEYFIELD_COUNT is
            // positive.
            if (!(bool)Properties[DbRecordSetProperty.SUPPORTSSEEK])
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

            // Composite keys come as one string separated by semicolons: "A;B" becomes the array
            // {"A", "B"} passed to DDM, and a null key throws NullReferenceException from Split
            // before any DDM call.
            string[] keyValues = key.Split(';');

            if (keyValues.Length == 0)
                throw new DatabaseException(DbErrorCode._ERROR);

            // Each seek option maps one to one onto a DDM search type: FIRSTEQ and LASTEQ to the
            // first or last total key match, AFTEREQ and BEFOREEQ to searches including the key,
            // AFTER and BEFORE to searches excluding it.
            switch(seekOption)
            {
                case DBSeekOption.FIRSTEQ:
                    if (Ddm.Database.Seek(m_Handle, keyValues, SearchType.TOTAL_FIRST_KEY) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBSeekOption.LASTEQ:
                    if (Ddm.Database.Seek(m_Handle, keyValues, SearchType.TOTAL_LAST_KEY) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBSeekOption.AFTEREQ:
                    if (Ddm.Database.Seek(m_Handle, keyValues, SearchType.AFTER_KEY_INCLUDING) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBSeekOption.AFTER:
                    if (Ddm.Database.Seek(m_Handle, keyValues, SearchType.AFTER_KEY_EXCLUDING) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBSeekOption.BEFOREEQ:
                    if (Ddm.Database.Seek(m_Handle, keyValues, SearchType.BEFORE_KEY_INCLUDING) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                case DBSeekOption.BEFORE:
                    if (Ddm.Database.Seek(m_Handle, keyValues, SearchType.BEFORE_KEY_EXCLUDING) != ReturnCode.SUCCESS)
                        DdmDatabaseConnection.ThrowIfLastDDMCallInError();

                    break;

                default:
                    // Unlisted seek options throw a generic error.
                    throw new DatabaseException(DbErrorCode._ERROR);
            }

            // Returns 0 on every path that does not throw, whatever DDM found.
            return 0;
        }

        /// <inheritdoc />
        public override int Find(string pszCriteria, DBFindOption findOption)
        {
            // Criteria search is not offered here; every call throws NOTSUPPORTED.
            throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
        }

        /// <inheritdoc />
        public override void AddNew()
        {
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // Allowed only when the connection's open mode passes SupportsEditing.
            if (!(bool)Properties[DbRecordSetProperty.SUPPORTSADDNEW])
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

            // Only asks DDM to initialise a new record; AddRecord itself is called from Update
            // when the file's edit mode is ADD_RECORD.
            if (Ddm.Database.InitNewRecord(m_Handle) != ReturnCode.SUCCESS)
                DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }

        /// <inheritdoc />
        public override void Delete()
        {
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // Same open-mode gate as AddNew and Update.
            if (!(bool)Properties[DbRecordSetProperty.SUPPORTSDELETE])
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

            // As with the other edit calls, a non-SUCCESS return throws only when DDM flags a last
            // error.
            if (Ddm.Database.DeleteRecord(m_Handle) != ReturnCode.SUCCESS)
                DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }

        /// <inheritdoc />
        public override void Update()
        {
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            if (!(bool)Properties[DbRecordSetProperty.SUPPORTSUPDATE])
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

            // This read has no error check of its own; only UPDATE_RECORD and ADD_RECORD lead to a
            // DDM call, and any other mode makes Update return without writing.
            EditMode editMode = (EditMode)Ddm.Database.GetFileInfoAsInt32(m_Handle, FileInfoCode.EDIT_MODE);

            if (editMode == EditMode.UPDATE_RECORD)
            {
                // Existing record: write the changes back.
                if (Ddm.Database.UpdateRecord(m_Handle) != ReturnCode.SUCCESS)
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            }
            else if (editMode == EditMode.ADD_RECORD)
            {
                // Record started by AddNew: insert it.
                if (Ddm.Database.AddRecord(m_Handle) != ReturnCode.SUCCESS)
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
            }
        }

        /// <inheritdoc />
        public override void CancelUpdate()
        {
            if (m_Connection == null)
                throw new DatabaseException(DbErrorCode._ERROR);

            // No capability check here, unlike the other edit calls, so cancelling is attempted in
            // read-only modes too and its outcome is left to DDM.
            if (Ddm.Database.CancelUpdate(m_Handle) != ReturnCode.SUCCESS)
                DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
        #endregion

        /// <summary>
        /// Creates an instance of <see cref="DdmDatabaseRecordSet" />.
        /// </summary>
        /// <param name="connection">Connection for the Database file.  Must not be <c>NULL</c>.</param>
        /// <param name="source">Name of the Database file.</param>
        /// <param name="dwData">IBMi Database handle.</param>
        protected internal DdmDatabaseRecordSet(DdmDatabaseConnection connection, string source, IntPtr dwData) : base(connection, source)
        {
            // The connection doubles as the connected flag: the guards in the public operations
            // test it for null.
            m_Connection = connection;
            // Starts empty and is filled by CreateField.
            m_Fields = new List<DdmDatabaseField>();
            // Handle of an already opened DDM file; this class closes it in Disconnect but never
            // opens it.
            m_Handle = dwData;
        }

        /// <summary>
        /// Disconnect the record set from the connection.
        /// </summary>
        protected internal virtual void Disconnect()
        {
            // A second call returns here because the first one cleared the connection, so the file
            // is closed at most once per instance.
            if (m_Connection == null)
                return;

            // Exceptions from detaching fields are swallowed so the file still gets closed; one
            // failing field ends the loop, leaving the fields after it not disconnected.
            try
            {
                foreach (DdmDatabaseField field in m_Fields)
                    field.Disconnect();
            }
            catch (Exception)
            {
            }

            // Close the recordset
            Ddm.Database.CloseFile(this.m_Handle);

            // Clearing the connection makes every guarded operation throw _ERROR from now on.
            m_Connection = null;
            // new IntPtr() is the zero pointer, so property resolvers evaluated after this pass a
            // zero handle to DDM.
            m_Handle = new IntPtr();
        }
    }
}
