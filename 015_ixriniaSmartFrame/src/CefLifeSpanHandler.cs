/*
 * Decides what happens when a page asks to open a popup. Links aimed at a new window or a new tab
 * go to InternetBrowserHelper.OpenInBrowser, and any failure is written to the page's JavaScript
 * console; no embedded browser is created for them. Other popups are cancelled with a console
 * warning, unless EnableExternalPopups is set, in which case CefSharp opens them. The lifecycle
 * callbacks do nothing, and DoClose returns false.
 */
using ixrinia.Utilities.Logging;
using CefSharp;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.SmartFrame
{
    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// False by default, so every popup that is not a new window or tab is blocked.
        /// </summary>
        public bool EnableExternalPopups { get; set; } = false;

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }

        public bool OnBeforePopup(
            IWebBrowser browserControl,
            IBrowser browser,
            IFrame frame,
            string targetUrl,
            string targetFrameName,
            WindowOpenDisposition targetDisposition,
            bool userGesture,
            IPopupFeatures popupFeatures,
            IWindowInfo windowInfo,
            IBrowserSettings browserSettings,
            ref bool noJavascriptAccess,
            out IWebBrowser newBrowser)
        {
            // External Link Opening
            switch (targetDisposition)
            {
                case WindowOpenDisposition.NewWindow:
                case WindowOpenDisposition.NewBackgroundTab:
                case WindowOpenDisposition.NewForegroundTab:
                    InternetBrowserHelper.OpenInBrowser(targetUrl, (_, message) =>
                    {
                        browserControl.ConsoleWriteError($"Unable to open: {targetUrl}");
                        browserControl.ConsoleWriteError(message);
                    });
                    newBrowser = null;
                    // True cancels CEF's own popup, since the link has already been handed to
                    // OpenInBrowser.
                    return true;

                default:
                    if (!EnableExternalPopups)
                    {
                        browserControl.ConsoleWriteWarning($"Popup blocked: {targetUrl}");
                    }
                    break;
            }

            newBrowser = null;
            // True cancels the popup and false lets CEF create it, so this follows
            // EnableExternalPopups.
            return !EnableExternalPopups;
        }
    }
}
