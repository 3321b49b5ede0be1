/*
 * License host that performs no license check: CheckHostLicenseAsync always reports true, and
 * GetHostLicenseAsync returns an empty host ID with int.MinValue connections. Its only real work
 * is fetching auto-signon credentials into the connection.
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

        readonly CancellationTokenSource m_CancellationTokenSource = new();

        public NullLicenseRemoteHost(Connection connection, ICredentialsProvider credentialsProvider)
        {
            Connection = connection;
            CredentialsProvider = credentialsProvider;
        }

        public void SetNewPassword(string newPassword)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Credentials are requested only when AutoSignon is set; a null result leaves
        /// Connection.Credentials unchanged. The token source here is never cancelled, only
        /// disposed.
        /// </summary>
        public async Task<(string HostID, int ConcurrentConnections)> GetHostLicenseAsync()
        {
            if (Connection.AutoSignon)
            {
                var credentials = await CredentialsProvider.GetCredentialsAsync
                (
                    "Auto Signon",
                    Connection,
                    m_CancellationTokenSource.Token,
                    false
                ).ConfigureAwait(false);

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
        /// Handlers are discarded, so subscribing has no effect.
        /// </summary>
        public event VerifyCertificateHandler VerifyCertificate { add { } remove { } }
    }
}
