using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;
using Microsoft.Win32;


namespace ixrinia.Database
{
    /// <summary>
    /// ODBC connection that opens the connection string as given first, then retries by driver name
    /// looked up from the DSN in the registry. It holds at most one open connection and one
    /// transaction at a time.
    /// </summary>
    public class AdoOdbcDbConnection : AdoDbConnection
    {
        // We only maintain one real connection or transaction and that's  
        // the "default" one.

        // Use ODBC for connections.

        private OdbcConnection m_OdbcConnection;
        private OdbcTransaction m_OdbcTransaction;
        private readonly Exception m_InnerException;

        protected internal override IDbTransaction Transaction => m_OdbcTransaction;

        // Override Properties from AdoDbConnection

        public override ConnectionState State
        {
            get { return m_OdbcConnection?.State ?? ConnectionState.Closed; }
        }

        // Implementation

        internal AdoOdbcDbConnection(string connectionString, ILoggerFactory loggerFactory, Exception innerException)
              : base(connectionString, loggerFactory)
        {
            // Kept so its message can lead any later connection failure; it is read without a null
            // check, so a null value turns a connect failure into a NullReferenceException.
            m_InnerException = innerException;
        }

        protected override void InnerConnect()
        {
            OdbcConnectionStringBuilder odbcBuilder = CreateOdbcConnectionStringBuilder(ConnectionString);

            try
            {
                m_OdbcConnection = new OdbcConnection(odbcBuilder.ConnectionString);
                m_OdbcConnection.Open();
            }
            catch (Exception ex)
            {
                // Only reached when the first open fails. If the registry has no driver for the
                // DSN, this throws and the second attempt never runs.
                odbcBuilder.Driver = ResolveDatabaseDriver(odbcBuilder, ex);

                // Remove the DSN name and translate parameters.
                // These should not be defined when connection by Driver only!
                odbcBuilder.Remove("DSN");
                // The retry connects by driver alone, so the DSN and the TRANSLATE key that the
                // builder always adds must both be removed first.
                odbcBuilder.Remove("TRANSLATE");

                try
                {
                    m_OdbcConnection = new OdbcConnection(odbcBuilder.ConnectionString);
                    m_OdbcConnection.Open();
                }
                catch (Exception ex2)
                {
                    // Given we want to throw an error for connection failure we will use the parent error and message
                    var message = string.Join(Environment.NewLine, m_InnerException.Message, $"Failed to connect via ODBC as an alternative: {ex2.Message}");
                    // The error message combines the inner exception with the second failure, so
                    // the first failure's own text is never shown.
                    throw new DatabaseException(DbErrorCode._ERROR, message);
                }
            }
        }

        public override async Task ConnectAsync(CancellationToken cancellationToken)
        {
            OdbcConnectionStringBuilder odbcBuilder = CreateOdbcConnectionStringBuilder(ConnectionString);

            try
            {
                m_OdbcConnection = new OdbcConnection(odbcBuilder.ConnectionString);
                // The open is awaited here, so a failure inside it also reaches the driver
                // fallback below, as in InnerConnect.
                await m_OdbcConnection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                odbcBuilder.Driver = ResolveDatabaseDriver(odbcBuilder, ex);

                // Remove the DSN name and translate parameters.
                // These should not be defined when connection by Driver only!
                odbcBuilder.Remove("DSN");
                odbcBuilder.Remove("TRANSLATE");

                try
                {
                    m_OdbcConnection = new OdbcConnection(odbcBuilder.ConnectionString);
                    await m_OdbcConnection.OpenAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex2)
                {
                    // Given we want to throw an error for connection failure we will use the parent error and message
                    var message = string.Join(Environment.NewLine, m_InnerException.Message, $"Failed to connect via ODBC as an alternative: {ex2.Message}");
                    throw new DatabaseException(DbErrorCode._ERROR, message);
                }
            }
        }

