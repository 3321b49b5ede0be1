/*
 * Lends out a pooled DbConnection behind IDbConnection. Every member goes to the wrapped
 * connection through ValidateDbConnection, which throws ObjectDisposedException once the
 * connection has been given back. Disconnect, also reached through Dispose, closes the
 * connection's record sets, hands the connection to the pool callback and drops the reference. It
 * never calls the connection's own Disconnect, so the connection can be reused while still open.
 * Connect and ConnectAsync only connect when the wrapped connection is Closed.
 */
using System.Data;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Fields;

namespace ixrinia.Database
{
    public class PooledDbConnectionProxy : IDbConnection
    {
        /// <summary>
        /// Null after Disconnect; this null is what makes every later call throw.
        /// </summary>
        private DbConnection DbConnection { get; set; }

        /// <summary>
        /// Receives the connection when the proxy gives it back.
        /// </summary>
        private PoolDbConnectionDelegate PoolDbConnectionCallback { get; }

        public PooledDbConnectionProxy(
            DbConnection dbConnection,
            PoolDbConnectionDelegate poolDbConnectionCallback)
        {
            DbConnection = dbConnection;
            PoolDbConnectionCallback = poolDbConnectionCallback;
        }

        /// <summary>
        /// Dispose is Disconnect, so disposing again, or after Disconnect, does nothing.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
        public string ConnectionString => ValidateDbConnection().ConnectionString;

        public DbIsolationLevel IsolationLevel => ValidateDbConnection().IsolationLevel;

        public DbMode Mode => ValidateDbConnection().Mode;

        public string Provider => ValidateDbConnection().Provider;

        public DBServerType Server => ValidateDbConnection().Server;

        public ConnectionState State => ValidateDbConnection().State;

        public int TransactionLevel => ValidateDbConnection().TransactionLevel;

        public void Connect()
        {
            var dbConnection = ValidateDbConnection();
            // An already open pooled connection is used as it is; any state other than Closed
            // skips the connect.
            if (dbConnection.State == ConnectionState.Closed)
            {
                dbConnection.Connect();
            }
        }
        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            var dbConnection = ValidateDbConnection();
            if (dbConnection.State == ConnectionState.Closed)
            {
                await dbConnection.ConnectAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        public void Disconnect()
        {
            // Record sets are closed before the callback runs. The reference is cleared only after
            // the callback returns, so a callback that throws leaves the proxy still holding the
            // connection.
            if (DbConnection != null)
            {
                DbConnection.CloseRecordSets();
                PoolDbConnectionCallback(DbConnection);
                DbConnection = null;
            }
        }
        public IDbRecordSet Open(string name, string source, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            var dbConnection = ValidateDbConnection();
            return dbConnection.Open(name, source, iCursorLocation, iCursorType, iLockType, iCommandType);
        }
        public Task<IDbRecordSet> OpenAsync(string name, string source, CancellationToken cancellationToken, int iCursorLocation = 0, int iCursorType = 0, int iLockType = 0, int iCommandType = 0)
        {
            var dbConnection = ValidateDbConnection();
            return dbConnection.OpenAsync(name, source, cancellationToken, iCursorLocation, iCursorType, iLockType, iCommandType);
        }

        public IDbRecordSet OpenSchema(SchemaQueryType queryType)
        {
            var dbConnection = ValidateDbConnection();
            return dbConnection.OpenSchema(queryType);
        }
        public int BeginTransaction()
        {
            return ValidateDbConnection().BeginTransaction();
        }
        public int CommitTransaction()
        {
            return ValidateDbConnection().CommitTransaction();
        }
        public int RollbackTransaction()
        {
            return ValidateDbConnection().RollbackTransaction();
        }

        private DbConnection ValidateDbConnection()
        {
            // The exception's object name is the property name, DbConnection.
            return DbConnection ?? throw new System.ObjectDisposedException(nameof(DbConnection));
        }
    }
}
