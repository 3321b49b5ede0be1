/*
 * Declares a provider of credentials for a connection: a synchronous call with a success flag and
 * an out value, and an asynchronous call with a nullable result and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public interface ICredentialsProvider
    {
        bool GetCredentials(string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials = false);

        Task<Credentials?> GetCredentialsAsync(string description, Connection connection, CancellationToken cancellationToken, bool forceConfirmCredentials = false);
    }
}
