// Stand-in for CefSharp.Cef and CefSharp.CefSharpSettings (CefSharp package, not served here): the
// one-time start of the browser engine. No Chromium runs; Initialize records the settings the
// browsers of this process use.
using System;

namespace CefSharp
{
    public static class Cef
    {
        /// <summary>
        /// True once Initialize has run.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The settings given to Initialize.
        /// </summary>
        public static CefSettingsBase Settings { get; private set; }

        /// <summary>
        /// Starts the browser engine with the settings; allowed once per process.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            if (IsInitialized)
            {
                throw new InvalidOperationException("Cef.Initialize can only be called once per process.");
            }

            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Ends the browser engine when the process exits.
        /// </summary>
        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public static class CefSharpSettings
    {
        /// <summary>
        /// Lets bound objects be called through WCF (set before Initialize).
        /// </summary>
        public static bool WcfEnabled { get; set; }
    }
}
