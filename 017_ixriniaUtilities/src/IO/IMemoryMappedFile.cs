/*
 * A disposable memory-mapped file that creates stream views over its contents.
 */
namespace ixrinia.Utilities.IO;

public interface IMemoryMappedFile : IDisposable
{
    Stream CreateViewStream();
}
