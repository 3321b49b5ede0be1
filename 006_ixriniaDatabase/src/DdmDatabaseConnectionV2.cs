/*
 * Opens record-level access to host files over a DDM server connection and exposes it through the
 * DbConnection abstraction. InnerConnect parses the connection string and fills in defaults, then
 * converts each value and hands host, credentials, port, encryption and CCSID to Connect.
 * InnerOpen maps the stored mode to an open type and lock type, opens the file as keyed or
 * sequential and gathers per-field metadata into a weakly tracked record set. Transactions use
 * commitment control on a fixed temporary file. InnerDisconnect disconnects live record sets,
 * rolls back open transactions and disposes the host session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;

using as400recio;

using ixrinia.Communications;
using ixrinia.Ddm;
using ixrinia.Fields;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;


namespace ixrinia.Database
{
    /// <summary>
    /// The host session in m_AS400 is created by InnerConnect and released by InnerDisconnect.
    /// InnerOpen and the three transaction methods use m_AS400, so they only work between those two
    /// calls.
    /// </summary>
    public class DdmDatabaseConnectionV2 : DbConnection
    {
        /// <summary>
        /// Passed by reference to DdmHelper so that the connection string can be rewritten from a
        /// stored connection before it is parsed.
        /// </summary>
        private readonly IConnectionManager m_ConnectionManager;
        /// <summary>
        /// May be null, in which case GetCredentials reports failure and leaves both user and
        /// password empty.
        /// </summary>
        private readonly ICredentialsProvider m_CredentialsProvider;
        /// <summary>
        /// Handed to the AS400 constructor in Connect, which uses it to create the TCP client.
        /// </summary>
        private readonly CreateTcpClientDelegate m_CreateTcpClientCallback;

        /// <summary>
        /// Set from the "Isolation Level" parameter on connect; BeginTransaction maps it to a
        /// commitment-control lock level.
        /// </summary>
        internal DbIsolationLevel m_IsolationLevel;
        /// <summary>
        /// Set from the "Mode" parameter on connect; InnerOpen compares its integer value with the
        /// DBMode_ constants, and the transaction methods test its DBModeWrite flag.
        /// </summary>
        internal DbMode m_Mode;
        /// <summary>
        /// Nonzero means binary fields are treated as character; copied into the binAsChar flag of
        /// each file opened by InnerOpen.
        /// </summary>
        internal int m_BinAsChar;
        /// <summary>
        /// Counts begun transactions minus committed or rolled-back ones. It is reset to 0 on
        /// connect and changed only after the host call succeeds, so a failed begin or commit
        /// leaves it unchanged.
        /// </summary>
        internal int m_TransactionLevel;

        private AS400 m_AS400;
        private AS400Server m_AS400Server;
        /// <summary>
        /// Only InnerConnect sets Open, after every step succeeds, and only InnerDisconnect sets
        /// Closed, even when the cleanup inside it throws.
        /// </summary>
        private ConnectionState m_ConnectionState;
        /// <summary>
        /// Each transaction method builds a fresh KeyedFile on this path and uses it only as the
        /// handle through which commitment control is queried, started, committed, rolled back or
        /// ended.
        /// </summary>
        private const string ccFileName = "/QSYS.LIB/QTEMP.LIB/NL400CC.FILE"; // Should be 'NLA400CC' but we are limited to 10 chars! (this was ORIGINALLY in the Q of the temp lib!)

        /// <summary>
        /// Codes accepted by ConnectInfo; any other code makes it throw NOTSUPPORTED.
        /// </summary>
        private const int CONNECT_ISOLATION_LEVEL = 4;
        private const int CONNECT_MODE = 5;
        private const int CONNECT_NO_TSTATE = 18;
        private const int CONNECT_TXN_LEVEL = 19;
        private const int TRANS_STATE_OFF = 0;
        private const int TRANS_STATE_ON = 1;

        /// <summary>
        /// Integer values that InnerOpen compares with (int)m_Mode to pick the open type and lock
        /// type; a mode matching none of them opens read-only without a lock.
        /// </summary>
        private const int DBMode_ShareRead = 5;
        private const int DBMode_ShareDenyRead = 9;
        private const int DBMode_ShareExclusive = 13;
        private const int DBMode_ReadWrite = 19;
        private const int DBMode_ReadWriteShared = 7;
        private const int DBMode_ReadWriteDeny = 11;
        private const int DBMode_ReadWriteExclusive = 15;
        private const int DBMode_WriteOnly = 18;
        private const int DBMode_WriteOnlyShared = 6;
        private const int DBMode_WriteOnlyDeny = 10;
        private const int DBMode_WriteOnlyExclusive = 14;

        /// <summary>
        /// Holds every record set opened by InnerOpen without keeping it alive. InnerDisconnect
        /// disconnects those still reachable, and entries whose target was collected are skipped
        /// through the null-conditional call.
        /// </summary>
        private readonly List<ixrinia.Utilities.WeakReference<DdmDatabaseRecordSetV2>> m_RecordSets;




        /// <summary>
        /// Always reports the DDM server type; GetCredentials also passes its string form to the
        /// credentials provider.
        /// </summary>
        public override DBServerType Server
        {
            get
            {
                return DBServerType.AS400DDM;
            }
        }


        public override System.Data.ConnectionState State
        {
            get
            {
                return m_ConnectionState;
            }
        }

        /// <summary>
        /// True only when the state has the Open flag and the host server object exists and reports
        /// itself connected; a null server yields false through the null-conditional comparison.
        /// </summary>
        public override bool IsConnectedRemotely
        {
            get
            {
                return State.HasFlag(ConnectionState.Open) && m_AS400Server?.connected() == true;
            }
        }



        /// <summary>
        /// The base constructor receives the string before the check below, so a blank string still
        /// reaches the base class and then causes INVALIDCONNECTSTRING here.
        /// </summary>
        public DdmDatabaseConnectionV2(string connectionString, ILoggerFactory loggerFactory, IConnectionManager connectionManager, ICredentialsProvider credentialsProvider, CreateTcpClientDelegate createTcpClientCallback)
            : base(connectionString, loggerFactory)
        {
            m_ConnectionManager = connectionManager;
            m_CredentialsProvider = credentialsProvider;
            m_CreateTcpClientCallback = createTcpClientCallback;
            // Created before the check so the list exists even when the constructor throws.
            m_RecordSets = new List<ixrinia.Utilities.WeakReference<DdmDatabaseRecordSetV2>>();

            // Check Connection String
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new DatabaseException(DbErrorCode.INVALIDCONNECTSTRING);
            }
        }



        /// <summary>
        /// Any failure other than DatabaseException is turned into _ERROR. The state becomes Open
        /// only after Connect and the field assignments succeed, so a failed connect leaves the
        /// state unchanged.
        /// </summary>
        protected override void InnerConnect()
        {
            try
            {
                // The string may be rewritten by reference below, so the property value itself is
                // never modified.
                string connectionString = ConnectionString;

                // we need to handle this special
                connectionString = connectionString.Replace(" ;", ";");
                // Each Replace removes one space beside a separator, left to right. For example,
                // "A=1 ; B=2" becomes "A=1;B=2", but "A=1  ;" only becomes "A=1 ;", because each
                // call removes a single space.
                connectionString = connectionString.Replace("; ", ";");

                // Try to resolve connection if required
                Connection connection = DdmHelper.ResolveConnectionParametersFromConnection(m_ConnectionManager, ref connectionString);

                // Create and read Connection Parameters
                ConnectionParameters connParams = new ConnectionParameters(connectionString);

                // The network address is the only required parameter; every other one below falls
                // back to a default string that goes through the same conversion as a supplied
                // value.
                if (!connParams.TryGetValue("Network Address", out string host))
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }
                if (!connParams.TryGetValue("User ID", out string userId))
                {
                    userId = string.Empty;
                }
                if (!connParams.TryGetValue("Password", out string password))
                {
                    password = string.Empty;
                }
                if (!connParams.TryGetValue("Network Port", out string stringPort))
                {
                    stringPort = "447";
                }
                if (!connParams.TryGetValue("Host CCSID", out string stringCCSID))
                {
                    stringCCSID = "37";
                }
                if (!connParams.TryGetValue("Use Encryption for Data", out string stringSecure))
                {
                    stringSecure = "False";
                }
                if (!connParams.TryGetValue("Certificate Validation", out string certificateVerification))
                {
                    certificateVerification = "ValidateAndAsk";
                }
                if (!connParams.TryGetValue("Mode", out string stringMode))
                {
                    stringMode = "Read|ShareDenyNone";
                }
                if (!connParams.TryGetValue("Isolation Level", out string stringLevel))
                {
                    stringLevel = "ReadCommitted";
                }
                if (!connParams.TryGetValue("Process Binary as Character", out string stringAdjMode))
                {
                    stringAdjMode = "False";
                }

                //If no credentials then ask
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
                {
                    // Runs when either value is empty, and then replaces both with the provider's
                    // result. If the provider is missing or declines, both become empty strings.
                    GetCredentials(connection, out userId, out password);
                }

                // Debug.Assert only runs in debug builds; in a release build empty credentials
                // from a declined prompt go on to Connect unchecked.
                Debug.Assert(host.Length > 0);
                Debug.Assert(userId.Length > 0);
                Debug.Assert(password.Length > 0);

                // ConnectionParameterConverter signals an unconvertible value with a negative
                // result, so each conversion below is checked for values under zero and rejected
                // with INVALIDPARAM.
                int iPort = ConnectionParameterConverter.ToInt("Network Port", stringPort);
                if (iPort < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                int iCCSID = ConnectionParameterConverter.ToInt("Host CCSID", stringCCSID);
                if (iCCSID < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                int iSecure = ConnectionParameterConverter.ToInt("Use Encryption for Data", stringSecure);
                if (iSecure < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                int iCertificateVerification = ConnectionParameterConverter.ToInt("Certificate Validation", certificateVerification);
                if (iCertificateVerification < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                int iMode = ConnectionParameterConverter.ToInt("Mode", stringMode);
                if (iMode < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                int iLevel = ConnectionParameterConverter.ToInt("Isolation Level", stringLevel);
                if (iLevel < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                int iAdjMode = ConnectionParameterConverter.ToInt("Process Binary as Character", stringAdjMode);
                if (iAdjMode < 0)
                {
                    throw new DatabaseException(DbErrorCode.INVALIDPARAM);
                }

                // The connection is made before mode, isolation level and binary handling are
                // stored. If it throws, these fields keep the values from any earlier connect.
                Connect(host, userId, password, iPort, (iSecure != 0), iCCSID, (CertVerifyType)iCertificateVerification);

                m_Mode = (DbMode)iMode;
                m_IsolationLevel = (DbIsolationLevel)iLevel;
                m_BinAsChar = iAdjMode;
                // A fresh connection starts with no transaction open, which the rollback loop in
                // InnerDisconnect depends on.
                m_TransactionLevel = 0;
            }
            catch (DatabaseException)
            {
                // Rethrown as is so that specific codes such as CCSIDNOTAVAILABLE or INVALIDPARAM
                // reach the caller unchanged.
                throw; // retain exception
            }
            catch (System.Exception)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }

            m_ConnectionState = ConnectionState.Open;
        }



        /// <summary>
        /// The CCSID must have an EBCDIC transcoder, or CCSIDNOTAVAILABLE is thrown before any
        /// network work. The CCSID is cast to short for that lookup, so the value must fit in 16
        /// bits to be tested as given.
        /// </summary>
        private void Connect(string host, string username, string password, int port, bool secure, int ccsid, CertVerifyType certificateVerification)
        {
            if (!EBCDICTranscoders.HasTranscoder((short)ccsid))
            {
                throw new DatabaseException(DbErrorCode.CCSIDNOTAVAILABLE);
            }

            // Every setter runs before connect, because the connect call uses the configured
            // system name, user, password, port, CCSID and secure flag.
            m_AS400 = new AS400(m_CreateTcpClientCallback);
            m_AS400.setSystemName(new CString(host));
            m_AS400.setUserId(new CString(username));
            m_AS400.setPassword(new CString(password));
            m_AS400.setPort(port);
            m_AS400.setCcsid(ccsid);
            m_AS400.setSecure(secure);
            // A null result means the server connection failed without an exception and is
            // reported as _ERROR.
            m_AS400Server = m_AS400.connect("as-ddm");

            // check if connection worked
            if (m_AS400Server == null)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
        }



        protected override DbRecordSet InnerOpenSchema(SchemaQueryType iQueryType)
        {
            // Schema queries are not offered over DDM; every query type throws NOTSUPPORTED.
            throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
        }



        /// <summary>
        /// Only the isolation level, mode, transaction support and transaction depth are answered
        /// here. Every other code throws NOTSUPPORTED.
        /// </summary>
        protected internal override object ConnectInfo(int iCode)
        {
            switch (iCode)
            {
                case CONNECT_ISOLATION_LEVEL:
                    return m_IsolationLevel;
                case CONNECT_MODE:
                    return m_Mode;
                case CONNECT_NO_TSTATE:
                    // Transactions are always reported as supported, so the state checks in the
                    // transaction methods pass unless a subclass overrides ConnectInfo.
                    return TRANS_STATE_ON;
                case CONNECT_TXN_LEVEL:
                    return m_TransactionLevel;
            }

            throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
        }



        /// <summary>
        /// Maps the single-character field type code from a DDM field description to a DBTYPEENUM.
        /// The int is cast to char, so 65 is read as 'A' and yields DBTYPE_VARSTR when
        /// variableLength is true or DBTYPE_STR when it is false. Codes A, E, G, J and O all map to
        /// strings, and H maps to bytes. Upper and lower case differ: 'b' gives DBTYPE_I2 while 'B'
        /// gives DBTYPE_I4.
        /// </summary>
        public static DBTYPEENUM MapDDMDataType(int iType, bool variableLength)
        {
            switch ((char)iType)
            {
                case 'A':
                    return variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR;
                case 'b':
                    return DBTYPEENUM.DBTYPE_I2;
                case 'B':
                    return DBTYPEENUM.DBTYPE_I4;
                case 'E':
                    return variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR;
                case 'f':
                    return DBTYPEENUM.DBTYPE_R4;
                case 'F':
                    return DBTYPEENUM.DBTYPE_R8;
                case 'G':
                    return variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR;
                case 'H':
                    return variableLength ? DBTYPEENUM.DBTYPE_VARBYTES : DBTYPEENUM.DBTYPE_BYTES;
                case 'J':
                    return variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR;
                case 'L':
                    return DBTYPEENUM.DBTYPE_DBDATE;
                case 'O':
                    return variableLength ? DBTYPEENUM.DBTYPE_VARSTR : DBTYPEENUM.DBTYPE_STR;
                case 'P':
                    return DBTYPEENUM.DBTYPE_DECIMAL;
                case 'S':
                    return DBTYPEENUM.DBTYPE_NUMERIC;
                case 'T':
                    return DBTYPEENUM.DBTYPE_DBTIME;
                case 'Z':
                    return DBTYPEENUM.DBTYPE_DBTIMESTAMP;
            }

            // Any code not listed, including 0, yields DBTYPE_UNKNOWN instead of throwing.
            return DBTYPEENUM.DBTYPE_UNKNOWN;
        }



        /// <summary>
        /// Record sets are disconnected before the rollbacks, so no file stays open when commitment
        /// control ends. Any exception stops the remaining steps and is swallowed, but the finally
        /// block still disposes the session and marks the connection Closed.
        /// </summary>
        protected override void InnerDisconnect()
        {
            try
            {
                // make sure all RecordSets are disconnected
                foreach (ixrinia.Utilities.WeakReference<DdmDatabaseRecordSetV2> r in m_RecordSets)
                {
                    r.Target?.Disconnect();
                }

                // Each successful RollbackTransaction lowers m_TransactionLevel by one, which ends
                // the loop. If a rollback throws, the level is not lowered and the exception
                // leaves the loop through the empty catch.
                while (m_TransactionLevel > 0)
                {
                    // rollback
                    RollbackTransaction();
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                m_AS400?.Dispose();
                m_AS400 = null;
                m_ConnectionState = ConnectionState.Closed;
            }
        }



        /// <summary>
        /// The cursor and command arguments are not read here; behaviour depends only on source and
        /// the connection's stored mode. Every failure after the source check surfaces as
        /// DatabaseException with code _ERROR.
        /// </summary>
        protected internal override DbRecordSet InnerOpen(string source, int iCursorLocation, int iCursorType, int iLockType, int iCommandType)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }

            DDMOpenType ActOpenType;
            DDMLockType ActLockType;

            int mode = (int)m_Mode;

            // The default case sits before the other cases but only handles values that match none
            // of them. A mode such as DBMode_ReadWriteShared (7) yields a read-write open with a
            // write lock that allows shared writes.
            switch (mode)
            {
                case DBMode_ShareRead:
                    ActOpenType = DDMOpenType.READ_ONLY;
                    ActLockType = DDMLockType.READ_ALLOW_SHARED_WRITE_LOCK;
                    break;
                case DBMode_ShareDenyRead:
                    ActOpenType = DDMOpenType.READ_ONLY;
                    ActLockType = DDMLockType.READ_ALLOW_SHARED_READ_LOCK;
                    break;
                case DBMode_ShareExclusive:
                    ActOpenType = DDMOpenType.READ_ONLY;
                    ActLockType = DDMLockType.READ_EXCLUSIVE_LOCK;
                    break;
                default:
                    ActOpenType = DDMOpenType.READ_ONLY;
                    ActLockType = DDMLockType.NO_LOCK;
                    break;
                case DBMode_ReadWrite:
                    ActOpenType = DDMOpenType.READ_WRITE;
                    ActLockType = DDMLockType.NO_LOCK;
                    break;
                case DBMode_ReadWriteShared:
                    ActOpenType = DDMOpenType.READ_WRITE;
                    ActLockType = DDMLockType.WRITE_ALLOW_SHARED_WRITE_LOCK;
                    break;
                case DBMode_ReadWriteDeny:
                    ActOpenType = DDMOpenType.READ_WRITE;
                    ActLockType = DDMLockType.WRITE_ALLOW_SHARED_READ_LOCK;
                    break;
                case DBMode_ReadWriteExclusive:
                    ActOpenType = DDMOpenType.READ_WRITE;
                    ActLockType = DDMLockType.WRITE_EXCLUSIVE_LOCK;
                    break;
                case DBMode_WriteOnly:
                    ActOpenType = DDMOpenType.WRITE_ONLY;
                    ActLockType = DDMLockType.NO_LOCK;
                    break;
                case DBMode_WriteOnlyShared:
                    ActOpenType = DDMOpenType.WRITE_ONLY;
                    ActLockType = DDMLockType.WRITE_ALLOW_SHARED_WRITE_LOCK;
                    break;
                case DBMode_WriteOnlyDeny:
                    ActOpenType = DDMOpenType.WRITE_ONLY;
                    ActLockType = DDMLockType.WRITE_ALLOW_SHARED_READ_LOCK;
                    break;
                case DBMode_WriteOnlyExclusive:
                    ActOpenType = DDMOpenType.WRITE_ONLY;
                    ActLockType = DDMLockType.WRITE_EXCLUSIVE_LOCK;
                    break;
            }

            // Counts start at -1 and the pointers at null; the real values are filled in only
            // after the file is opened below.
            try
            {
                // Internal File Information
                AS400FileInfo FileInfo = new AS400FileInfo
                {
                    // File Info
                    pszFileName = DdmHelper.CreateIFSName(source),
                    OpenType = ActOpenType,
                    CommitLockLevel = DDMCommitLockLevel.COMMIT_LOCK_LEVEL_DEFAULT,

                    // Field Info
                    numberOfRecords = -1,
                    numberOfFields = -1,
                    numberOfKeyFields = -1,

                    pFile = null,
                    pFieldInfo = null,

                    // Flags
                    binAsChar = (m_BinAsChar != 0),
                    bof = false,
                    eof = false,
                    updateAllowed = false,
                    editMode = DDMEditMode.EDIT_NONE
                };

                // Get Field Information
                FieldDescription pField;
                AS400DataType pFieldType;

                // Record Type
                CArray<RecordFormat> pRecordInfo = new AS400FileRecordDescription(m_AS400, new CString(FileInfo.pszFileName)).retrieveNewRecordFormat();
                // Only the first record format of the file is consulted. A format with no key
                // fields is opened as a sequential file, and any other as a keyed file.
                DDMFileType type = DDMFileType.KEYED;

                // we assume a sequential file because no key was present
                if (pRecordInfo.GetAt(0).getNumberOfKeyFields() == 0)
                {
                    type = DDMFileType.SEQUENTIAL;
                }

                switch (type)
                {
                    case DDMFileType.SEQUENTIAL:
                        {
                            FileInfo.FileType = type;
                            FileInfo.pFile = new SequentialFile(m_AS400, FileInfo.pszFileName);
                        }
                        break;
                    case DDMFileType.KEYED:
                        {
                            FileInfo.FileType = type;
                            FileInfo.pFile = new KeyedFile(m_AS400, new CString(FileInfo.pszFileName));
                        }
                        break;
                }

                // Guards the case where neither switch branch ran, leaving no file object to open.
                if (FileInfo.pFile == null)
                {
                    throw new DatabaseException(DbErrorCode._ERROR);
                }

                DdmDatabaseRecordSetV2 recordSet;

                try
                {
                    // Only if Not Open
                    FileInfo.pFile.setRecordFormat(pRecordInfo.GetAt(0));

                    // The record format must be set before open, because the field and key counts
                    // below are read from the file's record format after opening.
                    if (!FileInfo.pFile.isOpen())
                    {
                        // Open file
                        FileInfo.pFile.open((int)FileInfo.OpenType, 0, (int)FileInfo.CommitLockLevel);
                        FileInfo.numberOfFields = FileInfo.pFile.pRecordFormat_.getNumberOfFields();
                        FileInfo.numberOfKeyFields = FileInfo.pFile.pRecordFormat_.getNumberOfKeyFields();
                        FileInfo.numberOfRecords = FileInfo.pFile.getNumberOfRecords();

                        // Check if Empty
                        if (FileInfo.numberOfRecords == 0)
                        {
                            FileInfo.bof = true;
                            FileInfo.eof = true;
                        }

                        // Set File Information
                        FileInfo.pFileInfo = new DDMFileInfo
                        {
                            pszLibrary = FileInfo.pFile.getLibraryName().c_str(),
                            pszFile = FileInfo.pFile.getFileName().c_str(),
                            pszMember = FileInfo.pFile.getMemberName().c_str(),
                        };

                        // Allocate Memeory for Fields
                        FileInfo.pFieldInfo = new DDMFieldInfo[FileInfo.numberOfFields];

                        // Store Field Information ...
                        for (int x = 0; x < FileInfo.numberOfFields; x++)
                        {
                            // .. about the Field
                            pField = FileInfo.pFile.pRecordFormat_.getFieldDescription(x);
                            pFieldType = pField.getDataType();

                            // Store Field Information
                            FileInfo.pFieldInfo[x].iLen = pFieldType.getByteLength();
                            FileInfo.pFieldInfo[x].cType = pFieldType.getFieldType();
                            // The key flag is looked up by field name in the record format and is
                            // independent of the field's type.
                            FileInfo.pFieldInfo[x].bKeyField = FileInfo.pFile.pRecordFormat_.IsKeyField(pField.getFieldName());

                            // Store Common Information
                            FileInfo.pFieldInfo[x].pszName = pField.getFieldName().c_str();
                            FileInfo.pFieldInfo[x].pszDDSName = pField.getDDSName().c_str();
                            FileInfo.pFieldInfo[x].pszTitle = pField.getTEXT().c_str();
                            FileInfo.pFieldInfo[x].pszReferencedField = pField.getREFFLD().c_str();
                            FileInfo.pFieldInfo[x].pszAlias = pField.getALIAS().c_str();
                            FileInfo.pFieldInfo[x].pszColumnHeading = pField.getCOLHDG().c_str();
                            FileInfo.pFieldInfo[x].bNullable = pField.getALWNULL();

                            // Store Additional (Alpha, Packed/Zoned, Float, ...) Information
                            if (pField is CharacterFieldDescription cd)
                            {
                                FileInfo.pFieldInfo[x].pszCCSID = cd.getCCSID().c_str();
                                FileInfo.pFieldInfo[x].bCCSID = true;
                            }

                            if (pField is VariableLengthFieldDescription vld)
                            {
                                FileInfo.pFieldInfo[x].iVarLen = vld.getVARLEN();
                                FileInfo.pFieldInfo[x].bVarLen = vld.isVariableLength();
                            }

                            if (pField is PackedDecimalFieldDescription pd)
                            {
                                FileInfo.pFieldInfo[x].iScale = pd.getDecimalPositions();
                                FileInfo.pFieldInfo[x].bScale = true;
                                // For packed and zoned fields the total digit count goes to
                                // iPrecision and the decimal positions to iScale; a 7-digit field
                                // with 2 decimals gives precision 7 and scale 2.
                                FileInfo.pFieldInfo[x].iPrecision = pd.getLength();
                                FileInfo.pFieldInfo[x].bPrecision = true;
                            }

                            if (pField is ZonedDecimalFieldDescription zd)
                            {
                                FileInfo.pFieldInfo[x].iScale = zd.getDecimalPositions();
                                FileInfo.pFieldInfo[x].bScale = true;
                                FileInfo.pFieldInfo[x].iPrecision = zd.getLength();
                                FileInfo.pFieldInfo[x].bPrecision = true;
                            }

                            if (pField is FloatFieldDescription fld)
                            {
                                FileInfo.pFieldInfo[x].iPrecision = fld.getLength();
                                FileInfo.pFieldInfo[x].bPrecision = true;
                            }

                            if (pField is DateFieldDescription dd)
                            {
                                FileInfo.pFieldInfo[x].pszFormat = dd.getDATFMT().c_str();
                                FileInfo.pFieldInfo[x].bFormat = true;
                                FileInfo.pFieldInfo[x].pszSeparator = dd.getDATSEP().c_str();
                            }

                            if (pField is TimeFieldDescription td)
                            {
                                FileInfo.pFieldInfo[x].pszFormat = td.getTIMFMT().c_str();
                                FileInfo.pFieldInfo[x].bFormat = true;
                                FileInfo.pFieldInfo[x].pszSeparator = td.getTIMSEP().c_str();
                            }

                            // Timestamp fields only set the format flag; no format or separator
                            // text is stored for them.
                            if (pField is TimestampFieldDescription)
                            {
                                FileInfo.pFieldInfo[x].bFormat = true;
                            }

                            // Set Format String
                            DdmHelper.SetFormatString(ref FileInfo.pFieldInfo[x]);

                            // Set Init Value
                            DdmHelper.SetInitValue(ref FileInfo.pFieldInfo[x]);
                        }
                    }

                    // Locking happens after metadata is read and only when the mode mapped to a
                    // lock type. A lock failure closes the file through the catch below.
                    if (ActLockType != DDMLockType.NO_LOCK)
                    {
                        // Lock File
                        FileInfo.pFile.@lock((int)ActLockType);
                    }
                }
                catch (as400recio.Exception)
                {
                    // Only host-library exceptions close the file before rethrowing; the outer
                    // catch then turns them into _ERROR.
                    FileInfo.pFile?.close();
                    throw;
                }

                recordSet = new DdmDatabaseRecordSetV2(this, source, FileInfo);
                // Registered after construction succeeds, so a failed open leaves no entry for
                // InnerDisconnect to visit.
                m_RecordSets.Add(new ixrinia.Utilities.WeakReference<DdmDatabaseRecordSetV2>(recordSet));
                return recordSet;
            }
            catch (as400recio.Exception)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
            catch (System.Exception)
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }
        }



        /// <summary>
        /// Starts commitment control at the lock level derived from m_IsolationLevel and raises
        /// m_TransactionLevel. A mode with the DBModeWrite flag is rejected with _ERROR before any
        /// host call, and so is a second begin while control is already started.
        /// </summary>
        public override int BeginTransaction()
        {
            if ((int)ConnectInfo(CONNECT_NO_TSTATE) == TRANS_STATE_OFF)
            {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }

            if (m_Mode.HasFlag(DbMode.DBModeWrite))
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }

            ixrinia.Ddm.CommitLockLevel ActLevel;
            // Read uncommitted, repeatable read and none have their own lock levels; every other
            // isolation level, including read committed, uses the read-committed lock level.
            switch (m_IsolationLevel)
            {
                case DbIsolationLevel.DBXactReadUncommitted:
                    ActLevel = ixrinia.Ddm.CommitLockLevel.COMMIT_LOCK_LEVEL_READ_UNCOMMITTED;
                    break;
                case DbIsolationLevel.DBXactRepeatableRead:
                    ActLevel = ixrinia.Ddm.CommitLockLevel.COMMIT_LOCK_LEVEL_DEFAULT;
                    break;
                case DbIsolationLevel.DBXactNone:
                    ActLevel = ixrinia.Ddm.CommitLockLevel.COMMIT_LOCK_LEVEL_NONE;
                    break;
                default:
                    ActLevel = ixrinia.Ddm.CommitLockLevel.COMMIT_LOCK_LEVEL_READ_COMMITTED;
                    break;
            }

            // The commit file object is disposed after each call, so commitment control state is
            // read from the host through isCommitmentControlStarted each time rather than from
            // this object.
            using (KeyedFile commitFile = new KeyedFile(m_AS400, new CString(ccFileName)))
            {
                // Check for Temporary File Open
                if (commitFile.isCommitmentControlStarted())
                {
                    // Because this check precedes the increment, m_TransactionLevel cannot go
                    // above 1 through this method.
                    throw new DatabaseException(DbErrorCode.TRANSINPROGRESS);
                }

                commitFile.startCommitmentControl((int)ActLevel);
                m_TransactionLevel++;
            }

            return 0;
        }



        /// <summary>
        /// Commits pending changes and then ends commitment control, so each commit closes the
        /// transaction that BeginTransaction started. It throws NOTRANSINPROGRESS when control was
        /// never started.
        /// </summary>
        public override int CommitTransaction()
        {
            if ((int)ConnectInfo(CONNECT_NO_TSTATE) == TRANS_STATE_OFF)
            {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }

            if (m_Mode.HasFlag(DbMode.DBModeWrite))
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }

            using (KeyedFile commitFile = new KeyedFile(m_AS400, new CString(ccFileName)))
            {
                if (!commitFile.isCommitmentControlStarted())
                {
                    throw new DatabaseException(DbErrorCode.NOTRANSINPROGRESS);
                }

                commitFile.commit();
                commitFile.endCommitmentControl();
                // Decremented only after both host calls succeed; if commit or end throws, the
                // counter still reports the transaction as open.
                m_TransactionLevel--;
            }

            return 0;
        }



        /// <summary>
        /// Same guards and order as CommitTransaction but discards the changes. InnerDisconnect
        /// calls it repeatedly until m_TransactionLevel reaches 0.
        /// </summary>
        public override int RollbackTransaction()
        {
            if ((int)ConnectInfo(CONNECT_NO_TSTATE) == TRANS_STATE_OFF)
            {
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }

            if (m_Mode.HasFlag(DbMode.DBModeWrite))
            {
                throw new DatabaseException(DbErrorCode._ERROR);
            }

            using (KeyedFile commitFile = new KeyedFile(m_AS400, new CString(ccFileName)))
            {
                if (!commitFile.isCommitmentControlStarted())
                {
                    throw new DatabaseException(DbErrorCode.NOTRANSINPROGRESS);
                }

                commitFile.rollback();
                commitFile.endCommitmentControl();
                m_TransactionLevel--;
            }

            return 0;
        }



        /// <summary>
        /// Always sets both outputs, to empty strings unless the provider returns credentials. The
        /// provider is keyed by the server type string and the connection resolved in InnerConnect,
        /// and the final false argument is passed through unchanged. The bool result is ignored by
        /// InnerConnect, which relies only on the output strings.
        /// </summary>
        private bool GetCredentials(Connection connection, out string username, out string password)
        {
            username = string.Empty;
            password = string.Empty;
            Credentials credentials = default;

            if (m_CredentialsProvider != null)
            {
                if (m_CredentialsProvider.GetCredentials(Server.ToString(), connection, out credentials, false))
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
