using ixrinia.Utilities;

namespace ixrinia.Database
{
    /// <summary>
    /// An exception thrown for database errors in an effort to retrieve a value from the database.
    /// </summary>
    public class DatabaseException : NewlookRuntimeException
    {
        /// <summary>
        /// Every database exception carries the same HResult, so callers tell errors apart by
        /// DbError.
        /// </summary>
        private const int LegacyExceptionHResult = 1246;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseException"/>.
        /// </summary>
        /// <param name="dbError">
        /// The error code representing the type of database error that occurred.
        /// </param>
        public DatabaseException(DbErrorCode dbError)
            : base ($"{System.Enum.GetName(typeof(DbErrorCode), dbError)}({(int)dbError})", LegacyExceptionHResult)
        {
            DbError = dbError;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseException"/>.
        /// </summary>
        /// <param name="dbError">
        /// The error code representing the type of database error that occurred.
        /// </param>
        /// <param name="error">
        /// The message defining the error.
        /// </param>
        public DatabaseException(DbErrorCode dbError, string error ) :
            base( error, LegacyExceptionHResult )
        {
            DbError = dbError;
        }

        /// <summary>
        /// Set once at construction and kept whatever message was passed.
        /// </summary>
        public DbErrorCode DbError { get; private set; }
    }
}
