namespace ixrinia.Repository {
    /// <summary>
    /// Unlock must return LockLocked, without trying to unlock, when the item is locked by another
    /// instance.
    /// </summary>
    public interface IRepositoryItemLockState<in TItem> {
        LockStates Lock(TItem item);

        /// <summary>
        /// Unlocks the item
        /// </summary>
        /// <remarks>
        /// If the specified item was not locked by this application instance then
        /// this method should return LockLocked without attempting to unlock the item
        /// </remarks>
        LockStates Unlock(TItem item);
    }
}
