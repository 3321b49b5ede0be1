/*
 * Runs a single-connection test server whose listener starts in the constructor. StartSessionAsync
 * waits for one client and builds a session through the subclass's CreateSession. It then runs the
 * handshake, the initial screen, and a receive-and-process loop until the session ends. Disposing
 * stops the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public abstract class FakeServerBase : IDisposable
    {
        private readonly TcpListener m_TcpListener;

        protected FakeServerBase(IPAddress address, int port, int hostDelay)
        {
            IpAddress = address;
            Port = port;
            HostDelay = hostDelay;
            m_TcpListener = new TcpListener(IpAddress, Port);
            m_TcpListener.Start();

            // With port 0 the system chooses a free port, so Port is read back from the bound
            // endpoint for callers to connect to.
            if (Port == 0 && m_TcpListener.LocalEndpoint is IPEndPoint IP)
                Port = IP.Port;
        }

        public void Dispose()
        {
            m_TcpListener?.Stop();
        }

        public IPAddress IpAddress { get; }
        public int Port { get; private set; }
        public int HostDelay { get; }

        public async Task StartSessionAsync()
        {
            try
            {
                Console.Write("Waiting for a connection... ");
                using (var tcpClient = await m_TcpListener.AcceptTcpClientAsync().ConfigureAwait(false))
                using (var session = CreateSession(tcpClient.GetStream()))
                {
                    Console.WriteLine("Connected!");

                    await session.HandShakeAsync().ConfigureAwait(false);

                    await session.SendInitialScreenAsync().ConfigureAwait(false);

                    // The loop ends when a read yields null (peer closed or read failed) or when
                    // ProcessCommandAsync returns false. The using blocks then dispose the session
                    // and the client.
                    while (true)
                    {
                        var data = await session.ReceiveDataAsync().ConfigureAwait(false);

                        if (data == null)
                            break;

                        if (await session.ProcessCommandAsync(data).ConfigureAwait(false) == false)
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Prints the message of the caught exception and of each inner one, outermost
                // first.
                for (var ex = e; ex != null; ex = ex.InnerException)
                {
                    Console.WriteLine($"Exception: {ex.Message}");
                }
            }
        }

        protected abstract FakeSessionBase CreateSession(NetworkStream tcpStream);
    }
}
