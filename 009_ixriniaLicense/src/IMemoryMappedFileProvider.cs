/*
 * Factory for named memory mappings: OpenExisting attaches to an existing mapping by name, while
 * Create makes one of a given capacity.
 */
using System.IO.MemoryMappedFiles;

namespace ixrinia.License
{
    public interface IMemoryMappedFileProvider
    {
        IMemoryMappedFile OpenExisting(string name, MemoryMappedFileRights rights);
        IMemoryMappedFile Create(string name, long capacity, MemoryMappedFileAccess access);
    }
}