        /// <summary>
        /// Attempts to resolve the ODBC driver to use.
        /// </summary>
        /// <param name="builder">
        /// The connection string builder specifying the connection information. 
        /// </param>
        /// <param name="odbcException">
        /// The base exception thrown in an attempt to connect to the ODBC data source.
        /// This will be used as a base for an additional exception that will be thrown 
        /// if the driver cannot be found.
        /// </param>
        /// <returns>
        /// A string containing the ODBC driver to use.
        /// </returns>
        private string ResolveDatabaseDriver(OdbcConnectionStringBuilder builder, Exception odbcException)
        {
            // Microsoft has released a generic ODBC "driver only" connection
            // parameter that does not resolve in all situations.  We try to
            // resolve it to a specific driver locale to provide the
            // functionality consistently.

            string driver = GetODBCDriverFromDataSource(builder.Dsn);
            // Given we want to throw an error for resolution failure we will use the parent error and message
            if (driver == null)
            {
                // Built the same way as the connect failure message, so callers see one format
                // whether the driver lookup failed or the retry did.
                var message = string.Join(Environment.NewLine, m_InnerException.Message, $"Failed to connect via ODBC as an alternative: {odbcException.Message}");
                throw new DatabaseException(DbErrorCode._ERROR, message);
            }

            return driver;
        }

        /// <summary>
        /// Attempts to resolve the driver based on the given data source name (DSN).
        /// </summary>
        /// <param name="dataSource">
        /// The name of the data source from which to pull the associated driver.
        /// </param>
        /// <returns>
        /// A string containing the resolved data source driver if successful. 
        /// Otherwise, a null.
        /// </returns>
        private string GetODBCDriverFromDataSource(string dataSource)
        {
            const string dataSourceKey = @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources";

            string driver = null;
            // Only HKLM is read, so a DSN defined only under the user's hive resolves to null. Its
            // value is the driver name registered for that DSN.
            using (RegistryKey key = Registry.LocalMachine)
            {
                using (var odbcKey = key.OpenSubKey(dataSourceKey))
                {
                    if (odbcKey != null)
                    {
                        driver = (string)odbcKey.GetValue(dataSource);
                    }
                }
            }

            return driver;
        }

        public static OdbcConnectionStringBuilder CreateOdbcConnectionStringBuilder(string connectionString)
        {
            var builder = new OdbcConnectionStringBuilder();

            // Each key is found with a case-sensitive substring search and must be followed by "="
            // and end with ";". A closing ";" is added so that the value in last place ends too.
            connectionString += ";";
            int pos = connectionString.IndexOf("Password", StringComparison.Ordinal);
            // The standard ODBC key PWD gives the password as well.
            if (pos < 0) pos = connectionString.IndexOf("PWD", StringComparison.Ordinal);
            int sub = pos < 0 ? -1 : connectionString.IndexOf("=", pos, StringComparison.Ordinal);
            int end = sub < 0 ? -1 : connectionString.IndexOf(";", sub, StringComparison.Ordinal);
            if (end >= 0)
            {
                // Add Password value.
                builder.Add("Password", connectionString.Substring(sub + 1, end - (sub + 1)));
            }

            // Add username if supplied
            pos = connectionString.IndexOf("UID", StringComparison.Ordinal);
            sub = pos < 0 ? -1 : connectionString.IndexOf("=", pos, StringComparison.Ordinal);
            end = sub < 0 ? -1 : connectionString.IndexOf(";", sub, StringComparison.Ordinal);
            if (end >= 0)
            {
                builder.Add("UID", connectionString.Substring(sub + 1, end - (sub + 1)));
            }

            // Add DSN if supplied
            pos = connectionString.IndexOf("DSN", StringComparison.Ordinal);
            sub = pos < 0 ? -1 : connectionString.IndexOf("=", pos, StringComparison.Ordinal);
            end = sub < 0 ? -1 : connectionString.IndexOf(";", sub, StringComparison.Ordinal);
            if (end >= 0)
            {
                builder.Add("DSN", connectionString.Substring(sub + 1, end - (sub + 1)));
            }

            // Add Dbq if supplied
            pos = connectionString.IndexOf("DBQ", StringComparison.Ordinal);
            sub = pos < 0 ? -1 : connectionString.IndexOf("=", pos, StringComparison.Ordinal);
            end = sub < 0 ? -1 : connectionString.IndexOf(";", sub, StringComparison.Ordinal);
            if (end >= 0)
            {
                // Document the value of the Data Source Property as the ODBC connection object
                // requires and absolute directory path and not just current.
                var dataSource = connectionString.Substring(sub + 1, end - (sub + 1));
                // The ODBC connection needs an absolute path, so a relative DBQ is resolved
                // against the current directory.
                builder.Add("Dbq", ResolveDataSourcePath(dataSource));
            }

            // Add driver name.
            pos = connectionString.IndexOf("Provider", StringComparison.Ordinal);
            sub = pos < 0 ? -1 : connectionString.IndexOf("=", pos, StringComparison.Ordinal);
            end = sub < 0 ? -1 : connectionString.IndexOf(";", sub, StringComparison.Ordinal);
            if (end >= 0)
            {
                // The OLE DB style Provider value is passed on as the ODBC Driver.
                builder.Add("Driver", connectionString.Substring(sub + 1, end - (sub + 1)));
            }

            // Add translate character set if this is not specified.
            builder.Add("TRANSLATE", "1");

            return builder;
        }

