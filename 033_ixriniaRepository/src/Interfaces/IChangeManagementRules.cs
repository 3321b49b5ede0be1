/*
 * Exposes a single rule: whether change history is enabled for the repository.
 */
namespace ixrinia.Repository.Interfaces
{
    public interface IChangeManagementRules
    {
        bool IsChangeHistoryEnabled { get; }
    }
}
