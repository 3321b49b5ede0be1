/*
 * Defines the provider-independent base for a database connection. Subclasses supply the Inner*
 * hooks, the transaction methods and ConnectInfo, and the public methods wrap those hooks with
 * timing logs and record-set tracking. Every record set opened through Open, OpenAsync or
 * OpenSchema is remembered, so Disconnect can close the ones still reachable before the provider
 * link is torn down. Dispose runs that same Disconnect, and the finalizer path skips it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Database
{
    public abstract class DbConnection : IDbConnection, IDisposable
    {
        /// <summary>
        /// Selector codes handed to the provider's ConnectInfo; each property below casts the
        /// returned object to its own type, so a provider returning another type raises
        /// InvalidCastException.
        /// </summary>
        private const int IsolationLevelInfo = 4;
        private const int ModeInfo = 5;
        private const int ProviderInfo = 7;
        private const int TransactionLevelInfo = 19;

        /// <summary>
        /// Each entry's Target is null-checked before use in CloseRecordSets, so entries whose
        /// record set is gone are skipped rather than failing.
        /// </summary>
        private readonly List<ixrinia.Utilities.WeakReference<DbRecordSet>> m_RecordSets = new List<ixrinia.Utilities.WeakReference<DbRecordSet>>();

        protected DbConnection(string connectionString, ILoggerFactory loggerFactory)
        {
            // A null connection string is rejected here because the factory's pool and the log
            // lines key on it.
            ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.Provider);
        }

       /// <summary>
       /// The finalizer passes false, so Dispose(bool) returns at once without disconnecting or
       /// logging.
       /// </summary>
       ~DbConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns whether the specified provider type is installed
        /// </summary>
        /// <param name="providerType">The requested provider type</param>
        public static bool IsInstalled(DBServerType providerType)
        {
            // Only SERVER and FILESHARE report as installed; any other value, including undefined
            // enum values, yields false.
            return providerType switch
            {
                DBServerType.SERVER    => true,
                DBServerType.FILESHARE => true,
                _                      => false
            };
        }

        /// <summary>
        /// True only when State carries the Open flag; Closed (zero) is excluded explicitly.
        /// DbConnectionFactory relies on this to decide whether a connection may be pooled or
        /// reused.
        /// </summary>
        public virtual bool IsConnectedRemotely => State != ConnectionState.Closed && State.HasFlag(ConnectionState.Open);

        /// <summary>
        /// Gets the current connection state. This can be one of the following values: Closed or Open
        /// </summary>
        public abstract ConnectionState State { get; }

        /// <summary>
        /// Returns the connection string for this connection
        /// </summary>
        public string ConnectionString { get; }

        /// <summary>
        /// Gets the DDM server type for this connection
        /// </summary>
        public abstract DBServerType Server { get; }

        public DbIsolationLevel IsolationLevel => (DbIsolationLevel)ConnectInfo(IsolationLevelInfo);

        public DbMode Mode => (DbMode)ConnectInfo(ModeInfo);

        /// <summary>
        /// Gets the provider name of this connection
        /// </summary>
        public string Provider => (string)ConnectInfo(ProviderInfo);

        public int TransactionLevel => (int)ConnectInfo(TransactionLevelInfo);

        public ConnectType Type => ConnectType.SQLDirect;

        /// <summary>
        /// Connects to the server.
        /// </summary>
        public void Connect()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // If InnerConnect throws, the exception propagates and no timing line is logged.
            InnerConnect();
            var parameters = new ConnectionParameters(ConnectionString);
            // The connection string is re-parsed and formatted with the "Password" argument
            // instead of being logged raw.
            Logger.Info($"DbConnection.Connect({parameters.ToString("Password")}) '{stopWatch.ElapsedMilliseconds}' elpased.");
        }

        public virtual Task ConnectAsync(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public IDbRecordSet Open(string name, string source, int iCursorLocation = 0, int iCursorType = 0, int iLockType = 0, int iCommandType = 0)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var recordSet = InnerOpen(source, iCursorLocation, iCursorType, iLockType, iCommandType);
            Logger.Info($"DbConnection.Open({source}) '{stopWatch.ElapsedMilliseconds}' elpased.");

            // Registration happens after InnerOpen succeeds, so a failed open leaves nothing to
            // close later.
            m_RecordSets.Add(new ixrinia.Utilities.WeakReference<DbRecordSet>(recordSet));
            return recordSet;
        }
        IDbRecordSet IDbConnection.Open(string name, string source, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            return Open(name, source, iCursorLocation, iCursorType, iLockType, 0);
        }

        public async Task<IDbRecordSet> OpenAsync(string name, string source, CancellationToken cancellationToken, int iCursorLocation = 0, int iCursorType = 0, int iLockType = 0, int iCommandType = 0)
        {
            var recordSet = await InnerOpenAsync(source, cancellationToken, iCursorLocation, iCursorType, iLockType, iCommandType).ConfigureAwait(false);

            m_RecordSets.Add(new ixrinia.Utilities.WeakReference<DbRecordSet>(recordSet));
            return recordSet;
        }

        protected internal virtual Task<DbRecordSet> InnerOpenAsync(string source, CancellationToken cancellationToken, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            throw new NotImplementedException();
        }

        public IDbRecordSet OpenSchema(SchemaQueryType queryType)
        {
            var recordSet = InnerOpenSchema(queryType);
            m_RecordSets.Add(new ixrinia.Utilities.WeakReference<DbRecordSet>(recordSet));
            return recordSet;
        }

        public void Disconnect()
        {
            // Record sets are closed before InnerDisconnect so they are shut down while the
            // underlying connection still exists.
            CloseRecordSets();
            InnerDisconnect();
        }

        internal void CloseRecordSets()
        {
            foreach (var recordSet in m_RecordSets)
            {
                // The list is never emptied, so a later Disconnect calls Close again on every
                // record set still alive.
                recordSet.Target?.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispose)
        {
            // False means the call came from the finalizer, where other managed objects such as
            // Logger may already be finalized.
            if (!dispose)
            {
                return;
            }

            // Errors from Disconnect are logged and swallowed so Dispose never throws, for example
            // inside a using block that is already unwinding.
            try
            {
                Disconnect();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Exception in 'DbConnection.Dispose': {exception.Message}. ");
            }
        }

        protected abstract void InnerConnect();

        /// <summary>
        /// Receives one of the selector constants above and returns a boxed value whose type must
        /// match the cast in the corresponding property.
        /// </summary>
        protected internal abstract object ConnectInfo(int info);

        protected internal abstract DbRecordSet InnerOpen(string source, int iCursorLocation, int iCursorType, int iLockType, int iCommandType);

        protected abstract DbRecordSet InnerOpenSchema(SchemaQueryType queryType);

        public abstract int BeginTransaction();

        public abstract int CommitTransaction();

        public abstract int RollbackTransaction();

        protected abstract void InnerDisconnect();

        protected internal ILogger Logger { get; }
    }

}
