/*
 * Fixed license for the Insights product that is always valid, registered and non-expired, and
 * never goes to a host. LicenseProvider keeps one static instance of it. Request, Release and the
 * key hooks do nothing, and Check reduces to IsValid, so it is always true.
 */
#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// InsightLicense class
    /// </summary>
    internal class InsightLicense : LicenseBase, ILocalLicense
    {
        public InsightLicense(ProductType productType) :
            base(productType)
        {
            // Empty because no registration code is issued for this product.
            RegistrationCode = "";
        }

        public override string ProductName => "Insights";

        /// <summary>
        /// Paired with IsExpired false, so the LicenseBase feature getters never throw for this
        /// license.
        /// </summary>
        public override int DaysUntilExpiry => 99999;

        public override bool IsClientLicense => true;

        public override bool IsHostLicense => false;

        public override bool IsEvaluation => false;

        public override bool IsExpired => false;

        public override bool IsRegistered => true;

        public override bool IsRequested => false;

        public override bool IsValid => true;

        public override bool IsLiteclientLicense => false;

        /// <summary>
        /// With both kind flags false, the LicenseBase getters give every feature gated on
        /// !IsLiteclientLicense, such as database or FTP support, as true, and every
        /// Soarchitect-only feature, such as script editing, as false.
        /// </summary>
        public override bool IsSmartClientLicense => false;

        public override bool IsSoarchitectLicense => false;

        public virtual string RegistrationCode { get; protected set; }

        /// <summary>
        /// Accepts any code and changes no state.
        /// </summary>
        public virtual bool ApplyUnlockCode(string unlockCode)
        {
            return true;
        }

        public bool DeleteLicenseFile()
        {
            return false;
        }

        protected virtual void GetKey()
        {
        }

        protected virtual void GetRegistrationNumber()
        {
        }

        /// <summary>
        /// Always reports zero sessions.
        /// </summary>
        public virtual int UpdateSessionNumber()
        {
            return 0;
        }

        public override bool Check()
        {
            return IsValid;
        }

        public override void Release()
        {
        }

        public override void Request()
        {
        }
    }
}
