#nullable enable


namespace ixrinia.License
{
    /// <summary>
    /// LicenseSingleton class
    /// </summary>
    public static class LicenseSingleton
    {
        private static ILicenseProvider? s_LicenseProvider = null;

        /// <summary>
        /// Get or set the licence provider
        /// </summary>
        public static ILicenseProvider LicenseProvider
        {
            // Creates a default provider lazily on the first read.
            get => s_LicenseProvider ?? (s_LicenseProvider = new LicenseProvider());
            // Replacing the provider leaves handlers added through LicenseChanged on the old
            // provider. They get no further notifications.
            set => s_LicenseProvider = value;
        }

        /// <summary>
        /// Notification about license changes
        /// </summary>
        public static event LicenseChangedHandler LicenseChanged
        {
            // Subscribes on whichever provider is current, creating the default one if none exists
            // yet.
            add => LicenseProvider.LicenseChanged += value;

            remove => LicenseProvider.LicenseChanged -= value;
        }

        /// <summary>
        /// Current license information
        /// </summary>
        public static ILicense License
        {
            get => LicenseProvider.License;
            set => LicenseProvider.License = value;
        }

        /// <summary>
        /// Current license factory
        /// </summary>
        public static ILicenseFactory? LicenseFactory
        {
            get => LicenseProvider.LicenseFactory;
            set => LicenseProvider.LicenseFactory = value;
        }
    }
}
