/*
 * Declares a disposable helper that runs one web request and returns its result as a string, plus
 * a factory that builds such helpers for a URI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Web
{
    public interface IHttpWebRequestHelper: IDisposable
    {
        Task<string> ExecuteAsync(CancellationToken cancelToken, Encoding defaultEncoding = null);
    }

    public interface IHttpWebRequestHelperFactory
    {
        IHttpWebRequestHelper Create(Uri requestUri);

        /// <summary>
        /// The params array lets callers pass zero or more name/value pairs together with the
        /// method name.
        /// </summary>
        IHttpWebRequestHelper Create(Uri requestUri, string method, params KeyValuePair<string, string>[] requestParams);
    }
}
