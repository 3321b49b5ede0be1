/*
 * Connects to a host through the native D.Database calls and keeps the returned IntPtr in
 * m_Handle; State reads Open exactly when that handle is non-zero. InnerConnect turns the
 * connection string into settings with defaults and fetches credentials when needed. It then
 * stores the handle, mode, isolation level and binary-as-character flag. InnerOpen maps m_Mode to
 * an open and lock type and wraps the opened file in a DdmDatabaseRecordSet. The transaction
 * methods count nesting in m_TransactionLevel, which InnerDisconnect unwinds with rollbacks before
 * disconnecting. ThrowIfLastDDMCallInError turns the last native error code into a
 * DatabaseException.
 */
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Data;
using System.Runtime.CompilerServices;
using D = ixrinia.Ddm;
namespace ixrinia.Database
{
    public class DdmDatabaseConnection : DbConnection
    {
        /// <summary>
        /// Passed to DdmHelper when the connection string is resolved in InnerConnect.
        /// </summary>
        private readonly IConnectionManager m_ConnectionManager;
        /// <summary>
        /// May be null; GetCredentials then leaves the user name and password empty.
        /// </summary>
        private readonly ICredentialsProvider m_CredentialsProvider;

        /// <summary>
        /// Set from the Isolation Level setting; BeginTransaction maps it to a commit lock level,
        /// and ConnectInfo(4) returns it.
        /// </summary>
        internal DbIsolationLevel m_IsolationLevel;

        /// <summary>
        /// Set from the Mode setting; InnerOpen switches on its int value, and the transaction
        /// methods test it for the DBModeWrite bits.
        /// </summary>
        internal DbMode m_Mode;

        /// <summary>
        /// Set from Process Binary as Character; any non-zero value reaches OpenFile as true.
        /// </summary>
        internal int m_BinAsChar;

        /// <summary>
        /// Count of open transactions. Each successful BeginTransaction raises it, each successful
        /// commit or rollback lowers it, and every connect resets it to 0.
        /// </summary>
        internal int m_TransactionLevel;

        /// <summary>
        /// Native connection handle; IntPtr.Zero means not connected, and both InnerDisconnect and
        /// Dispose reset it to zero.
        /// </summary>
        internal IntPtr m_Handle;

        /// <summary>
        /// GetCredentials passes this value's name to the credentials provider.
        /// </summary>
        public override DBServerType Server => DBServerType.UNKNOWN;

        public override ConnectionState State => (IntPtr.Zero != this.m_Handle) ? ConnectionState.Open : ConnectionState.Closed;
        public DdmDatabaseConnection(string connectionString
                                   , ILoggerFactory loggerFactory
                                   , IConnectionManager connectionManager
                                   , ICredentialsProvider credentialsProvider)
            : base(connectionString, loggerFactory)
        {
            m_ConnectionManager = connectionManager;
            m_CredentialsProvider = credentialsProvider;

            // Null, empty and whitespace-only strings raise INVALIDCONNECTSTRING, after the base
            // constructor has already received the string.
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new DatabaseException(DbErrorCode.INVALIDCONNECTSTRING);
        }

