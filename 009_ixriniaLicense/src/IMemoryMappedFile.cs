/*
 * Abstracts a named memory mapping that hands out stream views over its contents.
 */
using System;
using System.IO;

namespace ixrinia.License
{
    public interface IMemoryMappedFile : IDisposable
    {
        Stream CreateViewStream();
    }
}
