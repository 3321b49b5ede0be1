/*
 * Search directions: forward is 1 and backward -1, the same as DBFIND_FORWARD and DBFIND_BACKWARD.
 */
namespace ixrinia.Database
{
    public enum DBFindOption
    {
        FORWARD = 1,
        BACKWARD = -1
    }
}
