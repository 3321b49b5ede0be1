/*
 * Base for scripted sessions over a NetworkStream. It runs a fixed telnet negotiation, logs and
 * writes outgoing buffers, and reads incoming bytes. Subclasses decide how commands are answered
 * and what the first screen is. HandShakeAsync comes before the other calls, in the order
 * FakeServerBase uses, and disposing the session disposes the stream.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class FakeSessionBase : IDisposable
    {
        private readonly NetworkStream m_TcpStream;

        private static readonly byte[] WILL_EOR = { 255, 251, 25 };
        private static readonly byte[] DO_EOR = { 255, 253, 25 };
        private static readonly byte[] WILL_BINARY = { 255, 251, 00 };
        private static readonly byte[] DO_BINARY = { 255, 253, 00 };
        private static readonly byte[] WILL_NEWENV = { 255, 251, 39 };
        private static readonly byte[] DO_NEWENV = { 255, 253, 39 };
        private static readonly byte[] WILL_TTYPE = { 255, 251, 24 };
        private static readonly byte[] DO_TTYPE = { 255, 253, 24 };

        /// <summary>
        /// Negotiation script played in order: host entries are written, while client entries only
        /// set how many bytes are read next. Each instance builds its own array, though the named
        /// option arrays it uses are shared statics.
        /// </summary>
        private DataBuffer[] HandshakeSequence { get; } =
        {
            new HostData(DO_NEWENV),
            new HostData(DO_TTYPE),
            new ClientData(WILL_NEWENV),
            new ClientData(WILL_TTYPE),
            new HostData(new byte[] { 0xFF, 0xFA, 0x27, 0x01, 0x03, 0x49, 0x42, 0x4D, 0x52, 0x53, 0x45, 0x45, 0x44, 0x0B, 0x35, 0x31, 0x4C, 0x3B, 0x0A, 0xE1, 0x80, 0x00, 0x03, 0xFF, 0xF0 }),
            new HostData(new byte[] { 0xFF, 0xFA, 0x18, 0x01, 0xFF, 0xF0 }),
            new ClientData(new byte[] { 0xFF, 0xFA, 0x27, 0x00, 0x00, 0x55, 0x53, 0x45, 0x52, 0x01, 0x03, 0x49, 0x42, 0x4D, 0x52, 0x53, 0x45, 0x45, 0x44, 0x0B, 0x35, 0x31, 0x4C, 0x3B, 0x0A, 0x3F, 0x3F, 0x03, 0x49, 0x42, 0x4D, 0x53, 0x55, 0x42, 0x53, 0x50, 0x57, 0x01, 0x03, 0x44, 0x45, 0x56, 0x4E, 0x41, 0x4D, 0x45, 0x01, 0x03, 0x4B, 0x42, 0x44, 0x54, 0x59, 0x50, 0x45, 0x01, 0x55, 0x53, 0x42, 0x03, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x01, 0x36, 0x39, 0x37, 0x03, 0x43, 0x4F, 0x44, 0x45, 0x50, 0x41, 0x47, 0x45, 0x01, 0x33, 0x37, 0xFF, 0xF0, 0xFF, 0xFA, 0x18, 0x00, 0x49, 0x42, 0x4D, 0x2D, 0x33, 0x34, 0x37, 0x37, 0x2D, 0x46, 0x43, 0xFF, 0xF0 }),
            new HostData(DO_EOR),
            new HostData(WILL_EOR),
            new HostData(DO_BINARY),
            new HostData(WILL_BINARY),
            new ClientData(WILL_EOR),
            new ClientData(DO_EOR),
            new ClientData(WILL_BINARY),
            new ClientData(DO_BINARY),
        };

        public abstract Task<bool> ProcessCommandAsync(byte[] data);
        public abstract Task SendInitialScreenAsync();
        protected ILogger Logger { get; }

        /// <summary>
        /// Every session logs under the Tn3270 category, and sent buffers also go through a telnet
        /// message logger built on that logger.
        /// </summary>
        protected FakeSessionBase(NetworkStream tcpStream, ILoggerFactory loggerFactory)
        {
            Logger = loggerFactory.CreateLogger(LogCategory.Tn3270);
            m_TcpStream = tcpStream;
            m_TelnetMessageLogger = new TelnetMessageLogger(Logger, true);
        }

        public Task HandShakeAsync()
        {
            return SendReceiveAsync(HandshakeSequence);
        }

        /// <summary>
        /// Logs the bytes as SEND before writing the whole buffer, so a log entry exists even if
        /// the write throws.
        /// </summary>
        public async Task SendDataAsync(DataBuffer data)
        {
            m_TelnetMessageLogger.Log("SEND", data.Data);
            await m_TcpStream.WriteAsync(data.Data, 0, data.Data.Length).ConfigureAwait(false);
        }

        public async Task SendScreenAsync(HostData screen)
        {
            await SendDataAsync(screen).ConfigureAwait(false);
        }

        /// <summary>
        /// Each call does one read of at most 1024 bytes and returns a copy trimmed to the count
        /// received, so 300 bytes read gives a 300-byte array. A zero-length read means the peer
        /// closed and yields null.
        /// </summary>
        public virtual async Task<byte[]> ReceiveDataAsync()
        {
            try
            {
                var buf = new byte[1024];
                var len = await m_TcpStream.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false);
                if (len == 0)
                    return null;

                var data = new byte[len];
                Array.Copy(buf, data, len);
                return data;
            }
            catch (IOException)
            {
                // A read error is treated like a close, so the loop ends.
                return null;
            }
        }

        /// <summary>
        /// For a client entry only the byte count is compared, using one read into a buffer of the
        /// expected size. A shorter read is printed to the console and the sequence goes on; the
        /// received content is not checked.
        /// </summary>
        private async Task SendReceiveAsync(DataBuffer[] chunks)
        {
            foreach (var data in chunks)
            {
                if (data.IsFromHost)
                {
                    await SendDataAsync(data).ConfigureAwait(false);
                }
                else
                {
                    var buf = new byte[data.Data.Length];
                    var received = await m_TcpStream.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false);
                    if (received != data.Data.Length)
                    {
                        Console.WriteLine($"Expecting {data.Data.Length} from client, received {received} bytes.");
                    }
                }
            }
        }

        /// <summary>
        /// Releases the stream handed in at construction, which the session disposes as its owner
        /// from then on.
        /// </summary>
        public void Dispose()
        {
            m_TcpStream?.Dispose();
        }

        private readonly TelnetMessageLogger m_TelnetMessageLogger;
    }
}
