namespace ixrinia.Database
{
    /// <summary>
    /// Defines the list of database errors as ordinal integers.
    /// </summary>
    public class DatabaseErrors
    {
        /// <summary>
        /// These values are the integer forms of the legacy error codes and must not be renumbered,
        /// since callers compare against them. Every failure is negative, and 0 means success.
        /// </summary>
        public const int DBERR_OK = 0;                    // success, function worked at first
        public const int DBERR_ERROR = -1;                // unspecified error
        public const int DBERR_SERVERERROR = -2;          // database server error, call DBGetLastError for more info
        public const int DBERR_OUTOFMEMORY = -3;          // out of memory
        public const int DBERR_NOTINSTALLED = -4;         // database driver was not installed
        public const int DBERR_CCSIDNOTAVAILABLE = -5;    // CCSID was not available
        public const int DBERR_INVALIDCONNECTSTRING = -6; // invalid connect string (DBGetLastError may be useful)
        public const int DBERR_INVALIDPARAM = -7;         // invalid DBIconnect parameter
        public const int DBERR_ILLEGALPATHNAME = -8;      // illegal path name was specified
        public const int DBERR_NORECORDS = -9;            // no records were found
        public const int DBERR_BOF = -10;                 // beginning of file was reached
        public const int DBERR_EOF = -11;                 // end of file was reached
        public const int DBERR_ACCESSDENIED = -12;        // access denied
        public const int DBERR_RECORDNOTINITIALIZED = -13; // record (or buffer) not initialized
        public const int DBERR_RECORDDELETED = -14;       // record has been deleted by someone
        public const int DBERR_EDITINPROGRESS = -15;      // edit in progress
        public const int DBERR_FILENOTKEYED = -16;        // file is not keyed
        public const int DBERR_TOOFEWKEYFIELDS = -17;     // not enough data to delete key
        public const int DBERR_TOOMANYKEYFIELDS = -18;    // too many key fields
        public const int DBERR_TRANSINPROGRESS = -19;     // transaction already in progress
        public const int DBERR_NOTRANSINPROGRESS = -20;   // no transaction in progress
        public const int DBERR_NOTSUPPORTED = -21;        // function is not yet supported
    }
}
