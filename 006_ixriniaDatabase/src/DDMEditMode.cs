/*
 * Edit states with the same int values as DBEditModeConstants.
 */
namespace ixrinia.Database
{
    internal enum DDMEditMode : int
    {
        EDIT_NONE = 0,
        EDIT_INPROGRESS = 1,
        EDIT_ADD = 2,
        EDIT_DELETE = 4
    }
}
