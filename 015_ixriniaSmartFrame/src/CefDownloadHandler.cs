using CefSharp;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// The SmartFrame page's download handler: downloads keep the browser's own handling.
    /// </summary>
    public class CefDownloadHandler : IDownloadHandler
    {
    }
}
