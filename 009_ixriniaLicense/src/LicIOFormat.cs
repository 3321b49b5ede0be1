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
        LicIO200 = 1
    }
}
