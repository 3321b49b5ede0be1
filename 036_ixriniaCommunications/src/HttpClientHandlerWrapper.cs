/*
 * Adapts a real HttpClientHandler so it can sit in a handler pipeline as a DelegatingHandler while
 * exposing its decompression, credential, cookie and certificate settings through
 * IHttpClientHandler. Every property reads and writes the wrapped handler directly, so a change
 * made through the wrapper and one made on the inner handler affect the same setting.
 */
using System.Net;
using System.Net.Http;

namespace ixrinia.Communications
{
    public class HttpClientHandlerWrapper : DelegatingHandler, IHttpClientHandler
    {
        private HttpClientHandler HttpClientHandler { get; }

        public DecompressionMethods AutomaticDecompression
        {
            get { return HttpClientHandler.AutomaticDecompression; }
            set { HttpClientHandler.AutomaticDecompression = value; }
        }

        public ICredentials Credentials
        {
            get { return HttpClientHandler.Credentials; }
            set { HttpClientHandler.Credentials = value; }
        }

        public CookieContainer CookieContainer
        {
            get { return HttpClientHandler.CookieContainer; }
            set { HttpClientHandler.CookieContainer = value; }
        }

        public System.Func<HttpRequestMessage, System.Security.Cryptography.X509Certificates.X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, System.Net.Security.SslPolicyErrors, bool> ServerCertificateCustomValidationCallback
        {
            get { return HttpClientHandler.ServerCertificateCustomValidationCallback; }
            set { HttpClientHandler.ServerCertificateCustomValidationCallback = value; }
        }

        public HttpClientHandlerWrapper() : this(new HttpClientHandler()) { }
        /// <summary>
        /// The handler becomes the base InnerHandler, so requests sent through the wrapper reach
        /// it, and disposing the wrapper disposes it as well.
        /// </summary>
        public HttpClientHandlerWrapper(HttpClientHandler httpClientHandler) : base(httpClientHandler)
        {
            HttpClientHandler = httpClientHandler;
        }
    }
}
