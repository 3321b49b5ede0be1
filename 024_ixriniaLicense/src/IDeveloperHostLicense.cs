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

        /// <summary>
        /// The host licence connection the IDE edits and saves, and the credentials (and new
        /// password, after a password-expired answer) that Request() signs on with.
        /// </summary>
        Connection Connection { get; }
        string Username { get; set; }
        string Password { get; set; }
        string NewPassword { get; set; }

        /// <summary>
        /// Requests a licence through Connection.
        /// </summary>
        new LicenseResult Request();

        void SaveConnection();
    }
}
