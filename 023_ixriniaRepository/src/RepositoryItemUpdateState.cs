/*
 * The kind of change carried by item-updated events: Added for items that had no key, otherwise
 * Updated, and Deleted on removal.
 */
namespace ixrinia.Repository
{
    public enum RepositoryItemUpdateState
    {
        Added,
        Updated,
        Deleted
    }
}
