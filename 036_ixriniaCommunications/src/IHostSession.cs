/*
 * General host session contract: lifecycle events from connecting through connected, failed and
 * disconnected, plus certificate verification and busy-state events. It also exposes status flags,
 * the current connection and stage, the host, security details, and connect and disconnect
 * operations.
 */
using System;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IHostSession : IDisposable
    {
        event ClientBusyStateChangedHandler ClientBusyStateChanged;

        event ConnectingHandler Connecting;

        event ConnectedHandler Connected;

        event ConnectFailedHandler ConnectFailed;

        event DisconnectedHandler Disconnected;

        event VerifyCertificateHandler VerifyCertificate;

        bool IsClientBusy { get; set; }

        bool IsConnected { get; }

        bool IsSecure { get; }

        bool IsHostBusy { get; }

        bool IsLocked { get; }

        bool HasMsgWaiting { get; }

        Connection Connection { get; }

        HostConnectionStage ConnectStage { get; }

        IHost Host { get; }

        Task ConnectAsync(Connection connection);

        void Disconnect();

        SecurityDetails SecurityDetails { get; }
    }
}
