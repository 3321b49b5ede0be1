/*
 * Extends the display and host contracts with batch playback. It adds next-screen, batch-start and
 * batch-end events, plus read-only properties for the batch file, its index and count, and the
 * current screen file.
 */
using System;

namespace ixrinia.Communications
{
    public interface ILocalHost : IDisplayHost, IHost, IDisposable
    {
        event NextScreenHandler NextScreen;
        event BatchStartReachedHandler BatchStartReached;
        event BatchEndReachedHandler BatchEndReached;

        string BatchFile { get; }
        int BatchFileIndex { get; }
        int BatchFileCount { get; }
        string ScreenFile { get; }
    }
}
