namespace ixrinia.RuntimeClient.Repository
{
    /// <summary>
    /// What happened to a repository item view model, as its ChangedDelegate is told.
    /// </summary>
    public enum ChangeAction
    {
        /// <summary>
        /// The item was edited; the callback decides whether the edit counts (and locks the item).
        /// </summary>
        Modified,

        /// <summary>
        /// The item's record state (lock, error) changed.
        /// </summary>
        RecordStateModified,

        /// <summary>
        /// The name the connection list uses for an edit.
        /// </summary>
        Edit = Modified,
    }
}
