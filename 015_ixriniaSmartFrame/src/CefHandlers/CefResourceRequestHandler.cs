/*
 * Wraps another CefSharp resource request handler and passes each callback on to it, with a fixed
 * default in place of the result when no inner handler is set. The one exception is the response
 * filter. For main-frame and sub-frame requests it returns a JavascriptInjectionFilter, placed at
 * the Head location, built from scripts stored as embedded resources in the executing assembly,
 * and the inner handler is not asked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ixrinia.Utilities;
using CefSharp;

namespace ixrinia.SmartFrame.CefHandlers
{
    public class CefResourceRequestHandler : IResourceRequestHandler
    {
        /// <summary>
        /// Embedded resource names, read in this order. Select keeps the order, so the filter
        /// receives the jQuery files before the scripts listed after them.
        /// </summary>
        static readonly string[] ScriptEmbeddedResourceIds =
        {
            "Scripts.jquery-3.1.1.min.js",
            "Scripts.jquery-ui-1.12.1.min.js",
            "Scripts.Id.js",
            "Scripts.Ready.js",
            "Scripts.CyclicIterator.js",
            "Scripts.SmartFrameLoad.js",
            "Scripts.SmartFrameLocalStorage.js",
        };

        /// <summary>
        /// Holds a deferred LINQ query, not a list, so every enumeration reads each resource again
        /// from the assembly.
        /// </summary>
        private readonly IEnumerable<string> m_ScriptBlocks;

        private static IEnumerable<string> GetScriptBlocks()
        {
            // Select runs lazily and nothing is read here. Any failure in reading a resource
            // appears only when a filter first enumerates the sequence.
            return ScriptEmbeddedResourceIds.Select(resourceName =>
                EmbeddedResourceHelper.ReadResourceStream(
                    Assembly.GetExecutingAssembly(),
                    resourceName
                )
            );
        }

        /// <summary>
        /// May be null. Every pass-through uses ?. and falls back to a default.
        /// </summary>
        private IResourceRequestHandler ResourceRequestHandler { get; }

        public CefResourceRequestHandler(IResourceRequestHandler resourceRequestHandler)
        {
            ResourceRequestHandler = resourceRequestHandler;
            m_ScriptBlocks = GetScriptBlocks();
        }

        public ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return ResourceRequestHandler?.GetCookieAccessFilter(chromiumWebBrowser, browser, frame, request);
        }

        public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            // With no inner handler, Continue lets the request go ahead.
            return ResourceRequestHandler?.OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback)
                   ?? CefReturnValue.Continue;
        }

        public IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return ResourceRequestHandler?.GetResourceHandler(chromiumWebBrowser, browser, frame, request);
        }

        public void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
            ResourceRequestHandler?.OnResourceRedirect(chromiumWebBrowser, browser, frame, request, response, ref newUrl);
        }

        public bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // False is passed back when there is no inner handler.
            return ResourceRequestHandler?.OnResourceResponse(chromiumWebBrowser, browser, frame, request, response)
                   ?? false;
        }

        public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // Only documents loaded into a top-level or nested frame get the scripts. Each call
            // creates a new filter, and all of them share the same script sequence.
            if (request.ResourceType == ResourceType.MainFrame
                || request.ResourceType == ResourceType.SubFrame)
            {
                return new JavascriptInjectionFilter(
                    m_ScriptBlocks,
                    JavascriptInjectionFilter.Locations.Head
                );
            }
            // Other resource types get the inner handler's filter, or null when there is none.
            return ResourceRequestHandler?.GetResourceResponseFilter(chromiumWebBrowser, browser, frame, request, response);
        }

        public void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            ResourceRequestHandler?.OnResourceLoadComplete(chromiumWebBrowser, browser, frame, request, response, status, receivedContentLength);
        }

        public bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            // With no inner handler this returns true, unlike the false default of
            // OnResourceResponse.
            return ResourceRequestHandler?.OnProtocolExecution(chromiumWebBrowser, browser, frame, request)
                   ?? true;
        }

        public void Dispose()
        {
            // Disposes the wrapped handler along with this wrapper.
            ResourceRequestHandler?.Dispose();
        }
    }
}
