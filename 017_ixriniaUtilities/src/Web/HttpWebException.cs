/*
 * Exception carrying the HTTP status of a failed request, with the status and any server error
 * text in its message.
 */
using System;
using System.Net;

namespace ixrinia.Utilities.Web
{
  public class HttpWebException : Exception
  {
    #region properties

    public HttpStatusCode StatusCode { get; }

    #endregion
    #region construction and destruction

    public HttpWebException(HttpStatusCode httpStatusCode)
      : base(string.Format("HTTP request failed. Status: {0}.", httpStatusCode))
    {
      StatusCode = httpStatusCode;
    }

    /// <summary>
    /// For NotFound and "missing" the message is "HTTP request failed. Status: NotFound." followed
    /// by a newline and "Error: missing".
    /// </summary>
    public HttpWebException(HttpStatusCode httpStatusCode, string message)
      : base(string.Format("HTTP request failed. Status: {0}.\nError: {1}", httpStatusCode, message))
    {
      StatusCode = httpStatusCode;
    }

    #endregion
  }
}
