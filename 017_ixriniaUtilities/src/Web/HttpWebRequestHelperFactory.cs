/*
 * Creates HttpWebRequestHelper instances, either a plain GET for a URI or a request with a given
 * method and form values, each using the default handler.
 */
using System;
using System.Collections.Generic;

namespace ixrinia.Utilities.Web
{
    public class HttpWebRequestHelperFactory : IHttpWebRequestHelperFactory
    {
        public IHttpWebRequestHelper Create(Uri requestUri)
        {
            return new HttpWebRequestHelper(requestUri);
        }

        public IHttpWebRequestHelper Create(Uri requestUri, string method, params KeyValuePair<string, string>[] requestParams)
        {
            return new HttpWebRequestHelper(requestUri, method, requestParams);
        }
    }
}
