/*
 * Seek modes, each a distinct power of two, equal to the DBSEEK_ constants.
 */
namespace ixrinia.Database
{
    public enum DBSeekOption
    {
        FIRSTEQ = 1,
        LASTEQ = 2,
        AFTEREQ = 4,
        AFTER = 8,
        BEFOREEQ = 16,
        BEFORE = 32
    }
}
