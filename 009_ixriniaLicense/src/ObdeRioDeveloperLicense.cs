/*
 * Gives the web server's developer edition a licence that delegates everything to a local licence.
 * The constructor asks the factory for the local licence of ProductType.ObderioDeveloper, whatever
 * product is executing, and keeps it. Every status flag, the expiry count, Request, Release and
 * Check are passed straight to that licence, and Dispose disposes it. Only the product name and
 * the product type handed to the base class belong to this object itself.
 */
namespace ixrinia.License
{
    /// <summary>
    /// The web server's licence when it runs on a developer's machine: it holds nothing of its
    /// own. Validity, expiry and every feature come from the local licence the factory creates
    /// for the server's developer edition, so without a valid local licence nothing is allowed.
    /// </summary>
    public class ObdeRioDeveloperLicense : LicenseBase
    {
        /// <summary>
        /// Owned by this object from construction on, and disposed together with it.
        /// </summary>
        private readonly ILicense m_License;

        public ObdeRioDeveloperLicense(ProductType executingProductType, ILicenseFactory licenseFactory)
            : base(executingProductType)
        {
            // The factory is called once, here, and always for the developer edition's licence,
            // even when executingProductType names another product.
            m_License = licenseFactory.CreateLocalLicense(ProductType.ObderioDeveloper);
        }

        /// <summary>
        /// Reports the developer edition's name rather than the name for executingProductType.
        /// </summary>
        public override string ProductName => GetProductName(ProductType.ObderioDeveloper);

        public override bool IsValid => m_License.IsValid;
        public override bool IsEvaluation => m_License.IsEvaluation;
        public override bool IsRegistered => m_License.IsRegistered;
        public override bool IsRequested => m_License.IsRequested;
        public override bool IsClientLicense => m_License.IsClientLicense;
        public override bool IsHostLicense => m_License.IsHostLicense;
        public override bool IsExpired => m_License.IsExpired;
        public override int DaysUntilExpiry => m_License.DaysUntilExpiry;

        /// <summary>
        /// Requesting and releasing act on the local licence, so IsRequested afterwards shows that
        /// licence's state.
        /// </summary>
        public override void Request() => m_License.Request();
        public override void Release() => m_License.Release();
        public override bool Check() => m_License.Check();

        public override bool IsLiteclientLicense => m_License.IsLiteclientLicense;
        public override bool IsSmartClientLicense => m_License.IsSmartClientLicense;
        public override bool IsSoarchitectLicense => m_License.IsSoarchitectLicense;
        public override bool IsDesignerLicense => m_License.IsDesignerLicense;
        public override bool IsDeveloperApiLicense => m_License.IsDeveloperApiLicense;
        public override bool Is3270SupportAllowed => m_License.Is3270SupportAllowed;
        public override bool IsDatabaseSupportAllowed => m_License.IsDatabaseSupportAllowed;
        public override bool IsDatabaseBrowsingAllowed => m_License.IsDatabaseBrowsingAllowed;
        public override bool IsDatabaseEditingAllowed => m_License.IsDatabaseEditingAllowed;
        public override bool IsDDESupportAllowed => m_License.IsDDESupportAllowed;
        public override bool IsDLLSupportAllowed => m_License.IsDLLSupportAllowed;
        public override bool IsFTPSupportAllowed => m_License.IsFTPSupportAllowed;
        public override bool IsOfflineSupportAllowed => m_License.IsOfflineSupportAllowed;
        public override bool IsRPCSupportAllowed => m_License.IsRPCSupportAllowed;
        public override bool IsScriptExecutionAllowed => m_License.IsScriptExecutionAllowed;
        public override bool IsScriptEditingAllowed => m_License.IsScriptEditingAllowed;
        public override bool IsWebServiceSupportAllowed => m_License.IsWebServiceSupportAllowed;
        public override bool IsWebServiceBrowsingAllowed => m_License.IsWebServiceBrowsingAllowed;
        public override bool IsWebServiceEditingAllowed => m_License.IsWebServiceEditingAllowed;
        public override bool IsTransactionEditingAllowed => m_License.IsTransactionEditingAllowed;

        /// <summary>
        /// Only an explicit Dispose (disposing true) disposes the local licence; a finalizer leaves
        /// it alone, since that object may already have been finalized.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_License.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
