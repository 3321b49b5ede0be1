#nullable enable
namespace ixrinia.License
{
    /// <summary>
    /// ILocalLicense interface
    /// </summary>
    public interface ILocalLicense : ILicense
    {
        /// <summary>
        /// Registration code
        /// </summary>
        string RegistrationCode { get; }

        /// <summary>
        /// Applies an unlocking code to the license.
        /// </summary>
        /// <param name="unlockCode"></param>
        /// <returns></returns>
        bool ApplyUnlockCode(string unlockCode);

        /// <summary>
        /// Deletes the license file.
        /// </summary>
        bool DeleteLicenseFile();
    }
}
