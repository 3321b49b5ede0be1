/*
 * Declares the contract for one host session: callers start it with ConnectAsync, end it with
 * Disconnect or Dispose, and observe it through status, busy-state, connection-stage and
 * certificate events. Status flags, busy, lock and message-waiting state are exposed read-only.
 */
using ixrinia.Utilities;
using System;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IHostSession : IDisposable
    {
        #region  Events

        event StatusChangedHandler SessionStatusChanged;
        event ClientBusyStateChangedHandler ClientBusyStateChanged;
        event ConnectingHandler Connecting;
        event ConnectedHandler Connected;
        event ConnectFailedHandler ConnectFailed;
        event DisconnectedHandler Disconnected;
        event VerifyCertificateHandler VerifyCertificate;

        #endregion

        #region  Properties

        /// <summary>
        /// The only writable state in this contract, so the client side's busy flag is set from
        /// outside the session.
        /// </summary>
        bool IsClientBusy { get; set; }
        StatusIndicators Status { get; }
        bool IsSecure { get; }
        bool IsHostBusy { get; }
        bool IsLocked { get; }
        bool HasMsgWaiting { get; }

        Connection Connection { get; }
        HostConnectionStage ConnectStage { get; }
        IHost Host { get; }

        #endregion

        #region  Methods

        Task ConnectAsync(Connection connection);
        void Disconnect();

        #endregion

        #region  New Methods / Properties

        SecurityDetails SecurityDetails { get; }

        #endregion
    }
}
