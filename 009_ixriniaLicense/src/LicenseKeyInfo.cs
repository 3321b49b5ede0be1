namespace ixrinia.License
{
    /// <summary>
    /// The <see cref="LicenseKeyInfo"/> is an internal structure used 
    /// to create and check the registration code.
    /// </summary>
    public struct LicenseKeyInfo
    {
        /// <summary>
        /// These values feed creation and checking of the registration code, so changing them
        /// invalidates existing codes.
        /// </summary>
        public string Name { get; set; }
        public string Key { get; set; }
        public int Seed { get; set; }
        public int RegKey2Seed { get; set; }
        public string Alias1 { get; set; }
        public string Alias2 { get; set; }
        public string Alias3 { get; set; }
    }
}
