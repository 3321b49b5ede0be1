using ixrinia.Resources;

using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    /// <summary>
    /// This class provides some extension methods over traceing for SSL communications.
    /// </summary>
    public static class SslTrace
    {
        /// <summary>
        /// Traces the SSL debug hexadecimal.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="length">The length.</param>
        /// <param name="send">if set to <c>true</c> [send].</param>
        public static void TraceSslDebugHex(this ILogger logger, byte[] buffer, int length, bool send)
        {
            // Tags the hex dump as SSL and passes the direction flag through, true for sent data.
            Trace.TraceDebugHex(logger, "SSL", buffer, length, send);
        }
    }
}
