/*
 * Builds a request helper from a URI and options. The helper it returns is IDisposable.
 */
using System;

namespace ixrinia.Communications
{
    public interface IHttpWebRequestHelperFactory
    {
        IHttpWebRequestHelper Create(Uri requestUri, HttpWebRequestOptions options);
    }
}
