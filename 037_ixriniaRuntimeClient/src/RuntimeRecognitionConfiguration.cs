/*
 * Supplies the recognition configuration for one runtime instance: it sets the recognition level
 * from the command line and assigns an instance ID by reading, incrementing and writing back an
 * int counter held in a named memory-mapped file, which stays open in MemoryMappedFile until
 * Dispose.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;

namespace ixrinia.RuntimeClient
{
    public class RuntimeRecognitionConfiguration : RecognitionConfiguration, IDisposable
    {
        private IMemoryMappedFile MemoryMappedFile { get; }

        public RuntimeRecognitionConfiguration(IMemoryMappedFileProvider memoryMappedFileProvider, CommandLineParameters commandLineParameters)
        {
            (MemoryMappedFile, ID) = GenerateInstanceID(memoryMappedFileProvider);
            RecogLevel = commandLineParameters.StartupRecognitionLevel;
        }

        public void Dispose()
        {
            MemoryMappedFile?.Dispose();
        }

        /// <summary>
        /// Opens the counter mapping sized for one int (4 bytes) and returns it with the new ID; if
        /// the stored value is 3, this instance gets 4 and writes 4 back, so the next reader gets
        /// 5.
        /// </summary>
        private static (IMemoryMappedFile MemoryMappedFile, int ID) GenerateInstanceID(IMemoryMappedFileProvider memoryMappedFileProvider)
        {
            const string memoryMappedFileName = @"newlook_11.1/InstanceID";
            var memoryMappedFile = memoryMappedFileProvider.CreateOrOpen(memoryMappedFileName, Marshal.SizeOf<int> (), MemoryMappedFileAccess.ReadWrite);
            var instanceID = 0;

            using (var accessor = memoryMappedFile.CreateViewStream())
            using (var reader = new BinaryReader(accessor))
            {
                instanceID = MarshalHelper.RawDeserialize<int>(reader.ReadBytes(Marshal.SizeOf<int>()));
            }

            instanceID++;

            // A second view stream starts again at offset 0, so the write overwrites the value
            // just read rather than landing after those 4 bytes.
            using (var accessor = memoryMappedFile.CreateViewStream())
            using (var writer = new BinaryWriter(accessor))
            {
                var bytes = MarshalHelper.RawSerialize(instanceID);
                writer.Write(bytes);
            }

            return (memoryMappedFile, instanceID);
        }
    }
}
