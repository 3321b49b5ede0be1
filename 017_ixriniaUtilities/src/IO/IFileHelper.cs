/*
 * File copy, delete, existence check and open; Copy does not overwrite unless asked, and Open
 * defaults to read-write access.
 */
namespace ixrinia.Utilities.IO;

public interface IFileHelper
{
    void Copy(
        string sourceFileName,
        string destinationFileName,
        bool overwrite = false);

    void Delete(string path);
    bool Exists(string path);

    FileStream Open(
        string path,
        FileMode mode,
        FileAccess access = FileAccess.ReadWrite);
}
