/*
 * Joins the file and directory helpers. Exists is redeclared with new over the inherited one, next
 * to FileExists and DirectoryExists; watchers default to an empty filter and include
 * subdirectories.
 */
namespace ixrinia.Utilities.IO;

public interface IFileSystem : IDirectoryHelper, IFileHelper
{
    new bool Exists(string path);
    bool FileExists(string path);
    bool DirectoryExists(string path);

    IFileSystemWatcher CreateWatcher(
        string path,
        NotifyFilters notifyFilter,
        string filter = "",
        bool includeSubdirectories = true);
}
