/*
 * Edit states whose values 0, 1, 2 and 4 equal those of DDMEditMode; the aliases below reuse those
 * same values.
 */
namespace ixrinia.Database
{
    public enum DBEditModeConstants
    {
        EditNone,
        EditInProgress,
        EditAdd,
        EditDelete = 4,

        // Names 019 DbNavigator uses.
        DB_EDIT_MODE_ADD = EditAdd,
        DB_EDIT_MODE_EDIT = EditInProgress,
        NONE = EditNone
    }
}
