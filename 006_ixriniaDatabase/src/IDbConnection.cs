/*
 * Defines the contract for one database connection: its settings and state, connecting and
 * disconnecting with sync and async forms, opening record sets and schema queries, and transaction
 * calls that return an int. Being IDisposable, an implementation is released through Dispose as
 * well as Disconnect.
 */
using ixrinia.Fields;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Database
{
    public interface IDbConnection : System.IDisposable
    {
        string ConnectionString { get; }
        DbIsolationLevel IsolationLevel { get; }
        DbMode Mode { get; }
        string Provider { get;  }
        DBServerType Server { get; }
        ConnectionState State { get; }
        int TransactionLevel { get; }

        void Connect();
        Task ConnectAsync(CancellationToken cancellationToken);
        void Disconnect();

        /// <summary>
        /// Cursor, lock and command options come in as plain ints; OpenAsync lets each default to
        /// 0.
        /// </summary>
        IDbRecordSet Open(string name, string source, int iCursorLocation, int iCursorType, int iLockType, int iCommandType);
        Task<IDbRecordSet> OpenAsync(string name, string source, CancellationToken cancellationToken, int iCursorLocation = 0, int iCursorType = 0, int iLockType = 0, int iCommandType = 0);
        IDbRecordSet OpenSchema(SchemaQueryType queryType);

        int BeginTransaction();
        int CommitTransaction();
        int RollbackTransaction();
    }
}
