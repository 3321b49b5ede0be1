/*
 * Declares interfaces over an HTTP client and its handler, so timeout, credentials, cookies and
 * decompression settings can be set on injectable objects that send cancellable requests.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Net;

 
namespace ixrinia.Utilities.Web
{
    public interface IHttpClient : IDisposable
    {
        TimeSpan Timeout { get; set; }
        
        ICredentials Credentials { get; set; }
        
        /// <summary>
        /// Takes a full request message rather than a URI, so headers and other request details are
        /// built by the caller.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken);
    }

    public interface IHttpClientHandler
    {
        DecompressionMethods AutomaticDecompression { get; set; }

        ICredentials Credentials { get; set; }

        CookieContainer CookieContainer { get; set; }
    }

}
