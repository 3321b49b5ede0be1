/*
 * Two action enums, each paired with a callback delegate. ImportCallback passes the affected
 * object, while ImporterCallback passes a text message instead.
 */
namespace ixrinia.Repository {
    public enum ImportAction {
        None,
        Added,
        Updated,
        Deleted,
        Combined,
        Reordered
    }

    public delegate void ImportCallback(ImportAction action, object item);

    public enum ImporterAction {
        Added,
        Updated,
        Removed
    }

    public delegate void ImporterCallback(ImporterAction action, string message);
}
