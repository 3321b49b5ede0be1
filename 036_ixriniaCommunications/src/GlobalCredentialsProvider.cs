/*
 * Supplies sign-on credentials from the shared user configuration. It does so only for connections
 * marked to use common credentials, and only when a non-blank username is configured; otherwise it
 * reports failure. The async form runs the same check and returns null instead of false.
 */
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class GlobalCredentialsProvider : ICredentialsProvider
    {
        private readonly ICommonUserConfiguration m_UserConfiguration;

        public GlobalCredentialsProvider(ICommonUserConfiguration userConfiguration)
        {
            m_UserConfiguration = userConfiguration;
        }

        /// <summary>
        /// credentials is set to an empty value first so the out parameter is assigned on every
        /// return; a null configuration counts as having no username.
        /// </summary>
        public bool GetCredentials(string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials = false)
        {
            credentials = new Credentials();

            if (connection.UseCommonCredentials)
            {
                if (string.IsNullOrWhiteSpace(m_UserConfiguration?.SignonUsername))
                    return false;
                credentials = new Credentials(m_UserConfiguration.SignonUsername, m_UserConfiguration.SignonPassword);
                return true;
            }

            return false;
        }

        public Task<Credentials?> GetCredentialsAsync(string description, Connection connection, CancellationToken cancellationToken, bool forceConfirmCredentials = false)
        {
            return GetCredentials(description, connection, out var credentials) ? Task.FromResult<Credentials?>(credentials) : Task.FromResult((Credentials?)null);
        }
    }
}
