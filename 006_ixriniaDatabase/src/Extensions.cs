using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;

namespace ixrinia.Database
{
    /// <summary>
    /// Each named level sits on its own hex digit, so the values can be tested as bits; unspecified
    /// is -1 and none is 0, so neither holds any of those bits.
    /// </summary>
    public enum DbIsolationLevel
    {
        DBXactUnspecified = -1,   // No isolation level was specified.         
        DBXactNone = 0,           // To get total control over isolation level settings. No transactions will be performed.       
        DBXactChaos = 0x00000010, // Uncommitted changes from more isolated transactions cannot be overwritten.        
        DBXactReadUncommitted = 0x00000100, // Can read uncommitted "dirty" values from other transactions. Equivalent to Nonrepeatable Reads and Phantoms.       
        DBXactReadCommitted = 0x00001000, // Can only read committed values from other transactions. Equivalent to Repeatable Reads and Phantoms.      
        DBXactRepeatableRead = 0x00010000,// Can read rows again and get the same values. Prevents Phantoms.       
        DBXactSerializable = 0x00100000, // Can read rows again and get the same values. In addition, new rows cannot be seen.        
        DBXactSnapshot = 0x01000000      // indicates that from one transaction you can see data committed to the database by other transactions after your transaction was started. This prevents Phantoms.
    }
    /// <summary>
    /// Zero means success and every failure is negative, so callers can test for a result below
    /// zero. The numbers are distinct and run from -1 to -21 in order, so a new code should take
    /// the next free negative value.
    /// </summary>
    public enum DbErrorCode : int
    {
        OK = 0,
        /// <summary>
        /// The leading underscore on this name and on _BOF and _EOF keeps them apart from names
        /// such as EOF that are used elsewhere.
        /// </summary>
        _ERROR = -1,               // General error        
        SERVERERROR = -2,          // Error occurred on remote object        
        OUTOFMEMORY = -3,          // Not enough resources to complete operation        
        NOTINSTALLED = -4,         // Feature not installed        
        CCSIDNOTAVAILABLE = -5,    // Codepage for display not installed        
        INVALIDCONNECTSTRING = -6, // Connect string from the server was invalid and so not usable, occurs only during connection process        
        INVALIDPARAM = -7,         // undefined
        ILLEGALPATHNAME = -8,      // Not a valid path        
        NORECORDS = -9,            // Table is empty        
        _BOF = -10,                // Attempted to move before the first record        
        _EOF = -11,                // Attempted to move beyond the last record        
        ACCESSDENIED = -12,        // Not allowed to perform the requested operation        
        RECORDNOTINITIALIZED = -13,// No buffer allocated to hold the record        
        RECORDDELETED = -14,       // Record is tagged for deletion        
        EDITINPROGRESS = -15,      // Update is currently in progress        
        FILENOTKEYED = -16,        // tried to use seek operation on a file that doesn't have a key        
        TOOFEWKEYFIELDS = -17,     // not enought key fields present to form a valid key        
        TOOMANYKEYFIELDS = -18,    // too many key fields present form a valid key        
        TRANSINPROGRESS = -19,     // tried to call BegiTrans but one was already running        
        NOTRANSINPROGRESS = -20,    // tried to call CommitTrans without calling BeginTrans first
        NOTSUPPORTED = -21      // method not supported in object
    }
    /// <summary>
    /// Keys for the Properties dictionary of a record set. The values run from 1 to 27 with 99 set
    /// apart for the record count, so added keys should keep clear of 99.
    /// </summary>
    public enum DbRecordSetProperty
    {
        ISBOF = 1,
        ISEOF = 2,
        EDITMODE = 3,
        NOOFFIELDS = 4,
        NOOFKEYFIELDS = 5,
        COMMANDTYPE = 6,
        CURSORLOCATION = 7,
        CURSORTYPE = 8,
        LOCKTYPE = 9,
        INDEX = 10,
        FILTER = 11,
        ABORTPRESERVE = 12,
        CHANGEINSERTEDROWS = 13,
        COMMITPRESERVE = 14,
        IMMOBILEROWS = 15,
        OTHERSCHANGESVISIBLE = 16,
        OTHERSINSERTSVISIBLE = 17,
        OWNCHANGESVISIBLE = 18,
        OWNINSERTSVISIBLE = 19,
        QUICKRESTART = 20,
        REMOVEDELETEDROWS = 21,
        SUPPORTSMOVEPREV = 22,
        SUPPORTSINDEX = 23,
        SUPPORTSSEEK = 24,
        SUPPORTSADDNEW = 25,
        SUPPORTSUPDATE = 26,
        SUPPORTSDELETE = 27,
        NOOFRECORDS = 99,

        // Names 027 uses.
        DB_RecPROPKEYCOLS = NOOFKEYFIELDS, DB_RecPROPIMMOBILEROWS = IMMOBILEROWS, DB_RecPROPSEEK = SUPPORTSSEEK,
        DB_RecPROPADDNEW = SUPPORTSADDNEW, DB_RecPROPUPDATE = SUPPORTSUPDATE, DB_RecPROPDELETE = SUPPORTSDELETE
    }
    /// <summary>
    /// Keys for the Properties dictionary of a field. Each HAS entry comes just before the value it
    /// guards, so check the HAS key before reading the value key.
    /// </summary>
    public enum DbFieldProperty
    {
        NAME = 1,
        TYPE = 2,
        DDSNAME = 3,
        KEYFIELD = 4,
        DEFINEDSIZE = 5,
        ACTUALSIZE = 6,
        ALIAS = 7,               // (note) cannot be isolated
        COLUMNHEADING = 8,
        REFERENCEDFIELD = 9,     // (note) cannot be isolated
        TEXT = 10,
        HASDEFAULT = 11,         // (note) cannot be isolated
        DEFAULT = 12,            // (note) not supported for QDB and ODBC
        HASPRECISION = 13,
        PRECISION = 14,
        HASSCALE = 15,
        SCALE = 16,
        HASFORMAT = 17,
        FORMAT = 18,
        HASCCSID = 19,
        CCSID = 20,
        OPTIMIZE = 21,

