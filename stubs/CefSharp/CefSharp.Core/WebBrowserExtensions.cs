// Stand-in for CefSharp.WebBrowserExtensions (CefSharp package, not served here): only the members
// ixrinia calls.
namespace CefSharp
{
    /// <summary>
    /// What every browser control offers: its state and the browser behind it.
    /// </summary>
    public interface IChromiumWebBrowserBase
    {
        bool IsDisposed { get; }

        bool CanExecuteJavascriptInMainFrame { get; }

        IBrowser GetBrowser();
    }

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

        /// <summary>
        /// The main frame of the browser's page, or null before the browser exists.
        /// </summary>
        public static IFrame GetMainFrame(this IChromiumWebBrowserBase browser)
        {
            return browser.GetBrowser()?.MainFrame;
        }
    }
}
