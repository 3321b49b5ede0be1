/*
 * Commit lock levels numbered 0 to 4 in declaration order; AS400FileInfo.CommitLockLevel stores
 * one.
 */
namespace ixrinia.Database
{
    internal enum DDMCommitLockLevel
    {
        COMMIT_LOCK_LEVEL_ALL,
        COMMIT_LOCK_LEVEL_CHANGE,
        COMMIT_LOCK_LEVEL_CURSOR_STABILITY,
        COMMIT_LOCK_LEVEL_NONE,
        COMMIT_LOCK_LEVEL_DEFAULT
    }
}
