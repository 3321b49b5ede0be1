// Stand-in for the CefSharp handler interfaces and their argument types (CefSharp package, not served
// here): the members ixrinia implements or reads. The stand-in browser (CefSharp.Wpf) calls the load
// handler and the resource handlers' response filter; the others are kept for a real engine.
using System;
using System.IO;

namespace CefSharp
{
    /// <summary>
    /// CefSharp's enumeration names Chromium's whole list of network errors; only three of them are
    /// named here, so any other code shows up as a bare number.
    /// </summary>
    public enum CefErrorCode { None = 0, Failed = -2, Aborted = -3 }

    public enum CefReturnValue { Cancel = 0, Continue = 1, ContinueAsync = 2 }

    public enum FilterStatus { NeedMoreData, Done, Error }

    public enum UrlRequestStatus { Unknown, Success, IoPending, Canceled, Failed }

    public enum ResourceType { MainFrame, SubFrame, Stylesheet, Script, Image, FontResource, SubResource, Object, Media, Worker, SharedWorker, Prefetch, Favicon, Xhr, Ping, ServiceWorker, CspReport, PluginResource }

    /// <summary>
    /// CefSharp also names the menu commands (Back, Forward, Copy, Paste and more) and the key and
    /// mouse flags; here there is only NotFound and None.
    /// </summary>
    public enum CefMenuCommand { NotFound = -1 }

    [Flags]
    public enum CefEventFlags { None = 0 }

    /// <summary>
    /// These three are empty here. In CefSharp they expose the clicked position and the selection,
    /// edit the menu (Clear, AddItem and the like), and continue or cancel the menu.
    /// </summary>
    public interface IContextMenuParams { }

    public interface IMenuModel { }

    public interface IRunContextMenuCallback { }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IBrowser browser, IFrame frame, string url)
        {
            Browser = browser;
            Frame = frame;
            Url = url;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, string url, int httpStatusCode)
        {
            Browser = browser;
            Frame = frame;
            Url = url;
            HttpStatusCode = httpStatusCode;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public string Url { get; }
        public int HttpStatusCode { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(IBrowser browser, IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Browser = browser;
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }
        public string FailedUrl { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(IBrowser browser, bool canGoBack, bool canGoForward, bool isLoading)
        {
            Browser = browser;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
            IsLoading = isLoading;
        }

        public IBrowser Browser { get; }
        public bool CanGoBack { get; }
        public bool CanGoForward { get; }
        public bool IsLoading { get; }
    }

    public interface ILoadHandler
    {
        void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs);

        void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs);

        void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs);

        void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs);
    }

    /// <summary>
    /// A request the browser is about to make.
    /// </summary>
    public interface IRequest
    {
        /// <summary>
        /// CefSharp's IRequest also carries the method, the headers, the post data and more;
        /// handlers built on this stub can read only the URL and the resource type.
        /// </summary>
        string Url { get; }

        ResourceType ResourceType { get; }
    }

    public interface IResponse { }

    public interface IRequestCallback : IDisposable { }

    public interface ICookieAccessFilter { }

    public interface IResourceHandler : IDisposable { }

    /// <summary>
    /// Rewrites a response's bytes while they stream in.
    /// </summary>
    public interface IResponseFilter : IDisposable
    {
        bool InitFilter();

        FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten);
    }

    public interface IResourceRequestHandler : IDisposable
    {
        ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);

        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);

        IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);

        void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);

        bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);

        IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);

        void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);

        bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
    }

    /// <summary>
    /// Hands out the resource handler of each request (consulted when the request handler gives none).
    /// </summary>
    public interface IResourceRequestHandlerFactory
    {
        bool HasHandlers { get; }

        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    /// <summary>
    /// CefSharp's IRequestHandler has further callbacks, among them authentication, certificate
    /// errors and render-process termination; implementing only these two methods satisfies this
    /// stub, not the real interface.
    /// </summary>
    public interface IRequestHandler
    {
        /// <summary>
        /// Returns true to cancel the navigation.
        /// </summary>
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);

        /// <summary>
        /// The resource handler of the request, or null to ask the browser's ResourceRequestHandlerFactory.
        /// </summary>
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    /// <summary>
    /// Decides where downloads go.
    /// </summary>
    public interface IDownloadHandler
    {
    }
}
