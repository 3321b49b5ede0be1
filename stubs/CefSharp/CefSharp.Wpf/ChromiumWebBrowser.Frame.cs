// Stand-in for the rest of CefSharp.Wpf.ChromiumWebBrowser that ixrinia calls (CefSharp.Wpf package, not
// served here): handlers, script binding, zoom and the main frame. The page runs in WPF's WebBrowser:
// script goes through its InvokeScript("eval"), zoom is a layout scale (1.2 per level as in Chromium),
// HTML given to LoadHtml passes the main-frame response filter of the resource handlers, and the load
// events follow the control's Navigating/LoadCompleted. There are no developer tools and no pop-up,
// context-menu or download hooks; those handlers are kept for a real engine.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CefSharp.Wpf
{
    public partial class ChromiumWebBrowser
    {
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            "ZoomLevel", typeof(double), typeof(ChromiumWebBrowser), new FrameworkPropertyMetadata(0.0, OnZoomLevelChanged));

        private StandInBrowser m_NativeBrowser;

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IRequestHandler RequestHandler { get; set; }

        public IResourceRequestHandlerFactory ResourceRequestHandlerFactory { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public IDownloadHandler DownloadHandler { get; set; }

        public ILoadHandler LoadHandler { get; set; }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        public bool IsDisposed { get; private set; }

        public bool CanExecuteJavascriptInMainFrame => m_Browser != null && m_Browser.Document != null;

        public IBrowser GetBrowser() => m_Browser == null ? null : (m_NativeBrowser ?? (m_NativeBrowser = new StandInBrowser(this)));

        public void SetZoomLevel(double zoomLevel) => ZoomLevel = zoomLevel;

        /// <summary>
        /// The stand-in has no developer tools: nothing opens.
        /// </summary>
        public void ShowDevTools()
        {
        }

        public void Reload(bool ignoreCache = false)
        {
            Navigate(Address);
        }

        private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double scale = Math.Pow(1.2, (double)e.NewValue);
            ((ChromiumWebBrowser)d).LayoutTransform = new ScaleTransform(scale, scale);
        }

        private void HookBrowser(WebBrowser browser)
        {
            browser.Navigating += (sender, args) =>
            {
                IBrowser native = GetBrowser();
                var loading = new LoadingStateChangedEventArgs(native, false, false, true);
                LoadHandler?.OnLoadingStateChange(this, loading);
                LoadingStateChanged?.Invoke(this, loading);
                var start = new FrameLoadStartEventArgs(native, native.MainFrame, args.Uri?.ToString() ?? Address);
                LoadHandler?.OnFrameLoadStart(this, start);
                FrameLoadStart?.Invoke(this, start);
            };
            browser.LoadCompleted += (sender, args) =>
            {
                IBrowser native = GetBrowser();
                var end = new FrameLoadEndEventArgs(native, native.MainFrame, args.Uri?.ToString() ?? Address, 200);
                LoadHandler?.OnFrameLoadEnd(this, end);
                FrameLoadEnd?.Invoke(this, end);
                var loaded = new LoadingStateChangedEventArgs(native, browser.CanGoBack, browser.CanGoForward, false);
                LoadHandler?.OnLoadingStateChange(this, loaded);
                LoadingStateChanged?.Invoke(this, loaded);
            };
        }

        /// <summary>
        /// Runs the HTML of a main-frame load through the response filter the resource handlers give
        /// (the request handler first, then the factory), as the engine does with a page's bytes.
        /// </summary>
        private string FilterMainFrameHtml(string html, string url)
        {
            IBrowser native = GetBrowser();
            var request = new StandInRequest(url, ResourceType.MainFrame);
            bool disableDefaultHandling = false;
            IResourceRequestHandler handler = RequestHandler?.GetResourceRequestHandler(this, native, native?.MainFrame, request, true, false, null, ref disableDefaultHandling);
            if (handler == null && ResourceRequestHandlerFactory != null && ResourceRequestHandlerFactory.HasHandlers)
            {
                handler = ResourceRequestHandlerFactory.GetResourceRequestHandler(this, native, native?.MainFrame, request, true, false, null, ref disableDefaultHandling);
            }

            using (IResponseFilter filter = handler?.GetResourceResponseFilter(this, native, native?.MainFrame, request, null))
            {
                if (filter == null || !filter.InitFilter())
                {
                    return html;
                }

                var input = new MemoryStream(Encoding.UTF8.GetBytes(html));
                var output = new MemoryStream();
                var buffer = new byte[64 * 1024];
                FilterStatus status;
                do
                {
                    // The engine hands the filter the bytes read so far and a fixed output buffer.
                    int count = input.Read(buffer, 0, buffer.Length);
                    var outBuffer = new byte[buffer.Length];
                    using (var dataIn = count > 0 ? new MemoryStream(buffer, 0, count) : null)
                    using (var dataOut = new MemoryStream(outBuffer))
                    {
                        status = filter.Filter(dataIn, out long read, dataOut, out long written);
                        output.Write(outBuffer, 0, (int)written);
                        if (status == FilterStatus.Error)
                        {
                            return html;
                        }

                        // No input left and nothing written: the filter only waits for bytes that never come.
                        if (count == 0 && written == 0)
                        {
                            break;
                        }
                    }
                } while (status == FilterStatus.NeedMoreData || input.Position < input.Length);

                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        private object EvalInPage(string script)
        {
            return m_Browser?.InvokeScript("eval", new object[] { script });
        }

        private sealed class StandInRequest : IRequest
        {
            public StandInRequest(string url, ResourceType resourceType)
            {
                Url = url;
                ResourceType = resourceType;
            }

            public string Url { get; }

            public ResourceType ResourceType { get; }
        }

        private sealed class StandInBrowser : IBrowser
        {
            public StandInBrowser(ChromiumWebBrowser owner)
            {
                MainFrame = new StandInFrame(owner);
            }

            public IFrame MainFrame { get; }
        }

        /// <summary>
        /// The page's one frame: script runs on the control's thread.
        /// </summary>
        private sealed class StandInFrame : IFrame
        {
            private readonly ChromiumWebBrowser m_Owner;

            public StandInFrame(ChromiumWebBrowser owner)
            {
                m_Owner = owner;
            }

            public long Identifier => 1;

            public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
            {
                m_Owner.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try { m_Owner.EvalInPage(code); }
                    catch (Exception) { /* as in the engine, a failing fire-and-forget script reports nothing */ }
                }));
            }

            public Task<JavascriptResponse> EvaluateScriptAsync(string script)
            {
                return m_Owner.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        return new JavascriptResponse { Success = true, Result = m_Owner.EvalInPage(script) };
                    }
                    catch (Exception e)
                    {
                        return new JavascriptResponse { Success = false, Message = e.Message };
                    }
                }).Task;
            }

            public void Dispose()
            {
            }
        }
    }
}
