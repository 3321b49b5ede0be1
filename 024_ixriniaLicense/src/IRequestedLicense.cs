#nullable enable

using System;
using System.Threading.Tasks;

namespace ixrinia.License
{
    /// <summary>
    /// Requested license
    /// </summary>
    public interface IRequestedLicense : IDisposable
    {
        /// <summary>
        /// Expiry date
        /// </summary>
        string ExpiryDate { get; }

        /// <summary>
        /// Check license async
        /// </summary>
        Task<bool> CheckLicenseAsync();

        /// <summary>
        /// Release license async
        /// </summary>
        Task ReleaseLicenseAsync();
    }
}
