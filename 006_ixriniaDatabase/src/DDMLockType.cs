/*
 * Lock kinds: NO_LOCK is -1 and the others count 0 to 5 in declaration order.
 */
namespace ixrinia.Database
{
    internal enum DDMLockType
    {
        NO_LOCK = -1,
        READ_ALLOW_SHARED_WRITE_LOCK,
        READ_ALLOW_SHARED_READ_LOCK,
        WRITE_ALLOW_SHARED_WRITE_LOCK,
        WRITE_ALLOW_SHARED_READ_LOCK,
        READ_EXCLUSIVE_LOCK,
        WRITE_EXCLUSIVE_LOCK
    }
}
