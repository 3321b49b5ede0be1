/*
 * Builds and runs a single form-style HTTP request and returns its body as a string.
 * HttpWebRequestOptions supplies the method, the parameters and the message handler, each with a
 * default when unset. The helper's constructor turns the parameters into a query string for GET,
 * or keeps them for a form body otherwise, and fixes the full target URI as the HttpClient base
 * address. ExecuteAsync then sends either a GET or a form POST, turns non-success statuses into
 * HttpWebException and maps timeouts to a RequestTimeout exception. Dispose cancels pending
 * requests and marks the helper, so cancellations that follow are rethrown as they are.
 */
using ixrinia.Utilities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    /// <summary>
    /// A default instance means GET, no parameters and a decompressing handler created lazily.
    /// </summary>
    public struct HttpWebRequestOptions
    {
        private Connection fc;
        private string m_Method;
        private KeyValuePair<string, string>[] m_Params;
        private HttpMessageHandler m_MessageHandler;

        public Connection Connection {
            get { return fc; }
            set { fc = value; }
        }

        public string Method
        {
            // Callers compare this value against "GET" with exact case, so any other spelling,
            // such as "get", takes the form-post path.
            get { return m_Method ?? "GET"; }
            set { m_Method = value; }
        }

        public KeyValuePair<string, string>[] Params
        {
            get { return m_Params ?? Array.Empty<KeyValuePair<string, string>>(); }
            set { m_Params = value; }
        }

        public HttpMessageHandler MessageHandler
        {
            // The first read stores a new handler in this copy of the struct only; other copies
            // without a handler each create their own.
            get { return m_MessageHandler ?? (m_MessageHandler = CreateDefaultRequestHandler()); }
            set { m_MessageHandler = value; }
        }

        private static HttpMessageHandler CreateDefaultRequestHandler()
        {
            // The handler is wrapped so that the helper's CookieContainer and Credentials
            // properties, which require IHttpClientHandler, work with the default; gzip and
            // deflate responses are decompressed automatically.
            return new HttpClientHandlerWrapper() {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
        }
    }

    public class HttpWebRequestHelper: IHttpWebRequestHelper
    {
        /// <summary>
        /// Value in milliseconds; 180000 is three minutes, unless the static constructor reads an
        /// override from configuration.
        /// </summary>
        private static readonly int DefaultTimeout = 180000;

        private HttpClient Request { get; set; }

        private HttpMessageHandler RequestHandler { get; set; }

        private string RequestMethod { get; }

        private bool Disposed { get; set; }

        public Dictionary<string, string> PostValues { get; }

        public string EncodedPostValues
        {
            get
            {
                // Only the values are URL-encoded and the keys go in as they are, in the
                // dictionary's enumeration order; for example, {a: "x y", b: "1&2"} yields
                // "a=x+y&b=1%262".
                if (PostValues != null && PostValues.Count > 0)
                    return string.Join(
                        "&",
                        PostValues.Select(item => item.Key + "=" + WebUtility.UrlEncode(item.Value))
                    );
                return string.Empty;
            }
        }
        
        public int Timeout
        {
            // The cast to int truncates the HttpClient timeout to whole milliseconds.
            get { return (int)Request.Timeout.TotalMilliseconds; }
            set { Request.Timeout = TimeSpan.FromMilliseconds(value); }
        }

        public CookieContainer CookieContainer
        {
            get {
                // A plain HttpClientHandler passed through the options fails this check, so both
                // accessors throw for it.
                if (RequestHandler is IHttpClientHandler handler)
                {
                    return handler.CookieContainer;
                }
                throw new InvalidOperationException("'RequestHandler' does not support 'CookieContainer' property.");
            }
            set {
                if (RequestHandler is IHttpClientHandler handler)
                {
                    handler.CookieContainer = value;
                }
                else
                {
                    throw new InvalidOperationException("'RequestHandler' does not support 'CookieContainer' property.");
                }
            }
        }

        public ICredentials Credentials
        {
            get {
                if (RequestHandler is IHttpClientHandler handler)
                {
                    return handler.Credentials;
                }
                throw new InvalidOperationException("'RequestHandler' does not support 'Credentials' property.");
            }
            set {
                if (RequestHandler is IHttpClientHandler handler)
                {
                    handler.Credentials = value;
                }
                else
                {
                    throw new InvalidOperationException("'RequestHandler' does not support 'Credentials' property.");
                }
            }
        }

        static HttpWebRequestHelper()
        {
            // A WebRequestTimeout app setting that parses as an integer replaces the default, and
            // a negative value is clamped to 0.
            if (ConfigurationManager.AppSettings.TryGetInt32("WebRequestTimeout", out int defaultTimeout))
            {
                DefaultTimeout = Math.Max(0, defaultTimeout);
            }
        }

        public HttpWebRequestHelper(Uri requestUri, HttpWebRequestOptions options)
        {
            // Params is never null because of its getter; duplicate keys make Dictionary.Add throw
            // ArgumentException.
            if (options.Params != null && options.Params.Length > 0) {
                PostValues = new Dictionary<string, string>();
                foreach (var item in options.Params) {
                    PostValues.Add(item.Key, item.Value);
                }
                if (options.Method == "GET") {
                    requestUri = new UriBuilder(requestUri) { Query = EncodedPostValues }.Uri;
                }
            }
            RequestMethod = options.Method;
            RequestHandler = options.MessageHandler;
            // The complete request URI serves as the base address, and later calls target it
            // either directly or through an empty relative URI.
            Request = new HttpClient(RequestHandler) { BaseAddress = requestUri };
            Request.DefaultRequestHeaders.Add("User-Agent", "newlook/10.0");
            Request.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
            Request.Timeout = TimeSpan.FromMilliseconds(DefaultTimeout);
            // Only GET requests get this cache header; the agent and keep-alive headers apply to
            // every request.
            if (options.Method == "GET")
            {
                Request.DefaultRequestHeaders.Add("Cache-Control", "must-revalidate");
            }
            Request.DefaultRequestHeaders.Remove("Expect");
        }

        public virtual void Dispose()
        {
            // Request doubles as the disposed marker, so a second call to Dispose does nothing.
            if (Request != null)
            {
                // The flag is set before cancelling, so the catch block in ExecuteAsync sees it
                // and rethrows the cancellation instead of reporting a timeout.
                Disposed = true;
                Request.CancelPendingRequests();
                Request.Dispose();
                Request = null;
                RequestHandler.Dispose();
                RequestHandler = null;
            }
        }

        private async Task<string> ExecuteGetAsync(CancellationToken cancelToken, Encoding defaultEncoding)
        {
            // Using 'Request.BaseAddress' to ignore RelativeUrl property, HttpClient requires changing 'BaseAddress' property to do so.
            using (var response = await Request.GetAsync(Request.BaseAddress, cancelToken).ConfigureAwait(false))
            {
                // The body is read before the using block disposes the response.
                return await GetResponseAsStringAsync(response, defaultEncoding).ConfigureAwait(false);
            }
        }

        private static async Task<string> GetResponseAsStringAsync(HttpResponseMessage response, Encoding defaultEncoding)
        {
            // The body is read only when Content-Length is present and positive; chunked or empty
            // error responses produce an exception that carries only the status.
            if (!response.IsSuccessStatusCode)
            {
                if (response.Content?.Headers?.ContentLength > 0)
                {
                    var content = await GetContentAsString(response, defaultEncoding).ConfigureAwait(false);
                    var innerText = StringHelper.ExtractBetween(content, "<BODY>", "</BODY>", StringComparison.OrdinalIgnoreCase);
                    // When the BODY extraction returns something other than the full text, its
                    // tags are stripped and newline characters are trimmed from both ends;
                    // otherwise the raw body becomes the message.
                    if (innerText != content)
                    {
                        content = StringHelper.StripHtmlTags(innerText).Trim(Environment.NewLine.ToCharArray());
                    }
                    throw new HttpWebException(response.StatusCode, content);
                }
                throw new HttpWebException(response.StatusCode);
            }

            return await GetContentAsString(response, defaultEncoding).ConfigureAwait(false);
        }

        private static async Task<string> GetContentAsString(HttpResponseMessage response, Encoding defaultEncoding)
        {
            // The order of choice is the explicit encoding, then the response charset, then UTF-8;
            // for example, null with charset iso-8859-1 decodes as Latin-1, while an unknown
            // charset name makes GetEncoding throw.
            if (defaultEncoding == null && !string.IsNullOrEmpty(response.Content.Headers.ContentType?.CharSet))
                defaultEncoding = Encoding.GetEncoding(response.Content.Headers.ContentType.CharSet);
            defaultEncoding = defaultEncoding ?? Encoding.UTF8;

            using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(responseStream, defaultEncoding))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Any method other than an exact "GET" is sent as a POST, even when another verb was
        /// requested.
        /// </summary>
        public async Task<string> ExecuteAsync(CancellationToken cancelToken, Encoding defaultEncoding = null)
        {
            try
            {
                if (RequestMethod == "GET")
                {
                    return await ExecuteGetAsync(cancelToken, defaultEncoding).ConfigureAwait(false);
                }
                using (MemoryStream memoryStream = new MemoryStream())
                using (StreamWriter writer = new StreamWriter(memoryStream))
                {
                    // StreamWriter writes UTF-8 without a byte order mark by default; the values
                    // are already URL-encoded, but the keys are not.
                    await writer.WriteAsync(EncodedPostValues).ConfigureAwait(false);
                    await writer.FlushAsync().ConfigureAwait(false);
                    // The stream is rewound after flushing so StreamContent sends the body from
                    // its start; without this step the body would be empty.
                    memoryStream.Position = 0;
                    // An empty relative URI resolves to the base address set in the constructor.
                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, string.Empty)
                    {
                        Content = new StreamContent(memoryStream) { 
                            Headers = {
                                ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded")
                            }
                        }
                    };
                    using (var response = await Request.SendAsync(requestMessage, cancelToken).ConfigureAwait(false))
                    {
                        return await GetResponseAsStringAsync(response, defaultEncoding).ConfigureAwait(false);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as a TaskCanceledException, so a cancellation
                // caused neither by disposal nor by the caller's token is reported as a 408
                // RequestTimeout.
                if (Disposed || cancelToken.IsCancellationRequested)
                {
                    throw;
                }
                throw new HttpWebException(HttpStatusCode.RequestTimeout);
            }
        }
    }
}
