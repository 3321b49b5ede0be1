// Stand-in for CefSharp.IWebBrowser (CefSharp package, not served here): only what ixrinia calls.
using System;

namespace CefSharp
{
    /// <summary>
    /// A browser that loads addresses and HTML text.
    /// </summary>
    public interface IWebBrowser : IDisposable, IChromiumWebBrowserBase
    {
        /// <summary>
        /// The address shown.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// True once the browser can load pages.
        /// </summary>
        bool IsBrowserInitialized { get; }

        /// <summary>
        /// Loads an address (http or file URL).
        /// </summary>
        void Load(string url);

        /// <summary>
        /// Shows the HTML text as the page of the given address.
        /// </summary>
        void LoadHtml(string html, string url);
    }
}
