/*
 * Opens a URL by starting it as a process file name and reports failures through an optional
 * callback.
 */
using System;
using System.Diagnostics;

using Microsoft.Win32;

namespace ixrinia.Utilities.UI
{
    public class InternetBrowserHelper
    {
        public static void OpenInBrowser(string url)
        {
            OpenInBrowser(url, null);
        }

        public static void OpenInBrowser(
                Uri    url,
                Action<string,
                string> errorHandler)
        {
            OpenInBrowser(url.ToString(), errorHandler);
        }

        public static void OpenInBrowser(
                string url,
                Action<string,string> errorHandler)
        {
            try
            {
                var startInfo  = new ProcessStartInfo
                {
                        FileName  = url
                };

                // Any exception from the start is caught. errorHandler receives the url and a
                // message. With no handler, as in the single-argument overload, the failure is
                // silent.
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                var message = "Unable to start web browser.\n\nError Details: " + e.Message;

                errorHandler?.Invoke(url, message);
            }
        }
    }
}
