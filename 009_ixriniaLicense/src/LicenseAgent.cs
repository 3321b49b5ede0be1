/*
 * Supplies the host side of licensing for one connection: GetHostLicenseAsync either obtains a
 * requested license from the host license manager or, when no host license applies, fills in
 * auto-signon credentials on the connection. The requested license obtained there is kept in a
 * field, which CheckHostLicenseAsync and Dispose both use, so the check only does real work after
 * a successful GetHostLicenseAsync and before Dispose. One cancellation token source is shared by
 * every awaited request so that Dispose can cancel them.
 */
using ixrinia.Communications;
using ixrinia.Utilities;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ixrinia.License
{
    /// <summary>
    /// Returns the HostLicense in case one is requested.
    /// </summary>
    public class LicenseAgent
        : ILicenseRemoteHost, IDisposable
    {
        #region declarations

        /// <summary>
        /// Null until GetHostLicenseAsync succeeds on the host-license path, and null again after
        /// Dispose; while it is null, CheckHostLicenseAsync reports success.
        /// </summary>
        private IRequestedLicense m_RequestedHostLicense = null;
        private readonly CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();


        #endregion

        #region ctors
        public LicenseAgent(
            ILicenseProvider licenseProvider,
            IHostLicenseManager hostLicenseManager,
            ICredentialsProvider credentialsProvider,
            Connection connection)
        {
            // The license is read from the provider once here, and GetHostLicenseAsync tests this
            // captured value.
            License = licenseProvider.License;
            HostLicenseManager = hostLicenseManager;
            CredentialsProvider = credentialsProvider;
            Connection = connection;
        }
        #endregion

        #region properties
        ILicense License { get; }
        IHostLicenseManager HostLicenseManager { get; }
        ICredentialsProvider CredentialsProvider { get; }
        Connection Connection { get; }
        #endregion

        #region methods

        #region ILicenseHostAgent
        public void Dispose()
        {
            // Cancelling first stops any RequestLicenseAsync or GetCredentialsAsync call still
            // waiting on the token.
            m_CancellationTokenSource?.Cancel();

            m_RequestedHostLicense?.Dispose();
            m_RequestedHostLicense = null;
        }

        public void SetNewPassword(string newPassword)
        {
            throw new NotSupportedException();
        }

        public async Task<(string, int)> GetHostLicenseAsync()
        {
            // Example: a license that is not an IHostLicense, with batch mode off, skips the
            // manager; it only updates Connection.Credentials when AutoSignon is set without
            // Kerberos, and a null credentials result leaves them unchanged.
            if (License is IHostLicense || Connection.UseBatchMode)
            {
                (LicenseResult licResult, IRequestedLicense requestedLicense) = await HostLicenseManager.RequestLicenseAsync(License, Connection,
                    m_CancellationTokenSource.Token).ConfigureAwait(false);

                // Any result other than OKAY becomes a HostException, so the requested license is
                // stored only on success.
                if (licResult != LicenseResult.OKAY)
                {
                    throw new HostException(ExceptionReasons.NocallicTerminatedUnexpectedly);
                }
                m_RequestedHostLicense = requestedLicense;
                return (m_RequestedHostLicense.ExpiryDate, -1);
            }
            else
            {
                if (Connection.AutoSignon && !Connection.UseKerberos)
                {
                    Credentials? credentials = await CredentialsProvider.GetCredentialsAsync(
                        "Auto Signon", Connection,m_CancellationTokenSource.Token, false).ConfigureAwait(false);

                    if (credentials != null)
                        Connection.Credentials = credentials.Value;
                }
            }
            return (string.Empty, -1);
        }
        #endregion

        #region ILicenseRemoteHost
        public async Task<bool> CheckHostLicenseAsync()
        {
            // With no requested license the check passes without asking anything.
            bool checkPassed = m_RequestedHostLicense == null;
            if (!checkPassed)
                checkPassed = await m_RequestedHostLicense.CheckLicenseAsync().ConfigureAwait(false);

            return checkPassed;
        }
        #endregion

        #region events
        public event VerifyCertificateHandler VerifyCertificate
        {
            // Handlers are accepted but not stored, so this class never raises the event.
            add { }
            remove { }
        }
        #endregion
        #endregion
    }
}
