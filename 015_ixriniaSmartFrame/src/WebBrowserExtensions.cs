/*
 * Writes messages to the page's JavaScript console by building a console.error, console.warn or
 * console.log call and running it in the browser's main frame. Messages are escaped to fit inside
 * a double-quoted JavaScript string. Nothing runs if the browser is null, disposed, or not yet
 * able to run script in its main frame.
 */
using CefSharp;
using CefSharp.Wpf;
using System;

namespace ixrinia.SmartFrame
{
    public static class WebBrowserExtensions
    {
        public static void ConsoleWriteError(this IWebBrowser browser, string message)
        {
            browser.ConsoleWriteInternal($"console.error(\"{EscapeMessage(message)}\");");
        }

        public static void ConsoleWriteWarning(this IWebBrowser browser, string message)
        {
            browser.ConsoleWriteInternal($"console.warn(\"{EscapeMessage(message)}\");");
        }

        public static void ConsoleWrite(this IWebBrowser browser, string message)
        {
            browser.ConsoleWriteInternal($"console.log(\"{EscapeMessage(message)}\");");
        }

        private static string EscapeMessage(string message)
        {
            // Backslashes are doubled first so that the escapes added after them are not doubled
            // again; a"b becomes a\"b. A null message produces console.log("").
            return message?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r");
        }

        private static void ConsoleWriteInternal(this IWebBrowser browser, string jsCode)
        {
            // Escape newlines
            jsCode = jsCode.Replace("\n", "\\n");

            if (browser != null && !browser.IsDisposed && browser.CanExecuteJavascriptInMainFrame)
            {
                // "about:blank" and 1 are the script URL and starting line that the console
                // reports for this code.
                CefSharp.WebBrowserExtensions.GetMainFrame(
                        (IChromiumWebBrowserBase)browser)?
                    .ExecuteJavaScriptAsync(
                        jsCode,
                        "about:blank",
                        1
                    );
            }
        }
    }
}
