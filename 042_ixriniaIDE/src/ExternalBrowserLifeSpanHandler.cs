/*
 * Stops every popup from opening inside the embedded CefSharp browser. Instead, it passes absolute
 * http, https or mailto targets to Process.Start and drops other targets; the remaining lifespan
 * callbacks do nothing.
 */
using System;
using System.Diagnostics;
using CefSharp;

namespace ixrinia.IDE
{
    public class ExternalBrowserLifeSpanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            Uri uri;
            // Relative URLs and other schemes fail this test and are dropped, but the popup is
            // still cancelled.
            if (Uri.TryCreate(targetUrl, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
            {
                Process.Start(targetUrl);
            }
            // Return true to handle this action ourselves.
            return true;
        }

        public void OnBeforeClose(IWebBrowser browser)
        {
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return true;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
