#nullable enable

using ixrinia.Communications;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.License
{
    /// <summary>
    /// Host license manager;
    /// </summary>
    public interface IHostLicenseManager
    {
        /// <summary>
        /// Request license async
        /// </summary>
        /// <param name="license"></param>
        /// <param name="connection"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<(LicenseResult result, IRequestedLicense? requestedLicense)>
        RequestLicenseAsync(ILicense license,
                            Connection connection,
                            CancellationToken cancellationToken);
    }
}
