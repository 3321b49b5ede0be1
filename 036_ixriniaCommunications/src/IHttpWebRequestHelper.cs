/*
 * Runs a request asynchronously and yields a string. The cancellation token is required, while
 * defaultEncoding is optional and null unless a caller supplies it.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IHttpWebRequestHelper : IDisposable
    {
        Task<string> ExecuteAsync(CancellationToken cancelToken, Encoding defaultEncoding = null);
    }
}