        // Names 027 uses.
        DB_FldPROPALIAS = ALIAS, DB_FldPROPBASENAME = DDSNAME, DB_FldPROPCCSID = CCSID,
        DB_FldPROPCOLUMNHEADING = COLUMNHEADING, DB_FldPROPREFERENCE = REFERENCEDFIELD, DB_FldPROPTEXT = TEXT
    }
    /// <summary>
    /// Marked as flags so that an access value and a share value can be combined, for example
    /// ReadWrite with ShareDenyWrite gives 3 | 8 = 11.
    /// </summary>
    [Flags]
    public enum DbMode
    {
        /// <summary>
        /// Indicates read-only permissions.
        /// </summary>
        DBModeRead = 1,
        /// <summary>
        /// write-only permissions.
        /// </summary>
        DBModeWrite = 2,
        /// <summary>
        /// read/write permissions.
        /// </summary>
        DBModeReadWrite = 3,
        /// <summary>
        /// Indicates the provider prevents others from opening a connection with read permissions.
        /// </summary>
        DBModeShareDenyRead = 4,
        /// <summary>
        /// Indicates the provider prevents others from opening connections with write permissions.
        /// </summary>
        DBModeShareDenyWrite = 8,
        /// <summary>
        /// Exclusive - Indicates the provider prevents others from opening read-or-write connections on the data source.
        /// </summary>
        DBModeShareExclusive = DBModeShareDenyRead | DBModeShareDenyWrite,
        /// <summary>
        /// Prevents others from opening connections with read or write permissions on the Connection
        /// </summary>
        DBModeShareDenyNone = 16,
    }

    /// <summary>
    /// The values run in order from -1 to 5 and may be stored or compared as numbers, so the order
    /// should not be changed.
    /// </summary>
    internal enum LockType
    {
        /// <summary>
        /// no locking
        /// </summary>
        NO_LOCK = -1,

        /// <summary>
        /// A single file member is locked. A shared read is allowed. A shared write is not allowed.
        /// </summary>
        READ_ALLOW_SHARED_WRITE_LOCK = 0,  // ACCESS_TYPE=FIX_LOCK, LOCK_VALUE=ALLOW_SHARED_WRITE_LOCK

        /// <summary>
        /// A single file member is locked. A shared read is allowed. A shared write is not allowed.
        /// </summary>
        READ_ALLOW_SHARED_READ_LOCK = 1,  // ACCESS_TYPE=FIX_LOCK, LOCK_VALUE=ALLOW_SHARED_READ_LOCK

        /// <summary>
        /// A single file member is locked. A shared write is allowed, as well as a shared write.
        /// </summary>
        WRITE_ALLOW_SHARED_WRITE_LOCK = 2,  // ACCESS_TYPE=WRITE_LOCK, LOCK_VALUE=ALLOW_SHARED_WRITE_LOCK

        /// <summary>
        /// A single file member is locked. A shared read is allowed. A shared write is not allowed.
        /// </summary>
        WRITE_ALLOW_SHARED_READ_LOCK = 3,  // ACCESS_TYPE=WRITE_LOCK, LOCK_VALUE=ALLOW_SHARED_READ_LOCK

        /// <summary>
        /// A single file member is locked. A shared read and write is not allowed.
        /// </summary>
        READ_EXCLUSIVE_LOCK = 4,  // ACCESS_TYPE=READ_LOCK, LOCK_VALUE=EXCLUSIVE_LOCK

        /// <summary>
        /// A single file member is locked. A shared read and write is not allowed.
        /// </summary>
        WRITE_EXCLUSIVE_LOCK = 5,  // ACCESS_TYPE=WRITE_LOCK, LOCK_VALUE=EXCLUSIVE_LOCK
    }

    public enum SchemaQueryType
    {
        Tables,
        Indexes,
        Columns,
        SCHEMA_DEFAULT = Tables
    }

    /// <summary>
    /// Numbers match DbMode one for one, so a cast between the two keeps the meaning; the Display
    /// names are the text shown for each choice.
    /// </summary>
    public enum ModeType
    {
        [Display(Name = "Read")]
        Read = 1,

        [Display(Name = "Write")]
        Write = 2,

        [Display(Name = "ReadWrite")]
        ReadWrite = 3,

        [Display(Name = "Share Deny Read")]
        ShareDenyRead = 4,

        [Display(Name = "Share Deny Write")]
        ShareDenyWrite = 8,

        /// <summary>
        /// Equal to ShareDenyRead | ShareDenyWrite (4 | 8 = 12), which matches
        /// DbMode.DBModeShareExclusive.
        /// </summary>
        [Display(Name = "Share Exclusive")]
        ShareExclusive = 12,

        [Display(Name = "Share Deny None")]
        ShareDenyNone = 16,
    }
}
