using CefSharp;
using System.Linq;
using System.Reflection;

namespace ixrinia.SmartFrame
{
    /// <seealso cref="CefSharp.ILoadHandler" />
    public class CefLoadHandler : ILoadHandler
    {
        /// <summary>
        /// Called when the browser has finished loading a frame within the page.
        /// </summary>
        /// <param name="browserControl">The browser control.</param>
        /// <param name="args">The <see cref="FrameLoadEndEventArgs" /> instance containing the event data.</param>
        public void OnFrameLoadEnd(IWebBrowser browserControl, FrameLoadEndEventArgs args)
        {
            // no-op
        }
        /// <summary>
        /// Called when a frame loading state has changed to loading.
        /// </summary>
        /// <param name="browserControl">The browser control.</param>
        /// <param name="args">The <see cref="FrameLoadStartEventArgs" /> instance containing the event data.</param>
        public void OnFrameLoadStart(IWebBrowser browserControl, FrameLoadStartEventArgs args)
        {
            // Runs on every frame load start, including child frames and every reload, so the
            // helper scripts are injected again each time a frame starts loading.
            LoadResources(args.Frame);
        }

        /// <summary>
        /// Called when a load fails; writes the error and the failed URL to the browser console.
        /// </summary>
        /// <param name="browserControl">The browser control.</param>
        /// <param name="args">The <see cref="LoadErrorEventArgs" /> instance containing the event data.</param>
        public void OnLoadError(IWebBrowser browserControl, LoadErrorEventArgs args)
        {
            // Errors go to the page's own console, so they show up in the browser developer tools
            // and not as a dialog.
            browserControl.ConsoleWriteError(string.Format("Load error({0}): {1}", args.ErrorCode, args.ErrorText));
            browserControl.ConsoleWriteError("     URL: " + args.FailedUrl);
        }

        /// <summary>
        /// Called when the loading state has changed. This callback will be executed twice -- once
        ///             when loading is initiated either programmatically or by user action, and once when loading
        ///             is terminated due to completion, cancellation of failure.
        /// </summary>
        /// <param name="browserControl">The browser control.</param>
        /// <param name="args">The <see cref="LoadingStateChangedEventArgs" /> instance containing the event data.</param>
        public void OnLoadingStateChange(IWebBrowser browserControl, LoadingStateChangedEventArgs args)
        {
            // no-op
        }

        /// <summary>
        /// Loads the resources.
        /// </summary>
        /// <param name="frame">The frame.</param>
        private static void LoadResources(IFrame frame)
        {
            // Order matters: jQuery must run before jQuery UI, and both before Id.js and
            // SmartFrameLoad.js, which may rely on them. Each call is queued asynchronously in
            // this order.
            ExecuteJavaScriptAsyncFromResource(frame, "Scripts.jquery-3.1.1.min.js", "Scripts/jquery-3.1.1.min.js");
            ExecuteJavaScriptAsyncFromResource(frame, "Scripts.jquery-ui-1.12.1.min.js", "Scripts/jquery-ui-1.12.1.min.js");
            ExecuteJavaScriptAsyncFromResource(frame, "Scripts.Id.js", "Scripts/Id.js");
            ExecuteJavaScriptAsyncFromResource(frame, "Scripts.SmartFrameLoad.js", "Scripts/SmartFrameLoad.js");
        }

        /// <summary>
        /// Executes the javascript async from resource.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="url">The URL.</param>
        private static void ExecuteJavaScriptAsyncFromResource(IFrame frame, string resourceName, string url)
        {
            // The resource name is relative; the assembly's module name is prefixed to it, so
            // "Scripts.Id.js" resolves under the assembly's default namespace. A missing resource
            // throws ArgumentException here.
            using (var fileStream = EmbeddedResourceHelper.FindResourceStream(Assembly.GetExecutingAssembly(), resourceName))
            using (var streamReader = new System.IO.StreamReader(fileStream))
                frame.ExecuteJavaScriptAsync(streamReader.ReadToEnd(), url, 1);
        }
    }
}
