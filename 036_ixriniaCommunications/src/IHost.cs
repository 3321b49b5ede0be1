/*
 * Minimal host contract: status indicators, an optional keep-alive interval, an asynchronous
 * connect that returns security details, and disconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IHost : IDisposable
    {
        StatusIndicators Status { get; }

        TimeSpan? KeepAlive { get; set; }

        Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken);

        void Disconnect();
    }
}
