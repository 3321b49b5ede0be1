namespace ixrinia.Designer
{
    /// <summary>
    /// Defines the current isolation level.
    /// </summary>
    public enum DataLinkIsolationLevel
    {
        /// <summary>No Isolation.</summary>
        None = 0,
        /// <summary>Shared locks are held while the data is read, avoiding dirty reads.</summary>
        ReadCommitted = 1,
        /// <summary>Shared locks are not acquired and no exclusive locks are honored.</summary>
        ReadUncommitted = 2,
        /// <summary>Locks are placed for the duration of the transaction.</summary>
        RepeatableRead = 3,
    }
}
