using CefSharp;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// The SmartFrame page's request handler: every navigation is allowed, and resource handling is left
    /// to the browser's ResourceRequestHandlerFactory (CefResourceRequestHandlerFactory).
    /// </summary>
    public class CefRequestHandler : IRequestHandler
    {
        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }
    }
}
