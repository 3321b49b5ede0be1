/*
 * Read-only timing settings for a host session; KeepAlive is nullable, so it may be left unset.
 */
using ixrinia.Utilities;
using System;

namespace ixrinia.Communications
{
    public interface IHostSessionSettings
    {
        int IntermediateWait { get; }
        bool SuppressIntermediateScreen { get; }
        TimeSpan? KeepAlive { get; }
        int TimeoutRetryLimit { get; }
    }
}
