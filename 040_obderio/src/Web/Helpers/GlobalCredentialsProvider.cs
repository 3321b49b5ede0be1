/*
 * Answers every credential request, in both interfaces' synchronous and asynchronous forms, with
 * the single sign-on user and password from the shared user configuration. Every overload funnels
 * into GetCommonCredentials, and description, cancellation token and forceConfirmCredentials play
 * no part in the result.
 */
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;

namespace obderio.Web.Helpers
{
    public class GlobalCredentialsProvider : ICredentialsProvider, ixrinia.Communications.ICredentialsProvider
    {
        private readonly ICommonUserConfiguration m_UserConfiguration;

        public GlobalCredentialsProvider(ICommonUserConfiguration userConfiguration)
        {
            m_UserConfiguration = userConfiguration;
        }

        /// <summary>
        /// Fails when the configuration is null or its username is blank, leaving credentials as a
        /// default value. The password is passed on without any check, so a set username with an
        /// empty password still succeeds.
        /// </summary>
        public bool GetCommonCredentials(string description, out Credentials credentials)
        {
            credentials = new Credentials();
            if (string.IsNullOrWhiteSpace(m_UserConfiguration?.SignonUsername))
            {
                return false;
            }

            credentials = new Credentials(m_UserConfiguration.SignonUsername, m_UserConfiguration.SignonPassword);
                return true;
        }

        public bool GetCredentials(string description, out Credentials credentials)
        {
            return GetCommonCredentials(description, out credentials);
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task that holds the credentials, or
        /// holds a null Credentials? when no username is configured.
        /// </summary>
        public Task<Credentials?> GetCommonCredentialsAsync(string description, CancellationToken cancellationToken)
        {
            Credentials credentials = new Credentials();
            if (GetCommonCredentials(description, out credentials))
            {
                return Task.FromResult(new Credentials?(credentials));
            }

            return Task.FromResult(new Credentials?());
        }

        public Task<Credentials?> GetCredentialsAsync(string description, CancellationToken cancellationToken)
        {
            return GetCommonCredentialsAsync(description, cancellationToken);
        }

        // The session's host connections ask through ixrinia.Communications' form: the same user for every connection.
        public bool GetCredentials(string description, ixrinia.Communications.Connection connection, out Credentials credentials, bool forceConfirmCredentials = false)
            => GetCommonCredentials(description, out credentials);

        /// <summary>
        /// Gives the same result as the async form without a connection; the connection argument is
        /// not consulted.
        /// </summary>
        public Task<Credentials?> GetCredentialsAsync(string description, ixrinia.Communications.Connection connection, CancellationToken cancellationToken, bool forceConfirmCredentials = false)
            => GetCommonCredentialsAsync(description, cancellationToken);
    }
}
