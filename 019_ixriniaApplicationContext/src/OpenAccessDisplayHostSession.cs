/*
 * Wraps an inner display host session and adds Open Access handling on top of it. Screens from the
 * inner session are checked for a marker screen; when one appears, the session switches to Open
 * Access mode and takes its screens from an Open Access job through a background loop. Both
 * sources feed the single Updated event, so subscribers see one stream of HostScreenDataQueueEntry
 * values. Status recomputes host-busy from the mode flags, and a failure on either side
 * disconnects and is reported through Disconnected. m_LockObject guards the reader flag, the loop
 * fields and the stored exceptions.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.OpenAccess;
using ixrinia.Utilities;

namespace ixrinia.OpenAccess
{
    /// <summary>
    /// Outside callers reach the job only through OpenAccessJob. That wrapper lets them read job
    /// details and post commands, while marker detection, screen fetching and screen posting stay
    /// inside this class.
    /// </summary>
    public class OpenAccessDisplayHostSession :
        ObservableObject,
        IOpenAccessDisplayHostSession
    {
        #region Fields

        private bool m_IsOpenAccessMode;
        private bool m_IsOpenAccessHostBusy;
        private bool m_IsOpenAccessMarkerScreen;
        /// <summary>
        /// Job number recorded when Open Access is first set up on a connection; a different number
        /// on a later marker screen restarts the get-screen loop.
        /// </summary>
        private string m_OpenAccessJobNumber;
        private readonly System.Threading.CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Tells whether OnTelnetUpdated is subscribed to the inner session; read and written only
        /// under m_LockObject.
        /// </summary>
        private bool m_IsTelnetReading;
        /// <summary>
        /// The running get-screen loop and the source whose token it watches; both are replaced
        /// together on each start.
        /// </summary>
        private System.Threading.Tasks.Task m_OpenAccessTask;
        private System.Threading.CancellationTokenSource m_OpenAccessCancellationTokenSource;
        /// <summary>
        /// Set by SetLastException; CheckForLastException rethrows it once, with its original stack
        /// trace, and clears it.
        /// </summary>
        private ExceptionDispatchInfo m_LastException;
        /// <summary>
        /// Cause stored by Disconnect(Exception); OnSessionDisconnected reports it when the inner
        /// event carries no exception, then clears it.
        /// </summary>
        private ExceptionDispatchInfo m_DisconnectException;
        private readonly object m_LockObject = new object();

        private IDisplayHostSession InternalSession { get; }
        private IHostSessionSettings HostSessionSettings { get; }
        /// <summary>
        /// Public face of the job: a wrapper around InternalOpenAccessJob that refuses the
        /// operations this class drives itself.
        /// </summary>
        public IOpenAccessJob OpenAccessJob { get; }
        /// <summary>
        /// The job itself, used here for marker detection, screen fetching, posting keys and
        /// leaving Open Access mode.
        /// </summary>
        private IOpenAccessJob InternalOpenAccessJob { get; }

        #endregion

        #region Construction

        /// <summary>
        /// Builds the inner session and the job from the factories and wires their events. Reading
        /// of screens is not started here; it begins on Connected, ConnectAsync or OpenFileAsync.
        /// </summary>
        public OpenAccessDisplayHostSession(IHostSessionSettings hostSessionSettings, Func<IOpenAccessJob> createOpenAccessJobFunc, Func<IDisplayHostSession> createDisplayHostSessionFunc)
        {
            HostSessionSettings = hostSessionSettings;

            //
            // Create session
            //
            InternalSession = createDisplayHostSessionFunc();
            // Inner disconnects go through OnSessionDisconnected, which stops both readers before
            // telling subscribers.
            InternalSession.Disconnected += OnSessionDisconnected;
            // The inner session raises Connected before its worker sends the first screen, so the
            // reader is in place for it (started after ConnectAsync returns, it could miss it).
            InternalSession.Connected += connection => StartTelnetTask();

            //
            // Open Access related stuff
            //
            IsOpenAccessInitialized = false;
            IsOpenAccessMode = false;
            // The field starts false, so this raises SessionStatusChanged, but no subscriber
            // exists yet. The value only counts once IsOpenAccessMode is true, and it stays busy
            // until the job's first screen arrives.
            IsOpenAccessHostBusy = true;
            IsOpenAccessMarkerScreen = false;

            InternalOpenAccessJob = createOpenAccessJobFunc();

            InternalOpenAccessJob.PostScreenFinished += OpenAccessJobOnPostScreenFinished;
            InternalOpenAccessJob.PostCommandFinished += OpenAccessJobOnPostCommandFinished;
            // A job error disconnects the session and keeps the job's exception as the inner
            // exception of the reported cause.
            InternalOpenAccessJob.OpenAccessError += delegate (string message, Exception exception)
            {
                Disconnect(new Exception(message, exception));
            };

            OpenAccessJob = new OpenAccessJobWrapper(this, InternalOpenAccessJob);

            m_CancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        #endregion

        #region Destruction

        ~OpenAccessDisplayHostSession()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the explicit Dispose path releases anything; the finalizer call is a no-op.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Reading stops before the inner session is disposed, so no further Updated
                // reaches OnTelnetUpdated afterwards.
                m_CancellationTokenSource?.Cancel();
                StopTelnetTask();

                InternalSession.Dispose();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Set when the first marker screen of a connection hands Connection and RegionInfo to the
        /// job; cleared on disconnect so the next connection does this again.
        /// </summary>
        private bool IsOpenAccessInitialized { get; set; }
        /// <summary>
        /// This and the next two flag setters ignore a repeated value, trace the change and raise
        /// SessionStatusChanged, because Status is computed from them.
        /// </summary>
        private bool IsOpenAccessMode
        {
            get { return m_IsOpenAccessMode;  }
            set
            {
                if (value == m_IsOpenAccessMode) return;

                DebugSingleton.Trace(TraceMode.Session, $"{nameof(IsOpenAccessMode)} changed. New value={value}");

                m_IsOpenAccessMode = value;

                OnSessionStatusChanged();
            }
        }
        private bool IsOpenAccessHostBusy
        {
            get { return m_IsOpenAccessHostBusy; }
            set
            {
                if (value == m_IsOpenAccessHostBusy) return;

                DebugSingleton.Trace(TraceMode.Session, $"{nameof(IsOpenAccessHostBusy)} changed. New value={value}");

                m_IsOpenAccessHostBusy = value;

                OnSessionStatusChanged();
            }
        }
        /// <summary>
        /// Set when ATTN is posted to the job; the next marker screen is then answered with a real
        /// ATTN to the host instead of restarting the loop.
        /// </summary>
        private bool IsSendingAttnKey { get; set; }
        /// <summary>
        /// Set between that ATTN and the next marker screen seen outside Open Access mode, which is
        /// then answered with Enter.
        /// </summary>
        private bool IsInAttnProgram { get; set; }
        private bool IsOpenAccessMarkerScreen
        {
            get { return m_IsOpenAccessMarkerScreen; }
            set
            {
                if (value == m_IsOpenAccessMarkerScreen) return;

                DebugSingleton.Trace(TraceMode.Session, $"{nameof(IsOpenAccessMarkerScreen)} changed. New value={value}");

                m_IsOpenAccessMarkerScreen = value;

                OnSessionStatusChanged();
            }
        }

        /// <summary>
        /// Starts reading the inner session's updates; a second start while reading does nothing,
        /// so repeated Connect/Open calls never read twice.
        /// </summary>
        private void StartTelnetTask()
        {
            // The check and the subscription happen under one lock because the Connected handler
            // and ConnectAsync can both call this.
            lock (m_LockObject)
            {
                if (m_IsTelnetReading)
                    return;

                m_IsTelnetReading = true;
                InternalSession.Updated += OnTelnetUpdated;
            }
        }
        /// <summary>
        /// Routes each update of the inner session. Updates after leaving the CONNECTED stage are
        /// ignored, and an exception disconnects the session.
        /// </summary>
        private void OnTelnetUpdated(HostScreenDataQueueEntry hostScreenDataQueueEntry)
        {
            try
            {
                // Check for disconnection
                if (ConnectStage != HostConnectionStage.CONNECTED)
                    return;

                // Entries carrying screen data go through marker-screen detection. Entries
                // without it (status only) are passed on unchanged.
                if (hostScreenDataQueueEntry.ScreenData != null)
                {
                    // ProcessScreen may forward this entry, swallow it as a marker screen, or show
                    // job data in its place.
                    ProcessScreen(hostScreenDataQueueEntry);
                }
                else
                {
                    PutScreen(hostScreenDataQueueEntry);
                }
            }
            catch (OperationCanceledException)
            {
                // Ignored
            }
            catch (Exception exception)
            {
                // Disconnect(Exception) also stores the cause for the Disconnected event.
                Disconnect(exception);
            }
        }

        /// <summary>
        /// Stops reading the inner session's updates; StartTelnetTask can start again at once.
        /// </summary>
        private void StopTelnetTask()
        {
            lock (m_LockObject)
            {
                if (!m_IsTelnetReading) return;

                InternalSession.Updated -= OnTelnetUpdated;
                m_IsTelnetReading = false;
            }
        }
        /// <summary>
        /// Starts the loop only if none is running. Each start gets a new token source, so
        /// cancelling a stopped loop does not touch the new one.
        /// </summary>
        private void StartOpenAccessGetScreenTask()
        {
            lock (m_LockObject)
            {
                if (m_OpenAccessTask != null && !m_OpenAccessTask.IsCompleted)
                    return;

                DebugSingleton.Trace(TraceMode.Session, $"Starting 'OpenAccess' task.");

                // The lambda captures this local, so the loop keeps the token of this start
                // whatever m_OpenAccessCancellationTokenSource holds later.
                var openAccessCancellationTokenSource = new System.Threading.CancellationTokenSource();

                m_OpenAccessCancellationTokenSource = openAccessCancellationTokenSource;
                // Task.Run runs the loop on the thread pool; the stored task completes when the
                // loop exits.
                m_OpenAccessTask = System.Threading.Tasks.Task.Run(() => CreateOpenAccessTask(openAccessCancellationTokenSource.Token));
            }
        }
        /// <summary>
        /// Each screen from the job goes out through PutScreen(JobData), which clears the busy
        /// flag. timeoutRetryCount is never reset after a success, so timeouts count over the whole
        /// life of one loop. For example, with TimeoutRetryLimit 3, the first two timeouts retry
        /// and the third disconnects; with a limit of 0 or 1, the first one disconnects.
        /// </summary>
        private async System.Threading.Tasks.Task CreateOpenAccessTask(System.Threading.CancellationToken cancellationToken)
        {
            //
            // As long as we don't stop requesting input or we don't have a fatal error, keep
            // asking for input
            //
            int timeoutRetryCount = 0;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    //
                    // Await the next host screen to arrive
                    //
                    var hostScreenData = await InternalOpenAccessJob.GetScreenAsync(cancellationToken).ConfigureAwait(false);

                    // Check for disconnection
                    if (ConnectStage != HostConnectionStage.CONNECTED)
                        break;

                    PutScreen(hostScreenData);
                }
                catch (OperationCanceledException)
                {
                    // Ignored
                    break;
                }
                catch (TimeoutException timeoutException)
                {
                    // A timeout outside Open Access mode ends the loop quietly and clears
                    // m_OpenAccessTask, so the next start is not blocked.
                    lock (m_LockObject)
                    {
                        if (!IsOpenAccessMode)
                        {
                            m_OpenAccessTask = null;
                            break;
                        }
                    }

                    timeoutRetryCount += 1;

                    // Worked case: a count of 2 against a limit of 3 waits again; a count of 3
                    // falls through to Disconnect.
                    if (timeoutRetryCount < HostSessionSettings.TimeoutRetryLimit)
                        continue;

                    Disconnect(timeoutException);

                    break;
                }
                catch (Exception exception)
                {
                    // Any other failure disconnects with that exception as the cause and ends the
                    // loop.
                    Disconnect(exception);

                    break;
                }
            }
        }
        /// <summary>
        /// Cancels the current token and forgets the task without waiting for it. The loop ends
        /// when GetScreenAsync observes the token or when the while condition is next checked.
        /// </summary>
        private void StopOpenAccessGetScreenTask()
        {
            lock (m_LockObject)
            {
                if (m_OpenAccessTask == null) return;

                DebugSingleton.Trace(TraceMode.Session, $"Stopping 'OpenAccess' task.");

                m_OpenAccessCancellationTokenSource?.Cancel();
                m_OpenAccessTask = null;
            }
        }

        /// <summary>
        /// Every screen, from either source, leaves through here. Updated handlers run on the
        /// calling thread: the inner session's update callback or the get-screen loop.
        /// </summary>
        private void PutScreen(HostScreenDataQueueEntry hostScreenDataQueueEntry)
        {
            Updated?.Invoke(hostScreenDataQueueEntry);
        }
        /// <summary>
        /// Switches the mode on before the screen goes out, so busy state is judged by
        /// IsOpenAccessHostBusy.
        /// </summary>
        private void PutScreen(JobData hostScreenData)
        {
            DebugSingleton.Trace(TraceMode.Session, $"Queued 'JobData' for name={hostScreenData.JobName}, id={hostScreenData.JobNumber}");

            IsOpenAccessMode = true;

            // A job screen carries no row state for PS or OIA and no status indicators.
            PutScreen(new HostScreenDataQueueEntry(hostScreenData, PsState.NoRow, OiaState.NoRow, StatusIndicators.None));

            // Busy is cleared only after Updated subscribers have received the screen.
            IsOpenAccessHostBusy = false;
        }

        private void SetLastException(Exception exception)
        {
            // Cancellation and disposal exceptions are not recorded.
            if (exception is OperationCanceledException ||
                exception is ObjectDisposedException)
            {
                return;
            }

            lock (m_LockObject)
            {
                // Capture keeps the original stack trace for the later rethrow; a newer exception
                // replaces one that was never read.
                m_LastException = ExceptionDispatchInfo.Capture(exception);
            }
        }
        private void CheckForLastException()
        {
            lock (m_LockObject)
            {
                if (m_LastException == null)
                    return;

                var exceptionInfo = m_LastException;

                m_LastException = null;

                // The lock statement releases m_LockObject as the rethrown exception leaves the
                // block.
                exceptionInfo.Throw();
            }
        }

        #endregion

        #region IOpenAccessDisplayHostSession Implementation

        /// <summary>
        /// On a host-sent Open Access screen, the key is posted to the job instead of the inner
        /// session. It returns false for None, or when the post fails, in which case the job's
        /// current data is sent out again so the display is redrawn. On other screens the key goes
        /// to the inner session, and is refused while the host is busy unless it is an immediate
        /// key.
        /// </summary>
        public bool SendInput(HostScreen hostScreen, VirtualKey virtualKey)
        {
            // IMPORTANT: NEVER send a key down while in Open Access!

            if (hostScreen.IsOpenAccessScreen && hostScreen.ScreenData.IsFromHost)
            {
                // None posts nothing and reports that no input was sent.
                switch (virtualKey)
                {
                    case VirtualKey.None:
                        return false;
                    case VirtualKey.ATTN:
                        IsSendingAttnKey = true;
                        break;
                }

                if (!InternalOpenAccessJob.PostScreen(hostScreen, virtualKey))
                {
                    // Unable to post screen because memory may have changed
                    PutScreen(InternalOpenAccessJob.CurrentJobData);

                    return false;
                }

                // Busy until the job's answer arrives; PostScreenFinished restarts the loop that
                // delivers it.
                IsOpenAccessHostBusy = true;
            }
            else
            {
                // IsHostBusy uses the combined Status, so a marker screen shown outside Open
                // Access mode also blocks keys that are not immediate.
                if (IsHostBusy && !virtualKey.IsImmediateKey())
                    return false;

                // With None, no key is sent, but status is still refreshed and true is returned.
                if (virtualKey != VirtualKey.None)
                {
                    SendKey(virtualKey);
                }

                // Force an update on the host status, since we might
                // have missed the lock due to our own busy setting
                DebugSingleton.Trace(TraceMode.Refresh, "--- Refreshing after sending the key");
                OnSessionStatusChanged();
            }

            return true;
        }

        #endregion

        #region Open Access Event Handlers

        private void OpenAccessJobOnPostScreenFinished(string message)
        {
            // When sending an ATTN key we're expecting the '>>>' sign instead
            if (!IsSendingAttnKey)
            {
                // During ATTN the loop is not restarted; ProcessScreen handles the marker screen
                // that follows instead.
                StartOpenAccessGetScreenTask();
            }
        }
        private void OpenAccessJobOnPostCommandFinished(string message)
        {
            // A finished command also restarts the loop, which clears the busy flag that the
            // wrapper's PostCommand set.
            StartOpenAccessGetScreenTask();
        }

        #endregion

        #region Telnet processing

        /// <summary>
        /// Marker detection runs only on remote connections. A marker screen is never forwarded as
        /// it is: it either completes the ATTN exchange, redraws the current job data, or starts
        /// Open Access. Any other screen is forwarded and ends Open Access mode. Everything after
        /// the blank check runs under m_LockObject, so Updated subscribers are called while holding
        /// it.
        /// </summary>
        private void ProcessScreen(HostScreenDataQueueEntry hostScreenDataQueueEntry)
        {
            // A blank screen with no row state is dropped before any locking or tracing.
            if (hostScreenDataQueueEntry.PsState == PsState.NoRow && hostScreenDataQueueEntry.ScreenData.IsBlank)
                return;

            lock (m_LockObject)
            {
                // Lines traced with this handle are grouped with the opening line of the dump.
                var traceHandle = DebugSingleton.Trace(TraceMode.Screen, "------- Start of HostScreenDataQueueEntry Dump -------");
                DebugSingleton.Trace(traceHandle, TraceMode.Screen, $"PS: {hostScreenDataQueueEntry.PsState}");
                DebugSingleton.Trace(traceHandle, TraceMode.Screen, $"OIA: {hostScreenDataQueueEntry.OiaState}");
                DebugSingleton.Trace(traceHandle, TraceMode.Screen, $"Status: {hostScreenDataQueueEntry.Status}");
                DebugSingleton.Trace(TraceMode.Screen, "------- End of HostScreenDataQueueEntry Dump -------");

                // In batch mode, entries whose PS buffer is empty are dropped.
                if (Connection != null && Connection.UseBatchMode && hostScreenDataQueueEntry.ScreenData.PS.Length <= 0)
                    return;

                //
                // Check for Open Access only for remote connections
                //
                if (IsConnectedRemotely)
                {
                    // Check for the 'markerScreen' if we have the first line on top
                    bool isNewMarkerScreen;
                    // A true result marks a marker screen; isNewMarkerScreen separates a fresh
                    // Open Access interface screen from a repeat of the marker.
                    if (InternalOpenAccessJob.CheckForMarkerScreen(hostScreenDataQueueEntry.ScreenData, out isNewMarkerScreen))
                    {
                        IsOpenAccessMarkerScreen = true;

                        // ATTN was posted to the job: leave Open Access mode and send ATTN to the
                        // inner session, and remember to answer the next repeated marker with
                        // Enter.
                        if (IsSendingAttnKey)
                        {
                            IsSendingAttnKey = false;
                            IsInAttnProgram = true;
                            IsOpenAccessMode = false;

                            SendKey(VirtualKey.ATTN); // ATTN to exit program 
                        }
                        else if (!isNewMarkerScreen)
                        {
                            //
                            // If the next screen is fetched from JobData, the Open Access is still
                            // active, and the presented screen is still the same.
                            //
                            if (!IsOpenAccessMode)
                            {
                                // Outside Open Access mode, a repeated marker is replaced by the
                                // job's current data, and PutScreen(JobData) turns the mode back
                                // on.
                                PutScreen(InternalOpenAccessJob.CurrentJobData);

                                //
                                // If the Open Access job ended due to an ATTN key,
                                // we need to respond with an Enter key to get the 
                                // remaining part of the session screen
                                //
                                if (IsInAttnProgram)
                                {
                                    IsInAttnProgram = false;
                                    SendKey(VirtualKey.Enter);
                                }
                            }
                        }
                        else
                        {
                            // Open Access interface screen has been detected
                            InternalOpenAccessJob.ClearJobData();

                            // A new interface screen clears old job data, sends Enter to the host,
                            // and marks the mode on and busy until the loop delivers a screen.
                            SendKey(VirtualKey.Enter);

                            IsOpenAccessMode = true;
                            IsOpenAccessHostBusy = true;

                            if (!IsOpenAccessInitialized)
                            {
                                // First marker of a connection: give the job the connection and
                                // its region, record the job number and start the loop.
                                IsOpenAccessInitialized = true;

                                //
                                // Obtain the IP address from the Connection before setting it in the
                                // OpenAccess
                                //
                                InternalOpenAccessJob.Connection = Connection;
                                InternalOpenAccessJob.RegionInfo = Connection.RegionInfo;

                                m_OpenAccessJobNumber = InternalOpenAccessJob.JobNumber;

                                StartOpenAccessGetScreenTask();
                            }
                            else
                            {
                                // A different job number stops the old loop and starts a new one
                                // with a fresh token. The same number only starts a loop if none
                                // is running.
                                if (m_OpenAccessJobNumber != InternalOpenAccessJob.JobNumber)
                                {
                                    StopOpenAccessGetScreenTask();

                                    m_OpenAccessJobNumber = InternalOpenAccessJob.JobNumber;

                                    StartOpenAccessGetScreenTask();
                                }
                                else
                                {
                                    StartOpenAccessGetScreenTask();
                                }
                            }
                        }

                        // The marker screen itself is not forwarded.
                        return;
                    }
                }

                // A normal screen clears the marker flag and goes out unchanged.
                IsOpenAccessMarkerScreen = false;
                PutScreen(hostScreenDataQueueEntry);

                //
                // Terminate OpenAccess if we are there...
                //
                if (IsOpenAccessMode)
                {
                    IsOpenAccessMode = false;

                    // Tells the job to leave Open Access mode, passing false.
                    InternalOpenAccessJob.ExitOpenAccessMode(false);
                }
            }
        }

        public async Task ConnectAsync(Connection connection)
        {
            await InternalSession.ConnectAsync(connection).ConfigureAwait(false);

            // If the Connected handler has already started reading, this call returns at once.
            StartTelnetTask();
        }
        public async Task OpenFileAsync(string filename)
        {
            // Reading starts first, so the screens of the file are routed as they are opened.
            StartTelnetTask();

            await InternalSession.OpenFileAsync(filename).ConfigureAwait(false);
        }

        #endregion

        #region IHostSession Implementation

        /// <summary>
        /// Handles the inner session's Disconnected event. Both readers are stopped and pending job
        /// requests cancelled before subscribers hear of it, so no more screens are routed
        /// afterwards.
        /// </summary>
        protected void OnSessionDisconnected(Connection connection, ExceptionDispatchInfo exception)
        {
            // Make sure to stop this first, because the task might still be waiting for the result
            StopTelnetTask();

            // Stop gathering OA jobdata
            StopOpenAccessGetScreenTask();
            InternalOpenAccessJob.CancelOutstandingRequests();

            // Clearing this makes the next marker screen hand the job the new connection and start
            // a loop.
            IsOpenAccessInitialized = false;
            IsOpenAccessMode = false;

            lock (m_LockObject)
            {
                // A cause carried by the inner event takes precedence. The stored cause is used,
                // and cleared, only when the event carries none.
                if (exception == null && m_DisconnectException != null)
                {
                    exception = m_DisconnectException;
                    m_DisconnectException = null;
                }
            }

            Disconnected?.Invoke(connection, exception);
        }
        /// <summary>
        /// These events go straight to the inner session. Updated, Disconnected and
        /// SessionStatusChanged are raised by this class instead, because screens, disconnects and
        /// status all pass through its own handling.
        /// </summary>
        public event NextScreenHandler NextScreen
        {
            add => InternalSession.NextScreen += value;
            remove => InternalSession.NextScreen -= value;
        }
        public event BatchStartReachedHandler BatchStartReached
        {
            add => InternalSession.BatchStartReached += value;
            remove => InternalSession.BatchStartReached -= value;
        }
        public event BatchEndReachedHandler BatchEndReached
        {
            add => InternalSession.BatchEndReached += value;
            remove => InternalSession.BatchEndReached -= value;
        }
        public event ClosedHandler Closed
        {
            add => InternalSession.Closed += value;
            remove => InternalSession.Closed -= value;
        }
        public event OpenedHandler Opened
        {
            add => InternalSession.Opened += value;
            remove => InternalSession.Opened -= value;
        }
        public event UpdateHandler Updated;

        public bool IsConnected => InternalSession.IsConnected;
        public bool IsConnectedLocally => InternalSession.IsConnectedLocally;
        public bool IsConnectedRemotely => InternalSession.IsConnectedRemotely;

        /// <summary>
        /// Implemented explicitly, so the cursor is reachable only through an IDisplayHostSession
        /// reference.
        /// </summary>
        int IDisplayHostSession.Cursor { get => InternalSession.Cursor; set => InternalSession.Cursor = value; }
        public uint[] PS => InternalSession.PS;
        public string BatchFile => InternalSession.BatchFile;
        public string ScreenFile => InternalSession.ScreenFile;
        public RegionInfo RegionInfo => InternalSession.RegionInfo;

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
        public void SendKey(string szKey)
        {
            InternalSession.SendKey(szKey);
        }
        public void SendKey(VirtualKey virtualKey)
        {
            InternalSession.SendKey(virtualKey);
        }
        public void SendString(string data, bool writeDataToTrace)
        {
            InternalSession.SendString(data, writeDataToTrace);
        }

        public event StatusChangedHandler SessionStatusChanged;
        /// <summary>
        /// Raised by the flag setters and after keys sent outside Open Access; it carries the
        /// combined Status, not the inner session's.
        /// </summary>
        private void OnSessionStatusChanged()
        {
            SessionStatusChanged?.Invoke(Status);
        }

        public event ClientBusyStateChangedHandler ClientBusyStateChanged
        {
            add { InternalSession.ClientBusyStateChanged += value; }
            remove { InternalSession.ClientBusyStateChanged -= value; }
        }
        public event ConnectingHandler Connecting
        {
            add { InternalSession.Connecting += value; }
            remove { InternalSession.Connecting -= value; }
        }
        public event ConnectedHandler Connected
        {
            add { InternalSession.Connected += value; }
            remove { InternalSession.Connected -= value; }
        }
        public event ConnectFailedHandler ConnectFailed
        {
            add { InternalSession.ConnectFailed += value; }
            remove { InternalSession.ConnectFailed -= value; }
        }
        public event DisconnectedHandler Disconnected;
        public event VerifyCertificateHandler VerifyCertificate
        {
            add { InternalSession.VerifyCertificate += value; }
            remove { InternalSession.VerifyCertificate -= value; }
        }

        public bool IsClientBusy { get { return InternalSession.IsClientBusy; } set { InternalSession.IsClientBusy = value; } }
        /// <summary>
        /// Derived from Status, so it reflects Open Access state as well as the inner session.
        /// </summary>
        public bool IsHostBusy => Status.HasFlag(StatusIndicators.HostBusy);
        /// <summary>
        /// Takes the inner host's flags, or None when there is no host, and then sets or clears
        /// HostBusy. For example, if the inner status has HostBusy but the session is in Open
        /// Access mode with the job not busy, HostBusy is removed. If the inner status is None but
        /// a marker screen is shown outside the mode, HostBusy is added.
        /// </summary>
        public StatusIndicators Status
        {
            get
            {
                var status = InternalSession.Host?.Status ?? StatusIndicators.None;

                if (IsOpenAccessSessionBusy)
                    status |= StatusIndicators.HostBusy;
                else
                    status &= ~StatusIndicators.HostBusy;

                return status;
            }
        }
        public bool IsSecure => InternalSession.IsSecure;
        /// <summary>
        /// In Open Access mode, only the job's busy state counts and the inner session is ignored.
        /// Otherwise a shown marker screen or a busy inner session counts.
        /// </summary>
        private bool IsOpenAccessSessionBusy
        {
            get
            {
                if (IsOpenAccessMode)
                    return IsOpenAccessHostBusy;

                return IsOpenAccessMarkerScreen || InternalSession.IsHostBusy;
            }
        }
        public bool IsLocked => InternalSession.IsLocked;
        public bool HasMsgWaiting => InternalSession.HasMsgWaiting;
        public Connection Connection => InternalSession.Connection;
        public HostConnectionStage ConnectStage => InternalSession.ConnectStage;
        public IDisplayHost Host => InternalSession.Host;
        IHost IHostSession.Host => InternalSession.Host;
        public SecurityDetails SecurityDetails => InternalSession.SecurityDetails;

        /// <summary>
        /// Any Disconnected event raised by the inner session reaches callers through
        /// OnSessionDisconnected.
        /// </summary>
        public void Disconnect()
        {
            InternalSession.Disconnect();
        }
        /// <summary>
        /// The cause is stored before disconnecting so OnSessionDisconnected can report it when the
        /// inner event carries none. Failures of the disconnect itself are only traced. The finally
        /// block always records the cause.
        /// </summary>
        private void Disconnect(Exception exception)
        {
            lock (m_LockObject)
            {
                // Stored before disconnecting, because the inner session may raise Disconnected
                // from within this call.
                m_DisconnectException = ExceptionDispatchInfo.Capture(exception);
            }

            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                DebugSingleton.Trace(TraceMode.Session, "Unexpected exception '" + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                SetLastException(exception);
            }
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Passes job properties and events straight through. PostCommand first marks the session
        /// busy; every other operation, and both setters, throw NotSupportedException.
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
            
            public Connection Connection { get { return InternalJob.Connection; } set { throw new NotSupportedException(); } }
            public string JobNumber => InternalJob.JobNumber;
            public string JobName => InternalJob.JobName;
            public string JobUser => InternalJob.JobUser;
            public RegionInfo RegionInfo { get { return InternalJob.RegionInfo; } set { throw new NotSupportedException(); } }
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
            public Task<JobData> GetScreenAsync(System.Threading.CancellationToken cancellationToken)
            {
                throw new NotSupportedException();
            }
            public void PostCommand(string jobNumber)
            {
                // Busy is set before the command is posted, so Status shows HostBusy at once; the
                // PostCommandFinished handler restarts the loop that clears it.
                Session.IsOpenAccessHostBusy = true;
                InternalJob.PostCommand(jobNumber);
            }
            public bool PostScreen(HostScreen screen, VirtualKey virtualKey)
            {
                throw new NotSupportedException();
            }
            public void CancelOutstandingRequests()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Subscriptions are attached directly to the inner job, so handlers added here run
            /// alongside the session's own handlers.
            /// </summary>
            public event PostScreenFinishedHandler PostScreenFinished { add => InternalJob.PostScreenFinished += value; remove => InternalJob.PostScreenFinished -= value; }
            public event PostCommandFinishedHandler PostCommandFinished { add => InternalJob.PostCommandFinished += value; remove => InternalJob.PostCommandFinished -= value; }
            public event OpenAccessErrorHandler OpenAccessError { add => InternalJob.OpenAccessError += value; remove => InternalJob.OpenAccessError -= value; }
        }

        #endregion
    }
}
