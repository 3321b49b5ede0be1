/*
 * Local display host that raises next-screen and batch start and end events, and reports the
 * current batch file, its index and count, and the screen file.
 */
namespace ixrinia.Communications
{
    public interface ILocalHost : IDisplayHost, IHost
    {
        event NextScreenHandler NextScreen;
        event BatchStartReachedHandler BatchStartReached;
        event BatchEndReachedHandler BatchEndReached;

        string BatchFile { get; }
        int BatchFileIndex { get; }
        int BatchFileCount { get; }
        string ScreenFile { get; }
    }

    public delegate void NextScreenHandler();
}
