/*
 * Lock kinds by int code, with -1 for the unspecified case.
 */
namespace ixrinia.Database
{
    public enum DBLockTypeConstants
    {
        DBLockOptimistic = 3,
        DBLockPessimistic = 2,
        DBLockReadOnly = 1,
        DBLockUnspecified = -1
    }
}
