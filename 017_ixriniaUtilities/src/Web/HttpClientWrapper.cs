/*
 * Exposes an HttpClient behind IHttpClient and keeps the message handler it was built with, so
 * Credentials can be forwarded when that handler implements IHttpClientHandler. Timeout passes
 * straight to the client, GetAsync sends any prepared request, and Dispose releases the client.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Web
{
  /// <summary>
  /// Wrapper for the <see cref="HttpClient"/> class.
  /// </summary>
  public class HttpClientWrapper : IHttpClient, IDisposable
  {
    #region properties

    /// <summary>
    /// The <see cref="HttpClient"/> instance wrapped by this instance.
    /// </summary>
    private HttpClient HttpClient { get; }

    /// <summary>
    /// Kept only to reach handler settings; the client is what sends through it.
    /// </summary>
    private HttpMessageHandler RequestHandler { get; set; }

    #endregion

    #region method implementations of base classes

    public void Dispose()
    {
      HttpClient?.Dispose();
    }
    /// <see cref="HttpClient"/>
    public TimeSpan Timeout
    {
      get => HttpClient.Timeout;
      // HttpClient refuses a new timeout once it has started sending a request.
      set => HttpClient.Timeout = value;
    }

    /// <see cref="HttpWebRequest"/>
    public ICredentials Credentials
    {
      // Handlers that do not implement IHttpClientHandler make both get and set throw
      // InvalidOperationException.
      get => RequestHandler is IHttpClientHandler httpClientHandler ? httpClientHandler.Credentials : throw new InvalidOperationException();
      set
      {
        if (RequestHandler is IHttpClientHandler httpClientHandler)
        {
          httpClientHandler.Credentials = value;
        }
        else
        {
          throw new InvalidOperationException();
        }
      }
    }

    #endregion
    #region construction and destruction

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

    #endregion
    #region public methods

    /// <see cref="HttpMessageInvoker"/>
    public Task<HttpResponseMessage> GetAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken)
    {
      // Despite its name this sends the request with whatever method the message carries.
      return HttpClient.SendAsync(requestMessage, cancellationToken);
    }

    #endregion
  }
}
