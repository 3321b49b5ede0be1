// Stand-in for CefSharp.WebBrowserExtensions (CefSharp package, not served here): only the members
// ixrinia calls.
namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Shows the HTML text as a page of its own (base64Encode only chooses how Chromium encodes
        /// the data address).
        /// </summary>
        public static void LoadHtml(this IWebBrowser browser, string html, bool base64Encode)
        {
            browser.LoadHtml(html, "about:blank");
        }
    }
}
