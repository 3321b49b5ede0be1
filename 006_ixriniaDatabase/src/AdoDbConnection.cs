/*
 * Provides an abstract ADO connection that reports OLE DB as its server type. Its factory tries an
 * OLE DB connection first and falls back to ODBC. InnerOpen records the requested lock type,
 * rejects an empty data source and returns null. ConnectInfo later reports that lock type, and
 * DetermineIsolationLevel turns it into an ADO.NET isolation level. Schema queries are not
 * supported here. ResolveDataSourcePath can turn a relative file path into an absolute one.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Data;
using System.IO;

namespace ixrinia.Database
{
    public abstract class AdoDbConnection : DbConnection
    {
        /// <summary>
        /// Lock type passed to the latest InnerOpen call, or -1 before any open. ConnectInfo code 4
        /// returns it, and DetermineIsolationLevel maps it.
        /// </summary>
        private int m_LockType;

        public override DBServerType Server
        {
            get { return DBServerType.MicrosoftProviderForOledb; }
        }

        /// <summary>
        /// If constructing the OLE DB connection throws for any reason, an ODBC connection is built
        /// instead and receives the caught exception. An exception from the ODBC constructor is not
        /// caught here and reaches the caller.
        /// </summary>
        public static AdoDbConnection Create(string pszConnectString, ILoggerFactory loggerFactory)
        {
            try
            {
                return new AdoOleDbConnection(pszConnectString, loggerFactory);
            }
            catch (Exception e)
            {
                return new AdoOdbcDbConnection(pszConnectString, loggerFactory, e);
            }
        }

        /// <summary>
        /// The transaction begun on this connection, or null; the record set's commands run in it.
        /// </summary>
        protected internal abstract IDbTransaction Transaction { get; }

        protected AdoDbConnection(string connectString, ILoggerFactory loggerFactory)
            : base(connectString, loggerFactory)
        {
            // -1 marks that no InnerOpen call has stored a lock type yet.
            m_LockType = -1;
        }

        protected internal override DbRecordSet InnerOpen(string dataSource, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            // Stored before the data source check, so even a call that throws for a missing data
            // source changes the lock type that is reported.
            m_LockType = iLockType;

            if (string.IsNullOrEmpty(dataSource))
            {
                throw new DatabaseException(DbErrorCode._ERROR, "No datasource specified.");
            }

            // Null is returned once the data source passes the null-or-empty check.
            return null;
        }

        protected override DbRecordSet InnerOpenSchema(SchemaQueryType iQueryType)
        {
            throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
        }

        protected internal override object ConnectInfo(int iCode)
        {
            string versionStr = "ADO Provider";

            // Codes 4, 5, 19 and 7 are answered: cursor location is always -1 and mode is always
            // read-write. Any other code throws NOTSUPPORTED.
            switch (iCode)
            {
                case 4:     // Lock Type
                    return m_LockType;
                case 5:     // Mode
                    return DbMode.DBModeReadWrite;
                case 19:     // Cursor Location
                    return -1;
                case 7:     // Version
                    return versionStr;
                default:
                    throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }
        }

        public static bool IsInstalled()
        {
            return true;
        }

        /// <summary>
        /// For example, READ_ALLOW_SHARED_WRITE_LOCK gives ReadCommitted.
        /// WRITE_ALLOW_SHARED_READ_LOCK and both exclusive locks give Serializable. A stored value
        /// that matches no case, such as the initial -1 if no LockType has that value, leaves
        /// Unspecified.
        /// </summary>
        protected System.Data.IsolationLevel DetermineIsolationLevel()
        {
            System.Data.IsolationLevel newLevel = System.Data.IsolationLevel.Unspecified;

            switch ((LockType)m_LockType)
            {
                case LockType.NO_LOCK:
                    newLevel = System.Data.IsolationLevel.Chaos;
                    break;
                case LockType.READ_ALLOW_SHARED_WRITE_LOCK:
                    newLevel = System.Data.IsolationLevel.ReadCommitted;
                    break;
                case LockType.READ_ALLOW_SHARED_READ_LOCK:
                    newLevel = System.Data.IsolationLevel.ReadUncommitted;
                    break;
                case LockType.WRITE_ALLOW_SHARED_WRITE_LOCK:
                    newLevel = System.Data.IsolationLevel.RepeatableRead;
                    break;
                case LockType.WRITE_ALLOW_SHARED_READ_LOCK:
                    newLevel = System.Data.IsolationLevel.Serializable;
                    break;
                case LockType.READ_EXCLUSIVE_LOCK:
                    newLevel = System.Data.IsolationLevel.Serializable;
                    break;
                case LockType.WRITE_EXCLUSIVE_LOCK:
                    newLevel = System.Data.IsolationLevel.Serializable;
                    break;
            }

            return newLevel;
        }

        protected static string ResolveDataSourcePath(string dataSource)
        {
            // The path is rewritten only when it has an extension and no file exists at it as
            // given. If the absolute path from DataPathResolver exists, it is returned with
            // backslashes turned into forward slashes. In every other case the input is returned
            // unchanged.
            if (Path.HasExtension(dataSource) && !File.Exists(dataSource))
            {
                string tryPath = DataPathResolver.RelativeToAbsolute(dataSource);
                if (File.Exists(tryPath))
                {
                    dataSource = tryPath.Replace("\\", "/");
                }
            }
            return dataSource;
        }

    }
}
