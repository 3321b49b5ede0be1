using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Database {
    /// <summary>
    /// OLE DB connection. It is built in the constructor, so Connect only opens it; after a
    /// disconnect Connect builds it again from the same connection string.
    /// </summary>
    public class AdoOleDbConnection : AdoDbConnection {
        // We only maintain one real connection or transaction and that's  
        // the "default" one.


        private OleDbConnection m_OleDbConnection;
        private OleDbTransaction m_OleDbTransaction;
        private readonly string m_OleDbConnectionString;

        protected internal override IDbTransaction Transaction => m_OleDbTransaction;

        public override ConnectionState State {
            get { return m_OleDbConnection?.State ?? ConnectionState.Closed; }
        }

        private const string ModeKey = "Mode";
        private const string Symtrax = "Symtrax";
        /// <summary>
        /// Symtrax providers get their own load path throughout this class.
        /// </summary>
        internal bool IsSymtraxDriver => m_OleDbConnection?.Provider.Contains(Symtrax) ?? false;

        public AdoOleDbConnection(string connectString, ILoggerFactory loggerFactory) : base(connectString, loggerFactory) {
            var oleDBbuilder = new OleDbConnectionStringBuilder(connectString);
            // Mode values written as names are turned into the numeric form before the connection
            // object is created.
            ConvertModeValue(oleDBbuilder);

            // Document the value of the Data Source Property as the OLE connection object
            // requires and absolute directory path and not just current.
            oleDBbuilder.DataSource = ResolveDataSourcePath(oleDBbuilder.DataSource);
            m_OleDbConnectionString = oleDBbuilder.ConnectionString;
            m_OleDbConnection = new OleDbConnection(m_OleDbConnectionString);
        }

        protected override void InnerConnect() {
            m_OleDbConnection ??= new OleDbConnection(m_OleDbConnectionString);
            m_OleDbConnection.Open();
        }

        public override Task ConnectAsync(CancellationToken cancellationToken) {
            m_OleDbConnection ??= new OleDbConnection(m_OleDbConnectionString);
            return m_OleDbConnection.OpenAsync(cancellationToken);
        }

        protected override void InnerDisconnect() {
            try {
                if (m_OleDbConnection != null && m_OleDbConnection.State == ConnectionState.Open)
                    m_OleDbConnection.Close();
                m_OleDbConnection = null;
                m_OleDbTransaction = null;
            }
            catch (Exception e) {
                throw new DatabaseException(DbErrorCode._ERROR, e.Message);
            }
        }

        protected internal override DbRecordSet InnerOpen(string dataSource, int iCursorLocation, int iCursorType,
              int iLockType, int iCommandType) {
            base.InnerOpen(dataSource, iCursorLocation, iCursorType, iLockType, iCommandType);

            try {
                dataSource = ResolveDataSource(dataSource);

                // A Symtrax provider skips the KeyInfo schema read, and its rows are filled into a
                // DataSet instead.
                if (IsSymtraxDriver) {
                    return CreateSymtraxDbRecordSet(dataSource);
                }

                var command = new OleDbCommand(dataSource, m_OleDbConnection, m_OleDbTransaction);
                using (var schemaReader = command.ExecuteReader(CommandBehavior.KeyInfo)) {
                    // One row is read so the provider exposes key and schema info. The rows
                    // themselves are fetched again later by the adapter.
                    schemaReader.Read();
                    return CreateDbRecordSet(dataSource, schemaReader);
                }
            }
            catch (Exception ex) {
                throw new DatabaseException(DbErrorCode._ERROR, ex.Message);
            }
        }

        protected internal override async Task<DbRecordSet> InnerOpenAsync(string dataSource, CancellationToken cancellationToken,
            int iCursorLocation, int iCursorType, int iLockType, int iCommandType) {
            try {
                dataSource = ResolveDataSource(dataSource);
                if (IsSymtraxDriver) {
                    return await Task.Run(() => CreateSymtraxDbRecordSet(dataSource), cancellationToken).ConfigureAwait(false);
                }

                var command = new OleDbCommand(dataSource, m_OleDbConnection, m_OleDbTransaction);
                using (var schemaReader = await command.ExecuteReaderAsync(CommandBehavior.KeyInfo, cancellationToken).ConfigureAwait(false)) {
                    await schemaReader.ReadAsync(cancellationToken).ConfigureAwait(false);
                    return CreateDbRecordSet(dataSource, schemaReader);
                }
            }
            catch (Exception ex) {
                throw new DatabaseException(DbErrorCode._ERROR, ex.Message);
            }
        }

        private DbRecordSet CreateDbRecordSet(string dataSource, System.Data.Common.DbDataReader schemaReader) {
            var schemaTable = schemaReader.GetSchemaTable()
                ?? throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            var adapter = new OleDbDataAdapter(new OleDbCommand(dataSource, m_OleDbConnection)) {
                MissingSchemaAction = MissingSchemaAction.AddWithKey
            };
            return new AdoOleDbRecordSet(this, dataSource, adapter, schemaTable);
        }

        private DbRecordSet CreateSymtraxDbRecordSet(string dataSource) {
            var adapter = new OleDbDataAdapter(new OleDbCommand(dataSource, m_OleDbConnection, m_OleDbTransaction)) {
                MissingSchemaAction =
                    MissingSchemaAction.Add
            };
            var symtaxDataRecordset = new AdoOleDbRecordSet(this, dataSource, adapter, null);
            // This only fills when the provider is not Symtrax, the reverse of what the name says.
            symtaxDataRecordset.LoadRecordsForSymtrax();
            return symtaxDataRecordset;
        }

        internal static string ResolveDataSource(string dataSource) {
            // If there is no space in the data source sequence we assume it is the table
            if (Regex.Matches(dataSource, @"[\S]+").Count == 1) {
                dataSource = $"SELECT * FROM {dataSource}";
            }

            return dataSource;
        }

        protected override DbRecordSet InnerOpenSchema(SchemaQueryType queryType) {
            if (queryType != SchemaQueryType.Tables)
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

            var tableSchema = m_OleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                  new object[] { null, null, null, "TABLE" });
            return new AdoOleDbRecordSet(this, "TABLES", tableSchema);
        }

        public override int BeginTransaction() {
            var isoLevel = DetermineIsolationLevel();
            if (m_OleDbTransaction == null) {
                // Only start a new transaction if none is in progress.
                m_OleDbTransaction = m_OleDbConnection.BeginTransaction(isoLevel);
            }
            return 0;
        }

        public override int CommitTransaction() {
            if (m_OleDbTransaction != null) {
                m_OleDbTransaction.Commit();

                // indicate that we can now start new transactions.
                m_OleDbTransaction = null;
            }
            return 0;
        }

        public override int RollbackTransaction() {
            if (m_OleDbTransaction != null) {
                m_OleDbTransaction.Rollback();

                // indicate that we can now start new transactions.
                m_OleDbTransaction = null;
            }
            return 0;
        }

        private void ConvertModeValue(OleDbConnectionStringBuilder oleDBbuilder) {
            if (oleDBbuilder.ContainsKey(ModeKey)) {
                var newmode = 0;
                oleDBbuilder.TryGetValue(ModeKey, out var field);

                if (field == null) return;

                var modeValue = field.ToString();
                if (int.TryParse(modeValue, out _)) return;
                var values = Enum.GetValues(typeof(ModeType));
                // Reversed so later enum members are matched first. Their display names must be
                // removed before shorter names they contain are tried. For example, matching
                // "ReadWrite" first keeps "Read" from matching inside it.
                Array.Reverse(values);

                foreach (var value in values) {
                    var memInfo = value.GetType().GetMember(value.ToString());
                    var displayAttribute = memInfo.First().GetCustomAttribute<DisplayAttribute>();
                    // This throws if a ModeType member has no Display attribute.
                    if (modeValue?.Contains(displayAttribute.Name) != true) continue;

                    newmode |= (int)value;
                    // remove it to allow other options like Read, Write to be added
                    modeValue = modeValue.Replace(displayAttribute.Name, "");
                }

                oleDBbuilder.Remove(ModeKey);
                // Any text that matches no display name is dropped and gives 0 for those bits.
                oleDBbuilder.Add(ModeKey, newmode.ToString());
            }

        }
        /// <summary>
        /// Class inherits from AdoClasses 
        /// </summary>
        private class AdoOleDbRecordSet : AdoDbRecordSet {
            private new AdoOleDbConnection ActiveConnection => (AdoOleDbConnection)base.ActiveConnection;

            public AdoOleDbRecordSet(AdoDbConnection connection, string source, IDbDataAdapter adapter,
                DataTable schema) : base(connection, source, adapter, schema) { }
            public AdoOleDbRecordSet(AdoDbConnection connection, string source, DataTable dataTable)
                : base(connection, source, dataTable) { }

            protected override IDbCommand CreateCommand(string command) {
                return new OleDbCommand(command, ActiveConnection.m_OleDbConnection);
            }


            /// <summary>
            /// Enumerates a DataReader and calls back the passed loadRowFunction delegate for each row.
            /// If a cancellation request is detected, returns immediately with no further loads.
            /// This function is designed to allow synchronous load operations to be performed in a
            /// cancelable and ultimately asynchronous manner. The value of splitting this function out
            /// from the asynchronous InnerLoadAsync is that it provides a common implementation for both
            /// operations.
            /// </summary>
            /// <param name="loadRowCallback"></param>
            /// <param name="cancelationToken"></param>
            protected override void InnerLoad(LoadRowDelegate loadRowCallback, CancellationToken cancelationToken) {
                /*
                 * Only use the basic loading process if Symtrax driver is not detected, as the Symtrax
                 * driver is too great an exception to these base class assumptions.
                 */
                if (ActiveConnection.IsSymtraxDriver) {
                    // The Symtrax path reads rows already held in the DataTable, not a live
                    // reader.
                    if (DataSet.Tables.Count <= 0) return;

                    var rowComparator = DataTable.Rows.GetEnumerator();
                    var rowIndex = 0;
                    while ((!cancelationToken.IsCancellationRequested) && rowComparator.MoveNext()) {
                        // A row of an unexpected type ends the load, and the rows before it stay
                        // delivered.
                        if (!(rowComparator.Current is DataRow tableRow))
                            break;

                        // Columns and values are paired by position. A value that fails to convert
                        // becomes an error value, so the row load goes on.
                        var readerValues = Enumerable.Zip(DataTable.Columns.Cast<DataColumn>(), tableRow.ItemArray,
                                (column, fieldValue) =>
                                    TryConvertDbValue(fieldValue, GetColumnProperties(column.Ordinal), out var newValue, out _)
                                        ? new KeyValuePair<string, ixrinia.Objects.Value>(column.ColumnName, newValue)
                                        : new KeyValuePair<string, ixrinia.Objects.Value>(column.ColumnName,
                                            ixrinia.Objects.Value.MakeError()))
                            .ToList();

                        loadRowCallback.Invoke(rowIndex, readerValues);
                        ++rowIndex;
                    }
                }
                else {
                    base.InnerLoad(loadRowCallback, cancelationToken);
                }
            }

            public void LoadRecordsForSymtrax() {
                //only use the method below if the Symtrax driver is not detected as its exceptions
                //to what is used in the base class
                if (ActiveConnection.Provider.Contains(Symtrax) != true)
                    DataAdapter.Fill(DataSet);
            }
        }
    }



}
