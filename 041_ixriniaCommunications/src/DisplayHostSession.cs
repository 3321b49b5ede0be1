/*
 * Wraps a display host, either a remote connection or a local host opened from a file, and runs a
 * background polling loop that turns host changes into HostScreenDataQueueEntry values raised
 * through Updated. ConnectAsync and Open both start that loop through StartTelnetTask, and
 * Disconnect stops it by taking and cancelling the token source and clearing the cached
 * UpdatedTask under LockObject. AlteredAsync holds back PS changes seen while the host is busy.
 * When intermediate screens are suppressed, it calls itself again with a deadline until the host
 * is idle or the deadline passes. Key and string sends go straight to Host, and a
 * HostDisconnectException from them disconnects the session before being rethrown.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    using ixrinia.Resources;
    using ixrinia.Utilities;
    using ixrinia.Utilities.Logging;

    public class DisplayHostSession : HostSession, IDisplayHostSession
    {
        /// <summary>
        /// Casts the base host, so a base host that is not an IDisplayHost throws
        /// InvalidCastException here, while a null host yields null.
        /// </summary>
        public new IDisplayHost Host
        {
            get
            {
                return (IDisplayHost)base.Host;
            }
        }

        public RegionInfo RegionInfo
        {
            get
            {
                // Falls back to default(RegionInfo) when there is no host.
                return Host?.RegionInfo ?? default(RegionInfo);
            }
        }

        /// <summary>
        /// Open calls this to build its local host, so a subclass can override it to supply a
        /// different ILocalHost.
        /// </summary>
        protected virtual ILocalHost CreateLocalHost(string filePath) =>
            HostFactory.CreateLocalHost(filePath);

        /// <summary>
        /// Token source of the running polling loop, set by StartTelnetTask and taken and cancelled
        /// by Disconnect, both under LockObject.
        /// </summary>
        CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Set when a PS change arrives while the host is busy, so that a later idle pass reports
        /// PS and OIA as Changed and delivers full screen data.
        /// </summary>
        bool m_HasOutstandingPSUpdates = false;
        protected readonly ILogger m_TraceLogger;

        /// <summary>
        /// Menu choice typed after SysReq when ShowMailStatus is requested.
        /// </summary>
        private const string SysReqShowMailMenuOption = "4";

        public DisplayHostSession(
                IHostSessionSettings configuration,
                ICommonUserConfiguration credentialsProvider,
                IHostFactory hostFactory,
                ILoggerFactory loggerFactory) :
            base(configuration, credentialsProvider, hostFactory, loggerFactory)
        {
            // Throws ArgumentNullException if the factory is null or returns no logger.
            m_TraceLogger = loggerFactory?.CreateLogger(TraceMode.Display) ??
                throw new ArgumentNullException(nameof(loggerFactory));
        }

        public override async Task ConnectAsync(Connection connection)
        {
            // The session is marked remote and the loop is started only after the base connect
            // completes, so a failed connect starts no loop.
            await base.ConnectAsync(connection).ConfigureAwait(false);

            m_ConnectedRemotely = true;

            StartTelnetTask();
        }

        /// <summary>
        /// Clears the connection flags first, then detaches the token source and the pending
        /// UpdatedTask under the lock so the next poll asks Host for a fresh task.
        /// </summary>
        protected override void Disconnect(ExceptionDispatchInfo exception)
        {
            m_ConnectedRemotely = false;
            m_HasOutstandingPSUpdates = false;

            CancellationTokenSource cancellationTokenSource = null;
            lock (LockObject) {
                cancellationTokenSource = m_CancellationTokenSource;
                m_CancellationTokenSource = null;
                UpdatedTask = null;
            }

            // Cancel runs registered callbacks synchronously, so calling it after the lock is
            // released keeps those callbacks from running while LockObject is held.
            cancellationTokenSource?.Cancel();

            base.Disconnect(exception);
        }

        /// <summary>
        /// These relays forward the local host's events to this session's subscribers and can be
        /// overridden.
        /// </summary>
        protected virtual void OnNextScreen() => NextScreen?.Invoke();
        protected virtual void OnBatchStartReached() => BatchStartReached?.Invoke();
        protected virtual void OnBatchEndReached() => BatchEndReached?.Invoke();
        protected virtual void OnUpdated(HostScreenDataQueueEntry update) => Updated?.Invoke(update);

        /// <summary>
        /// A null timeOffset means no intermediate-screen deadline has been set yet. A later
        /// recursive call passes the deadline set on the first busy pass.
        /// </summary>
        private async Task<HostScreenDataQueueEntry> AlteredAsync(CancellationToken cancelToken, DateTimeOffset? timeOffset)
        {
            cancelToken.ThrowIfCancellationRequested();
            // A null deadline gives a null timeout, so the wait lasts until the host reports a
            // change.
            WhatsUpdated wu = await InnerUpdatedAsync(cancelToken, TimeDifference(timeOffset)).ConfigureAwait(false);

            PsState psState = PsState.NotChanged;
            OiaState oiaState = OiaState.NotChanged;

            switch (wu) {
                case WhatsUpdated.BOTHUPDATED:
                    psState = PsState.Changed;
                    oiaState = OiaState.Changed;
                    break;

                case WhatsUpdated.PSUPDATED:
                    psState = PsState.Changed;
                    oiaState = OiaState.NotChanged;
                    break;

                case WhatsUpdated.OIAUPDATED:
                    psState = PsState.NotChanged;
                    oiaState = OiaState.Changed;
                    break;

                // Covers every other WhatsUpdated value. A timed-out wait reports BOTHUPDATED and
                // so never lands here.
                default:
                    psState = PsState.NotChanged;
                    oiaState = OiaState.NotChanged;
                    break;
            }

            lock (LockObject) {
                // Checked again after the await so that a Disconnect during the wait aborts the
                // pass before the host is read.
                cancelToken.ThrowIfCancellationRequested();

                if (psState == PsState.NotChanged && oiaState == OiaState.NotChanged) {
                    // A key flagged as NonBusyKeySent still counts as busy in the state this
                    // branch returns.
                    bool isBusy = (IsHostBusy || Host.NonBusyKeySent);
                    m_TraceLogger.Trace("DisplayHostSession.AlteredAsync: No PS or OIA. Returning {0}", isBusy);
                    return new HostScreenDataQueueEntry(psState, oiaState,
                        (isBusy ? SessionState.Busy : SessionState.NotBusy));
                }

                // Keeps the Cursor getter in step with the host on every change.
                m_Cursor = Host.Cursor;
                if (psState != PsState.NotChanged || oiaState != OiaState.NotChanged) {
                    try {
                        // Refreshes the status from the OIA so that IsHostBusy, read just below,
                        // is current. Any HostException is logged and rethrown to the polling
                        // loop.
                        Host.UpdateStatusFromOIA();
                    } catch (HostException hEx) {
                        m_CommsApiLogger.Error(hEx, "*****: Error {0}!", StringResource.Load(CommErrors.DataUnavailable));
                        throw;
                    }
                }

                var isHostBusy = ((IsHostBusy) ? SessionState.Busy : SessionState.NotBusy);

                // Example: on pass 1 PS changes while the host is busy, so the flag is set. On
                // pass 2 only the OIA changes and the host is idle, so both states become Changed,
                // the flag is cleared, and the full screen is returned.
                if (m_HasOutstandingPSUpdates && isHostBusy == ixrinia.Utilities.SessionState.NotBusy) {
                    m_TraceLogger.Info("DisplayHostSession.AlteredAsync: Has outstanding 'PS' changes and is not busy.");

                    psState = PsState.Changed;
                    oiaState = OiaState.Changed;

                    m_HasOutstandingPSUpdates = false;

                } else if (psState == PsState.Changed && isHostBusy == ixrinia.Utilities.SessionState.Busy) {
                    m_TraceLogger.Info("DisplayHostSession.AlteredAsync: Flagging outstanding 'PS' changes as 'Host' is 'Busy'.");
                    m_HasOutstandingPSUpdates = true;
                }

                // An OIA-only change returns without screen data.
                if (psState != PsState.Changed && oiaState == OiaState.Changed) {
                    m_TraceLogger.Trace("DisplayHostSession::AlteredAsync: Returning OIA Update {0}", isHostBusy);
                    return new HostScreenDataQueueEntry(null, psState, oiaState, isHostBusy);
                }

                HostScreenData screenData = Host.ScreenData;

                // IsHostBusy is read again just before the entry is built.
                isHostBusy = (IsHostBusy) ? SessionState.Busy : SessionState.NotBusy;
                var json = new HostScreenDataQueueEntry(screenData, psState, oiaState, isHostBusy);

                m_TraceLogger.Trace("DisplayHostSession.AlteredAsync: Retrieving screen data (PS={0};OIA={1};Busy={2})",
                    json.PsState, json.OiaState, json.SessionState);

                // Returns at once unless intermediate screens are suppressed and the host is still
                // busy.
                if (!m_Preferences.SuppressIntermediateScreen || !IsHostBusy) {
                    m_TraceLogger.Trace("DisplayHostSession::AlteredAsync: Returning {0}", isHostBusy);
                    return json;
                } else {
                    // Once the deadline has passed, the busy screen is returned anyway and
                    // IsClientBusy is cleared.
                    if (timeOffset != null && DateTimeOffset.Now > timeOffset) {
                        m_TraceLogger.Trace("DisplayHostSession.AlteredAsync: Returning Busy.");
                        IsClientBusy = false;
                        return json;
                    }

                    if (timeOffset == null) {
                        m_TraceLogger.Trace("DisplayHostSession.AlteredAsync: Busy");
                        // Example: with IntermediateWait at 500, the first busy pass sets the
                        // deadline 500 ms ahead. The next wait lasts at most the remaining time,
                        // after which the delay reports BOTHUPDATED, the screen is read again, and
                        // the busy screen is returned if the deadline is gone.
                        timeOffset = DateTimeOffset.Now + TimeSpan.FromMilliseconds(m_Preferences.IntermediateWait);

                    } else {
                        m_TraceLogger.Trace("DisplayHostSession.AlteredAsync: Still Busy");
                    }
                }
            }

            // Needs to be outside the 'lock'
            return await AlteredAsync(cancelToken, timeOffset).ConfigureAwait(false);
        }

        /// <summary>
        /// Constructs a TimeSpan from the supplied dateTimeOffset
        /// </summary>
        /// <param name="dateTimeOffset">
        /// A specified dateTimeOffset.
        /// </param>
        /// <returns>
        /// A Nullable{TimeSpan} that accounts for a null dateTimeOffset.
        /// </returns>
        /// <remark>
        /// This method is provided to attempt approximating the previous
        /// (using ms as a delay argument) delay time at different
        /// resolutions.
        /// </remark>
        internal static TimeSpan? TimeDifference(DateTimeOffset? dateTimeOffset)
        {
            // Example: a deadline 200 ms ahead gives 200 ms. A deadline 50 ms in the past is
            // clamped to zero, because Task.Delay rejects negative spans other than the infinite
            // one. A null deadline stays null.
            TimeSpan? timeDiff = default(TimeSpan?);

            if (dateTimeOffset != null) {
                timeDiff = dateTimeOffset - DateTimeOffset.Now;

                if (timeDiff < TimeSpan.Zero) {
                    timeDiff = TimeSpan.Zero;
                }
            }

            return timeDiff;
        }

        /// <summary>
        /// Pending Host.UpdatedAsync task, kept across timed-out waits so a host change that lands
        /// later is not lost. It is cleared only when it wins the race or on Disconnect.
        /// </summary>
        private Task<WhatsUpdated> UpdatedTask { get; set; } = null;

        /// <summary>
        /// Provides a Task to detect changes relating to the current Host
        /// session state.
        /// </summary>
        /// <param name="cancelToken">
        /// A System.Threading.CancellationToken provided by the current
        /// System.Threading.Task.
        /// </param>
        /// <param name="timeout">
        /// A System.TimeSpan used to provides a timout for operation completion.
        /// </param>
        /// <returns>
        /// A Task{WhatsUpdated} that evaluates to a WhatsUpdated value.
        /// </returns>
        private async Task<WhatsUpdated> InnerUpdatedAsync(CancellationToken cancelToken, TimeSpan? timeout)
        {
            Task<WhatsUpdated> stateChanged = null;
            lock (LockObject) {
                cancelToken.ThrowIfCancellationRequested();
                if (UpdatedTask == null) {
                    // The task is created with the token of the call that first finds no pending
                    // task.
                    UpdatedTask = Host.UpdatedAsync(cancelToken);
                }
            }

            stateChanged = null;
            if (timeout == null) {
                stateChanged = UpdatedTask;

            } else {
                // When the timeout elapses, the delay reports BOTHUPDATED so that the caller
                // re-reads the screen. If the token is cancelled, this task is cancelled instead,
                // and awaiting it below throws OperationCanceledException.
                Task<WhatsUpdated> delayTask = Task.Run(async () => {
                    await Task.Delay(timeout.Value, cancelToken).ConfigureAwait(false);
                    return WhatsUpdated.BOTHUPDATED;
                }, cancelToken);

                // When the first task completes it is returned as the Task whose Result property is a WhatsUpdated value.
                stateChanged = await Task.WhenAny(UpdatedTask, delayTask).ConfigureAwait(false);

                // Timeouts are traced only when Debug logging is enabled.
                if (m_TraceLogger.IsEnabled(LogLevel.Debug) && stateChanged == delayTask) {
                    m_TraceLogger.Trace("DisplayHostSession.InnerUpdatedAsync: Operation timed out.");
                }
            }

            lock (LockObject) {
                // Only a completed host task is dropped. When the delay wins, the host task stays
                // pending for the next call.
                if (stateChanged == UpdatedTask) {
                    UpdatedTask = null;
                }
            }

            // Awaiting the winning task rethrows any exception it completed with.
            WhatsUpdated whatsUpdated = await stateChanged.ConfigureAwait(false);

            m_TraceLogger.Trace($"DisplayHostSession.InnerUpdatedAsync: Returning '{whatsUpdated}'.");

            return whatsUpdated;
        }

        public virtual void SysReq(SysReqOptions option)
        {
            // SysReq is always sent. Only ShowMailStatus then types the menu option and Enter, and
            // PlainMenu leaves the menu open.
            SendKey(VirtualKey.SysReq);

            switch (option) {
                case SysReqOptions.ShowMailStatus:
                    SendString(SysReqShowMailMenuOption, true);
                    SendKey(VirtualKey.Enter);
                    break;

                default:
                    Debug.Assert(option == SysReqOptions.PlainMenu);
                    break;
            }
        }

        /// <summary>
        /// Close runs first, so any current host is torn down and Closed is raised before the new
        /// file is opened. A failure while opening disconnects the session and rethrows the error.
        /// </summary>
        public virtual void Open(string filename)
        {
            Close();

            lock (LockObject) {
                try {
                    var filedisplayhost = CreateLocalHost(filename);

                    // Local host events are wired before the host is stored, and Close removes
                    // them again.
                    filedisplayhost.BatchStartReached += OnBatchStartReached;
                    filedisplayhost.BatchEndReached += OnBatchEndReached;
                    filedisplayhost.NextScreen += OnNextScreen;

                    m_Host = filedisplayhost;
                    // The session is not remote, so IsConnectedLocally becomes true once
                    // ConnectStage is Connected.
                    m_ConnectedRemotely = false;

                    m_Host.StatusChanged += OnSessionStatusChanged;

                    NullDispatcher.Instance.Run(() => m_Host.ConnectAsync(CancellationToken.None), CancellationToken.None);
                    // ConnectStage is set only after the dispatcher's Run call returns.
                    ConnectStage = HostConnectionStage.Connected;

                    StartTelnetTask();

                    OnSessionStatusChanged();

                } catch (Exception) {
                    Disconnect();
                    throw;
                }
            }
        }

        public virtual void Close()
        {
            // Disconnect stops the polling loop before the host is detached and disposed.
            Disconnect();

            IsClientBusy = false;

            if (m_Host != null) {
                var filedisplayhost = m_Host as ILocalHost;
                if (filedisplayhost != null) {
                    filedisplayhost.BatchStartReached -= OnBatchStartReached;
                    filedisplayhost.BatchEndReached -= OnBatchEndReached;
                    filedisplayhost.NextScreen -= OnNextScreen;
                }

                m_Host.StatusChanged -= OnSessionStatusChanged;

                m_Host.Dispose();
                m_Host = null;
            }

            // Closed is raised on every call, even when there was no host.
            Closed?.Invoke();
        }


        /// <summary>
        /// Indicates whether the session is connected to Host or not.
        /// </summary>
        public virtual bool IsConnected
        {
            get { return ConnectStage == HostConnectionStage.Connected; }
        }

        /// <summary>
        /// Indicates whether the session is connected to a local ANYWARE Display file or not.
        /// </summary>
        public virtual bool IsConnectedLocally
        {
            // True only when the session is connected and not through ConnectAsync.
            get { return IsConnected && !IsConnectedRemotely; }
        }
        bool m_ConnectedRemotely;

        /// <summary>
        /// Indicates whether the session is connected to Host or not.
        /// </summary>
        public virtual bool IsConnectedRemotely
        {
            get { return m_ConnectedRemotely; }
        }

        #region IScreenBufferUpdater members
        /// <summary>
        /// Overwritten from Host.Cursor by AlteredAsync on each reported change.
        /// </summary>
        protected int m_Cursor = 0;

        /// <summary>
        /// Provides access to the current Host's Cursor location.
        /// <value>
        /// cursor location.
        /// </value>
        /// </summary>
        public virtual int Cursor
        {
            get
            {
                return m_Cursor;
            }

            set
            {
                // Without a host, only the local value changes.
                m_Cursor = value;

                if (Host != null) {
                    Host.Cursor = value;
                }

            }
        }

        public virtual IDisposable BeginSendScope()
        {
            if (Host == null) {
                throw new NewlookRuntimeException("Host is not available");
            }


            return Host.BeginSendScope();
        }

        public virtual void SendKey(string szKey)
        {
            if (Host == null) {
                throw new NewlookRuntimeException("Host is not available");
            }

            Host.SendKey(szKey);
        }

        /// <summary>
        /// Sends a virtualKey to the Host session.
        /// </summary>
        public virtual void SendKey(VirtualKey virtualKey)
        {
            if (Host == null) {
                throw new NewlookRuntimeException("Host is not supported.");
            }

            // KeyTable maps the VirtualKey to the host's key string, and a blank mapping is
            // rejected as unsupported.
            var key = KeyTable.Instance.FindVirtualKey(virtualKey);
            if (String.IsNullOrWhiteSpace(key)) {
                throw new NewlookRuntimeException($"VirtualKey {virtualKey} is not supported.");
            }
            try {
                Host.SendKey(key);

            } catch (HostDisconnectException hEx) {
                // Captures the inner exception when there is one so Disconnect sees the underlying
                // cause. The original HostDisconnectException is still rethrown to the caller.
                Disconnect(ExceptionDispatchInfo.Capture(hEx.InnerException ?? hEx));
                throw;
            }
        }

        public virtual void SendString(string data, bool writeDataToTrace)
        {
            if (Host == null) {
                throw new NewlookRuntimeException("Host is not available");
            }

            try {
                Host.SendString(data, writeDataToTrace);

            } catch (HostDisconnectException hEx) {
                Disconnect(ExceptionDispatchInfo.Capture(hEx.InnerException ?? hEx));
                throw;
            }
        }

        public virtual uint[] PS
        {
            get
            {
                if (Host == null) {
                    throw new NewlookRuntimeException("Host is not available");
                }

                return Host.PS;
            }
        }

        /// <summary>
        /// Provides access to a batch file's location, if applicble.
        /// <value>
        /// batch file's location, if applicble.
        /// </value>
        /// </summary>
        public virtual string BatchFile
        {
            get
            {
                // Non-local hosts report an empty string rather than null.
                var filedisplayhost = Host as ILocalHost;
                if (filedisplayhost == null) {
                    return String.Empty;
                }

                return filedisplayhost.BatchFile;
            }
        }

        public virtual string ScreenFile
        {
            get
            {
                var filedisplayhost = Host as ILocalHost;
                if (filedisplayhost == null) {
                    return String.Empty;
                }

                return filedisplayhost.ScreenFile;
            }
        }
        #endregion

        private void StartTelnetTask()
        {
            lock (LockObject) {
                // Each call makes a new source. Passing its token to Task.Run means an
                // already-cancelled token keeps the loop from starting.
                var cancellationTokenSource = new CancellationTokenSource();
                m_CancellationTokenSource = cancellationTokenSource;

                Task.Run(() => CreateTelnetTask(cancellationTokenSource.Token),
                    cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Each pass checks the license, waits for the next change, and raises Updated from the
        /// background task rather than the caller's thread.
        /// </summary>
        private async Task CreateTelnetTask(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested) {
                try {

                    await CheckHostLicenseAsync().ConfigureAwait(false);

                    var json = await AlteredAsync(cancellationToken, null).ConfigureAwait(false);

                    // Drops an update that completes after the session has stopped being
                    // connected.
                    if (ConnectStage != HostConnectionStage.Connected) {
                        break;
                    }

                    OnUpdated(json);

                } catch (OperationCanceledException) {
                    break;

                } catch (HostException hEx) {
                    // A not-connected error ends the loop without calling Disconnect.
                    if (hEx.ErrorCode == (int)ComErrors.ERROR_NOT_CONNECTED) {
                        break;
                    }

                    // Other host errors disconnect the session without a break, so the loop
                    // continues only while this token has not been cancelled.
                    Disconnect(ExceptionDispatchInfo.Capture(hEx));

                } catch (Exception ex) {
                    // Any other failure disconnects the session and ends the loop.
                    Disconnect(ExceptionDispatchInfo.Capture(ex));
                    break;
                }
            }
        }

        public event NextScreenHandler NextScreen;
        public event BatchStartReachedHandler BatchStartReached;
        public event BatchEndReachedHandler BatchEndReached;
        public event ClosedHandler Closed;

        /// <summary>
        /// Receives each entry produced by the polling loop.
        /// </summary>
        public event UpdateHandler Updated;

    }
}
