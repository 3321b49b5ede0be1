/*
 * Thin IHttpClient over HttpClient that keeps the handler it was built with, so its credentials
 * can be reached later. Requests go straight to HttpClient.SendAsync and the timeout passes
 * through unchanged. Disposing the client also disposes the handler, because an HttpClient built
 * from a handler owns it by default.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public class HttpClientWrapper : IHttpClient
    {
        private HttpClient HttpClient { get; }
        private HttpMessageHandler RequestHandler { get; set; }

        public void Dispose()
        {
            HttpClient?.Dispose();
        }

        public TimeSpan Timeout
        {
            get { return HttpClient.Timeout; }
            set { HttpClient.Timeout = value; }
        }

        /// <summary>
        /// Only handlers implementing IHttpClientHandler or deriving from HttpClientHandler expose
        /// credentials; any other handler makes both get and set throw.
        /// </summary>
        public ICredentials Credentials
        {
            get {
                // The interface check runs first, so HttpClientHandlerWrapper, which is a
                // DelegatingHandler rather than an HttpClientHandler, still exposes its
                // credentials.
                if (RequestHandler is IHttpClientHandler handler)
                {
                    return handler.Credentials;
                }
                if (RequestHandler is HttpClientHandler clientHandler)
                {
                    return clientHandler.Credentials;
                }
                throw new InvalidOperationException();
            }
            set {
                if (RequestHandler is IHttpClientHandler handler)
                {
                    handler.Credentials = value;
                }
                else if (RequestHandler is HttpClientHandler clientHandler)
                {
                    clientHandler.Credentials = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// The default handler is a plain HttpClientHandler, which the Credentials property reaches
        /// through its second check.
        /// </summary>
        public HttpClientWrapper()
        {
            RequestHandler = new HttpClientHandler();
            HttpClient = new HttpClient(RequestHandler);
        }

        public HttpClientWrapper(HttpMessageHandler httpMessageHandler)
        {
            RequestHandler = httpMessageHandler;
            HttpClient = new HttpClient(RequestHandler);
        }

        /// <summary>
        /// Sends the message with whatever method it carries, not only GET, and returns the
        /// response undisposed for the caller to handle.
        /// </summary>
        public Task<HttpResponseMessage> GetAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken)
        {
            return HttpClient.SendAsync(requestMessage, cancellationToken);
        }
    }
}
