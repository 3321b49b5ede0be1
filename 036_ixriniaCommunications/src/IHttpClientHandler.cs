/*
 * Exposes handler settings: decompression, credentials, a cookie container and a
 * server-certificate callback. Their names and types match the same properties on
 * HttpClientHandler, so an implementation can forward each one directly.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ixrinia.Communications
{
    public interface IHttpClientHandler
    {
        DecompressionMethods AutomaticDecompression { get; set; }
        ICredentials Credentials { get; set; }
        CookieContainer CookieContainer { get; set; }
        Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> ServerCertificateCustomValidationCallback { get; set; }
    }
}
