/*
 * Reduces an HTTP client to a timeout, credentials and a cancellable GetAsync that takes a
 * prepared HttpRequestMessage. Implementations must also be IDisposable.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IHttpClient : IDisposable
    {
        TimeSpan Timeout { get; set; }
        ICredentials Credentials { get; set; }

        Task<HttpResponseMessage> GetAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken);
    }
}
