/*
 * A disposable host session that reports its StatusIndicators through a property and a change
 * event.
 */
using System;

namespace ixrinia.Communications
{
    public interface IPrinterHostSession : IHostSession, IDisposable
    {
        event StatusChangedHandler SessionStatusChanged;
        StatusIndicators Status { get; }
    }
}
