namespace ixrinia.Repository
{
    /// <summary>
    /// The edit lock of a repository item. Several names stand for each state because callers
    /// name them differently; only the four values count.
    /// </summary>
    public enum LockStates
    {
        /// <summary>Not locked.</summary>
        None                = 0,
        Unlocked            = None,
        IsUnlocked          = None,

        /// <summary>Locked by this user, for editing.</summary>
        Locked              = 1,
        UsLocked            = Locked,
        LockedByUs          = Locked,
        IsLocked            = Locked,
        LockedForEdit       = Locked,
        LockedSuccessfully  = Locked,
        ThisUser            = Locked,

        /// <summary>Locked by another user or process.</summary>
        LockedByOther       = 2,
        OtherUser           = LockedByOther,

        /// <summary>The lock could not be taken.</summary>
        Failed              = 3,
        FailedToLock        = Failed,
        LockFailed          = Failed,
        ERROR_LOCKING_ITEM  = Failed
    }

    /// <summary>
    /// An item whose repository record can be locked for editing.
    /// </summary>
    public interface ILockState
    {
        LockStates LockState { get; set; }

        bool IsLockedByUs { get; }

        bool Lock();

        bool Unlock();
    }
}
