#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// LicenseProvider class contains the current license object
    /// </summary>
    public class LicenseProvider : ILicenseProvider
    {
        /// <summary>
        /// Shared by all providers and returned whenever no license has been set.
        /// </summary>
        private static readonly NullLicense s_NullLicense;
        private static readonly InsightLicense s_InsightLicense;
        private ILicense? m_License;

        static LicenseProvider()
        {
            s_NullLicense = new NullLicense(ProductType.Unspecified);
            s_InsightLicense = new InsightLicense(ProductType.Insights);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseProvider(
            ILicenseFactory? licenseFactory = null)
        {
            LicenseFactory = licenseFactory;
        }

        /// <summary>
        /// License change event
        /// </summary>
        public event LicenseChangedHandler? LicenseChanged;

        /// <summary>
        /// The current license object
        /// </summary>
        public ILicense License {
            // Never returns null: an unset license reads as the shared NullLicense.
            get => m_License ?? s_NullLicense;
            set {
                // Read before assigning, so the event reports the previous effective license.
                ILicense oldLicense = License;
                m_License = value;
                // Raised on every set, even when the same license is assigned again. Handlers run
                // synchronously inside the setter.
                LicenseChanged?.Invoke(
                    new LicenseChangedEventArgs(oldLicense, m_License));
            }
        }

        /// <summary>
        /// License factory
        /// </summary>
        public ILicenseFactory? LicenseFactory { get; set; }
    }
}
