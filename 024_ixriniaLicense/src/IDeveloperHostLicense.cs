#nullable enable

using ixrinia.Communications;

namespace ixrinia.License
{
    public interface IDeveloperHostLicense : IHostLicense
    {
        /// <summary>
        /// Takes the host connection and reports the outcome as a LicenseResult.
        /// </summary>
        LicenseResult Request(Connection connection);
    }
}
