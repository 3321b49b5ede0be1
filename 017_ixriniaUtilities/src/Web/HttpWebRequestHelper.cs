/*
 * Performs one form-style HTTP request to a fixed URI and returns the response body as text. The
 * constructor stores form values, moves them into the query string for GET, and builds an
 * HttpClient with the handler, default headers and a configured timeout. ExecuteAsync either
 * issues a GET to the base address or posts the URL-encoded values. Both paths share one routine
 * that turns failure statuses into HttpWebException and decodes success bodies. Dispose cancels
 * pending requests, and ExecuteAsync tells that apart from a timeout.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;

namespace ixrinia.Utilities.Web
{
  public class HttpWebRequestHelper : IHttpWebRequestHelper, IDisposable
  {
    #region properties

    /// <summary>
    /// Milliseconds; set once by the static constructor.
    /// </summary>
    private static readonly int DefaultTimeout;

    /// <summary>
    /// The <see cref="HttpClient"/> instance wrapped by this instance.
    /// </summary>
    private System.Net.Http.HttpClient Request { get; set; }

    private HttpMessageHandler RequestHandler { get; set; }

    private string RequestMethod { get; }

    private bool Disposed { get; set; }

    public Dictionary<string, string> PostValues { get; }

    #endregion

    #region supporting properties


    public string EncodedPostValues
    {
      get
      {
        if (PostValues != null && PostValues.Count > 0)
        {
          // Keys are joined raw and values URL-encoded, in dictionary enumeration order: { q = "a
          // b", n = "1" } gives "q=a+b&n=1"; null or empty PostValues give an empty string.
          var encodedValues = string.Join("&", PostValues.Select(
            item => item.Key + "=" + System.Net.WebUtility.UrlEncode(item.Value)));

          return encodedValues;
        }
        else
        {
          return string.Empty;
        }
      }
    }
    #endregion
    #region method implementations of base classes

    /// <see cref="HttpClient"/>
    public int Timeout
    {
      // The getter truncates fractional milliseconds.
      get => (int)Request.Timeout.TotalMilliseconds;
      set => Request.Timeout = TimeSpan.FromMilliseconds(value);
    }

    /// <see cref="HttpWebRequest"/>
    public CookieContainer CookieContainer
    {
      // Only handlers implementing IHttpClientHandler, such as the default
      // HttpClientHandlerWrapper, carry cookies and credentials; with any other handler get and
      // set throw.
      get => RequestHandler is IHttpClientHandler httpClientHandler ? httpClientHandler.CookieContainer : throw new InvalidOperationException("'RequestHandler' does not support 'CookieContainer' property.");
      set
      {
        if (RequestHandler is IHttpClientHandler httpClientHandler)
        {
          httpClientHandler.CookieContainer = value;
        }
        else
        {
          throw new InvalidOperationException("'RequestHandler' does not support 'CookieContainer' property.");
        }
      }
    }

    /// <see cref="HttpWebRequest"/>
    public ICredentials Credentials
    {
      get => RequestHandler is IHttpClientHandler httpClientHandler ? httpClientHandler.Credentials : throw new InvalidOperationException("'RequestHandler' does not support 'Credentials' property.");
      set
      {
        if (RequestHandler is IHttpClientHandler httpClientHandler)
        {
          httpClientHandler.Credentials = value;
        }
        else
        {
          throw new InvalidOperationException("'RequestHandler' does not support 'Credentials' property.");
        }
      }
    }

    #endregion
    #region construction and destruction

    static HttpWebRequestHelper()
    {
      // Starts at 180000 ms, three minutes, replaced by the WebRequestTimeout app setting when it
      // parses as an integer; negative settings become 0.
      DefaultTimeout = 180000;
      if (ConfigurationManager.AppSettings.TryGetInt32("WebRequestTimeout", out var awayTimeout))
      {
        DefaultTimeout = Math.Max(0, awayTimeout);
      }
    }

    private static HttpMessageHandler CreateDefaultRequestHandler()
    {
      // The default handler decompresses gzip and deflate responses itself.
      return new HttpClientHandlerWrapper
      {
        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
      };
    }

    public HttpWebRequestHelper(Uri requestUri)
      : this(requestUri, null, HttpMethod.Get.Method)
    {
    }

    public HttpWebRequestHelper(Uri requestUri, HttpMessageHandler requestHandler)
      : this(requestUri, requestHandler, HttpMethod.Get.Method)
    {
    }

    public HttpWebRequestHelper(Uri requestUri, string method, params KeyValuePair<string, string>[] postValues)
      : this(requestUri, null, method, postValues)
    {

    }

    public HttpWebRequestHelper(Uri requestUri, HttpMessageHandler requestHandler, string method, params KeyValuePair<string, string>[] postValues)
    {
      // Duplicate keys make Dictionary.Add throw ArgumentException; with no values PostValues
      // stays null.
      if (postValues != null && postValues.Length > 0)
      {
        PostValues = new Dictionary<string, string>();
        foreach (var postValue in postValues)
        {
          PostValues.Add(postValue.Key, postValue.Value);
        }

        // For GET the encoded values replace any query already in the URI, so a query of x=1 with
        // values { y = "2" } ends up as y=2; other methods keep them for the body.
        if (method == HttpMethod.Get.Method)
        {
          var uriBuilder = new UriBuilder(requestUri);
          uriBuilder.Query = EncodedPostValues;
          requestUri = uriBuilder.Uri;
        }
      }

      RequestMethod = method;

      // A null handler selects the decompressing default.
      RequestHandler = requestHandler ?? CreateDefaultRequestHandler();

      Request = new System.Net.Http.HttpClient(RequestHandler)
      {
        BaseAddress = requestUri,
      };

      // Default headers go out with every request this client sends; GET requests also ask caches
      // to revalidate.
      Request.DefaultRequestHeaders.Add("User-Agent", "newlook/10.0");
      Request.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
      Request.Timeout = TimeSpan.FromMilliseconds(DefaultTimeout);
      if (method == HttpMethod.Get.Method)
      {
        Request.DefaultRequestHeaders.Add("Cache-Control", "must-revalidate");
      }
      Request.DefaultRequestHeaders.Remove("Expect");
    }

    #endregion
    #region method interface - IDisposable

    /// <summary>
    /// Disposed is set before cancelling so a request cancelled here rethrows its
    /// TaskCanceledException instead of becoming a timeout error; the null check makes repeat calls
    /// do nothing.
    /// </summary>
    public virtual void Dispose()
    {
      if (Request != null)
      {
        Disposed = true;
        Request.CancelPendingRequests();
        Request.Dispose();
        Request = null;
        RequestHandler.Dispose();
        RequestHandler = null;
      }
    }
    #endregion
    #region public methods

    private async Task<string> ExecuteGetAsync(CancellationToken cancelToken, Encoding defaultEncoding)
    {
      using (var response = await Request.GetAsync(Request.BaseAddress, cancelToken).ConfigureAwait(false))
      {
        return await GetResponseAsStringAsync(response, defaultEncoding).ConfigureAwait(false);
      }
    }

    private static async Task<string> GetResponseAsStringAsync(HttpResponseMessage response, Encoding defaultEncoding)
    {
      // A failure with a non-empty body becomes HttpWebException with the body text; an empty or
      // unknown-length body gives a status-only exception.
      if (response.IsSuccessStatusCode == false)
      {
        if (response.Content?.Headers?.ContentLength > 0)
        {
          var message = await HttpWebRequestHelper.GetContentAsString(response, defaultEncoding).ConfigureAwait(false);

          // If cutting between <BODY> and </BODY>, ignoring case, changes the text, the cut part
          // goes through StripHtmlTags and is trimmed of newline characters; otherwise the whole
          // body is the message.
          var cutMessage = message.ExtractBetween("<BODY>", "</BODY>", StringComparison.OrdinalIgnoreCase);
          if (cutMessage != message)
          {
            message = cutMessage.StripHtmlTags().Trim(Environment.NewLine.ToCharArray());
          }

          throw new HttpWebException(response.StatusCode, message);
        }
        else
        {
          throw new HttpWebException(response.StatusCode);
        }
      }

      return await HttpWebRequestHelper.GetContentAsString(response, defaultEncoding).ConfigureAwait(false);
    }
    private static async Task<string> GetContentAsString(HttpResponseMessage response, Encoding defaultEncoding)
    {
      // Encoding precedence is an explicit defaultEncoding, then the Content-Type charset, then
      // UTF-8; a charset unknown to Encoding.GetEncoding throws.
      if (defaultEncoding == null && string.IsNullOrEmpty(response.Content.Headers.ContentType?.CharSet) == false)
      {
        defaultEncoding = Encoding.GetEncoding(response.Content.Headers.ContentType.CharSet);
      }
      defaultEncoding = defaultEncoding ?? Encoding.UTF8;

      using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
      using (var streamReader = new StreamReader(stream, defaultEncoding, true))
      {
        // The reader detects byte order marks, so a BOM in the body overrides the chosen encoding.
        return streamReader.ReadToEnd();
      }
    }
    public async Task<string> ExecuteAsync(CancellationToken cancelToken, Encoding defaultEncoding = null)
    {
      try
      {
        // Any method other than GET is sent as POST carrying the form body, whatever RequestMethod
        // holds.
        if (RequestMethod == HttpMethod.Get.Method)
        {
          return await ExecuteGetAsync(cancelToken, defaultEncoding).ConfigureAwait(false);
        }

        // The writer must be flushed and the stream rewound before StreamContent reads it, or the
        // body would be empty.
        using (var memoryStream = new System.IO.MemoryStream())
        using (var writer = new System.IO.StreamWriter(memoryStream))
        {
          await writer.WriteAsync(EncodedPostValues).ConfigureAwait(false);
          await writer.FlushAsync().ConfigureAwait(false);
          memoryStream.Position = 0;

          // An empty relative URI resolves to BaseAddress.
          var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, string.Empty)
          {
            Content = new StreamContent(memoryStream)
            {
              Headers =
              {
                ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded")
              }
            }
          };

          using (var response = await Request.SendAsync(httpRequestMessage, cancelToken).ConfigureAwait(false))
          {
            return await GetResponseAsStringAsync(response, defaultEncoding).ConfigureAwait(false);
          }
        }
      }
      catch (TaskCanceledException)
      {
        // HttpClient reports its timeout as TaskCanceledException; when neither this object was
        // disposed nor the caller's token cancelled, it is mapped to a RequestTimeout
        // HttpWebException.
        if (Disposed || cancelToken.IsCancellationRequested)
        {
          throw;
        }
        throw new HttpWebException(HttpStatusCode.RequestTimeout);
      }
    }

    #endregion
  }
}
