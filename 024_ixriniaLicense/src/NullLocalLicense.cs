/*
 * NullLicense that also fits ILocalLicense, carrying a caller's message in RegistrationCode.
 * ApplyUnlockCode and DeleteLicenseFile both always fail.
 */
#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// NullLicense class
    /// </summary>
    public class NullLocalLicense : NullLicense, ILocalLicense
    {
        public NullLocalLicense(ProductType productType, string message) :
            base(productType)
        {
            // The message is shown where a real license would show its code.
            RegistrationCode = message;
        }

        public string RegistrationCode { get; }

        public bool ApplyUnlockCode(string unlockCode)
        {
            return false;
        }

        public bool DeleteLicenseFile()
        {
            return false;
        }
    }
}
