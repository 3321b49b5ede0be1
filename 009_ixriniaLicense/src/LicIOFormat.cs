namespace ixrinia.License
{
    /// <summary>
    /// Enum LicIOFormat
    /// </summary>
    public enum LicIOFormat
    {
        /// <summary>
        /// The lic i o100
        /// </summary>
        LicIO100 = 0,
        /// <summary>
        /// The lic i o200
        /// </summary>
        LicIO200 = 1,
        /// <summary>
        /// LicIO100, by the name HostLicenseConfigurator uses.
        /// </summary>
        LicIO0 = LicIO100,
        /// <summary>
        /// LicIO200 (usage counted across logical partitions), by the name HostLicenseConfigurator uses.
        /// </summary>
        LicIO3 = LicIO200
    }
}