        protected override void InnerConnect()
        {
            try
            {
                string connectionString = ConnectionString;
                // Each Replace drops one space beside a semicolon per occurrence, so "a=1 ; b=2"
                // becomes "a=1;b=2", while two spaces before a semicolon leave one behind.
                connectionString = connectionString.Replace(" ;", ";");
                connectionString = connectionString.Replace("; ", ";");
                // The helper may rewrite connectionString through ref before it is parsed. It also
                // returns the Connection that GetCredentials later hands to the provider.
                Connection connection = DdmHelper.ResolveConnectionParametersFromConnection(m_ConnectionManager, ref connectionString);
                ConnectionParameters connectionParameters = new ConnectionParameters(connectionString);
                // Network Address is the only required setting. Every other key falls back to a
                // default string below, which goes through the same ToInt conversion as a supplied
                // value.
                if (!connectionParameters.TryGetValue("Network Address", out string hostname))
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                if (!connectionParameters.TryGetValue("User ID", out string username))
                {
                    username = string.Empty;
                }
                if (!connectionParameters.TryGetValue("Password", out string password))
                {
                    password = string.Empty;
                }
                if (!connectionParameters.TryGetValue("Network Port", out string port))
                {
                    port = "447";
                }
                if (!connectionParameters.TryGetValue("Host CCSID", out string ccsid))
                {
                    ccsid = "37";
                }
                if (!connectionParameters.TryGetValue("Use Encryption for Data", out string encryption))
                {
                    encryption = bool.FalseString;
                }
                if (!connectionParameters.TryGetValue("Certificate Validation", out string certificateValidation))
                {
                    certificateValidation = "ValidateAndAsk";
                }
                if (!connectionParameters.TryGetValue("Mode", out string mode))
                {
                    mode = "Read|ShareDenyNone";
                }
                if (!connectionParameters.TryGetValue("Isolation Level", out string isolationLevel))
                {
                    isolationLevel = "ReadCommitted";
                }
                if (!connectionParameters.TryGetValue("Process Binary as Character", out string processBinaryAsChar))
                {
                    processBinaryAsChar = bool.FalseString;
                }
                // A missing or empty user name or password makes GetCredentials overwrite both
                // values. When no provider answers they end up empty, so a user name supplied on
                // its own is not kept.
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    GetCredentials(connection, out username, out password);
                }
                int outPort;
                // Every setting must convert to a non-negative int; a negative result from ToInt
                // raises INVALIDPARAM.
                if ((outPort = ConnectionParameterConverter.ToInt("Network Port", port)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                int outCcsid;
                if ((outCcsid = ConnectionParameterConverter.ToInt("Host CCSID", ccsid)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                int outEncryption;
                if ((outEncryption = ConnectionParameterConverter.ToInt("Use Encryption for Data", encryption)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                int outCertificateValidation;
                if ((outCertificateValidation = ConnectionParameterConverter.ToInt("Certificate Validation", certificateValidation)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                int outMode;
                if ((outMode = ConnectionParameterConverter.ToInt("Mode", mode)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                int outIsolationLevel;
                if ((outIsolationLevel = ConnectionParameterConverter.ToInt("Isolation Level", isolationLevel)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                int outProcessBinaryAsChar;
                if ((outProcessBinaryAsChar = ConnectionParameterConverter.ToInt("Process Binary as Character", processBinaryAsChar)) < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                // Encryption becomes true for any non-zero value, and the certificate setting is
                // cast straight to CertVerifyType.
                var handle = D.Database.Connect(hostname, username, password, outPort, outEncryption!=0, outCcsid, (D.Database.CertVerifyType)outCertificateValidation);

                // ThrowIfLastDDMCallInError returns without throwing for some codes; in that case
                // the zero handle is stored and State stays Closed.
                if (handle == IntPtr.Zero)
                {
                    ThrowIfLastDDMCallInError();
                }
                // Settings are stored only once Connect has returned, and the transaction count
                // restarts at 0.
                m_Handle = handle;
                m_Mode = (DbMode)outMode;
                m_IsolationLevel = (DbIsolationLevel)outIsolationLevel;
                m_BinAsChar = outProcessBinaryAsChar;
                m_TransactionLevel = 0;
            }
            catch (DatabaseException)
            {
                // DatabaseExceptions pass through unchanged; any other exception is replaced by a
                // plain _ERROR without the caught exception attached.
                throw;
            }
            catch (Exception)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
        }

        /// <summary>
        /// Schema queries are not available on this connection; every call throws NOTSUPPORTED.
        /// </summary>
        protected override DbRecordSet InnerOpenSchema(SchemaQueryType iQueryType) => throw new DatabaseException(DbErrorCode.NOTSUPPORTED);

        /// <summary>
        /// The codes match the DBCI_ constants: 4 is the isolation level, 5 is the mode, 18 is
        /// transaction support and 19 is the transaction level. Every other code throws NOTSUPPORTED.
        /// </summary>
        protected internal override object ConnectInfo(int iCode)
        {
            switch (iCode)
            {
                case 4:
                    return m_IsolationLevel;
                case 5:
                    return m_Mode;
                case 18:
                    // Reported as a boxed 1, which each transaction method unboxes and compares
                    // with 0, so their NOTSUPPORTED check passes here.
                    return 1;
                case 19:
                    return m_TransactionLevel;
                default:
                    throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }
        }

        /// <summary>
        /// Maps a native field type code to a DBTYPEENUM value. variableLength matters only for the
        /// six codes that have a variable form. For example, (72, true) gives DBTYPE_VARBYTES (204)
        /// and (72, false) gives DBTYPE_BYTES (128), while (80, true) gives DBTYPE_DECIMAL and
        /// ignores the flag. Unlisted codes give DBTYPE_UNKNOWN (-1).
        /// </summary>
        public static DBTYPEENUM MapDDMDataType(int iType, bool variableLength)
        {
            DBTYPEENUM result;
            switch (iType)
            {
                case 65:
                    result = (variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR);
                    break;
                case 66:
                    result = DBTYPEENUM.DBTYPE_I4;
                    break;
                case 69:
                    result = (variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR);
                    break;
                case 70:
                    result = DBTYPEENUM.DBTYPE_R8;
                    break;
                case 71:
                    result = (variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR);
                    break;
                case 72:
                    result = (variableLength ? DBTYPEENUM.DBTYPE_VARBYTES : DBTYPEENUM.DBTYPE_BYTES);
                    break;
                case 74:
                    result = (variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR);
                    break;
                case 76:
                    result = DBTYPEENUM.DBTYPE_DBDATE;
                    break;
                case 79:
                    result = (variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR);
                    break;
                case 80:
                    result = DBTYPEENUM.DBTYPE_DECIMAL;
                    break;
                case 83:
                    result = DBTYPEENUM.DBTYPE_NUMERIC;
                    break;
                case 84:
                    result = DBTYPEENUM.DBTYPE_DBTIME;
                    break;
                case 90:
                    result = DBTYPEENUM.DBTYPE_DBTIMESTAMP;
                    break;
                case 98:
                    result = DBTYPEENUM.DBTYPE_I2;
                    break;
                case 102:
                    result = DBTYPEENUM.DBTYPE_R4;
                    break;
                default:
                    result = DBTYPEENUM.DBTYPE_UNKNOWN;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Reads D.Database.GetLastError and throws the matching DatabaseException. Codes 0, -2 and
        /// -5, and any value not listed, return normally. A caller that saw a failed return must
        /// therefore decide what happens when no exception comes; InnerOpen's lock path does this
        /// with its own _ERROR.
        /// </summary>
        public static void ThrowIfLastDDMCallInError()
        {
            var iReturn = D.Database.GetLastError();
            switch ((int)iReturn)
            {
                case -19:
                    throw new DatabaseException(DbErrorCode.NOTRANSINPROGRESS);
                case -18:
                    throw new DatabaseException(DbErrorCode.TRANSINPROGRESS);
                case -17:
                    throw new DatabaseException(DbErrorCode.TOOMANYKEYFIELDS);
                case -16:
                    throw new DatabaseException(DbErrorCode.TOOFEWKEYFIELDS);
                case -15:
                    throw new DatabaseException(DbErrorCode.FILENOTKEYED);
                case -14:
                    throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
                case -13:
                    throw new DatabaseException(DbErrorCode.RECORDDELETED);
                case -12:
                    throw new DatabaseException(DbErrorCode.RECORDNOTINITIALIZED);
                case -11:
                    throw new DatabaseException(DbErrorCode.ACCESSDENIED);
                case -10:
                    throw new DatabaseException(DbErrorCode._EOF);
                case -9:
                    throw new DatabaseException(DbErrorCode._BOF);
                case -8:
                    throw new DatabaseException(DbErrorCode.NORECORDS);
                case -7:
                    throw new DatabaseException(DbErrorCode.ILLEGALPATHNAME);
                case -6:
                    throw new DatabaseException(DbErrorCode.CCSIDNOTAVAILABLE);
                case -5:
                case -2:
                case 0:
                    break;
                case -4:
                    throw new DatabaseException(DbErrorCode.OUTOFMEMORY);
                case -3:
                    // Only this code carries the native error message text into the exception.
                    throw new DatabaseException(DbErrorCode.SERVERERROR, D.Database.GetErrorMessage());
                case -1:
                    throw new DatabaseException(DbErrorCode._ERROR);
                default:
                    break;
            }
        }
        protected override void InnerDisconnect()
        {
            // A second call, or a call before connecting, returns at once.
            if (m_Handle == IntPtr.Zero)
            {
                return;
            }
            try
            {
                // Every open transaction is rolled back before Disconnect, and each successful
                // rollback lowers the count by one.
                while (m_TransactionLevel > 0)
                {
                    RollbackTransaction();
                }
                D.Database.Disconnect(m_Handle);
            }
            catch (Exception)
            {
                // An exception from a rollback or from Disconnect is swallowed here. The finally
                // below still zeroes the handle, so State reads Closed.
                return;
            }
            finally
            {
                m_Handle = IntPtr.Zero;
            }
        }
        protected override void Dispose(bool dispose)
        {
            // Unlike InnerDisconnect, disposing closes the handle without rolling back open
            // transactions and without reading the native error. The finally zeroes the handle
            // even if Disconnect throws.
            if (dispose)
            {
                try
                {
                    if (m_Handle != IntPtr.Zero)
                    {
                        D.Database.Disconnect(m_Handle);
                    }
                }
                finally
                {
                    m_Handle = IntPtr.Zero;
                }
            }
            base.Dispose(dispose);
        }

        protected internal override DbRecordSet InnerOpen(string source,
                                                          int iCursorLocation,
                                                          int iCursorType,
                                                          int iLockType,
                                                          int iCommandType)
        {
            // A null, empty or whitespace source raises _ERROR before anything native is called.
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
            D.OpenType openType;
            D.LockType lockType;
            // Maps the int value of m_Mode to an open and lock type. For example, 19 gives
            // READ_WRITE with NO_LOCK and 13 gives READ_ONLY with READ_EXCLUSIVE_LOCK. Any
            // unlisted value, such as 0, opens READ_ONLY with no lock.
            switch ((int)m_Mode)
            {
                case 5:
                    openType = D.OpenType.READ_ONLY;
                    lockType = D.LockType.READ_ALLOW_SHARED_WRITE_LOCK;
                    break;
                case 9:
                    openType =D.OpenType.READ_ONLY;
                    lockType = D.LockType.READ_ALLOW_SHARED_READ_LOCK;
                    break;
                case 13:
                    openType = D.OpenType.READ_ONLY;
                    lockType = D.LockType.READ_EXCLUSIVE_LOCK;
                    break;
                case 19:
                    openType = D.OpenType.READ_WRITE;
                    lockType = D.LockType.NO_LOCK;
                    break;
                case 7:
                    openType = D.OpenType.READ_WRITE;
                    lockType = D.LockType.WRITE_ALLOW_SHARED_WRITE_LOCK;
                    break;
                case 11:
                    openType = D.OpenType.READ_WRITE;
                    lockType = D.LockType.WRITE_ALLOW_SHARED_READ_LOCK;
                    break;
                case 15:
                    openType = D.OpenType.READ_WRITE;
                    lockType = D.LockType.WRITE_EXCLUSIVE_LOCK;
                    break;
                case 18:
                    openType = D.OpenType.WRITE_ONLY;
                    lockType = D.LockType.NO_LOCK;
                    break;
                case 6:
                    openType = D.OpenType.WRITE_ONLY;
                    lockType = D.LockType.WRITE_ALLOW_SHARED_WRITE_LOCK;
                    break;
                case 10:
                    openType = D.OpenType.WRITE_ONLY;
                    lockType = D.LockType.WRITE_ALLOW_SHARED_READ_LOCK;
                    break;
                case 14:
                    openType = D.OpenType.WRITE_ONLY;
                    lockType = D.LockType.WRITE_EXCLUSIVE_LOCK;
                    break;
                default:
                    openType = D.OpenType.READ_ONLY;
                    lockType = D.LockType.NO_LOCK;
                    break;
            }
            // Every file is opened as KEYED at the default commit lock level; m_BinAsChar supplies
            // the last argument.
            var handle = D.Database.OpenFile(m_Handle, source, D.FileType.KEYED, openType, D.CommitLockLevel.COMMIT_LOCK_LEVEL_DEFAULT, m_BinAsChar!=0);
            if (handle == IntPtr.Zero)
            {
                ThrowIfLastDDMCallInError();
            }
            // If locking fails, the file is closed as the error is raised, so no native file
            // handle is left open.
            if (lockType != D.LockType.NO_LOCK && D.Database.Lock(handle, lockType) != D.ReturnCode.NOERROR)
            {
                try
                {
                    ThrowIfLastDDMCallInError();
                }
                finally
                {
                    D.Database.CloseFile(handle);
                }
                // Reached only when the native error code is one that ThrowIfLastDDMCallInError
                // lets pass; the file has already been closed by then.
                throw new DatabaseException(DbErrorCode._ERROR);
            }
            // The file is moved to its first record before the handle goes to DdmDatabaseRecordSet
            // along with this connection and the source name.
            D.Database.MoveFirst(handle);
            return new DdmDatabaseRecordSet(this, source, handle);
        }

        public override int BeginTransaction()
        {
            if ((int)ConnectInfo(18) == 0)
            {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }
            // Begin, commit and rollback all throw _ERROR when m_Mode contains every bit of
            // DbMode.DBModeWrite.
            if ((m_Mode & DbMode.DBModeWrite) == DbMode.DBModeWrite)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
            D.CommitLockLevel value;
            // Isolation maps to commit lock level: read uncommitted gives CHANGE, none gives NONE,
            // repeatable read gives ALL, and every other level gives CURSOR_STABILITY.
            DbIsolationLevel dbIsolationLevel = m_IsolationLevel;
            if (dbIsolationLevel == DbIsolationLevel.DBXactReadUncommitted)
            {
                value = D.CommitLockLevel.COMMIT_LOCK_LEVEL_CHANGE;
            }
            else if (dbIsolationLevel == DbIsolationLevel.DBXactNone)
            {
                value = D.CommitLockLevel.COMMIT_LOCK_LEVEL_NONE;
            }
            else if (dbIsolationLevel == DbIsolationLevel.DBXactRepeatableRead)
            {
                value = D.CommitLockLevel.COMMIT_LOCK_LEVEL_ALL;
            }
            else
            {
                value = D.CommitLockLevel.COMMIT_LOCK_LEVEL_CURSOR_STABILITY;
            }
            // The count rises only on NOERROR; on failure the method either throws or returns 0
            // with the count unchanged.
            if (D.Database.BeginTrans(m_Handle, value) != D.ReturnCode.NOERROR)
            {
                ThrowIfLastDDMCallInError();
            }
            else
            {
                m_TransactionLevel++;
            }
            return 0;
        }

        public override int CommitTransaction()
        {
            if ((int)ConnectInfo(18) == 0)
            {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }
            if ((m_Mode & DbMode.DBModeWrite) == DbMode.DBModeWrite)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
            // The count drops only when the native commit reports NOERROR; a failure goes through
            // ThrowIfLastDDMCallInError.
            if (D.Database.CommitTrans(m_Handle) != D.ReturnCode.NOERROR)
            {
                ThrowIfLastDDMCallInError();
            }
            else
            {
                m_TransactionLevel--;
            }
            return 0;
        }

        public override int RollbackTransaction()
        {
            if ((int)ConnectInfo(18) == 0)
            {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }
            if ((m_Mode & DbMode.DBModeWrite) == DbMode.DBModeWrite)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
            // As with commit, the count drops only on NOERROR; InnerDisconnect calls this
            // repeatedly while the count is above 0.
            if (D.Database.RollbackTrans(m_Handle) != D.ReturnCode.NOERROR)
            {
                ThrowIfLastDDMCallInError();
            }
            else
            {
                m_TransactionLevel--;
            }
            return 0;
        }

        /// <summary>
        /// Both outputs start empty. They are filled only when a provider exists and returns true,
        /// keyed by the Server name, which is UNKNOWN in this class. The bool result says which
        /// case happened.
        /// </summary>
        private bool GetCredentials(Connection connection, out string username, out string password)
        {
            username = string.Empty;
            password = string.Empty;

            // credentials starts as default and is passed by ref, so the provider fills it in
            // place.
            Credentials credentials = default;
            if (m_CredentialsProvider != null)
            {
                if (m_CredentialsProvider.GetCredentials(Server.ToString(), connection, ref credentials))
                {
                    username = credentials.Username;
                    password = credentials.Password;
                    return true;
                }
            }
            return false;
        }
    }
}
