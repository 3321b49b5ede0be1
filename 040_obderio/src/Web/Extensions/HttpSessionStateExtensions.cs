/*
 * Reads back the objects that AddSession stores under "HttpSession" and "HttpSettings"; a missing
 * key gives null, and an object of another type makes the cast throw.
 */
#region using

using System.Web;
using obderio.Web.Configuration;

#endregion

namespace obderio.Web.Extensions
{
    public static class HttpSessionStateExtensions
    {
        public static IHttpSession HttpSession(this HttpSessionStateBase session)
        {
            return (IHttpSession) session["HttpSession"];
        }

        public static IHttpSettings HttpSettings(this HttpSessionStateBase session)
        {
            return (IHttpSettings) session["HttpSettings"];
        }
    }
}
