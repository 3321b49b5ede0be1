/*
 * Creates and opens named memory mappings through System.IO.MemoryMappedFiles and returns each
 * inside a private wrapper, so callers work only with the IMemoryMappedFile interface. Each
 * wrapper owns the mapping it holds and releases it when disposed.
 */
using System.Security.AccessControl;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace ixrinia.License
{
    public class MemoryMappedFileProvider : IMemoryMappedFileProvider
    {
        private class MemoryMappedFileWrapper : IMemoryMappedFile
        {
            private readonly MemoryMappedFile m_MemoryMappedFile;

            public MemoryMappedFileWrapper(MemoryMappedFile memoryMappedFile)
            {
                m_MemoryMappedFile = memoryMappedFile;
            }

            public Stream CreateViewStream()
            {
                return m_MemoryMappedFile.CreateViewStream();
            }

            public void Dispose()
            {
                // The null-conditional makes Dispose do nothing if the constructor was given a
                // null mapping.
                m_MemoryMappedFile?.Dispose();
            }
        }

        public IMemoryMappedFile OpenExisting(string name, MemoryMappedFileRights rights)
        {
            return new MemoryMappedFileWrapper(MemoryMappedFile.OpenExisting(name, rights));
        }

        public IMemoryMappedFile Create(string name, long capacity, MemoryMappedFileAccess access)
        {
            var s = new MemoryMappedFileSecurity();
            // This rule grants read/write on the mapping to the "everyone" account, so processes
            // running under other accounts can open it by name.
            s.AddAccessRule(new AccessRule<MemoryMappedFileRights>("everyone",
                MemoryMappedFileRights.ReadWrite, AccessControlType.Allow));

            // CreateOrOpen returns the existing mapping when one with this name already exists,
            // and the inheritable handle can be passed on to child processes.
            return new MemoryMappedFileWrapper(MemoryMappedFile.CreateOrOpen(name, capacity,
                MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, s, HandleInheritability.Inheritable));
        }
    }
}
