/*
 * Presents an ADO.NET query result as a record set that can be walked and edited: rows live in the
 * first table of a DataSet, a CurrentRow cursor moves over them, and field metadata comes either
 * from a provider schema table or from the DataTable's own columns. Reading DataTable calls Load
 * unless the set is already loaded or its source is the TABLES constant. InnerLoad runs the source
 * command, fills the table schema, and hands each converted row to a callback. Edits stay in the
 * DataTable until Delete or Update build positional-parameter SQL through the subclass's
 * CreateCommand, using the connection's current transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Database {
    /// <summary>
    /// Subclasses supply CreateCommand for their provider. One constructor sets up an adapter and
    /// an optional schema for loading on demand. The other wraps an already filled DataTable with
    /// no adapter, which makes Delete and Update change only local rows.
    /// </summary>
    public abstract class AdoDbRecordSet : DbRecordSet {

        #region radzInternalClasses
        /// <summary>
        /// Cached name and caption of one column, stored per column index in m_Columns so
        /// ColumnName and ColumnHeading read DataTable.Columns only on first use.
        /// </summary>
        protected internal readonly struct ColumnInfo {
            public string Name { get; }
            public string Heading { get; }

            public ColumnInfo(string name, string heading) {
                Name = name;
                Heading = heading;
            }
        }
        #endregion

        #region radzInternalMembers
        /// <summary>
        /// Returned by DataTable while the DataSet holds no table, for example with the TABLES
        /// source before anything is added, so callers see zero rows and columns instead of an
        /// index error.
        /// </summary>
        private readonly DataTable EmptyDataTable = new DataTable();
        #endregion

        #region radzConstants
        /// <summary>
        /// A Source equal to this exact string, compared case-sensitively, marks a set that the
        /// DataTable getter never loads.
        /// </summary>
        public const string Tables = "TABLES";
        #endregion

        #region radzInternalMembers
        /// <summary>
        /// Keyed by column index. AddColumnInfo uses Dictionary.Add, so ColumnName and
        /// ColumnHeading add an entry only after GetColumnInfo found none.
        /// </summary>
        private readonly Dictionary<int, ColumnInfo> m_Columns = new Dictionary<int, ColumnInfo>();
        #endregion

        #region radzConstants
        /// <summary>
        /// Built on the first read of Properties and reused afterwards. Several of its entries wrap
        /// lambdas over CurrentRow and DataTable rather than fixed values.
        /// </summary>
        private IReadOnlyDictionary<DbRecordSetProperty, Value> m_PropertiesDictionary;

        #endregion

        #region radzAbstractMethods
        /// <summary>
        /// Builds a provider-specific command from the given text. It is used with the raw Source
        /// in InnerLoad and with generated DELETE, INSERT and UPDATE text whose parameters are
        /// positional "?" placeholders.
        /// </summary>
        protected abstract IDbCommand CreateCommand(string command);
        #endregion

        #region radzConstructor
        /// <summary>
        /// This form loads on demand: the DataSet starts empty and is named after source, which
        /// GetTableName later parses for the table name. When schema is not null, it drives the
        /// field count and column properties.
        /// </summary>
        protected AdoDbRecordSet(AdoDbConnection connection, string source, IDbDataAdapter adapter, DataTable schema)
            : base(connection, source) {
            CurrentRow = 0;
            DataSet = new DataSet(source);
            DataAdapter = adapter;
            DataSchemaTable = schema;
        }

        /// <summary>
        /// Wraps a table that is already filled. DataAdapter and DataSchemaTable stay null, so
        /// column properties come from the table's columns and Delete and Update only change local
        /// rows.
        /// </summary>
        protected AdoDbRecordSet(AdoDbConnection connection, string source, DataTable dataTable)
            : base(connection, source) {
            CurrentRow = 0;
            DataSet = new DataSet(source);
            DataSet.Tables.Add(dataTable);
        }

        #endregion

        #region radzMembers
        public IDbDataAdapter DataAdapter { get; }

        protected DataSet DataSet { get; }

        /// <summary>
        /// Any access may trigger Load when the set is not yet loaded, so even reading a row count
        /// can run the query. Sets whose source is TABLES skip this and get EmptyDataTable while no
        /// table has been added.
        /// </summary>
        protected internal DataTable DataTable {
            get {
                if (!IsLoaded && !QueryTableInformation) {
                    Load();
                }

                return DataSet.Tables.Count < 1 ? EmptyDataTable : DataSet.Tables[0];
            }
        }

        /// <summary>
        /// A null or empty Source never counts as the table list.
        /// </summary>
        private bool QueryTableInformation =>
            !string.IsNullOrEmpty(Source) && Source.Equals(Tables);

        private DataTable DataSchemaTable { get; }

        #endregion

        #region radzInternalMembers
        /// <summary>
        /// Zero-based row cursor starting at 0. Move lets it reach -1 before the first row and
        /// Rows.Count after the last, which ISBOF and ISEOF test.
        /// </summary>
        internal int CurrentRow { get; set; }
        #endregion

        #region CreatePropertyDictionary()
        /// <summary>
        /// Example with 3 rows: after Move(LAST), CurrentRow is 2 and ISEOF is false; one more
        /// Move(NEXT) makes it 3, equal to Rows.Count, so ISEOF turns true. NOOFFIELDS prefers the
        /// schema table's row count, one row per column, and falls back to the DataTable's column
        /// count only when no schema was given.
        /// </summary>
        private IReadOnlyDictionary<DbRecordSetProperty, Value> CreatePropertyDictionary() =>
            new DbPropertyDictionary<DbRecordSetProperty> {
                {
                    DbRecordSetProperty.ISBOF,
                    new DbValueResolver(() => new Value(CurrentRow < 0))
                },
                {
                    DbRecordSetProperty.ISEOF,
                    new DbValueResolver(() => new Value(CurrentRow == DataTable.Rows.Count))
                },
                {
                    DbRecordSetProperty.EDITMODE,
                    new DbValueResolver(() => new Value(0))
                },
                {
                    DbRecordSetProperty.NOOFFIELDS,
                    new DbValueResolver(() => new Value(DataSchemaTable?.Rows.Count ?? DataTable.Columns.Count))
                },
                {
                    DbRecordSetProperty.NOOFRECORDS,
                    new DbValueResolver(() => new Value(DataTable.Rows.Count))
                },
                {
                    DbRecordSetProperty.SUPPORTSADDNEW, new DbValueResolver(new Value(true))
                },
                {
                    DbRecordSetProperty.SUPPORTSUPDATE, new DbValueResolver(new Value(true))
                },
                {
                    DbRecordSetProperty.SUPPORTSDELETE, new DbValueResolver(new Value(true))
                },
                {
                    DbRecordSetProperty.SUPPORTSMOVEPREV, new DbValueResolver(new Value(true))
                },
                {
                    DbRecordSetProperty.SUPPORTSSEEK, new DbValueResolver(new Value(true))
                }
            };
        #endregion


        #region radzPublicMethods

        #region Abstract and Virtuals

        /// <summary>
        /// These answers are fixed for every set of this class, whichever constructor built it and
        /// whether or not an adapter exists.
        /// </summary>
        public override DBCommandTypeConstants CommandType => DBCommandTypeConstants.DBCmdTable;

        public override DBCursorLocationConstants CursorLocation => DBCursorLocationConstants.DBUseServer;

        public override DBCursorTypeConstants CursorType => DBCursorTypeConstants.DBOpenKeyset;

        public override string Filter => string.Empty;

        public override string Index => string.Empty;

        public override DBLockTypeConstants LockType => DBLockTypeConstants.DBLockReadOnly;

        /// <summary>
        /// The dictionary is created on the first read, and the same instance is returned on every
        /// later read.
        /// </summary>
        public override IReadOnlyDictionary<DbRecordSetProperty, Value> Properties =>
            m_PropertiesDictionary ?? (m_PropertiesDictionary = CreatePropertyDictionary());
        #endregion

        #region ixrinia.Database.DbRecordSet Inteface


        /// <summary>
        /// Each call returns a new field bound to this set and the given column index.
        /// </summary>
        public override IDbField CreateField(int iIndex) {
            return new AdoDbField(this, iIndex);
        }

        /// <summary>
        /// Virtual so a subclass can answer it; at this level every call throws NOTSUPPORTED.
        /// </summary>
        public virtual int GetFieldIndex(string pszName) {
            throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
        }

        /// <summary>
        /// Takes metadata from the provider schema table when one was passed to the constructor,
        /// and otherwise from the live DataTable columns.
        /// </summary>
        public override IReadOnlyDictionary<DbFieldProperty, Value> GetColumnProperties(int columnIndex) {
            if (DataSchemaTable == null) {
                return GetColumnPropertiesFromTable(columnIndex);
            }

            return GetColumnPropertiesFromSchema(columnIndex);
        }

        /// <summary>
        /// Every value here is a resolver computed on read, so name, heading, type and size are
        /// looked up again when queried, with the name and heading going through the m_Columns
        /// cache. This method runs only when DataSchemaTable is null, so GetColumnProperty returns
        /// null: HASSCALE is false, SCALE is null, and both sizes fall back to
        /// DataColumn.MaxLength.
        /// </summary>
        private IReadOnlyDictionary<DbFieldProperty, Value> GetColumnPropertiesFromTable(int columnIndex) =>
            new DbPropertyDictionary<DbFieldProperty> {
                {
                    DbFieldProperty.NAME,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnName(columnIndex)))
                },
                {
                    DbFieldProperty.ALIAS,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnName(columnIndex)))
                },
                {
                    DbFieldProperty.COLUMNHEADING,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnHeading(columnIndex)))
                },
                {
                    DbFieldProperty.TYPE,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnDataType(columnIndex)))
                },
                {
                    DbFieldProperty.DEFINEDSIZE,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnMaxLength(columnIndex)))
                },
                {
                    DbFieldProperty.ACTUALSIZE,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnMaxLength(columnIndex)))
                },
                {
                    DbFieldProperty.HASDEFAULT,
                    new DbValueResolver(new Value(false))
                },
                {
                    DbFieldProperty.HASPRECISION,
                    new DbValueResolver(new Value(false))
                },
                {
                    DbFieldProperty.HASSCALE,
                    new DbValueResolver(() => Value.Converter.ToValue(HasColumnScale(columnIndex)))
                },
                {
                    DbFieldProperty.SCALE,
                    new DbValueResolver(() => Value.Converter.ToValue(ColumnScale(columnIndex)))
                },
                {
                    DbFieldProperty.HASFORMAT,
                    new DbValueResolver(new Value(false))
                },
                {
                    DbFieldProperty.HASCCSID,
                    new DbValueResolver(new Value(false))
                },
                {
                    DbFieldProperty.OPTIMIZE,
                    new DbValueResolver(new Value(false))
                }
            };

        /// <summary>
        /// Builds plain values at once from the schema row at the column index, matching that row's
        /// cells by schema column name. A key is present only when its schema column exists; with
        /// no DataType column, TYPE is missing, and TryConvertDbValue then fails with NOTSUPPORTED.
        /// </summary>
        private IReadOnlyDictionary<DbFieldProperty, Value> GetColumnPropertiesFromSchema(int columnIndex) {
            var columnProperties = new Dictionary<DbFieldProperty, Value> {
                {DbFieldProperty.HASDEFAULT, Value.Converter.ToValue(false)},
                {DbFieldProperty.HASPRECISION, Value.Converter.ToValue(false)},
                {DbFieldProperty.HASFORMAT, Value.Converter.ToValue(false)},
                {DbFieldProperty.HASCCSID, Value.Converter.ToValue(false)},
                {DbFieldProperty.OPTIMIZE, Value.Converter.ToValue(false)}
            };

            // Rows[columnIndex] throws when the index is at or beyond the schema's row count.
            var schemaRow = DataSchemaTable.Rows[columnIndex];
            foreach (DataColumn column in DataSchemaTable.Columns) {
                switch (column.ColumnName) {
                    // The provider's column name also serves as heading and alias, whereas the
                    // DataTable path uses Caption for the heading.
                    case "ColumnName":
                        var nameValue = Value.Converter.ToValue(schemaRow[column]);
                        columnProperties[DbFieldProperty.NAME] = nameValue;
                        columnProperties[DbFieldProperty.COLUMNHEADING] = nameValue;
                        columnProperties[DbFieldProperty.ALIAS] = nameValue;
                        break;
                    case "DataType":
                        // The loop does not stop at a match, so if several mappings share a type
                        // name the last one wins. With no match, TYPE stays DBTYPE_EMPTY.
                        var columnType = (Type) schemaRow[column];
                        var value = DBTYPEENUM.DBTYPE_EMPTY;
                        foreach (var mapping in DataTypes.DataTypeMappings) {
                            if (string.CompareOrdinal(columnType.FullName, mapping.strName) == 0) {
                                value = mapping.dataType;
                            }
                        }

                        columnProperties[DbFieldProperty.TYPE] = Value.Converter.ToValue(value);
                        break;
                    case "ColumnSize":
                        Value valueSize = Value.Converter.ToValue(schemaRow[column]);
                        columnProperties[DbFieldProperty.DEFINEDSIZE] = valueSize;
                        columnProperties[DbFieldProperty.ACTUALSIZE] = valueSize;
                        break;
                    // Once the schema has a NumericScale column, HASSCALE is true for every
                    // column. The cell itself goes to SCALE through the converter, whatever it
                    // holds.
                    case "NumericScale":
                        columnProperties[DbFieldProperty.HASSCALE] = Value.Converter.ToValue(true);
                        columnProperties[DbFieldProperty.SCALE] = Value.Converter.ToValue(schemaRow[column]);
                        break;
                }
            }

            return columnProperties;
        }

        private object ColumnScale(int columnIndex) =>
            GetColumnProperty(columnIndex, "NumericScale");

        /// <summary>
        /// Returns false for a null schema, an index past its rows, or no NumericScale column. A
        /// DBNull cell is not null, so it counts as having a scale.
        /// </summary>
        private object HasColumnScale(int columnIndex) =>
            GetColumnProperty(columnIndex, "NumericScale") != null;

        /// <summary>
        /// Uses the schema ColumnSize when available, and otherwise DataColumn.MaxLength, which is
        /// -1 for a column with no length limit set.
        /// </summary>
        private object ColumnMaxLength(int columnIndex) {
            return GetColumnProperty(columnIndex, "ColumnSize") ?? DataTable.Columns[columnIndex].MaxLength;
        }

        /// <summary>
        /// Compares the column's Type.FullName, such as System.Int32, ordinally against
        /// DataTypes.DataTypeMappings and returns the first match. A result of 0 means nothing
        /// matched.
        /// </summary>
        private object ColumnDataType(int columnIndex) {
            var columnType = DataTable.Columns[columnIndex].DataType;
            foreach (var mapping in DataTypes.DataTypeMappings) {
                if (string.CompareOrdinal(columnType.FullName, mapping.strName) == 0) {
                    return mapping.dataType;
                }
            }

            return 0;
        }

        /// <summary>
        /// The first call for an index stores both name and caption, so later calls, including
        /// ColumnName, read the cache rather than the table.
        /// </summary>
        private string ColumnHeading(int columnIndex) {
            if (GetColumnInfo(columnIndex) is { } foo) {
                return foo.Heading;
            }

            var column = DataTable.Columns[columnIndex];
            AddColumnInfo(columnIndex, column.ColumnName, column.Caption);
            return column.Caption;
        }

        /// <summary>
        /// Mirrors ColumnHeading; whichever of the two runs first for an index fills the cache for
        /// both.
        /// </summary>
        private string ColumnName(int columnIndex) {
            if (GetColumnInfo(columnIndex) is { } foo) {
                return foo.Name;
            }

            var column = DataTable.Columns[columnIndex];
            AddColumnInfo(columnIndex, column.ColumnName, column.Caption);
            return column.ColumnName;
        }

        /// <summary>
        /// Returns null for a missing schema, an index past its last row, or an absent property
        /// column, so callers can fall back with ??. Otherwise it returns the raw cell, which may
        /// be DBNull.
        /// </summary>
        private object GetColumnProperty(int columnIndex, string columnProperty) {
            if (DataSchemaTable == null || columnIndex >= DataSchemaTable.Rows.Count) {
                return  null;
            }

            var schemaRow = DataSchemaTable.Rows[columnIndex];
            var i = DataSchemaTable.Columns.IndexOf(columnProperty);
            if (i < 0) {
                return null;
            }

            return schemaRow[i];
        }

        protected override void InnerLoad(LoadRowDelegate loadRowCallback, CancellationToken cancelationToken) {
            // The source text itself runs as the command text.
            var command = CreateCommand(Source);
            // FillSchema below runs the adapter's SelectCommand, so that command joins the same
            // transaction as the reader. This path needs DataAdapter with a SelectCommand set.
            command.Transaction = DataAdapter.SelectCommand.Transaction = ((AdoDbConnection)ActiveConnection).Transaction;
            // FillSchema adds columns, types and the primary key to the DataSet and returns the
            // tables it mapped. The first one receives the rows; Delete and CreateUpdateCommand
            // rely on the primary key it sets.
            var schemaDataTable = DataAdapter.FillSchema(DataSet, SchemaType.Mapped)[0];
            using var dataReader = command.ExecuteReader();
            // One buffer is reused for every row. LoadDataRow copies the buffer's values into the
            // table, and ToList below finishes converting them before the next Read overwrites the
            // buffer.
            var fieldValues = new object[dataReader.FieldCount];
            var i = 0;
            // Cancellation is checked before each row, so a cancelled load stops with the rows
            // read so far kept in the table.
            while (!cancelationToken.IsCancellationRequested && dataReader.Read()) {
                dataReader.GetValues(fieldValues);

                // OverwriteChanges replaces a row with a matching primary key and leaves loaded
                // rows Unchanged, so Update does not write them back.
                schemaDataTable.LoadDataRow(fieldValues, LoadOption.OverwriteChanges);

                // Pairs each column with its value by ordinal. A value that fails conversion
                // becomes an error Value under its column name instead of ending the load. The
                // column properties are built afresh for every cell.
                var filedValues = schemaDataTable.Columns.Cast<DataColumn>()
                    .Zip(fieldValues, (DataColumn column, object fieldValue) =>
                        (TryConvertDbValue(fieldValue, GetColumnProperties(column.Ordinal), out Value value,
                            out Exception exception) == false)
                            ? new KeyValuePair<string, Value>(column.ColumnName, Value.MakeError())
                            : new KeyValuePair<string, Value>(column.ColumnName, value)
                    ).ToList();

                // i counts rows read from 0 and is passed with the name-value pairs.
                loadRowCallback(i, filedValues);

                i++;
            }
        }

        /// <summary>
        /// Example with 2 rows: from row 1, NEXT gives 2 (EOF), and another NEXT throws _EOF. From
        /// row 0, PREVIOUS gives -1 (BOF), and another throws _BOF. On an empty table, LAST sets
        /// -1.
        /// </summary>
        public override void Move(DBMoveOption moveOption) {
            if (moveOption == DBMoveOption.PREVIOUS && (bool) Properties[DbRecordSetProperty.SUPPORTSMOVEPREV] == false
            ) {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }

            int rows;
            switch (moveOption) {
                case DBMoveOption.FIRST:
                    CurrentRow = 0;
                    break;

                case DBMoveOption.LAST:
                    CurrentRow = DataTable.Rows.Count - 1;
                    break;

                case DBMoveOption.NEXT:
                    rows = DataTable.Rows.Count;
                    if (CurrentRow >= rows) {
                        throw new DatabaseException(DbErrorCode._EOF);
                    }

                    CurrentRow += 1;
                    break;

                case DBMoveOption.PREVIOUS:
                    if (CurrentRow < 0) {
                        throw new DatabaseException(DbErrorCode._BOF);
                    }

                    CurrentRow -= 1;
                    break;

                default:
                    throw new DatabaseException(DbErrorCode._ERROR);
            }
        }

        /// <summary>
        /// FIRSTEQ and LASTEQ filter on a column named key, with the key text placed into the
        /// filter expression as given. With no match, CurrentRow stays put; every option except the
        /// default returns 0, and the before and after options change nothing.
        /// </summary>
        public override int Seek(string key, DBSeekOption seekOption) {
            switch (seekOption) {
                case DBSeekOption.FIRSTEQ: {
                    var filter = "key = " + key;
                    var foundRows = DataTable.Select(filter);
                    if (foundRows.Length == 0) {
                        break;
                    }

                    var rowToGo = foundRows[0];
                    // Select returns row objects, so the position is found by comparing each table
                    // row, in order, with the matched one.
                    for (var i = 0; i < DataTable.Rows.Count; i++) {
                        if (DataTable.Rows[i].Equals(rowToGo)) {
                            CurrentRow = i;
                            break;
                        }
                    }

                    break;
                }

                case DBSeekOption.LASTEQ: {
                    var filter = "key = " + key;
                    var foundRows = DataTable.Select(filter);
                    if (foundRows.Length == 0) {
                        break;
                    }

                    // Takes the last element of Select's result, then finds its position the same
                    // way as FIRSTEQ.
                    var rowToGo = foundRows[foundRows.Length - 1];
                    for (var i = 0; i < DataTable.Rows.Count; i++) {
                        if (DataTable.Rows[i].Equals(rowToGo)) {
                            CurrentRow = i;
                            break;
                        }
                    }

                    break;
                }

                case DBSeekOption.AFTEREQ:
                case DBSeekOption.AFTER:
                case DBSeekOption.BEFOREEQ:
                case DBSeekOption.BEFORE:
                    return 0;

                default:
                    throw new DatabaseException(DbErrorCode._ERROR);
            }

            return 0;
        }

        /// <summary>
        /// Each '#' in the criteria becomes a single quote before it is used as a DataView
        /// RowFilter, so #abc# is read as the string 'abc'. It returns 0 after moving CurrentRow,
        /// and -11 for no match or any failure, such as bad filter syntax. findOption is not read;
        /// the first row in the view is taken.
        /// </summary>
        public override int Find(string pszCriteria, DBFindOption findOption) {
            try {
                var criteria = pszCriteria.Replace('#', '\'');
                var view = new DataView(DataTable) {RowFilter = criteria};
                if (view.Count <= 0) {
                    return -11;
                }

                var matchedRow = view[0].Row;
                for (var i = 0; i < DataTable.Rows.Count; i++) {
                    if (!DataTable.Rows[i].Equals(matchedRow)) {
                        continue;
                    }

                    CurrentRow = i;
                    return 0;
                }

                return -11;
            } catch (Exception) {
                return -11;
            }
        }

        /// <summary>
        /// NewRow fills column defaults. The row is appended at index Rows.Count - 1, and
        /// CurrentRow is not moved to it.
        /// </summary>
        public override void AddNew() {
            var row = DataTable.NewRow();

            // The new row is added as Added and is not sent to the database here; Update writes it.
            DataTable.Rows.Add(row);
        }

        /// <summary>
        /// Deletes the row at CurrentRow, which must be a valid row index.
        /// </summary>
        public override void Delete() {
            var fields = DataTable.Rows[CurrentRow];

            if (DataAdapter != null) {
                if (DataAdapter.DeleteCommand == null) {
                    // The delete command is created once and kept on the adapter for later calls.
                    DataAdapter.DeleteCommand = CreateDeleteCommand();
                }

                // Clearing is needed because the command is reused, and it would otherwise collect
                // another set of parameters on each call.
                DataAdapter.DeleteCommand.Parameters.Clear();
                DataAdapter.DeleteCommand.Transaction = ((AdoDbConnection)ActiveConnection).Transaction;
                foreach (DataColumn column in DataTable.PrimaryKey) {
                    var param = DataAdapter.DeleteCommand.CreateParameter();
                    // OLE DB and ODBC bind parameters by position to the "?" placeholders, which
                    // CreateDeleteCommand writes in this PrimaryKey order.
                    param.ParameterName = "@" + column.ColumnName;
                    param.Value = fields[column];
                    DataAdapter.DeleteCommand.Parameters.Add(param);
                }

                // The key values were read into parameters above, before this call, because a
                // deleted row's current values can no longer be read. The adapter update sends
                // only rows in the Deleted state to DeleteCommand.
                fields.Delete();

                DataAdapter.Update(DataSet);
            } else {
                // Without an adapter the row is removed only from memory. AcceptChanges also
                // accepts every other pending edit in the table.
                fields.Delete();
                DataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Example with key columns A and B on table T: DELETE FROM T WHERE A = ? AND B = ?. The
        /// first key column is recognised by reference, so only the later ones get the AND.
        /// </summary>
        protected IDbCommand CreateDeleteCommand() {
            var table = DataSet.Tables[0];
            var tableName = GetTableName(DataSet);
            var command = @"DELETE FROM " + tableName + @" WHERE ";
            foreach (DataColumn column in table.PrimaryKey) {
                if (!ReferenceEquals(column, table.PrimaryKey.First())) {
                    command += @" AND ";
                }

                command += column.ColumnName + @" = ?";
            }

            return CreateCommand(command);
        }

        /// <summary>
        /// Finds the last " FROM " in upper case and takes the text after it, so a source of SELECT
        /// * FROM Orders yields Orders. A source without it, or one that begins with it at index 0,
        /// is returned whole.
        /// </summary>
        private string GetTableName(DataSet dataSet) {
            var name = dataSet.DataSetName;
            var lastIndex = name.ToUpper().LastIndexOf(@" FROM ", StringComparison.Ordinal);
            if (lastIndex > 0) {
                name = name.Substring(lastIndex + @" FROM ".Length);
            }

            return name;
        }

        /// <summary>
        /// Writes every row added or changed since the last Update to the table, then accepts the
        /// changes locally. With no adapter the changes are only local.
        /// </summary>
        public override void Update() {
            if (DataAdapter != null) {
                // Rows are written one command each, in table order. Deleted and Unchanged rows
                // are skipped here.
                foreach (DataRow row in DataTable.Rows) {
                    if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified) {
                        // Each command is disposed after it runs. CreateUpdateCommand reads the
                        // row's state to choose INSERT or UPDATE.
                        using var command = CreateUpdateCommand(row);
                        command.Transaction = ((AdoDbConnection)ActiveConnection).Transaction;
                        command.ExecuteNonQuery();
                    }
                }
            }

            // Accepting turns Added and Modified rows Unchanged and drops their original versions,
            // so the next Update sends only later edits. A failing ExecuteNonQuery throws before
            // this line, which leaves the rows pending.
            DataTable.AcceptChanges();
        }

        /// <summary>
        /// The database numbers auto-increment columns itself, so they are never written. An added
        /// row inserts the other columns that hold a value, so the rest take the table's defaults;
        /// a changed row sets the other columns and is found by its original primary key.
        /// </summary>
        protected IDbCommand CreateUpdateCommand(DataRow row) {
            var added = row.RowState == DataRowState.Added;
            // Example for an added row in table T with an auto-increment Id, Name set and Note
            // null: columns is [Name], which gives INSERT INTO T (Name) VALUES (?).
            var columns = DataTable.Columns.Cast<DataColumn>().Where(column => !column.AutoIncrement && !(added && row.IsNull(column))).ToList();
            // An added row has no original version, so no key parameters are read for it.
            var keys = added ? new DataColumn[0] : DataTable.PrimaryKey;
            var tableName = GetTableName(DataSet);
            // Example for a modified row with primary key Id, where Id is not auto-increment, and
            // a Name column: UPDATE T SET Id = ?, Name = ? WHERE Id = ?, bound to the current Id,
            // current Name and original Id.
            var command = CreateCommand(added
                ? @"INSERT INTO " + tableName + @" (" + string.Join(@", ", columns.Select(column => column.ColumnName)) + @") VALUES (" + string.Join(@", ", columns.Select(column => @"?")) + @")"
                : @"UPDATE " + tableName + @" SET " + string.Join(@", ", columns.Select(column => column.ColumnName + @" = ?")) + @" WHERE " + string.Join(@" AND ", keys.Select(column => column.ColumnName + @" = ?")));
            // The "?" placeholders bind by position: the values first, then the original keys.
            foreach (var (column, version) in columns.Select(column => (column, DataRowVersion.Current)).Concat(keys.Select(column => (column, DataRowVersion.Original)))) {
                // The order of Add is what pairs each value with its placeholder. A null cell is
                // passed as DBNull.
                var param = command.CreateParameter();
                param.ParameterName = "@" + column.ColumnName;
                param.Value = row[column, version];
                command.Parameters.Add(param);
            }

            return command;
        }

        /// <summary>
        /// Rolls back every pending change in the table, not only the current row: added rows are
        /// removed and modified rows get their original values back.
        /// </summary>
        public override void CancelUpdate() {
            DataTable.RejectChanges();
        }
        #endregion

        #endregion

        #region radzProtectedMethods
        /// <summary>
        /// Returns null rather than a default ColumnInfo, so callers can tell a cached entry from
        /// none with an is { } pattern.
        /// </summary>
        protected internal ColumnInfo? GetColumnInfo(int columnIndex) {
            if (m_Columns.ContainsKey(columnIndex)) {
                return m_Columns[columnIndex];
            }

            return null;
        }

        /// <summary>
        /// Throws if the index is already cached, so callers check GetColumnInfo first.
        /// </summary>
        protected internal void AddColumnInfo(int columnIndex, string name, string heading) {
            m_Columns.Add(columnIndex, new ColumnInfo(name, heading));
        }

        /// <summary>
        /// Converts a raw provider value into a Value according to the TYPE entry of the column
        /// properties. DBNull gives a null Value and true. A missing TYPE, or a type with no case
        /// below, gives false with NOTSUPPORTED. A conversion that throws is logged and gives an
        /// error Value together with the exception.
        /// </summary>
        protected internal bool TryConvertDbValue(object columnValue, IReadOnlyDictionary<DbFieldProperty, Value> columnProperties, out Value value, out Exception exception) {
            value = Value.MakeNull();
            exception = null;

            if (Convert.IsDBNull(columnValue)) {
                value = Value.MakeNull();
                return true;
            }

            if (columnProperties.TryGetValue(DbFieldProperty.TYPE, out Value vType) == false) {
                value = Value.MakeError();
                exception = new DatabaseException(DbErrorCode.NOTSUPPORTED);
                return false;
            }
            var dataType = (DBTYPEENUM)(int) vType;
            try {
                switch (dataType) {
                    case DBTYPEENUM.DBTYPE_BOOL:
                        value = new Value(Convert.ToBoolean(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_I2:
                        value = new Value(Convert.ToInt16(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_UI2:
                        value = new Value(Convert.ToUInt16(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_I4:
                        value = new Value(Convert.ToInt32(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_UI4:
                        value = new Value(Convert.ToUInt32(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_I8:
                        value = new Value(Convert.ToInt64(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_UI8:
                        value = new Value(Convert.ToUInt64(columnValue));
                        return true;
                    // Single-precision values are stored as double, the same way as R8.
                    case DBTYPEENUM.DBTYPE_R4:
                        value = new Value(Convert.ToDouble(columnValue, CultureInfo.InvariantCulture));
                        return true;
                    case DBTYPEENUM.DBTYPE_R8:
                        value = new Value(Convert.ToDouble(columnValue, CultureInfo.InvariantCulture));
                        return true;
                    case DBTYPEENUM.DBTYPE_DECIMAL:
                    case DBTYPEENUM.DBTYPE_NUMERIC:
                    case DBTYPEENUM.DBTYPE_VARNUMERIC:
                        // Example: value 1.5 with HASSCALE set and SCALE 2 has a SqlDecimal scale
                        // of 1, which is below 2, so it is formatted with F2 as 1.50 and parsed
                        // back with two decimal places. A value already at or above the scale is
                        // kept as it is.
                        var fValue = Convert.ToDecimal(columnValue);
                        if ((int) columnProperties[DbFieldProperty.HASSCALE] != 0) {
                            var sqlDecimal = new SqlDecimal(fValue);
                            var scale = (int) columnProperties[DbFieldProperty.SCALE];
                            if (sqlDecimal.Scale < scale) {
                                var formatString = "{0:F";
                                formatString += scale.ToString() + "}";
                                value = new Value(Convert.ToDecimal(string.Format(formatString, fValue)), false);
                                return true;
                            }
                        }
                        value = new Value(fValue, false);
                        return true;
                    case DBTYPEENUM.DBTYPE_STR:
                    case DBTYPEENUM.DBTYPE_WSTR:
                    case DBTYPEENUM.DBTYPE_VARSTR:
                    case DBTYPEENUM.DBTYPE_VARWSTR:
                        value = new Value(Convert.ToString(columnValue));
                        return true;
                    case DBTYPEENUM.DBTYPE_DATE:
                    case DBTYPEENUM.DBTYPE_FILETIME:
                    case DBTYPEENUM.DBTYPE_DBDATE:
                    case DBTYPEENUM.DBTYPE_DBTIME:
                    case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                        value = new Value(Convert.ToDateTime(columnValue), DateTimeResult.NotNull);
                        return true;
                    // Types with no case here, such as DBTYPE_EMPTY from an unmatched schema type,
                    // fail with NOTSUPPORTED and a null value.
                    default:
                        value = Value.MakeNull();
                        exception = new DatabaseException(DbErrorCode.NOTSUPPORTED);
                        return false;
                }
            }
            catch (Exception e) {
                // The failure is logged through the connection's logger with the raw value and the
                // type. It then reaches the caller through the out parameters rather than as a
                // thrown exception.
                ActiveConnection.Logger.Error(e,
                    FormattableStringFactory.Create(
                        "'{0}' failed for column value '{1}' of type '{2}'.", "TryConvertDbValue", columnValue,
                        dataType));
                value = Value.MakeError();
                exception = e;
                return false;
            }
        }
        #endregion
    }
}
