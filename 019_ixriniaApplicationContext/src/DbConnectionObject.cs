/*
 * Wraps a factory-created database connection as a scriptable object. Its properties read from
 * that connection, and Open, the transaction calls and Disconnect pass through to it after
 * emptying the response list. Recordsets opened with a non-blank name are registered in the
 * optional global object collection, where Close and Disconnect later find them to close, dispose
 * and remove them. Disconnect refuses to run while a transaction is open, and Dispose relies on
 * Disconnect to release the recordsets tied to this instance before the underlying connection is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ixrinia.Communications;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents a database connection object.
    /// </summary>
    [ObjectClass(ObjectClass.OC_DBCONNECTION)]
    [DisplayName("DB Connection")]
    public class DbConnectionObject : IDisposable
    {
        /// <summary>
        /// Created once by the factory in the constructor; every property and operation below reads
        /// from or forwards to it.
        /// </summary>
        private readonly IDbConnection m_DbConnection;
        /// <summary>
        /// May be null; then opened recordsets are not registered, Disconnect skips the recordset
        /// sweep, and Close does nothing.
        /// </summary>
        private readonly IGlobalObjectCollection m_Globals;
        private readonly string m_Name;
        /// <summary>
        /// Exposed as is through Response; emptied at the start of Open, the transaction calls and
        /// Disconnect.
        /// </summary>
        private readonly List<object> m_Responses = new List<object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DbConnectionObject"/> class with the specified name, 
        /// database server type, connection string, database connection factory, and global object collection.
        /// </summary>        
        public DbConnectionObject(string name, DBServerType type, string connectionString, IDbConnectionFactory dbConnectionFactory, IGlobalObjectCollection globals = null)
        {
            m_Name = name;
            m_Globals = globals;
            // The constructor only creates the connection; connecting is left to Connect.
            m_DbConnection = dbConnectionFactory.Create(type, connectionString);
            ConnectionString = connectionString;
        }

        ~DbConnectionObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        
        protected virtual void Dispose(bool dispose)
        {
            // Only the explicit Dispose path does cleanup; the finalizer passes false and returns
            // here without touching the connection or the globals.
            if (dispose == false)
            {
                return;
            }

            // Disconnect runs before the connection is disposed, so recordsets opened through this
            // instance are disposed first. Any exception, including the open-transaction error
            // from Disconnect, is only traced and not rethrown. If Disconnect throws,
            // m_DbConnection.Dispose still runs.
            try
            {
                Disconnect();
            }
            catch (Exception ex)
            {
                DebugSingleton.Trace(LogCategory.error, "Exception in 'DbConnection.Dispose': {0}. ", ex.Message);
            }
            finally
            {
                m_DbConnection.Dispose();
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only names read as an empty string, e.g. "  " gives "".
        /// </summary>
        [PropertyCode(10001)]
        public string Name => string.IsNullOrWhiteSpace(m_Name) ? string.Empty : m_Name;

        [PropertyCode((int)DbConnectionPropertyCodes.CONNECTSTRING)]
        [ReadOnly(true)]
        public string ConnectionString { get; }

        /// <summary>
        /// This allows us to remain compatible with the adodb.Connection object, but should be dispensed 
        /// with at the earliest opportunity.
        /// </summary>
        public IGlobalObjectCollection Globals => m_Globals;

        [PropertyCode((int)DbConnectionPropertyCodes.ISOLATIONLEVEL)]
        [ReadOnly(true)]
        public DbIsolationLevel IsolationLevel => m_DbConnection.IsolationLevel;

        [PropertyCode((int)DbConnectionPropertyCodes.MODE)]
        [ReadOnly(true)]
        public DbMode Mode => m_DbConnection.Mode;

        [PropertyCode((int)DbConnectionPropertyCodes.PROVIDER)]
        [ReadOnly(true)]
        [Browsable(false)]
        public string Provider => m_DbConnection.Provider;
        
        /// <summary>
        /// Returns the list itself rather than a copy, so a caller holding it sees it emptied by
        /// the next ClearResponses.
        /// </summary>
        [PropertyCode((int)DbConnectionPropertyCodes.RESPONSE)]
        [ReadOnly(true)]
        public object Response => m_Responses;

        [PropertyCode((int)DbConnectionPropertyCodes.SERVER)]
        [ReadOnly(true)]
        public DBServerType Server => m_DbConnection.Server;

        [PropertyCode((int)DbConnectionPropertyCodes.TRANSACTIONLEVEL)]
        [ReadOnly(true)]
        public int TransactionLevel => m_DbConnection.TransactionLevel;

        /// <summary>
        /// A fixed value, whatever server type the factory was given.
        /// </summary>
        [PropertyCode((int)DbConnectionPropertyCodes.TYPE)]
        [ReadOnly(true)]
        public ConnectType Type => ConnectType.dbConnectTypeAdoJava;

        /// <summary>
        /// Connects to the database.
        /// </summary>
        public void Connect()
        {
            m_DbConnection.Connect();
        }
        
        [NewlookMethodAttribute]
        public DbRecordSetObject Open(string name, string source)
        {
            // Each shorter overload fills the next missing argument with 0 and delegates down
            // until the six-argument version runs.
            return Open(name, source, 0);
        }

        [NewlookMethodAttribute]
        public DbRecordSetObject Open(string name, string source, int iCursorLocation)
        {
            return Open(name, source, iCursorLocation, 0);
        }

        [NewlookMethodAttribute]
        public DbRecordSetObject Open(string name, string source, int iCursorLocation, int iCursorType)
        {
            return Open(name, source, iCursorLocation, iCursorType, 0);
        }

        [NewlookMethodAttribute]
        public DbRecordSetObject Open(string name, string source, int iCursorLocation, int iCursorType, int iLockType)
        {
            return Open(name, source, iCursorLocation, iCursorType, iLockType, 0);
        }

        [NewlookMethodAttribute]
        public DbRecordSetObject Open(string name, string source, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            // Done before the connection call, so the list is empty even if m_DbConnection.Open
            // throws.
            ClearResponses();
            var set = m_DbConnection.Open(name, source, iCursorLocation, iCursorType, iLockType, iCommandType);
            // The recordset is given this instance; Disconnect disposes registered recordsets
            // whose ActiveConnection is this same reference.
            var dbRecordSetObject = new DbRecordSetObject(this, set)
            {
                Name = name
            };

            // Recordsets with a null or blank name are returned but never registered, so Close
            // cannot find them and Disconnect will not dispose them.
            if (m_Globals != null && !string.IsNullOrWhiteSpace(name))
            {
                m_Globals.Add(dbRecordSetObject);
            }

            return dbRecordSetObject;
        }

        /// <summary>
        /// Opens a database schema query and returns the result as a <see cref="DbRecordSetObject"/>.
        /// </summary>
        /// <param name="queryType">The type of schema query to perform.</param>
        /// <returns>The <see cref="DbRecordSetObject"/> result of the schema query.</returns>
        public DbRecordSetObject OpenSchema(SchemaQueryType queryType)
        {
            // Unlike Open, the schema recordset gets no name and is not registered in the globals,
            // and the responses are left as they are.
            var recordSet = m_DbConnection.OpenSchema(queryType);
            return new DbRecordSetObject(this, recordSet);
        }

        [NewlookMethodAttribute]
        public int BeginTransaction()
        {
            ClearResponses();
            // Returns whatever the underlying connection reports; TransactionLevel, which
            // Disconnect checks, is read from the same connection.
            return m_DbConnection.BeginTransaction();
        }

        [NewlookMethodAttribute]
        public int CommitTransaction()
        {
            ClearResponses();
            return m_DbConnection.CommitTransaction();
        }

        [NewlookMethodAttribute]
        public int RollbackTransaction()
        {
            ClearResponses();
            return m_DbConnection.RollbackTransaction();
        }

        [NewlookMethodAttribute]
        public virtual void Disconnect()
        {
            ClearResponses();
            // When this throws, the responses are already cleared but nothing else has changed:
            // the recordsets stay open and the connection stays connected.
            if (TransactionLevel > 0)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RTE_DBCONNECT_CLOSE_NOCOMMIT, new[] { Name });
            }

            if (m_Globals != null)
            {
                // Walks every global and disposes only recordsets bound to this instance; the
                // callback returns true for each entry.
                m_Globals.ForEach(global => 
                {
                    if (global is DbRecordSetObject recordSet && recordSet.ActiveConnection == this)
                    {
                        recordSet.Dispose();
                    }
                    return true;
                });
                // The connection is taken out of the globals before the underlying disconnect
                // runs.
                m_Globals.Remove(this);
            }

            m_DbConnection.Disconnect();
        }

        /// <summary>
        /// This allows us to remain compatible with the adodb.Connection object, but should be dispensed 
        /// with at the earliest opportunity.
        /// </summary>
        [NewlookMethodAttribute]
        public void Close(string name)
        {
            // With no global collection this does nothing, since recordsets are only looked up
            // there.
            if (m_Globals != null)
            {
                var recordSet = GetDbRecordSet(name);
                // Closed first and then removed, so the global entry is dropped only if Close does
                // not throw.
                recordSet.Close();
                m_Globals.Remove(recordSet);
            }
        }

        internal void ClearResponses()
        {
            m_Responses.Clear();
        }

        private DbRecordSetObject GetDbRecordSet(string name)
        {
            // Looks up by name in the globals; a missing name throws the not-found runtime error,
            // and a value that is not a DbRecordSetObject makes the cast throw
            // InvalidCastException.
            var value = m_Globals[name];
            if (value == null)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.RTE_DBCONNECT_RECORDSET_NOTFOUND, new[] { Name });
            }

            return (DbRecordSetObject)value;
        }
    }
}
