namespace ixrinia.Utilities.IO;

public interface IDirectoryHelper
{
    string GetParent(string path);
    void CreateDirectory(string path);
    void Delete(string path, bool recursive);
    bool Exists(string path);
    IEnumerable<string> EnumerateDirectories(string path);
    IEnumerable<string> EnumerateFiles(string path);

    /// <summary>
    /// Creates a new empty directory; disposing the result deletes it with its contents.
    /// </summary>
    IDisposable CreateTempDirectory(out string path);

    void CopyDirectory(string sourcePath, string destinationPath);
}
