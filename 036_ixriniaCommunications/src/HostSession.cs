/*
 * Runs the lifecycle of one host connection. ConnectAsync first disconnects any earlier session,
 * then works on a new Connection filled from the caller's. It obtains a host license, creates and
 * connects a remote host, and publishes Connection, Host and ConnectStage together under
 * LockObject. After that it raises Connected and starts the worker task supplied by the subclass.
 * Disconnect cancels the worker and any pending connect, clears stage and security details, and,
 * when a host exists, disconnects and disposes it and the license host before raising
 * Disconnected. The events report each transition; ClientBusyStateChanged fires only when the busy
 * flag really changes.
 */
using System;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class HostSession : IHostSession, IDisposable
    {
        /// <summary>
        /// Token source of the running worker task; Start/CancelWorkerTask swap it under
        /// LockObject.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        protected readonly IHostSessionSettings m_Preferences;
        protected readonly ICommonUserConfiguration m_CommonUserConfiguration;
        protected readonly IHostFactory m_HostFactory;
        protected IHost m_Host;
        protected Connection m_Connection;
        /// <summary>
        /// The copy now being connected; InternalConnectAsync clears it on success and failure, and
        /// certificate checks report it to VerifyCertificate handlers.
        /// </summary>
        private Connection m_ConnectionInProgress;
        protected ILicenseRemoteHost m_LicenseRemoteHost;
        protected bool m_IsClientBusy;
        protected HostConnectionStage m_ConnectionStage;
        protected readonly ILogger m_CommsApiLogger;
        /// <summary>
        /// Created for each connect attempt; Disconnect cancels it to signal the token handed to a
        /// pending host.ConnectAsync.
        /// </summary>
        private CancellationTokenSource m_ConnectingCancellationTokenSource;

        /// <summary>
        /// Guards the host, connection, stage, license host and token-source swaps shared between
        /// callers and the worker task.
        /// </summary>
        protected object LockObject { get; } = new object();

        public event ClientBusyStateChangedHandler ClientBusyStateChanged;
        public event ConnectingHandler Connecting;
        public event ConnectFailedHandler ConnectFailed;
        public event ConnectedHandler Connected;
        public event DisconnectedHandler Disconnected;
        public event VerifyCertificateHandler VerifyCertificate;

        protected HostSession(
            IHostSessionSettings settings, 
            ICommonUserConfiguration commonUserConfiguration, 
            IHostFactory hostFactory, 
            ILoggerFactory loggerFactory)
        {
            m_Preferences = settings ?? throw new ArgumentNullException(nameof(settings));
            m_CommonUserConfiguration = commonUserConfiguration ?? throw new ArgumentNullException(nameof(commonUserConfiguration));
            m_HostFactory = hostFactory ?? throw new ArgumentNullException(nameof(hostFactory));
            // A null factory and a factory returning no logger both end in an
            // ArgumentNullException for loggerFactory.
            ILogger logger = loggerFactory?.CreateLogger(LogCategory.CommsApi);
            m_CommsApiLogger = logger ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Dispose(false) does nothing in this class, so finalization never touches the host or
        /// license objects here.
        /// </summary>
        ~HostSession() => Dispose(false);

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disconnect();
                // Needed because Disconnect returns before disposing the license host when no host
                // exists, for example after a license was fetched but no connect finished.
                m_LicenseRemoteHost?.Dispose();
                m_LicenseRemoteHost = null;
            }
        }
        #endregion

        #region IHostSession Members

        public SecurityDetails SecurityDetails { get; protected set; }

        public virtual async Task ConnectAsync(Connection connection)
        {
            // Tears down any previous session, raising its Disconnected event, before Connecting
            // is raised for the new one.
            Disconnect();

            OnConnecting(connection);

            Connection connectionInProgress = null;
            try
            {
                // ExpandDeviceName and the common-credential substitution change this new
                // instance, not the caller's object.
                m_ConnectionInProgress = new Connection();
                connectionInProgress = m_ConnectionInProgress;
                m_ConnectionInProgress.Copy(connection);
                m_ConnectionInProgress.ExpandDeviceName();

                // After a successful connect this stays true; in this class only the catch below
                // and Disconnect (when a host exists) set it back to false.
                IsClientBusy = true;

                SecurityDetails securityDetails = await InternalConnectAsync(m_ConnectionInProgress)
                    .ConfigureAwait(false);
                SecurityDetails = securityDetails;

                // Connected receives the working copy, which InternalConnectAsync stored as
                // Connection.
                OnConnected();

                // The worker starts only after Connected handlers have run.
                StartWorkerTask();
            }
            catch (Exception ex)
            {
                // The in-progress copy is held locally, because InternalConnectAsync clears the
                // field before its exception reaches this point.
                OnConnectFailed(connectionInProgress, ExceptionDispatchInfo.Capture(ex));
                IsClientBusy = false;
                // Callers see the original exception after ConnectFailed has received the captured
                // copy.
                throw;
            }
        }

        public void Disconnect()
        {
            m_CommsApiLogger.Info("Disconnect for '{0}' initiated", m_Connection?.Name ?? "(None)");
            Disconnect(null);
        }

        protected virtual void Disconnect(ExceptionDispatchInfo exception)
        {
            // Called before taking LockObject; CancelWorkerTask takes the lock only briefly and
            // cancels outside it.
            CancelWorkerTask();

            lock (LockObject)
            {
                m_ConnectingCancellationTokenSource?.Cancel();
                // Stage and security details are reset even when no host exists, so a disconnect
                // during a pending connect still leaves the stage at None.
                ConnectStage = HostConnectionStage.None;
                SecurityDetails = null;

                // Captured before m_Connection is cleared, so Disconnected can report the
                // connection that ended.
                var previousConnection = Connection;
                // With no host there is no Disconnected event, no log line and no IsClientBusy
                // reset.
                if (m_Host == null)
                {
                    return;
                }

                try
                {
                    if (exception != null)
                    {
                        m_CommsApiLogger.Error(exception.SourceException, 
                            "'{0}' disconnected with error.", m_Connection?.Name ?? "(None)");
                    }
                    else
                    {
                        m_CommsApiLogger.Info("'{0}' disconnected", m_Connection?.Name ?? "(None)");
                    }

                    m_Host.Disconnect();
                    m_Host.Dispose();
                    m_Host = null;

                    m_Connection = null;

                    m_LicenseRemoteHost?.Dispose();
                    m_LicenseRemoteHost = null;
                }
                finally
                {
                    // The finally raises Disconnected and clears the busy flag even if the host's
                    // Disconnect or Dispose throws; handlers run while LockObject is held.
                    OnDisconnected(previousConnection, exception);
                    IsClientBusy = false;
                }
            }
        }

        protected void StartWorkerTask()
        {
            CancellationTokenSource cancellationTokenSource;
            lock (LockObject)
            {
                // Each start installs a fresh source; the earlier one is not cancelled here, which
                // is why ConnectAsync goes through Disconnect first.
                cancellationTokenSource = new CancellationTokenSource();
                m_CancellationTokenSource = cancellationTokenSource;
                var token = cancellationTokenSource.Token;
                // The returned task is not kept; a token cancelled before scheduling stops the
                // delegate from running at all.
                Task.Run(() => CreateWorkerTask(token), token);
            }
        }

        protected void CancelWorkerTask()
        {
            CancellationTokenSource cancellationTokenSource = null;
            lock (LockObject)
            {
                // Taking and nulling the field under the lock means only one caller receives a
                // given source and cancels it.
                cancellationTokenSource = m_CancellationTokenSource;
                m_CancellationTokenSource = null;
            }

			// Cancel runs outside the lock, so callbacks registered on the token do not run while
			// LockObject is held.
			cancellationTokenSource?.Cancel();
        }

        protected abstract Task CreateWorkerTask(CancellationToken cancellationToken);

        public bool IsClientBusy
        {
            get => m_IsClientBusy;
            set
            {
                // Repeated assignments of the same value raise no event and write no log.
                if (m_IsClientBusy == value)
                {
                    return;
                }

                m_IsClientBusy = value;
                OnClientBusyStateChanged();
                m_CommsApiLogger.Info("IsClientBusy = {0}", m_IsClientBusy);
            }
        }

        /// <summary>
        /// With no host, None is returned, so every flag test on it is false.
        /// </summary>
        protected StatusIndicators Status => m_Host?.Status ?? StatusIndicators.None;

        public virtual bool IsConnected => ConnectStage == HostConnectionStage.Connected;
        /// <summary>
        /// True only between a successful ConnectAsync and the next Disconnect, since those are the
        /// points in this class that set and clear SecurityDetails.
        /// </summary>
        public bool IsSecure => SecurityDetails != null;
        public bool IsHostBusy => m_Host != null && m_Host.Status.IsBusy();
        public bool IsLocked => m_Host != null && m_Host.Status.IsLocked();
        public bool HasMsgWaiting => m_Host != null && m_Host.Status.HasMsgWaiting();

        #endregion

        #region Members

        public Connection Connection
        {
            get => m_Connection;
            private set => m_Connection = value;
        }

        public HostConnectionStage ConnectStage
        {
            get => m_ConnectionStage;
            protected set => m_ConnectionStage = value;
        }

        public IHost Host
        {
            get => m_Host;
            private set => m_Host = value;
        }

        protected IHostFactory HostFactory => m_HostFactory;
        protected virtual IHost CreateRemoteHost(Connection connection) => HostFactory.CreateRemoteHost(connection);
        protected virtual ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection) => HostFactory.CreateLicenseRemoteHost(connection);

        protected virtual void OnConnecting(Connection connection) => Connecting?.Invoke(connection);
        protected virtual void OnConnectFailed(Connection connection, ExceptionDispatchInfo exceptionDispatchInfo) => ConnectFailed?.Invoke(connection, exceptionDispatchInfo);
        protected virtual void OnConnected() => Connected?.Invoke(Connection);
        protected virtual void OnDisconnected(Connection connection, ExceptionDispatchInfo exceptionDispatchInfo) => Disconnected?.Invoke(connection, exceptionDispatchInfo);
        protected virtual void OnClientBusyStateChanged() => ClientBusyStateChanged?.Invoke(IsClientBusy);

        private bool OnVerifyCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // With several handlers the multicast delegate returns the last one's answer; with
            // none, false rejects the certificate.
            return VerifyCertificate?.Invoke(m_ConnectionInProgress, certificate, chain, sslPolicyErrors) ?? false;
        }

        private async Task<SecurityDetails> InternalConnectAsync(Connection connectionCopy)
        {
             // The stage moves EstablishingLicense → Connecting → Connected; on failure it stays
             // at the last reached value until Disconnect resets it.
             ConnectStage = HostConnectionStage.EstablishingLicense;

            UpdateConnectionUsernamePassword(connectionCopy);
            try
            {
                await GetHostLicense(connectionCopy).ConfigureAwait(false);

                IHost host = null;
                try
                {
                    host = CreateRemoteHost(connectionCopy);
                    var remoteHost = host as IRemoteHost;
                    // The callback is installed only for IRemoteHost hosts and only when someone
                    // has subscribed, leaving the host's own validation in place otherwise.
                    if (remoteHost != null && VerifyCertificate != null)
                    {
                        remoteHost.RemoteCertificateValidationCallback = OnVerifyCertificate;
                    }

                    // KeepAlive is nullable; the host default is overwritten only when a value is
                    // configured.
                    if (m_Preferences.KeepAlive.HasValue)
                    {
                        host.KeepAlive = m_Preferences.KeepAlive.Value;
                    }

                    ConnectStage = HostConnectionStage.Connecting;

                    m_ConnectingCancellationTokenSource = new CancellationTokenSource();

                    var securityDetails = await host.ConnectAsync(m_ConnectingCancellationTokenSource.Token).ConfigureAwait(false);

                    // Connection, Host and stage become visible together, so a reader holding the
                    // lock never sees Connected without a host.
                    lock (LockObject)
                    {
                        Connection = connectionCopy;
                        Host = host;
                        ConnectStage = HostConnectionStage.Connected;
                    }

                    return securityDetails;
                }
                catch (Exception)
                {
                    // A failed attempt drops its token source and half-created host, then rethrows
                    // to the outer catch.
                    m_ConnectingCancellationTokenSource?.Dispose();
                    m_ConnectingCancellationTokenSource = null;

                    if (host != null)
                    {
                        host.Dispose();
						host = null;
                    }

                    throw;
                }
            }
            catch (Exception)
            {
                lock (LockObject)
                {
                    // Any failure, including a licensing failure, also discards the license host,
                    // so the next attempt creates a new one.
                    m_LicenseRemoteHost?.Dispose();
                    m_LicenseRemoteHost = null;
                }

                throw;
            }
            finally
            {
                m_ConnectionInProgress = null;
            }
        }

        private void UpdateConnectionUsernamePassword(Connection connectionCopy)
        {
            // A null copy or one not using common credentials keeps its own username and password.
            if (connectionCopy == null || !connectionCopy.UseCommonCredentials)
            {
                return;
            }

            connectionCopy.Username = m_CommonUserConfiguration.SignonUsername;
            connectionCopy.Password = m_CommonUserConfiguration.SignonPassword;
        }

        private async Task GetHostLicense(Connection connection)
        {
            // Created lazily under the lock and reused while it exists; the await below happens
            // outside the lock because C# forbids await inside lock.
            lock (LockObject)
            {
                if (m_LicenseRemoteHost == null)
                {
                    m_LicenseRemoteHost = CreateLicenseRemoteHost(connection);
                }
            }

            // The factory may return null, in which case licensing is skipped and connecting goes
            // on.
            if (m_LicenseRemoteHost != null)
            {
                try
                {
                    await m_LicenseRemoteHost.GetHostLicenseAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every licensing failure reaches callers as a HostException carrying the
                    // original as its inner exception.
                    throw new HostException(LSError.ERRHOST158, ex);
                }
            }
        }

        protected async Task<bool> CheckHostLicenseAsync()
        {
            ILicenseRemoteHost remoteHost;
            lock (LockObject)
            {
                if (m_LicenseRemoteHost == null)
                {
                    // Without a license host, the check reports false instead of throwing.
                    return false;
                }

                remoteHost = m_LicenseRemoteHost;
            }

            // The reference copied under the lock is used, so a concurrent Disconnect nulling the
            // field does not affect this call.
            return await remoteHost.CheckHostLicenseAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
