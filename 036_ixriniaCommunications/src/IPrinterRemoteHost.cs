/*
 * A disposable printer host that adds a cancellable UpdatedAsync returning a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IPrinterRemoteHost : IHost, IDisposable
    {
        Task<bool> UpdatedAsync(CancellationToken cancellationToken);
    }
}
