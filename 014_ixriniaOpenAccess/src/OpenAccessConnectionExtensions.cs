using System;
using ixrinia.Communications;

namespace ixrinia.OpenAccess
{
    public static class OpenAccessConnectionExtensions
    {
        public static Uri CreateOpenAccessURLFrom(this Connection connection, string relativeUriPath)
        {
            // The secure flag picks both the scheme and which of the two ports is used.
            var http = connection.IsOpenlookSecure ? "https" : "http";
            var address = connection.InternetAddress;
            var port = connection.IsOpenlookSecure ? connection.OpenlookSecurePort : connection.OpenlookPort;
            var baseUri = new Uri($"{http}://{address}:{port}/");
            // A relative path starting with '/' replaces the base path; the result always has the
            // connection's host and port.
            return new Uri(baseUri, relativeUriPath);
        }
    }
}
