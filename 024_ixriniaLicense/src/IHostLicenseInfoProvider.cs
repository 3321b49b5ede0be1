#nullable enable

using System.Threading.Tasks;

namespace ixrinia.License
{
    /// <summary>
    /// Host license info provider
    /// </summary>
    public interface IHostLicenseInfoProvider
    {
        /// <summary>
        /// Checks if the user has expired passwords or not
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        Task<(bool success, string password)> PasswordExpiredAsync(string username,
                                                                   string? password);

        /// <summary>
        /// Checks has limit been reached
        /// </summary>
        /// <returns></returns>
        Task<bool> LicenseLimitReachedAsync(ILicense license);

        /// <summary>
        /// Checks if the user should be suspended
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        Task<bool> UserSuspendedAsync(ILicense license,
                                      string username);

        /// <summary>
        /// License is invalid
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        Task LicenseInvalidAsync(ILicense license,
                                 InvalidLicenseDetails? details);
    }
}
