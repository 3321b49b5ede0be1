/*
 * Cursor moves numbered 1 to 6, equal to the DBMOVE_ constants in DatabaseConstants. The aliases
 * share those numbers, so ToString may return any of the shared names.
 */
namespace ixrinia.Database
{
    public enum DBMoveOption
    {
        BOF = 1,
        EOF,
        FIRST = 3,
        LAST,
        NEXT,
        PREVIOUS = 6,

        // Names callers use (019 DbRecordSetObject, DbNavigator).
        DB_FIRST = FIRST, DB_LAST = LAST, DB_NEXT = NEXT, DB_PREVIOUS = PREVIOUS,
        DBM_FIRST = FIRST, DBM_LAST = LAST, DBM_NEXT = NEXT, DBM_PREVIOUS = PREVIOUS,

        // Names ixrinia.Designer (027) uses.
        First = FIRST, Next = NEXT
    }
}
