/*
 * Holds the connection and sign-on credentials used to request the developer's host licence, and
 * keeps the licence from the last successful request until it is released. Request releases any
 * held licence, sends a copy of the connection carrying Username and Password to the host licence
 * manager and blocks until the answer arrives. Release and Dispose give the held licence back.
 */
using System.Threading;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace ixrinia.License
{
    /// <summary>
    /// The IDE's host licence: the developer requests it from the host through the saved host
    /// licence connection. It is valid while the licence the host granted is held.
    /// </summary>
    public class DeveloperHostLicense : HostLicense, IDeveloperHostLicense
    {
        private readonly IHostLicenseManager m_HostLicenseManager;
        private readonly IHostLicenseConfiguration m_Configuration;
        private IRequestedLicense m_RequestedLicense;

        public DeveloperHostLicense(ProductType executingProductType, IHostLicenseManager hostLicenseManager, ICommonUserConfiguration commonUserConfiguration)
            : this(executingProductType, hostLicenseManager, commonUserConfiguration, new HostLicenseConfiguration())
        {
        }

        public DeveloperHostLicense(ProductType executingProductType, IHostLicenseManager hostLicenseManager, ICommonUserConfiguration commonUserConfiguration, IHostLicenseConfiguration configuration)
            : base(executingProductType)
        {
            m_HostLicenseManager = hostLicenseManager;
            m_Configuration = configuration;
            // If no connection is saved, a default Connection is used, so Connection is never null
            // after construction.
            Connection = configuration.Connection ?? new Connection();
            // Common sign-on credentials replace the connection's own only when the connection
            // asks for them and a common configuration was supplied.
            bool common = Connection.UseCommonCredentials && commonUserConfiguration != null;
            Username = common ? commonUserConfiguration.SignonUsername : Connection.Username;
            Password = common ? commonUserConfiguration.SignonPassword : Connection.Password;
        }

        public Connection Connection { get; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string NewPassword { get; set; }

        public void SaveConnection()
        {
            m_Configuration.SaveConnection(Connection);
        }

        LicenseResult IDeveloperHostLicense.Request() => Request(Connection);

        /// <summary>
        /// Releases the licence held, then asks the host for one through the connection, signing on
        /// with Username and Password.
        /// </summary>
        public LicenseResult Request(Connection connection)
        {
            // Releasing first frees any earlier grant, and its count in HostLicense, before a new
            // one is asked for.
            Release();

            // The copy carries the current Username and Password without changing the saved
            // Connection.
            var request = new Connection();
            request.CopyFrom(connection);
            request.Username = Username;
            request.Password = Password;
            // Only the concrete HostLicenseManager accepts a new password; other implementations
            // get the request without one. The call blocks the current thread until the answer
            // arrives.
            var (result, requestedLicense) = (m_HostLicenseManager is HostLicenseManager manager
                    ? manager.RequestLicenseAsync(this, request, NewPassword ?? string.Empty, CancellationToken.None)
                    : m_HostLicenseManager.RequestLicenseAsync(this, request, CancellationToken.None))
                .GetAwaiter().GetResult();
            if (result == LicenseResult.Ok)
            {
                m_RequestedLicense = requestedLicense;
            }
            else
            {
                // A licence object returned together with a failure result is disposed instead of
                // kept.
                requestedLicense?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Throws LicenseException when the host does not grant the licence.
        /// </summary>
        public override void Request()
        {
            LicenseResult result = Request(Connection);
            if (result != LicenseResult.Ok)
            {
                throw new LicenseException(result.ToString());
            }
        }

        public override void Release()
        {
            // Exchange clears the field atomically, so when two callers race, only one of them
            // disposes the licence.
            IRequestedLicense requestedLicense = Interlocked.Exchange(ref m_RequestedLicense, null);
            requestedLicense?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Release();
            }

            base.Dispose(disposing);
        }
    }
}
