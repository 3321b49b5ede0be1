/*
 * Contract for obtaining common or specific Credentials by description; sync methods report
 * success through a bool and out parameter, async ones return a nullable result.
 */
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities
{
    public interface ICredentialsProvider
    {
        bool GetCommonCredentials(string description, out Credentials credentials);
        bool GetCredentials(string description, out Credentials credentials);
        Task<Credentials?> GetCommonCredentialsAsync(string description, CancellationToken cancellationToken);
        Task<Credentials?> GetCredentialsAsync(string description, CancellationToken cancellationToken);
    }
}
