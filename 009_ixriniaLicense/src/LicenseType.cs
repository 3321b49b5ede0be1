namespace ixrinia.License
{
    /// <summary>
    /// Type of the license
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// The local
        /// </summary>
        Local = 0,
        /// <summary>
        /// Type of the smart client
        /// </summary>
        SmartClient = 1,
        /// <summary>
        /// Type of the soarchitect
        /// </summary>
        Soarchitect = 7,
        /// <summary>
        /// Type of the lite client
        /// </summary>
        LiteClient = 8,
        /// <summary>
        /// Type of the server
        /// </summary>
        Ilook = 9,
        /// <summary>
        /// Type of Lookdirect Direct
        /// </summary>
        Lookdirect = 10,
        /// <summary>
        /// No host licence is requested (LicenseRemoteHost skips the request).
        /// </summary>
        None = Local,
        /// <summary>
        /// The names ixrinia.nlhlm picks from the LicenseFlags a client sends: the lite client
        /// feature, the soarchitect feature, the default feature, and no feature (batch only).
        /// </summary>
        Reservation = LiteClient,
        Platinum5 = Soarchitect,
        Utility = SmartClient,
        Relationship = None
    }
}
