namespace ixrinia.License
{
    /// <summary>
    /// Delegate to receive status messages.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The arguments.</param>
    public delegate void HostLicenseMessageDelegate(string format, params object[] args);
}
