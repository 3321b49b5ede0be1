/*
 * Exception carrying the HTTP status of a failed request, with an optional server message on a
 * second line.
 */
using System;
using System.Net;

namespace ixrinia.Communications
{
    public class HttpWebException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public HttpWebException(HttpStatusCode httpStatusCode) : base(string.Format("HTTP request failed. Status: {0}.", httpStatusCode))
        {
            StatusCode = httpStatusCode;
        }

        /// <summary>
        /// For example, NotFound with "gone" gives "HTTP request failed. Status: NotFound."
        /// followed by "Error: gone".
        /// </summary>
        public HttpWebException(HttpStatusCode httpStatusCode, string message) : base(string.Format("HTTP request failed. Status: {0}.\nError: {1}", httpStatusCode, message))
        {
            StatusCode = httpStatusCode;
        }
    }
}
