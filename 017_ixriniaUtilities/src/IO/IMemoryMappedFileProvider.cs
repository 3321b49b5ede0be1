/*
 * Opens an existing named memory-mapped file, or creates or opens one with a given capacity,
 * returning the wrapped interface.
 */
using System.IO.MemoryMappedFiles;

namespace ixrinia.Utilities.IO;

public interface IMemoryMappedFileProvider
{
    IMemoryMappedFile OpenExisting(string name, MemoryMappedFileRights rights);
    IMemoryMappedFile CreateOrOpen(string name, long capacity, MemoryMappedFileAccess access);
}
