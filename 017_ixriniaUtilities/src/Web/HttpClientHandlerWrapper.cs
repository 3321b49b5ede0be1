/*
 * Puts an HttpClientHandler behind the IHttpClientHandler interface so callers can set
 * decompression, credentials and cookies without knowing the concrete handler type, while requests
 * pass through DelegatingHandler to that same handler.
 */
using System.Net;
using System.Net.Http;

namespace ixrinia.Utilities.Web
{
  /// <summary>
  /// Wrapper for the <see cref="HttpClientHandler"/> class.
  /// </summary>
  public class HttpClientHandlerWrapper : DelegatingHandler, IHttpClientHandler

  {
    #region properties

    /// <summary>
    /// The <see cref="HttpClientHandler"/> instance wrapped by this instance.
    /// </summary>
    private HttpClientHandler HttpClientHandler { get; }

    /// <see cref="HttpClientHandler.AutomaticDecompression"/>
    public DecompressionMethods AutomaticDecompression
    {
      get => HttpClientHandler.AutomaticDecompression;
      set => HttpClientHandler.AutomaticDecompression = value;
    }

    /// <see cref="HttpClientHandler.Credentials"/>
    public ICredentials Credentials
    {
      get => HttpClientHandler.Credentials;
      set => HttpClientHandler.Credentials = value;
    }

    /// <see cref="HttpClientHandler.CookieContainer"/>
    public CookieContainer CookieContainer
    {
      get => HttpClientHandler.CookieContainer;
      set => HttpClientHandler.CookieContainer = value;
    }

    #endregion
    #region construction and destruction

    /// <summary>
    /// Wraps a newly created HttpClientHandler with default settings.
    /// </summary>
    public HttpClientHandlerWrapper()
      : this(new HttpClientHandler())
    {
    }

    /// <summary>
    /// Passing the handler to the base makes it the inner handler that sends requests, while the
    /// property keeps a typed reference for the forwarded settings.
    /// </summary>
    public HttpClientHandlerWrapper(HttpClientHandler httpClientHandler)
      : base(httpClientHandler)
    {
      HttpClientHandler = httpClientHandler;
    }

    #endregion
  }
}
