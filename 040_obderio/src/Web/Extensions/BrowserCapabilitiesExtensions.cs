using System;
using System.Web;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// What the requesting browser can do with CSS, from its name and version.
    /// </summary>
    public static class BrowserCapabilitiesExtensions
    {
        /// <summary>
        /// Every browser but Internet Explorer before version 9 scales with CSS transforms.
        /// </summary>
        public static bool SupportsCssTransform(this HttpBrowserCapabilitiesBase browserCapabilities)
        {
            return !IsInternetExplorer(browserCapabilities) || browserCapabilities.MajorVersion >= 9;
        }

        /// <summary>
        /// Only Internet Explorer before version 10 knows the proprietary CSS filters.
        /// </summary>
        public static bool SupportsCssFilter(this HttpBrowserCapabilitiesBase browserCapabilities)
        {
            return IsInternetExplorer(browserCapabilities) && browserCapabilities.MajorVersion < 10;
        }

        private static bool IsInternetExplorer(HttpBrowserCapabilitiesBase browserCapabilities)
        {
            return browserCapabilities != null &&
                   (string.Equals(browserCapabilities.Browser, "IE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(browserCapabilities.Browser, "InternetExplorer", StringComparison.OrdinalIgnoreCase));
        }
    }
}
