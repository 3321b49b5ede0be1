/*
 * Read-only session settings: intermediate wait and its suppression, keep-alive, timeout retry
 * limit and printer search path.
 */
using System;

namespace ixrinia.Communications
{
    public interface IHostSessionSettings
    {
        int IntermediateWait { get; }

        bool SuppressIntermediateScreen { get; }

        TimeSpan? KeepAlive { get; }

        int TimeoutRetryLimit { get; }

        string PrinterSearchPath { get; }
    }
}
