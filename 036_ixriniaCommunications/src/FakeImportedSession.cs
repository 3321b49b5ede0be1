/*
 * Replays a recorded exchange to a connected client by consuming the list of DataBuffer entries
 * from its front. Each time the client sends something, the next run of host entries is written
 * back, while recorded client entries are only skipped. The list passed in is the one that gets
 * mutated, so the caller sees it shrink. A host entry described as Disconnect ends the replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public class FakeImportedSession : FakeSessionBase
    {
        public List<DataBuffer> ImportedData { get; }

        public FakeImportedSession(NetworkStream tcpStream, List<DataBuffer> importedData, ILoggerFactory loggerFactory) : base(tcpStream, loggerFactory)
        {
            ImportedData = importedData ?? throw new ArgumentNullException(nameof(importedData));
        }

        /// <summary>
        /// The received bytes are not inspected. For example, with entries [Client, Host, Host,
        /// Client], the first is dropped, both hosts are sent, and true is returned with one client
        /// entry left.
        /// </summary>
        public override async Task<bool> ProcessCommandAsync(byte[] data)
        {
            // Skip client entries in the queue
            while (ImportedData.Count > 0 && ImportedData[0] is ClientData)
            {
                ImportedData.RemoveAt(0);
            }

            if (ImportedData.Count == 0)
            {
                Logger.Info("Closing session. No more replay data!");
                return false;
            }

            while (ImportedData.Count > 0 && ImportedData[0] is HostData)
            {
                var command = (HostData)ImportedData[0];
                ImportedData.RemoveAt(0);

                if (command.Description == "Disconnect")
                {
                    Logger.Info("Closing session. Client disconnected!");
                    return false;
                }
                Logger.Info($"  --> Sending({command.Source}:{command.Line}) '{command.Description}' {command.Data.Length} bytes");
                await SendScreenAsync(command).ConfigureAwait(false);
            }
            var recvCount = ImportedData.Count(x => x is ClientData);
            var sendCount = ImportedData.Count(x => x is HostData);
            Logger.Info($"  --> RECV:{recvCount}, SEND:{sendCount}");
            // Blocks the current thread for 100 ms after each batch before the next read.
            Thread.Sleep(100);
            return true;
        }

        public override async Task SendInitialScreenAsync()
        {
            await ProcessCommandAsync(new[] { (byte)0x00 }).ConfigureAwait(false);
        }

        /// <summary>
        /// An empty array, unlike null, does not stop the server loop by itself. It is passed on to
        /// ProcessCommandAsync, which returns false once the list is empty.
        /// </summary>
        public override async Task<byte[]> ReceiveDataAsync()
        {
            if (ImportedData.Count == 0)
            {
                return Array.Empty<byte>();
            }

            if (ImportedData[0] is HostData c && c.Description == "Disconnect")
            {
                ImportedData.RemoveAt(0);
                return Array.Empty<byte>();
            }

            return await base.ReceiveDataAsync();
        }
    }
}