        protected override void InnerDisconnect()
        {
            try
            {
                if (m_OdbcConnection != null && m_OdbcConnection.State == ConnectionState.Open)
                    m_OdbcConnection.Close();
                // Set to null even when the connection was not open, so a closed connection is
                // discarded as well. A pending transaction ends with its connection.
                m_OdbcConnection = null;
                m_OdbcTransaction = null;
            }
            catch (Exception e)
            {
                throw new DatabaseException(DbErrorCode._ERROR, e.Message);
            }
        }

        protected internal override DbRecordSet InnerOpen(string dataSource, int iCursorLocation, int iCursorType,
              int iLockType, int iCommandType)
        {
            base.InnerOpen(dataSource, iCursorLocation, iCursorType, iLockType, iCommandType);

            try
            {
                // A lone table name becomes "SELECT * FROM name", as on the OLE DB path.
                dataSource = AdoOleDbConnection.ResolveDataSource(dataSource);
                var command = new OdbcCommand(dataSource, m_OdbcConnection, m_OdbcTransaction);
                // The reader is used only for its schema. The rows are loaded later through the
                // adapter built below.
                using (var schemaReader = command.ExecuteReader())
                {
                    var schemaTable = schemaReader.GetSchemaTable() ?? throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
                    return CreateDbRecordSet(dataSource, schemaTable);
                }
            }
            catch (Exception ex)
            {
                throw new DatabaseException(DbErrorCode._ERROR, ex.Message);
            }
        }

        protected internal override async Task<DbRecordSet> InnerOpenAsync(string dataSource, CancellationToken cancellationToken, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            try
            {
                // A lone table name becomes "SELECT * FROM name", as on the OLE DB path.
                dataSource = AdoOleDbConnection.ResolveDataSource(dataSource);
                var command = new OdbcCommand(dataSource, m_OdbcConnection, m_OdbcTransaction);
                using (var schemaReader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                {
                    var schemaTable = schemaReader.GetSchemaTable()
                        ?? throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
                    return CreateDbRecordSet(dataSource, schemaTable);
                }
            }
            catch (Exception ex)
            {
                throw new DatabaseException(DbErrorCode._ERROR, ex.Message);
            }
        }

        private DbRecordSet CreateDbRecordSet(string dataSource, DataTable schemaTable)
        {
            var source = dataSource;
            var adapter = new OdbcDataAdapter(new OdbcCommand(source, m_OdbcConnection));
            return new AdoOdbcDbRecordSet(this, source, adapter, schemaTable);
        }

        public override int BeginTransaction()
        {
            var isoLevel = DetermineIsolationLevel();
            // A nested call joins the running transaction and still returns 0. One commit or
            // rollback then ends it for every caller.
            if (m_OdbcTransaction == null)
            {
                // Only start a new transaction if none is in progress.
                m_OdbcTransaction = m_OdbcConnection.BeginTransaction(isoLevel);
            }
            return 0;
        }

        public override int CommitTransaction()
        {
            if (m_OdbcTransaction != null)
            {
                m_OdbcTransaction.Commit();

                // indicate that we can now start new transactions.
                m_OdbcTransaction = null;
            }
            return 0;
        }

        public override int RollbackTransaction()
        {
            if (m_OdbcTransaction != null)
            {
                m_OdbcTransaction.Rollback();

                // indicate that we can now start new transactions.
                m_OdbcTransaction = null;
            }
            return 0;
        }

        private class AdoOdbcDbRecordSet : AdoDbRecordSet
        {
            public AdoOdbcDbRecordSet(AdoDbConnection connection, string source, IDbDataAdapter adapter, DataTable schema) : base(connection, source, adapter, schema) { }

            protected override IDbCommand CreateCommand(string command)
            {
                // A new command is bound to whichever ODBC connection the owner holds right now,
                // so it is null after a disconnect.
                return new OdbcCommand(command, ((AdoOdbcDbConnection)ActiveConnection).m_OdbcConnection);
            }
        }

    }
}
