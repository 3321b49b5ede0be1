/*
 * Creates request helpers from a URI and options; the extension overloads build the options from a
 * method, parameters and, optionally, a connection, and leave the handler to its lazy default.
 */
using System;

namespace ixrinia.Communications
{
    public class HttpWebRequestHelperFactory: IHttpWebRequestHelperFactory
    {
        public IHttpWebRequestHelper Create(Uri requestUri, HttpWebRequestOptions options = default)
        {
            return new HttpWebRequestHelper(requestUri, options);
        }
    }

    public static class HttpWebRequestHelperFactoryExtensions
    {
        public static IHttpWebRequestHelper Create(this IHttpWebRequestHelperFactory httpWebRequestHelperFactory, Uri requestUri)
        {
            // Default options give a GET request with no parameters.
            return httpWebRequestHelperFactory.Create(requestUri, default);
        }

        public static IHttpWebRequestHelper Create(this IHttpWebRequestHelperFactory httpWebRequestHelperFactory, Uri requestUri, string method, params System.Collections.Generic.KeyValuePair<string, string>[] requestParams)
        {
            // A null method still means GET through the options getter, and an empty params array
            // sends no parameters.
            return httpWebRequestHelperFactory.Create(requestUri, new HttpWebRequestOptions { Method = method, Params = requestParams });
        }

        public static IHttpWebRequestHelper Create(this IHttpWebRequestHelperFactory httpWebRequestHelperFactory, Connection connection, Uri requestUri, string method, params System.Collections.Generic.KeyValuePair<string, string>[] requestParams)
        {
            return httpWebRequestHelperFactory.Create(requestUri, new HttpWebRequestOptions { Connection = connection, Method = method, Params = requestParams });
        }
    }
}
