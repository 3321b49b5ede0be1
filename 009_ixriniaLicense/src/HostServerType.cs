namespace ixrinia.License
{
    /// <summary>
    /// Type of host server
    /// </summary>
    public enum HostServerType
    {
        /// <summary>
        /// The central server
        /// </summary>
        CentralServer = 0,
        /// <summary>
        /// The signon server
        /// </summary>
        SignonServer = 1
    }
}
