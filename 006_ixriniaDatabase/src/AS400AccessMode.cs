namespace ixrinia.Database
{
    /// <summary>
    /// The connection modes (DbMode access | share bits) that DdmDatabaseConnectionV2.InnerOpen
    /// opens read-only, read-write or write-only. DDM_* is ShareDenyNone, DDM_SHARE_* ShareDenyRead,
    /// FILE_* ShareDenyWrite and DDM_EXCL_* ShareExclusive.
    /// </summary>
    internal static class AS400AccessMode
    {
        public const DbMode DDM_READ = DbMode.DBModeRead | DbMode.DBModeShareDenyNone;
        public const DbMode DDM_SHARE_READ = DbMode.DBModeRead | DbMode.DBModeShareDenyRead;
        public const DbMode DDM_EXCL_READ = DbMode.DBModeRead | DbMode.DBModeShareExclusive;
        public const DbMode DDM_READ_WRITE = DbMode.DBModeReadWrite | DbMode.DBModeShareDenyNone;
        public const DbMode DDM_SHARE_READ_WRITE = DbMode.DBModeReadWrite | DbMode.DBModeShareDenyRead;
        public const DbMode FILE_READ_WRITE = DbMode.DBModeReadWrite | DbMode.DBModeShareDenyWrite;
        public const DbMode DDM_EXCL_READ_WRITE = DbMode.DBModeReadWrite | DbMode.DBModeShareExclusive;
        public const DbMode DDM_WRITE = DbMode.DBModeWrite | DbMode.DBModeShareDenyNone;
        public const DbMode DDM_SHARE_WRITE = DbMode.DBModeWrite | DbMode.DBModeShareDenyRead;
        public const DbMode FILE_WRITE = DbMode.DBModeWrite | DbMode.DBModeShareDenyWrite;
        public const DbMode DDM_EXCL_WRITE = DbMode.DBModeWrite | DbMode.DBModeShareExclusive;
    }
}
