/*
 * Manages one host connection at a time. ConnectAsync drops any current host, raises Connecting,
 * works on a copy of the connection, marks the client busy and runs InternalConnectAsync. That
 * method fetches a host license, builds the remote host through the factory, subscribes to its
 * status changes and awaits its connect. Connection, Host and ConnectStage are published together
 * under LockObject only after the connect succeeds. On failure, ConnectFailed is raised, busy is
 * cleared and the exception is rethrown. Disconnect cancels any connect in flight and tears down
 * the host and license objects under the same lock.
 */
using System;
using System.Diagnostics;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    /// <summary>
    /// HostSession manages the lifestyle of a host object (that can be replaced if the connection type
    /// changes, or it is disconnected or failed).
    /// </summary>
    public class HostSession : IHostSession, IDisposable
    {
        /// <summary>
        /// Serializes Disconnect against the end of a connect attempt and against lazy creation of
        /// the license host. It is protected, so derived classes can lock on it as well.
        /// </summary>
        protected object LockObject { get; } = new object();

        public event StatusChangedHandler SessionStatusChanged;
        public event ClientBusyStateChangedHandler ClientBusyStateChanged;
        public event ConnectingHandler Connecting;
        public event ConnectFailedHandler ConnectFailed;
        public event ConnectedHandler Connected;
        public event DisconnectedHandler Disconnected;
    
        /// <summary>
        /// Consulted only if a handler is attached when the remote host is created; subscribing
        /// afterwards does not wire a host that already exists.
        /// </summary>
        public event VerifyCertificateHandler VerifyCertificate;

        protected readonly IHostSessionSettings m_Preferences;
        protected readonly ICommonUserConfiguration m_CommonUserConfiguration;

        protected readonly IHostFactory m_HostFactory;

        protected IHost m_Host;
        protected Connection m_Connection;
        /// <summary>
        /// Set only while a connect attempt runs, so the certificate callback can pass the pending
        /// connection to VerifyCertificate; cleared in InternalConnectAsync's finally.
        /// </summary>
        private Connection m_ConnectionInProgress;
        protected ILicenseRemoteHost m_LicenseRemoteHost;

        protected bool m_IsClientBusy;
        protected bool m_Secure;
        protected HostConnectionStage m_ConnectionStage;

        protected readonly ILogger m_CommsApiLogger;

        /// <summary>
        /// Created just before the host connect is awaited and cancelled by Disconnect. It is
        /// disposed and nulled only when the attempt fails.
        /// </summary>
        private CancellationTokenSource m_ConnectingCancellationTokenSource;

        #region Protected methods for override

        /// <summary>
        /// Assigns the certificate callback only when the factory result implements IRemoteHost and
        /// VerifyCertificate has a subscriber; otherwise no callback is set.
        /// </summary>
        protected virtual IHost CreateRemoteHost(Connection connection)
        {
            var host = HostFactory.CreateRemoteHost(connection);
            var remoteHost = host as IRemoteHost;
            if (remoteHost != null && VerifyCertificate != null)
            {
                remoteHost.RemoteCertificateValidationCallback = OnVerifyCertificate;
            }
            return host;
        }

        protected virtual ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection)
        {
            return HostFactory.CreateLicenseRemoteHost(connection);
        }

        #endregion

        /// <summary>
        /// All four arguments are required; a null loggerFactory, or a CreateLogger that returns
        /// null, both throw ArgumentNullException.
        /// </summary>
        public HostSession(IHostSessionSettings settings,
            ICommonUserConfiguration commonUserConfiguration,
            IHostFactory hostFactory,
            ILoggerFactory loggerFactory)
        {
            m_Preferences = settings ?? throw new ArgumentNullException(nameof(settings));
            m_CommonUserConfiguration = commonUserConfiguration
                ?? throw new ArgumentNullException(nameof(commonUserConfiguration));
            m_HostFactory = hostFactory ?? throw new ArgumentNullException(nameof(hostFactory));
            m_CommsApiLogger = loggerFactory?.CreateLogger(TraceMode.Comms)
                ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Dispose(false) releases nothing, so cleanup happens only through Dispose().
        /// </summary>
        ~HostSession()
        {
            Dispose(false);
        }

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
                // Released again here because Disconnect frees the license host only when a host
                // object exists.
                m_LicenseRemoteHost?.Dispose();
                m_LicenseRemoteHost = null;
            }
        }

        public SecurityDetails SecurityDetails { get; protected set; }

        /// <summary>
        /// The caller's Connection is never modified; the copy receives the expanded device name
        /// and possibly common credentials. IsClientBusy is cleared in this method only on failure.
        /// </summary>
        public virtual async Task ConnectAsync(Connection connection)
        {
            Disconnect();

            OnConnecting(connection);

            try
            {
                m_ConnectionInProgress = new Connection();
                m_ConnectionInProgress.Copy(connection);
                m_ConnectionInProgress.ExpandDeviceName();

                IsClientBusy = true;

                SecurityDetails = await InternalConnectAsync(m_ConnectionInProgress).ConfigureAwait(false);

                OnConnected();
            }
            catch (Exception ex)
            {
                // Handlers get the captured exception, and the bare throw then rethrows the
                // original to the awaiting caller.
                OnConnectFailed(ExceptionDispatchInfo.Capture(ex));
                IsClientBusy = false;
                throw;
            }
        }

        public void Disconnect()
        {
            Disconnect(null);
        }

        /// <summary>
        /// The public overload passes null as the exception for Disconnected handlers. Without a
        /// host, this only cancels a pending connect and resets stage and security details;
        /// Disconnected and the busy reset fire only when a host exists. Handlers run while
        /// LockObject is held.
        /// </summary>
        protected virtual void Disconnect(ExceptionDispatchInfo exception)
        {
            lock (LockObject)
            {
                // Cancel connection if in process.
                // NOTE: There is a risk if this is called after the session object is disposed
                // (although the main windows forms thread should prevent that).
                m_ConnectingCancellationTokenSource?.Cancel();

                ConnectStage = HostConnectionStage.None;
                SecurityDetails = null;

                if (m_Host != null)
                {
                    // The order is disconnect, unsubscribe, then dispose. If a step throws, the
                    // finally still raises Disconnected and clears busy, the remaining fields keep
                    // their values, and the exception propagates.
                    try
                    {
                        m_Host.Disconnect();
                        m_Host.StatusChanged -= OnSessionStatusChanged;
                        m_Host.Dispose();
                        m_Host = null;
                        m_Connection = null;
                        m_LicenseRemoteHost?.Dispose();
                        m_LicenseRemoteHost = null;
                    }
                    finally
                    {
                        OnDisconnected(exception);

                        IsClientBusy = false;
                    }
                }
            }
        }

        public bool IsClientBusy
        {
            get => m_IsClientBusy;
            // The event and the trace fire only on an actual change, so assigning the current
            // value again does nothing.
            set
            {
                if (m_IsClientBusy != value)
                {
                    m_IsClientBusy = value;
                    OnClientBusyStateChanged();
                    m_CommsApiLogger.Trace("IsClientBusy: {0}", m_IsClientBusy);
                }
            }
        }

        /// <summary>
        /// Falls back to None when no host is connected; the three flag properties below likewise
        /// report false.
        /// </summary>
        public StatusIndicators Status => m_Host?.Status ?? StatusIndicators.None;

        public bool IsSecure => m_Secure;

        public bool IsHostBusy => m_Host != null && m_Host.Status.IsBusy();

        public bool IsLocked => m_Host != null && m_Host.Status.IsLocked();

        public bool HasMsgWaiting => m_Host != null && m_Host.Status.HasMsgWaiting();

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

        #region OnEvents

        protected virtual void OnSessionStatusChanged(StatusIndicators statusIndicators)
        {
            SessionStatusChanged?.Invoke(statusIndicators);
        }

        protected void OnSessionStatusChanged()
        {
            OnSessionStatusChanged(Status);
        }

        protected virtual void OnConnecting(Connection connection)
        {
            Connecting?.Invoke(connection);
        }

        protected virtual void OnConnectFailed(ExceptionDispatchInfo exceptionDispatchInfo)
        {
            ConnectFailed?.Invoke(exceptionDispatchInfo);
        }

        protected virtual void OnConnected()
        {
            Connected?.Invoke(Connection);
        }

        protected virtual void OnDisconnected(ExceptionDispatchInfo exceptionDispatchInfo)
        {
            Disconnected?.Invoke(exceptionDispatchInfo);
        }

        protected virtual void OnClientBusyStateChanged()
        {
            ClientBusyStateChanged?.Invoke(IsClientBusy);
        }

        #endregion

        /// <summary>
        /// Returns false, rejecting the certificate, when no VerifyCertificate handler is
        /// subscribed at the time of the callback.
        /// </summary>
        private bool OnVerifyCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return VerifyCertificate?.Invoke(m_ConnectionInProgress, certificate, chain, sslPolicyErrors) ?? false;
        }

        /// <summary>
        /// Stages move through EstablishingLicense and Connecting to Connected. The inner catch
        /// disposes the token source and the half-built host; the outer catch disposes the license
        /// host. Both rethrow, and the finally clears the in-progress connection on every path.
        /// </summary>
        private async Task<SecurityDetails> InternalConnectAsync(Connection connectionCopy)
        {
            ConnectStage = HostConnectionStage.EstablishingLicense;

            UpdateConnectionUsernamePassword(connectionCopy);

            try
            {
                // remote host client
                await GetHostLicense(connectionCopy).ConfigureAwait(false);
                IHost host = null;
                try
                {
                    host = CreateRemoteHost(connectionCopy);
                    host.StatusChanged += OnSessionStatusChanged;
                    // KeepAlive is nullable; the host's own value is overridden only when a
                    // preference is set.
                    if (m_Preferences.KeepAlive != null)
                    {
                        host.KeepAlive = m_Preferences.KeepAlive.Value;
                    }

                    // Only TCP/IP connections update m_Secure; other types keep the previous
                    // value, and Disconnect does not reset it.
                    if (connectionCopy.ConnectionType == ConnectionTypes.Tcpip)
                        m_Secure = connectionCopy.IsTelnetSecure;

                    ConnectStage = HostConnectionStage.Connecting;

                    // Created before the await, so a Disconnect during the connect can cancel it.
                    m_ConnectingCancellationTokenSource = new CancellationTokenSource();
                    var connectedSecurityDetails = await host.ConnectAsync(
                        m_ConnectingCancellationTokenSource.Token).ConfigureAwait(false);

                    // Connection successful; cache the related objects.
                    lock (LockObject)
                    {
                        Connection = connectionCopy;
                        Host = host;
                        ConnectStage = HostConnectionStage.Connected;
                    }

                    return connectedSecurityDetails;
                }
                catch (Exception)
                {
                    m_ConnectingCancellationTokenSource?.Dispose();
                    m_ConnectingCancellationTokenSource = null;

                    if (host != null)
                    {
                        host.StatusChanged -= OnSessionStatusChanged;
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
            // If the connection is set to use the common credentials, the host session
            // uses the common user sign-on username and password for the call.

            if (connectionCopy == null || !connectionCopy.UseCommonCredentials)
                return;

            connectionCopy.Username = m_CommonUserConfiguration.SignonUsername;
            connectionCopy.Password = m_CommonUserConfiguration.SignonPassword;
        }

        /// <summary>
        /// The license host is created once under the lock, and the factory may return null, in
        /// which case the license step is skipped. Any failure of the license call is wrapped in
        /// HostException with Error.GetHostLicense, keeping the original as inner exception.
        /// </summary>
        private async Task GetHostLicense(Connection connection)
        {
            lock (LockObject)
            {
                if (m_LicenseRemoteHost == null)
                {
                    m_LicenseRemoteHost = CreateLicenseRemoteHost(connection);
                }
            }
            if (m_LicenseRemoteHost != null)
            {
                try
                {
                    await m_LicenseRemoteHost.GetHostLicenseAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw new HostException(Error.GetHostLicense, ex);
                }
            }
        }

        /// <summary>
        /// Returns false when no license host exists. The reference is copied under the lock and
        /// awaited outside it, since C# forbids await inside a lock.
        /// </summary>
        protected async Task<bool> CheckHostLicenseAsync()
        {
            ILicenseRemoteHost licenceRemoteHost;
            lock (LockObject)
            {
                if (m_LicenseRemoteHost == null)
                    return false;

                licenceRemoteHost = m_LicenseRemoteHost;
            }

            return await licenceRemoteHost.CheckHostLicenseAsync().ConfigureAwait(false);
        }
    }

}
