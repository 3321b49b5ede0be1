/*
 * Implements the license host interface without any real license check. CheckHostLicenseAsync
 * always reports success, SetNewPassword is not supported, and handlers added to VerifyCertificate
 * are discarded. GetHostLicenseAsync only acts when the connection uses auto signon, in which case
 * it asks the credentials provider for credentials. It then returns an empty string and
 * int.MinValue in every case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class NullLicenseRemoteHost : ILicenseRemoteHost
    {
        private Connection Connection { get; }
        private ICredentialsProvider CredentialsProvider { get; }
        private readonly CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();

        public NullLicenseRemoteHost(Connection connection, ICredentialsProvider credentialsProvider)
        {
            this.Connection = connection;
            CredentialsProvider = credentialsProvider;
        }

        public void SetNewPassword(string newPassword)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stored credentials change only when the provider returns a value; a null result leaves
        /// the connection's credentials untouched.
        /// </summary>
        public async Task<(string, int)> GetHostLicenseAsync()
        {
            if (Connection.AutoSignon)
            {
                var credentials = await CredentialsProvider.GetCredentialsAsync("Auto Signon", Connection, m_CancellationTokenSource.Token, false).ConfigureAwait(false);

                if (credentials != null)
                {
                    Connection.Credentials = credentials.Value;
                }
            }
            return (string.Empty, int.MinValue);
        }

        public Task<bool> CheckHostLicenseAsync()
        {
            return Task.FromResult(true);
        }

        public void Dispose()
        {
            m_CancellationTokenSource.Dispose();
        }

        /// <summary>
        /// The accessors are empty, so subscriptions are neither stored nor ever raised.
        /// </summary>
        public event VerifyCertificateHandler VerifyCertificate
        {
            add
            {
            }
            remove
            {
            }
        }
    }
}
