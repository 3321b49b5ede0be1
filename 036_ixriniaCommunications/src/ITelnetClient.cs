/*
 * Telnet client contract covering connecting, option setting, reading, sending and flushing; most
 * of these come in blocking and async pairs. Screen geometry lives in Rows, Columns, ScreenSize
 * and the 27x132 and line-25 flags. Connection details, host code page, device name and keep-alive
 * are exposed as properties beside three events.
 */
using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    /// <summary>
    /// Receives the client, a password seed and a token, and returns a Task, so callers can await
    /// any setup it performs.
    /// </summary>
    public delegate Task InitialiseTelnetClientEnvironmentAsyncDelegate(ITelnetClient telnetClient, string passwordSeed, CancellationToken cancellationToken);

    public interface ITelnetClient : IDisposable
    {
        event EndOfRowHandler EndOfRow;
        event DataReadHandler DataRead;
        /// <summary>
        /// TerminalTypeHandler returns a string, so when several handlers subscribe, raising the
        /// event gives back only the last handler's string.
        /// </summary>
        event TerminalTypeHandler TerminalType;

        string ResolvedHostName { get; }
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
        RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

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
        Task ForceSendAsync(CancellationToken cancellationToken);
    }
}
