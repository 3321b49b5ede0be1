/*
 * Two sets of per-item locks, Lock/Unlock and SemLock/SemUnlock, each with status queries.
 * CIndexRepositoryView implements them by passing the item's key to its table.
 */
namespace ixrinia.Repository {
    public interface IRepositoryLocks<in TItem> {
        LockStates Lock(TItem item);
        LockStates Unlock(TItem item);
        bool IsLocked(TItem item);
        bool IsLockedByUs(TItem item);
        void SemLock(TItem item);
        void SemUnlock(TItem item);
        bool IsSemLocked(TItem item);
    }
}
