/*
 * Disposable TCP client contract whose connect can secure the stream and returns its
 * SecurityDetails, with cancellable async send and receive over byte-array segments.
 */
using ixrinia.Utilities;
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface ITcpClient : IDisposable
    {
        bool Connected { get; }
        int DataAvailable { get; }
        bool NoDelay { get; set; }
        LingerOption LingerState { get; set; }

        bool IsConnectedRemotely();

        Task<SecurityDetails> ConnectAsync(string internetAddress, int port, bool secure, TimeSpan timeout, TimeSpan? keepAlive, RemoteCertificateValidationCallback remoteCertificateValidationCallback, CancellationToken cancellationToken);
        void Close();
        Task<int> ReceiveAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken);
        Task SendAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken);
        /// <summary>
        /// Separate buffers and lengths let the sent request and the received reply use different
        /// arrays in one call.
        /// </summary>
        Task<int> SendReceiveAsync(byte[] bytesSend, int iSendLen, byte[] bytesRecv, int iRecvLen, CancellationToken cancellationToken);
        /// <summary>
        /// ForceSend comes in a blocking and a cancellable async form, both taking the whole array
        /// with no offset or length.
        /// </summary>
        void ForceSend(byte[] bytesSend);
        Task ForceSendAsync(byte[] bytesSend, CancellationToken cancellationToken);
    }
}
