/*
 * TCP connection contract. ConnectAsync opens a link to an address and port, optionally secured,
 * within a timeout and with an optional keep-alive, and returns SecurityDetails. The caller's own
 * buffers are then used to send and receive, and Close ends the link. ReceiveAsync and SendAsync
 * take an offset and a length, whereas SendReceiveAsync takes only a length for each of its two
 * buffers.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface ITcpClient : IDisposable
    {
        string ResolvedHostName { get; }
        bool Connected { get; }
        bool NoDelay { get; set; }
        LingerOption LingerState { get; set; }

        bool IsConnectedRemotely();
        Task<SecurityDetails> ConnectAsync(string internetAddress, int port, bool secure, TimeSpan timeout, TimeSpan? keepAlive, RemoteCertificateValidationCallback remoteCertificateValidationCallback, CancellationToken cancellationToken = default);
        void Close();
        Task<int> ReceiveAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken);
        Task SendAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken);
        Task<int> SendReceiveAsync(byte[] bytesSend, int iSendLen, byte[] bytesRecv, int iRecvLen, CancellationToken cancellationToken = default);
        void ForceSend(byte[] bytesSend);
        Task ForceSendAsync(byte[] bytesSend, CancellationToken cancellationToken);
    }
}
