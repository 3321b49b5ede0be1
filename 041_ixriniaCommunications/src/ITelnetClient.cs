/*
 * Disposable Telnet client contract: it connects with a cancellation token, negotiates options
 * through SetOptionsAsync, and reads and writes byte data, raising EndOfRow and DataRead events
 * and asking a TerminalType callback for a string. Screen geometry, host code page, keep-alive and
 * certificate validation are exposed as properties. Most operations come in a blocking form and an
 * async form that takes a CancellationToken.
 */
using ixrinia.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface ITelnetClient : IDisposable
    {
        #region Events

        event EndOfRowHandler EndOfRow;
        event DataReadHandler DataRead;
        event TerminalTypeHandler TerminalType;

        #endregion

        #region Properties

        string DeviceName { get; }
        bool ResendDeviceName { get; set; }
        int Columns { get; set; }
        int Rows { get; set; }
        bool NonBusyKeySent { get; set; }
        Connection Connection { get; }
        short HostCodePage { get; }
        int ScreenSize { get; set; }
        bool CouldBe27x132 { get; set; }
        bool UseLine25 { get; set; }
        TimeSpan? KeepAlive { get; set; }
        bool NoTelnetEnvVar3270 { get; set; }
        RemoteCertificateValidationCallback RemoteCertificateValidationCallback
        { get; set; }
        #endregion  // Properties

        #region Methods

        Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken);
        Task SetOptionsAsync(CancellationToken cancellationToken);
        void Send(byte[] data);
        Task SendAsync(byte[] data, CancellationToken cancellationToken);
        void Close();
        Task<bool> ReadAsync(CancellationToken cancellationToken);
        void Flush();
        Task FlushAsync(CancellationToken cancellationToken);
        void SendData(byte[] data);
        Task SendDataAsync(byte[] data, CancellationToken cancellationToken);
        void ForceSend();
        Task ForceSendAsync(CancellationToken cancellationToken);
        #endregion
    }
    /// <summary>
    /// Delegate for preparing a client's environment; it receives the client itself, a password
    /// seed string and a cancellation token, and returns a Task so the work can be awaited.
    /// </summary>
    public delegate Task InitialiseTelnetClientEnvironmentAsyncDelegate(ITelnetClient telnetClient, string passwordSeed, CancellationToken cancellationToken);
}
