namespace ixrinia.Ddm
{
    /// <summary>
    /// Commit lock levels of the DDM layer. The values are the as400recio AS400File
    /// COMMIT_LOCK_LEVEL_* numbers, since they are passed to startCommitmentControl as int;
    /// READ_UNCOMMITTED is *CHG and READ_COMMITTED is *CS on the host.
    /// </summary>
    public enum CommitLockLevel
    {
        COMMIT_LOCK_LEVEL_ALL = 0,
        COMMIT_LOCK_LEVEL_CHANGE = 1,
        COMMIT_LOCK_LEVEL_CURSOR_STABILITY = 2,
        COMMIT_LOCK_LEVEL_NONE = 3,
        COMMIT_LOCK_LEVEL_DEFAULT = 4,
        COMMIT_LOCK_LEVEL_READ_UNCOMMITTED = COMMIT_LOCK_LEVEL_CHANGE,
        COMMIT_LOCK_LEVEL_READ_COMMITTED = COMMIT_LOCK_LEVEL_CURSOR_STABILITY
    }

    /// <summary>
    /// Keyed read types. EQ..LE are the as400recio KeyedFile KEY_EQ..KEY_LE indices, since they
    /// are passed to KeyedFile.read as int; LASTEQ is resolved by the record set itself.
    /// </summary>
    public enum SearchType
    {
        EQ = 0,
        GT = 1,
        GE = 2,
        LT = 3,
        LE = 4,
        LASTEQ = 5
    }
}
