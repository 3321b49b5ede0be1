// Stand-in for CefSharp.CefSettingsBase (CefSharp package, not served here): the browser settings
// ixrinia sets before Cef.Initialize.
using System.Collections.Generic;

namespace CefSharp
{
    public abstract class CefSettingsBase
    {
        /// <summary>
        /// Folder of the browser cache (empty: in memory).
        /// </summary>
        public string CachePath { get; set; } = string.Empty;

        public LogSeverity LogSeverity { get; set; } = LogSeverity.Default;

        /// <summary>
        /// Port of the remote debugger (0: none).
        /// </summary>
        public int RemoteDebuggingPort { get; set; }

        /// <summary>
        /// Chromium command-line switches and their values.
        /// </summary>
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Turns the GPU off for rendering and compositing.
        /// </summary>
        public void DisableGpuAcceleration()
        {
            CefCommandLineArgs["disable-gpu"] = "1";
            CefCommandLineArgs["disable-gpu-compositing"] = "1";
        }

        /// <summary>
        /// The switches for the fastest off-screen (WPF) rendering.
        /// </summary>
        public void SetOffScreenRenderingBestPerformanceArgs()
        {
            CefCommandLineArgs["disable-gpu-compositing"] = "1";
            CefCommandLineArgs["enable-begin-frame-scheduling"] = "1";
            CefCommandLineArgs["disable-gpu-vsync"] = "1";
        }
    }
}
