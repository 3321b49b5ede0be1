/*
 * A disposable watcher exposing the same events and raising switch as System.IO.FileSystemWatcher.
 */
namespace ixrinia.Utilities.IO;

public interface IFileSystemWatcher : IDisposable
{
    bool EnableRaisingEvents { get; set; }

    event FileSystemEventHandler Deleted;
    event FileSystemEventHandler Created;
    event FileSystemEventHandler Changed;
    event RenamedEventHandler Renamed;
    event ErrorEventHandler Error;
}
