/*
 * Placeholder license that LicenseProvider returns while no license is set. Every feature flag is
 * overridden to return false, so the LicenseBase getters that throw on expiry never run. The
 * license is invalid yet not expired. Request throws, while Release and Check are harmless no-ops.
 */
#nullable enable

using ixrinia.Resources;

namespace ixrinia.License
{
    /// <summary>
    /// NullLicense class
    /// </summary>
    public class NullLicense : LicenseBase
    {
        public override bool IsLiteclientLicense => false;

        public override bool IsSmartClientLicense => false;

        public override bool IsSoarchitectLicense => false;

        public override bool IsValid => false;

        /// <summary>
        /// Overriding these also bypasses the IsExpired check in LicenseBase, so reading them never
        /// throws.
        /// </summary>
        public override bool IsDesignerLicense => false;

        public override bool IsDeveloperApiLicense => false;

        public override bool Is3270SupportAllowed => false;

        public override bool IsDatabaseSupportAllowed => false;

        public override bool IsDatabaseBrowsingAllowed => false;

        public override bool IsDatabaseEditingAllowed => false;

        public override bool IsDDESupportAllowed => false;

        public override bool IsDLLSupportAllowed => false;

        public override bool IsFTPSupportAllowed => false;

        public override bool IsOfflineSupportAllowed => false;

        public override bool IsRPCSupportAllowed => false;

        public override bool IsScriptExecutionAllowed => false;

        public override bool IsScriptEditingAllowed => false;

        public override bool IsWebServiceSupportAllowed => false;

        public override bool IsWebServiceBrowsingAllowed => false;

        public override bool IsWebServiceEditingAllowed => false;

        public override bool IsTransactionEditingAllowed => false;

        public override int DaysUntilExpiry => 0;

        /// <summary>
        /// Not expired but also not valid, so a check on IsExpired alone does not reject this
        /// license.
        /// </summary>
        public override bool IsExpired => false;

        /// <summary>
        /// Reported as an evaluation license, although it grants nothing.
        /// </summary>
        public override bool IsEvaluation => true;

        public override bool IsRegistered => false;

        public override bool IsRequested => false;

        public override bool IsClientLicense => false;

        public override bool IsHostLicense => false;

        /// <summary>
        /// The product type only shapes ProductName via GetProductName: Unspecified yields the
        /// "Unspecified" name.
        /// </summary>
        public NullLicense(ProductType productType) :
            base(productType)
        {
        }

        public override void Request()
        {
            // The message comes from a resource string.
            throw new System.InvalidOperationException(ResourceStrings.NLERCINVALIDLICENSEREQ);
        }

        /// <summary>
        /// Safe to call without a prior Request.
        /// </summary>
        public override void Release()
        {
        }

        public override bool Check()
        {
            return false;
        }
    }
}
