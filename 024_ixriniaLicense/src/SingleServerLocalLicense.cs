/*
 * Local server license for one thin-client session that reports valid, registered, requested,
 * evaluation and expired all at once. Because IsExpired is true, every feature getter inherited
 * from LicenseBase throws LicenseException. Request and Release do nothing, and Check always
 * returns true.
 */
#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// Single server local license
    /// </summary>
    public class SingleServerLocalLicense : LicenseBase, IServerLocalLicense
    {
        public SingleServerLocalLicense(ProductType executingProductType)
            : base(executingProductType)
        {
        }

        public override bool IsValid => true;

        public override int DaysUntilExpiry => -1;

        public override void Request()
        {
        }

        public override void Release()
        {
        }

        public override bool Check()
        {
            return true;
        }

        public override bool IsExpired => true;

        public override bool IsEvaluation => true;

        public override bool IsRegistered => true;

        public override bool IsRequested => true;

        public override bool IsClientLicense => false;

        public override bool IsHostLicense => false;

        /// <summary>
        /// Fixed text; no real code is issued.
        /// </summary>
        public string RegistrationCode => "Evaluation license";

        public bool ApplyUnlockCode(string unlockCode)
        {
            // Returns true for any code without changing state.
            return true;
        }

        public bool DeleteLicenseFile()
        {
            return true;
        }

        public int ThinClientAllowedSessions => 1;
    }
}
