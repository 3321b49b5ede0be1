namespace ixrinia.Designer
{
    /// <summary>
    /// Defines the accessibility of a database's records.
    /// </summary>
    public enum DataLinkOpenType
    {
        /// <summary>Contents are accessable in read only mode.</summary>
        Read = 0,
        /// <summary>Contents are accessable in write only mode.</summary>
        Write = 1,
        /// <summary>Contents are accessable in read and write mode.</summary>
        ReadWrite = 2
    }
}
