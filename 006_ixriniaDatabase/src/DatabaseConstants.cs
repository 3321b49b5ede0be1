/*
 * Integer codes shared by the database layer, grouped by prefix: server kinds, cursor moves,
 * seeks, find directions, edit states, and info codes for connections (DBCI_), record sets (DBRI_)
 * and fields (DBFI_). The DBMOVE_, DBSEEK_, DBFIND_ and DBEDIT_ values equal the members of
 * DBMoveOption, DBSeekOption, DBFindOption and DBEditModeConstants. An int from this class and the
 * cast enum value therefore name the same thing.
 */
namespace ixrinia.Database
{
    public static class DatabaseConstants
    {
        /// <summary>
        /// Server kinds 10 to 12, with 19 for unknown.
        /// </summary>
        public const int FTPSERVER_OS400 = 10;

        public const int FTPSERVER_UNIX = 11;

        public const int FTPSERVER_WINNT = 12;

        public const int FTPSERVER_UNKNOWN = 19;

        public const int DBMOVE_BOF = 1;

        public const int DBMOVE_EOF = 2;

        public const int DBMOVE_FIRST = 3;

        public const int DBMOVE_LAST = 4;

        public const int DBMOVE_NEXT = 5;

        public const int DBMOVE_PREVIOUS = 6;

        /// <summary>
        /// Each seek code is its own power of two, from 1 to 32.
        /// </summary>
        public const int DBSEEK_FIRSTEQ = 1;

        public const int DBSEEK_LASTEQ = 2;

        public const int DBSEEK_AFTEREQ = 4;

        public const int DBSEEK_AFTER = 8;

        public const int DBSEEK_BEFOREEQ = 16;

        public const int DBSEEK_BEFORE = 32;

        public const int DBFIND_FORWARD = 1;

        public const int DBFIND_BACKWARD = -1;

        /// <summary>
        /// Only three edit states appear here; EditDelete (4) in DBEditModeConstants has no DBEDIT_
        /// constant.
        /// </summary>
        public const int DBEDIT_NONE = 0;

        public const int DBEDIT_INPROGRESS = 1;

        public const int DBEDIT_ADD = 2;

        /// <summary>
        /// Connection info codes, numbered 1 to 21 with no 13 or 20;
        /// DdmDatabaseConnection.ConnectInfo answers 4, 5, 18 and 19 and throws NOTSUPPORTED for
        /// the rest.
        /// </summary>
        public const int DBCI_DBMSNAME = 1;

        public const int DBCI_DBMSVERSION = 2;

        public const int DBCI_DEFAULTDATABASE = 3;

        /// <summary>
        /// DdmDatabaseConnection.ConnectInfo answers this code with m_IsolationLevel and code 19
        /// with m_TransactionLevel.
        /// </summary>
        public const int DBCI_ISOLATIONLEVEL = 4;

        public const int DBCI_MODE = 5;

        public const int DBCI_OLEDBVERSION = 6;

        public const int DBCI_PROVIDER = 7;

        public const int DBCI_PROVIDERFILENAME = 8;

        public const int DBCI_PROVIDERNAME = 9;

        public const int DBCI_PROVIDERVERSION = 10;

        public const int DBCI_RETAININGCOMMIT = 11;

        public const int DBCI_RETAININGABORT = 12;

        public const int DBCI_SUPPORTSREADCOMMITTED = 14;

        public const int DBCI_SUPPORTSREADUNCOMMITTED = 15;

        public const int DBCI_SUPPORTSREPEATABLEREAD = 16;

        public const int DBCI_SUPPORTSSERIALIZABLE = 17;

        /// <summary>
        /// The DDM connections answer this code, which their transaction methods ask for; the ADO
        /// connections throw NOTSUPPORTED.
        /// </summary>
        public const int DBCI_SUPPORTSTRANSACTIONS = 18;

        public const int DBCI_TRANSACTIONLEVEL = 19;

        public const int DBCI_VERSION = 21;

        /// <summary>
        /// Record set info codes run 1 to 27, with DBRI_NOOFRECORDS set apart at 99.
        /// </summary>
        public const int DBRI_BOF = 1;

        public const int DBRI_EOF = 2;

        public const int DBRI_EDITMODE = 3;

        public const int DBRI_NOOFFIELDS = 4;

        public const int DBRI_NOOFKEYFIELDS = 5;

        public const int DBRI_COMMANDTYPE = 6;

        public const int DBRI_CURSORLOCATION = 7;

        public const int DBRI_CURSORTYPE = 8;

        public const int DBRI_LOCKTYPE = 9;

        public const int DBRI_INDEX = 10;

        public const int DBRI_FILTER = 11;

        public const int DBRI_ABORTPRESERVE = 12;

        public const int DBRI_CHANGEINSERTEDROWS = 13;

        public const int DBRI_COMMITPRESERVE = 14;

        public const int DBRI_IMMOBILEROWS = 15;

        public const int DBRI_OTHERSCHANGESVISIBLE = 16;

        public const int DBRI_OTHERSINSERTSVISIBLE = 17;

        public const int DBRI_OWNCHANGESVISIBLE = 18;

        public const int DBRI_OWNINSERTSVISIBLE = 19;

        public const int DBRI_QUICKRESTART = 20;

        public const int DBRI_REMOVEDELETEDROWS = 21;

        public const int DBRI_SUPPORTSMOVEPREV = 22;

        public const int DBRI_SUPPORTSINDEX = 23;

        public const int DBRI_SUPPORTSSEEK = 24;

        public const int DBRI_SUPPORTSADDNEW = 25;

        public const int DBRI_SUPPORTSUPDATE = 26;

        public const int DBRI_SUPPORTSDELETE = 27;

        public const int DBRI_NOOFRECORDS = 99;

        /// <summary>
        /// Field info codes; each DBFI_HAS code is one below the code it pairs with, as 13 with 14
        /// for precision and 19 with 20 for CCSID.
        /// </summary>
        public const int DBFI_NAME = 1;

        public const int DBFI_TYPE = 2;

        public const int DBFI_DDSNAME = 3;

        public const int DBFI_KEYFIELD = 4;

        public const int DBFI_DEFINEDSIZE = 5;

        public const int DBFI_ACTUALSIZE = 6;

        public const int DBFI_ALIAS = 7;

        public const int DBFI_COLUMNHEADING = 8;

        public const int DBFI_REFERENCEDFIELD = 9;

        public const int DBFI_TEXT = 10;

        public const int DBFI_HASDEFAULT = 11;

        public const int DBFI_DEFAULT = 12;

        public const int DBFI_HASPRECISION = 13;

        public const int DBFI_PRECISION = 14;

        public const int DBFI_HASSCALE = 15;

        public const int DBFI_SCALE = 16;

        public const int DBFI_HASFORMAT = 17;

        public const int DBFI_FORMAT = 18;

        public const int DBFI_HASCCSID = 19;

        public const int DBFI_CCSID = 20;

        public const int DBFI_OPTIMIZE = 21;
    }
}
