using CefSharp;

namespace ixrinia.SmartFrame.CefHandlers
{
    /// <summary>
    /// Gives every request of the SmartFrame page a CefResourceRequestHandler, which injects the embedded
    /// scripts into the main frame and sub frames and leaves other responses as they are.
    /// </summary>
    public class CefResourceRequestHandlerFactory : IResourceRequestHandlerFactory
    {
        public bool HasHandlers => true;

        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return new CefResourceRequestHandler(null);
        }
    }
}
