/*
 * Drives the get, check and free handlers of HostLicenseCollection directly, with the client's
 * request placed in an in-memory shared buffer by the SharedMemory class below. A request with the
 * HOST flag makes the handler contact the licence server named in the buffer, here
 * RefusingLicenseServer, which refuses every request. The dialog service is a Lazy that throws, so
 * any path reaching for a dialog fails the test.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using ixrinia.Communications;
using ixrinia.HostLicenseManager;
using ixrinia.License;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using Xunit;
using LICENSESHAREBUF = ixrinia.License.HostLicenseManager.LICENSESHAREBUF;

namespace ixrinia.Tests
{
    /// <summary>
    /// ixrinia.nlhlm's message handling, without its window: the client's request is in the shared
    /// memory as HostLicenseManager writes it.
    /// </summary>
    public class HostLicenseManagerTests
    {
        [Fact]
        public void AHostLicenceRefusedByTheLicenceServerIsReportedAndNotReserved()
        {
            using (var server = new RefusingLicenseServer())
            {
                var memory = new SharedMemory();
                var collection = new HostLicenseCollection(memory, NullLoggerFactory.Instance, NullDispatcher.Instance,
                    new Lazy<IModalDialogService>(() => throw new InvalidOperationException()));
                memory.Write(Request(LicenseFlags.REQUESTED | LicenseFlags.HOST | LicenseFlags.SMARTCLIENT, server.Port));
                Exception reported = null;

                // The same id, 4242, goes to all three handlers so that they address one request.
                int got = collection.OnGetHostLicense(4242, e => reported = e);
                int check = collection.OnCheckHostLicense(4242);
                int free = collection.OnFreeHostLicense(4242);

                // The refusal's return code shows up both as the handler's result and in the
                // HostException passed to the callback.
                Assert.Equal((int)TelnetReturnCode.LICE_INVALID_USER, got);
                Assert.Equal(got, Assert.IsType<HostException>(reported).ErrorCode);
                Assert.Equal(12, check);
                Assert.Equal(0, free);
            }
        }

        [Fact]
        public void ALicenceWithoutHostLicensingNeedsNoHost()
        {
            var memory = new SharedMemory();
            var collection = new HostLicenseCollection(memory, NullLoggerFactory.Instance, NullDispatcher.Instance,
                new Lazy<IModalDialogService>(() => throw new InvalidOperationException()));
            // No host listens on this port: a connection attempt would fail.
            memory.Write(Request(LicenseFlags.SMARTCLIENT, 1));

            // Without the HOST flag both handlers return 0 and make no connection, which matters
            // because nothing listens on port 1.
            Assert.Equal(0, collection.OnGetHostLicense(4242));
            Assert.Equal(0, collection.OnCheckHostLicense(4242));
        }

        private static LICENSESHAREBUF Request(LicenseFlags flags, int port)
        {
            // The unchecked casts keep the bit patterns: a listener port above 32767, such as
            // 50000, becomes the short -15536, and flags with the top bit set become a negative
            // int.
            return new LICENSESHAREBUF
            {
                lLicense = unchecked((int)flags),
                szHost = "127.0.0.1",
                szUserName = "USER",
                szPassword = "PASSWORD",
                szNewPassword = string.Empty,
                szExpiryDate = string.Empty,
                sTimeout = 10,
                sCentralPort = unchecked((short)port),
                sHostPage = 37
            };
        }

        /// <summary>
        /// The named shared memory, in memory.
        /// </summary>
        private class SharedMemory : IMemoryMappedFileProvider, IMemoryMappedFile
        {
            /// <summary>
            /// The array is allocated on the first CreateOrOpen and kept afterwards, so every open
            /// and every view share the same bytes. Write called before any CreateOrOpen has no
            /// array to copy into.
            /// </summary>
            private byte[] m_Bytes;

            public void Write(LICENSESHAREBUF buffer) => MarshalHelper.RawSerialize(buffer).CopyTo(m_Bytes, 0);

            public IMemoryMappedFile CreateOrOpen(string name, long capacity, MemoryMappedFileAccess access)
            {
                m_Bytes = m_Bytes ?? new byte[capacity];
                return this;
            }

            public IMemoryMappedFile OpenExisting(string name, MemoryMappedFileRights rights) => this;

            /// <summary>
            /// A fixed-size writable stream over the same array, so bytes written through a view
            /// land in m_Bytes and the stream cannot grow past the capacity.
            /// </summary>
            public Stream CreateViewStream() => new MemoryStream(m_Bytes, true);

            public void Dispose()
            {
            }
        }
    }
}
