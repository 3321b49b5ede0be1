/*
 * Wraps a display host session and layers an OpenAccess job channel on top of it, passing most
 * members and events straight through to the inner session. Screen updates from the inner session
 * go through ProcessScreen. It either forwards them with a recomputed status or, when the job
 * recognises a new marker screen, switches into OpenAccess mode by sending F22 and starting a
 * background fetch task. That task fetches one job screen from the job and publishes it through
 * Updated, and the job's PostScreenFinished and PostCommandFinished events start the next fetch.
 * Shared flags for mode, busy state, marker screen and a pending Attn decide what Status reports
 * and which path ProcessScreen takes, while m_LockObject guards the task fields, the last
 * exception and screen processing. Errors from the job or the fetch task disconnect the session,
 * and Disconnected reports the stored exception when the inner session supplies none.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using VirtualKey = ixrinia.Utilities.VirtualKey;

namespace ixrinia.OpenAccess
{
    public class OpenAccessDisplayHostSession : IOpenAccessDisplayHostSession
    {
        //Members
        private bool m_IsOpenAccessMode, m_IsOpenAccessMarkerScreen;
        /// <summary>
        /// Job number recorded the first time a new marker screen sets up OpenAccess; a different
        /// number on a later new marker screen makes ProcessScreen restart the fetch task.
        /// </summary>
        private string m_OpenAccessJobNumber;
        /// <summary>
        /// Guards the fetch task, its token source and m_LastException, and serialises
        /// ProcessScreen so marker handling and task start or stop cannot interleave.
        /// </summary>
        private readonly object m_LockObject = new object();
        /// <summary>
        /// The single fetch task; when it is null or completed, StartOpenAccessGetScreenTask may
        /// spawn another.
        /// </summary>
        private Task m_OpenAccessTask;
        private CancellationTokenSource m_OpenAccessCancellationTokenSource;
        /// <summary>
        /// Captured with its original stack so Disconnected can hand it on; it is consumed once by
        /// OnDisplayHostSessionDisconnected.
        /// </summary>
        private ExceptionDispatchInfo m_LastException;
        /// <summary>
        /// Starts true, so once OpenAccess mode is entered, Status shows ApplicationBusy until
        /// PutScreen(JobData) publishes the first job screen.
        /// </summary>
        private bool m_IsOpenAccessHostBusy = true;

        private IHostSessionSettings HostSessionSettings { get; }
        private ILogger CommsApiLogger { get; }
        private ILogger OpenAccessLogger { get; }

        private IDisplayHostSession InternalSession { get; }
        /// <summary>
        /// The job this session drives itself; outside callers get OpenAccessJob, a wrapper that
        /// blocks the job-loop members.
        /// </summary>
        private IOpenAccessJob InternalOpenAccessJob { get; }

        public IOpenAccessJob OpenAccessJob { get; }
        public SecurityDetails SecurityDetails => InternalSession.SecurityDetails;

        /// <summary>
        /// Builds the inner session and the job through the factories and subscribes to their
        /// events before any connect can happen. An OpenAccessError becomes a disconnect whose
        /// exception wraps the job's message and inner exception, so Disconnected can report it.
        /// </summary>
        public OpenAccessDisplayHostSession(IHostSessionSettings hostSessionSettings, ILoggerFactory loggerFactory,
            Func<IOpenAccessJob> createOpenAccessJobFunc, Func<IDisplayHostSession> createDisplayHostSessionFunc)
        {
            HostSessionSettings = hostSessionSettings;
            CommsApiLogger = loggerFactory.CreateLogger(LogCategory.Communications);
            OpenAccessLogger = loggerFactory.CreateLogger(LogCategory.OpenAccess);

            InternalSession = createDisplayHostSessionFunc();
            InternalSession.Updated += OnDisplayHostSessionUpdated;
            InternalSession.Disconnected += OnDisplayHostSessionDisconnected;

            InternalOpenAccessJob = createOpenAccessJobFunc();
            InternalOpenAccessJob.PostScreenFinished += OpenAccessJobOnPostScreenFinished;
            InternalOpenAccessJob.PostCommandFinished += OpenAccessJobOnPostCommandFinished;
            InternalOpenAccessJob.OpenAccessError +=
                (message, exception) => { Disconnect(new Exception(message, exception)); };
            OpenAccessJob = new OpenAccessJobWrapper(this, InternalOpenAccessJob);
        }

        /// <summary>
        /// The finalizer passes false, which does no work; only an explicit Dispose releases the
        /// inner session.
        /// </summary>
        ~OpenAccessDisplayHostSession() => Dispose(false);

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
                InternalSession.Dispose();
        }

        #region Private Members

        /// <summary>
        /// Set by the first new marker screen after connecting and cleared on disconnect; decides
        /// whether the job still needs the connection and a first job number.
        /// </summary>
        private bool IsOpenAccessInitialized { get; set; }

        private bool IsOpenAccessMode
        {
            get => m_IsOpenAccessMode;
            // Writes and logs only on a real change, so the log shows transitions rather than
            // repeated sets.
            set
            {
                if (value == m_IsOpenAccessMode)
                    return;

                OpenAccessLogger.Info($"{nameof(IsOpenAccessMode)} = {value}");
                m_IsOpenAccessMode = value;
            }
        }

        private bool IsOpenAccessHostBusy
        {
            get => m_IsOpenAccessHostBusy;
            set
            {
                if (value == m_IsOpenAccessHostBusy)
                    return;

                OpenAccessLogger.Info($"{nameof(IsOpenAccessHostBusy)} = {value}");
                m_IsOpenAccessHostBusy = value;
            }
        }


        /// <summary>
        /// Set when Attn is sent from an OpenAccess screen; it keeps PostScreenFinished from
        /// restarting the fetch task and makes the next marker screen send Attn to the host instead
        /// of F22.
        /// </summary>
        private bool IsSendingAttnKey { get; set; }
        /// <summary>
        /// True from sending Attn to the host until a repeated marker screen seen outside
        /// OpenAccess mode sends F22 again.
        /// </summary>
        private bool IsInAttnProgram { get; set; }

        private bool IsOpenAccessMarkerScreen
        {
            get => m_IsOpenAccessMarkerScreen;
            set
            {
                if (value == m_IsOpenAccessMarkerScreen)
                    return;

                OpenAccessLogger.Info($"{nameof(IsOpenAccessMarkerScreen)} = {value}");
                m_IsOpenAccessMarkerScreen = value;
            }
        }

        /// <summary>
        /// Each start gets a fresh token source, so a cancel from StopOpenAccessGetScreenTask only
        /// reaches the task that source was made for.
        /// </summary>
        private void StartOpenAccessGetScreenTask()
        {
            lock (m_LockObject)
            {
                if (m_OpenAccessTask != null && !m_OpenAccessTask.IsCompleted)
                    return;

                OpenAccessLogger.Info("Starting OpenAccess task");

                var cancellationTokenSource = new CancellationTokenSource();
                m_OpenAccessCancellationTokenSource = cancellationTokenSource;
                m_OpenAccessTask = Task.Run(() => CreateOpenAccessTask(cancellationTokenSource.Token));
            }
        }

        /// <summary>
        /// Every path except a retried timeout reaches the break at the bottom, so one task
        /// publishes at most one job screen. The next fetch is started by the job's finished events
        /// or by ProcessScreen.
        /// </summary>
        private async Task CreateOpenAccessTask(CancellationToken cancellationToken)
        {
            int timeoutRetryCount = 0;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var jobData = await InternalOpenAccessJob.GetScreenAsync(cancellationToken).ConfigureAwait(false);
                    // A null result, or a connection no longer in the Connected stage, ends the
                    // task without publishing anything.
                    if (jobData == null || ConnectStage != HostConnectionStage.Connected)
                        break;

                    PutScreen(jobData);
                }
                catch (OperationCanceledException)
                {
                    //expected
                }
                catch (TimeoutException timeoutException)
                {
                    // This catch still runs inside the task, so the task is not yet completed and
                    // would block a restart. Outside OpenAccess mode, clearing the field lets the
                    // next start spawn a new task.
                    lock (m_LockObject)
                    {
                        if (!IsOpenAccessMode)
                        {
                            //The catch call is still resulting in our task not being re-spawned.
                            //Setting it to null so a new task will get spawned.
                            m_OpenAccessTask = null;
                            break;
                        }
                    }

                    // With TimeoutRetryLimit 3, the first and second timeouts give counts 1 and 2
                    // and loop again. The third gives 3, which is not below the limit, so the
                    // session disconnects with that exception. The count lives only as long as
                    // this task.
                    timeoutRetryCount++;
                    if (timeoutRetryCount < HostSessionSettings.TimeoutRetryLimit)
                        continue;

                    Disconnect(timeoutException);
                }
                catch (Exception exception)
                {
                    // NOTE: A debugger may break here because that was the first chance to trap the exception.  Press go - it's being handled.

                    Disconnect(exception);
                }

                // Reached after a published screen, a cancellation, a final timeout or any other
                // error.
                break;
            }
        }

        /// <summary>
        /// Cancels and forgets the task without waiting for it. The old task ends when it sees its
        /// cancelled token, and the cleared field lets a new start proceed at once.
        /// </summary>
        private void StopOpenAccessGetScreenTask()
        {
            lock (m_LockObject)
            {
                if (m_OpenAccessTask == null)
                    return;

                OpenAccessLogger.Info("Stopping OpenAccess task");

                m_OpenAccessCancellationTokenSource?.Cancel();
                m_OpenAccessTask = null;
            }
        }

        /// <summary>
        /// Republishes the entry with this session's Status in place of the inner one, so listeners
        /// see ApplicationBusy as computed here.
        /// </summary>
        private void PutScreen(HostScreenDataQueueEntry hostScreenDataQueueEntry)
        {
            var updatedEntry = new HostScreenDataQueueEntry(hostScreenDataQueueEntry.ScreenData,
                hostScreenDataQueueEntry.PsState, hostScreenDataQueueEntry.OiaState, Status);
            OnUpdated(updatedEntry);
        }

        /// <summary>
        /// Publishes a job screen as two updates. The first, carrying the screen data with
        /// NotOnHostScreen, takes its status while IsOpenAccessHostBusy may still be true. After
        /// busy is cleared, a second entry without screen data and with OnHostScreen carries the
        /// not-busy status.
        /// </summary>
        private void PutScreen(JobData hostScreenData)
        {
            OpenAccessLogger.Info($"Queued JobData for name={hostScreenData.JobName}, id={hostScreenData.JobNumber}");

            // Entering the mode here also makes Status follow IsOpenAccessHostBusy rather than the
            // inner host.
            IsOpenAccessMode = true;

            var status = Status;
            PutScreen(new HostScreenDataQueueEntry(hostScreenData, PsState.NotOnHostScreen, OiaState.NotInhibited, status));
            IsOpenAccessHostBusy = false;
            PutScreen(new HostScreenDataQueueEntry(PsState.OnHostScreen, OiaState.NotInhibited, Status));
        }

        /// <summary>
        /// Cancellation and disposal exceptions are not kept; any other exception replaces the
        /// earlier one.
        /// </summary>
        private void SetLastException(Exception exception)
        {
            if (exception is OperationCanceledException || exception is ObjectDisposedException)
                return;

            lock (m_LockObject)
                m_LastException = ExceptionDispatchInfo.Capture(exception);
        }

        /// <summary>
        /// For an OpenAccess screen that came from the host, the key is posted to the job as a
        /// screen; for any other screen it goes to the inner session as a keystroke. Returns false
        /// when nothing was sent.
        /// </summary>
        public bool SendInput(HostScreen hostScreen, VirtualKey virtualKey)
        {
            if (hostScreen.IsOpenAccessScreen && hostScreen.ScreenData.IsFromHost)
            {
                switch (virtualKey)
                {
                    case VirtualKey.None:
                        return false;
                    // Attn is still posted like any other key; the flag only changes how the
                    // following marker screen is handled.
                    case VirtualKey.Attn:
                        IsSendingAttnKey = true;
                        break;
                }

                // When the job refuses the post, the current job screen is published again so
                // listeners return to it.
                if (InternalOpenAccessJob.PostScreen(hostScreen, virtualKey) == false)
                {
                    PutScreen(InternalOpenAccessJob.CurrentJobData);
                    return false;
                }

                // Stays busy until the fetch task, restarted by PostScreenFinished, publishes the
                // next job screen.
                IsOpenAccessHostBusy = true;
            }
            else
            {
                // IsHostBusy reads Status, so the OpenAccess busy state also blocks keys here;
                // only immediate keys pass while busy.
                if (IsHostBusy && !virtualKey.IsImmediateKey())
                {
                    CommsApiLogger.Info($"Host busy and not immediate key. Cannot send key {virtualKey}");
                    return false;
                }

                // None sends nothing but still counts as success.
                if (virtualKey != VirtualKey.None)
                    SendKey(virtualKey);
                
                CommsApiLogger.Info("--- Refreshing after sending the key");
            }

            return true;
        }

        /// <summary>
        /// While an Attn is pending, no fetch is started, so ProcessScreen can act on the marker
        /// screen first.
        /// </summary>
        private void OpenAccessJobOnPostScreenFinished(string message)
        {
            if (!IsSendingAttnKey)
                StartOpenAccessGetScreenTask();
        }

        private void OpenAccessJobOnPostCommandFinished(string message)
        {
            StartOpenAccessGetScreenTask();
        }

        #endregion

        /// <summary>
        /// Filters each screen update and decides among three outcomes: drop it, treat it as a
        /// marker screen that drives OpenAccess mode, or publish it as a normal host screen. Blank
        /// screens that are not on the host screen are dropped unless the session is connected
        /// locally.
        /// </summary>
        private void ProcessScreen(HostScreenDataQueueEntry hostScreenDataQueueEntry)
        {
            // If connected locally and the screen is blank, don't queue it (because it's most likely a clear screen).
            if (hostScreenDataQueueEntry.PsState == PsState.NotOnHostScreen
                && hostScreenDataQueueEntry.ScreenData.IsBlank
                && !IsConnectedLocally)
            {
                CommsApiLogger.Debug("Ignoring empty screen");
                return;
            }

            // we need to lock this, in case an external OpenAccess application also needs access
            lock (m_LockObject)
            {
                // ETERM not yet supported in OpenAccess mode, so we'll need to detect it briefly and ignore
                if (Connection != null && Connection.UseBatchMode &&
                    hostScreenDataQueueEntry.ScreenData.PS.Length <= 0)
                {
                    CommsApiLogger.Debug("Ignoring zero length screen in batch mode");
                    return;
                }

                // Marker screens are only checked for on a remote connection; on any other
                // connection every screen that passes the filters above is published.
                if (IsConnectedRemotely)
                {
                    // Remote System and OpenAccess Subsystem both need a break between successive OpenAccess calls.  I think it's caused by all the status changes coming out of those 
                    // systems.  If we announce every one of those status changes to anyone that 's subscribed to session updates, the observer pattern gets us confused and it seems to affect performance negatively.
                    if (IsOpenAccessMode && hostScreenDataQueueEntry.Status.IsBusy())
                    {
                        OpenAccessLogger.Debug("Ignoring busy screen");
                        return;
                    }

                    var isNewMarkerScreen = false;
                    // Besides recognising a marker, the call reports through isNewMarkerScreen
                    // whether this marker differs from the last one. The branches below handle a
                    // pending Attn, a new marker and a repeated marker.
                    if (InternalOpenAccessJob.CheckForMarkerScreen(hostScreenDataQueueEntry.ScreenData, out isNewMarkerScreen))
                    {
                        IsOpenAccessMarkerScreen = true;

                        if (IsSendingAttnKey)
                        {
                            IsSendingAttnKey = false;

                            // 0x37 is ATTN, but as a HostPC we can only send something different.  We will map this to a different key on the host.
                            // Host needs to get this value and map back to 0x37 in the internal host base class.
                            IsInAttnProgram = true;
                            // Leaving the mode makes Status follow the inner host again while the
                            // Attn program runs.
                            IsOpenAccessMode = false;

                            using (InternalSession.BeginSendScope())
                                SendKey(VirtualKey.Attn);
                            OpenAccessLogger.Debug("Attention key sent");
                        }
                        else if (isNewMarkerScreen)
                        {
                            // Drops the previous job's data before F22 asks the host side for a
                            // new job, so stale data is not republished.
                            InternalOpenAccessJob.ClearJobData();

                            using (InternalSession.BeginSendScope())
                                SendKey(VirtualKey.F22);
                            OpenAccessLogger.Debug("F22 key sent");

                            IsOpenAccessMode = true;
                            IsOpenAccessHostBusy = true;

                            if (!IsOpenAccessInitialized)
                            {
                                IsOpenAccessInitialized = true;

                                // The first entry hands the job this session's connection and
                                // records its job number for later comparison.
                                InternalOpenAccessJob.Connection = Connection;
                                m_OpenAccessJobNumber = InternalOpenAccessJob.JobNumber;
                                StartOpenAccessGetScreenTask();
                            }
                            else if (m_OpenAccessJobNumber != InternalOpenAccessJob.JobNumber)
                            {
                                // The other OpenAccess application may be in a different job than we need to concentrate on.
                                StopOpenAccessGetScreenTask();
                                m_OpenAccessJobNumber = InternalOpenAccessJob.JobNumber;
                                StartOpenAccessGetScreenTask();
                            }
                            else
                            {
                                StartOpenAccessGetScreenTask();
                            }
                        }
                        else
                        {
                            // Outside the mode, republishing the current job data re-enters
                            // OpenAccess mode through PutScreen(JobData). After an Attn program,
                            // F22 is sent once to resume.
                            if (!IsOpenAccessMode)
                            {
                                PutScreen(InternalOpenAccessJob.CurrentJobData);

                                if (IsInAttnProgram)
                                {
                                    IsInAttnProgram = false;

                                    using (InternalSession.BeginSendScope())
                                        SendKey(VirtualKey.F22);
                                    OpenAccessLogger.Debug("F22 key sent");
                                }
                            }

                            OpenAccessLogger.Debug("Ignoring old marker screen");
                        }

                        // Marker screens themselves are never published.
                        return;
                    }
                }

                // Any screen that reaches this point is a normal host screen.
                IsOpenAccessMarkerScreen = false;
                OpenAccessLogger.Debug("Queuing screen");

                PutScreen(hostScreenDataQueueEntry);
                
                // A normal host screen while in OpenAccess mode ends the mode. The job is told to
                // exit, and an OnHostScreen entry with the recomputed status follows the published
                // screen.
                if (IsOpenAccessMode)
                {
                    IsOpenAccessMode = false;
                    InternalOpenAccessJob.ExitOpenAccessMode(false);
                    PutScreen(new HostScreenDataQueueEntry(PsState.OnHostScreen, OiaState.NotInhibited, Status));
                }
            }
        }

        public async Task ConnectAsync(Connection connection)
        {
            await InternalSession.ConnectAsync(connection).ConfigureAwait(false);
        }

        public Task OpenFileAsync(string filename)
        {
            return InternalSession.OpenFileAsync(filename);
        }

        public void Disconnect()
        {
            InternalSession.Disconnect();
        }

        private void Disconnect(Exception exception)
        {
            SetLastException(exception);
            Disconnect();
        }

        #region Events

        /// <summary>
        /// Occurs on receipt of a next screen keystroke from the host.
        /// </summary>
        public event NextScreenHandler NextScreen
        {
            // Subscriptions go straight to the inner session, so its handlers receive these events
            // directly and unchanged.
            add => InternalSession.NextScreen += value;
            remove => InternalSession.NextScreen -= value;
        }

        /// <summary>
        /// Occurs when the top of an input batch is reached.
        /// </summary>
        public event BatchStartReachedHandler BatchStartReached
        {
            add => InternalSession.BatchStartReached += value;
            remove => InternalSession.BatchStartReached -= value;
        }

        /// <summary>
        /// Occurs when the bottom of an input batch is reached.
        /// </summary>
        public event BatchEndReachedHandler BatchEndReached
        {
            add => InternalSession.BatchEndReached += value;
            remove => InternalSession.BatchEndReached -= value;
        }

        /// <summary>
        /// Occurs when the input file was successfully opened.
        /// </summary>
        public event OpenedHandler Opened
        {
            add => InternalSession.Opened += value;
            remove => InternalSession.Opened -= value;
        }

        /// <summary>
        /// Occurs when the input file was successfully closed.
        /// </summary>
        public event ClosedHandler Closed
        {
            add => InternalSession.Closed += value;
            remove => InternalSession.Closed -= value;
        }

        /// <summary>
        /// Stops fetching and cancels pending job requests before listeners are told, so no job
        /// screen is published after the disconnect. The reset flags make the next marker screen
        /// repeat first-time setup.
        /// </summary>
        protected void OnDisplayHostSessionDisconnected(Connection connection, ExceptionDispatchInfo exception)
        {
            StopOpenAccessGetScreenTask();
            InternalOpenAccessJob.CancelOutstandingRequests();

            IsOpenAccessInitialized = false;
            IsOpenAccessMode = false;
            
            // If we have an exception that has often occurred in one of our tasks, we want to display that to the user
            if (exception == null
                && m_LastException != null)
            {
                exception = m_LastException;
                m_LastException = null;
            }

            Disconnected?.Invoke(connection, exception);
        }

        /// <summary>
        /// Screen data goes through ProcessScreen. Updates without screen data pass through only
        /// when the OIA is not inhibited.
        /// </summary>
        protected void OnDisplayHostSessionUpdated(HostScreenDataQueueEntry update)
        {
            if (update.ScreenData != null)
                ProcessScreen(update);
            else if (update.OiaState == OiaState.NotInhibited)
                PutScreen(update);
            else
                // This seems to be a wait code, because we didn't get screen data and the OIA is inhibited.  No need to distribute these changes to 
                // every listener at this point, so let's ignore the update.  However, it might be better to record the last state change and 
                // have the GetScreen call compare and merge as it's available.
                return;
        }

        /// <summary>
        /// Occurs when we have disconnected from the host.
        /// </summary>
        public event DisconnectedHandler Disconnected;

        /// <summary>
        /// Occures when the display host has been updated.
        /// </summary>
        public event UpdateHandler Updated;

        /// <summary>
        /// Called from the screen-processing thread or the fetch task, so handlers may run on
        /// either.
        /// </summary>
        protected void OnUpdated(HostScreenDataQueueEntry update)
        {
            Updated?.Invoke(update);
        }

        #endregion

        #region IDisplayHostSession

        public bool IsConnected => InternalSession.IsConnected;

        public bool IsConnectedLocally => InternalSession.IsConnectedLocally;

        public bool IsConnectedRemotely => InternalSession.IsConnectedRemotely;

        /// <summary>
        /// Explicit implementation: Cursor is reachable only through the IDisplayHostSession
        /// interface.
        /// </summary>
        int IDisplayHostSession.Cursor
        {
            get => InternalSession.Cursor;
            set => InternalSession.Cursor = value;
        }

        public uint[] PS => InternalSession.PS;

        public string BatchFile => InternalSession.BatchFile;

        public string ScreenFile => InternalSession.ScreenFile;

        public void SysReq(SysReqOptions option)
        {
            InternalSession.SysReq(option);
        }

        public void CloseFile()
        {
            InternalSession.CloseFile();
        }

        public IDisposable BeginSendScope()
        {
            return InternalSession.BeginSendScope();
        }

        /// <summary>
        /// Keys go straight to the inner session without the OpenAccess busy check that SendInput
        /// applies.
        /// </summary>
        public void SendKey(string szKey) => InternalSession.SendKey(szKey);
        public void SendKey(VirtualKey virtualKey) => InternalSession.SendKey(virtualKey);

        public void SendString(string data, bool writeDataToTrace)
        {
            InternalSession.SendString(data, writeDataToTrace);
        }

        public RegionInfo RegionInfo => InternalSession.RegionInfo;

        #endregion

        //IHostSession

        public event ClientBusyStateChangedHandler ClientBusyStateChanged
        {
            add => InternalSession.ClientBusyStateChanged += value;
            remove => InternalSession.ClientBusyStateChanged -= value;
        }

        public event ConnectingHandler Connecting
        {
            add => InternalSession.Connecting += value;
            remove => InternalSession.Connecting -= value;
        }

        public event ConnectedHandler Connected
        {
            add => InternalSession.Connected += value;
            remove => InternalSession.Connected -= value;
        }

        public event ConnectFailedHandler ConnectFailed
        {
            add => InternalSession.ConnectFailed += value;
            remove => InternalSession.ConnectFailed -= value;
        }

        public event VerifyCertificateHandler VerifyCertificate
        {
            add => InternalSession.VerifyCertificate += value;
            remove => InternalSession.VerifyCertificate -= value;
        }

        public bool IsClientBusy
        {
            get => InternalSession.IsClientBusy;
            set => InternalSession.IsClientBusy = value;
        }

        /// <summary>
        /// Includes the OpenAccess busy state, because Status adds ApplicationBusy from it.
        /// </summary>
        public bool IsHostBusy => Status.IsBusy();

        private StatusIndicators Status
        {
            get
            {
                // A missing host reads as NotConnected. In OpenAccess mode with
                // IsOpenAccessHostBusy true, ApplicationBusy is set even when the host is idle;
                // out of the mode on a marker screen it is also set; otherwise it mirrors the
                // inner host's busy state.
                var status = ((IHost)InternalSession.Host)?.Status ?? StatusIndicators.NotConnected;
                if (IsOpenAccessSessionBusy)
                    status |= StatusIndicators.ApplicationBusy;
                else
                    status &= ~StatusIndicators.ApplicationBusy;
                return status;
            }
        }

        public bool IsSecure => InternalSession.IsSecure;

        /// <summary>
        /// In the mode only the job's busy flag counts; outside it, a marker screen or a busy inner
        /// host counts as busy.
        /// </summary>
        private bool IsOpenAccessSessionBusy => IsOpenAccessMode ? IsOpenAccessHostBusy :
            IsOpenAccessMarkerScreen || InternalSession.IsHostBusy;

        public bool IsLocked => InternalSession.IsLocked;

        public bool HasMsgWaiting => InternalSession.HasMsgWaiting;

        public Connection Connection => InternalSession.Connection;

        public HostConnectionStage ConnectStage => InternalSession.ConnectStage;

        /// <summary>
        /// Both interface views return the same inner host.
        /// </summary>
        IHost IHostSession.Host => InternalSession.Host;
        public IDisplayHost Host => InternalSession.Host;

        #region OpenAccessJobWrapper

        /// <summary>
        /// Exposes job details, PostCommand and the job events to outside callers. Members that
        /// would drive the fetch loop or change job state throw NotSupportedException, so only this
        /// session calls them on the real job.
        /// </summary>
        private class OpenAccessJobWrapper : IOpenAccessJob
        {
            private OpenAccessDisplayHostSession Session { get; }
            private IOpenAccessJob InternalJob { get; }

            public OpenAccessJobWrapper(OpenAccessDisplayHostSession session, IOpenAccessJob openAccessJob)
            {
                Session = session;
                InternalJob = openAccessJob;
            }

            public JobData CurrentJobData => InternalJob.CurrentJobData;

            public Connection Connection
            {
                get => InternalJob.Connection;
                // The job's connection is assigned only by ProcessScreen, on first setup.
                set => throw new NotSupportedException();
            }

            public string JobNumber => InternalJob.JobNumber;

            public string JobName => InternalJob.JobName;

            public string JobUser => InternalJob.JobUser;

            public string SystemName => InternalJob.SystemName;

            public string Version => InternalJob.Version;

            public bool CheckForMarkerScreen(HostScreenData screenData, out bool isNewMarkerScreen)
            {
                throw new NotSupportedException();
            }

            public void ClearJobData()
            {
                throw new NotSupportedException();
            }

            public void ExitOpenAccessMode(bool mode)
            {
                throw new NotSupportedException();
            }

            public Task<JobData> GetScreenAsync(CancellationToken cancellationToken)
            {
                throw new NotSupportedException();
            }

            public void PostCommand(string jobNumber)
            {
                // Marks the session busy before posting, so Status shows ApplicationBusy until
                // PostCommandFinished restarts the fetch and a job screen is published.
                Session.IsOpenAccessHostBusy = true;
                InternalJob.PostCommand(jobNumber);
            }

            public bool PostScreen(HostScreen screen, VirtualKey aidKey)
            {
                throw new NotSupportedException();
            }


            public void CancelOutstandingRequests()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Handlers attach to the inner job itself, so they run alongside this session's own
            /// handlers for the same events.
            /// </summary>
            public event PostScreenFinishedHandler PostScreenFinished
            {
                add => InternalJob.PostScreenFinished += value;
                remove => InternalJob.PostScreenFinished -= value;
            }

            public event PostCommandFinishedHandler PostCommandFinished
            {
                add => InternalJob.PostCommandFinished += value;
                remove => InternalJob.PostCommandFinished -= value;
            }
            
            public event OpenAccessErrorHandler OpenAccessError
            {
                add => InternalJob.OpenAccessError += value;
                remove => InternalJob.OpenAccessError -= value;
            }
        }

        #endregion
        
    }
}
