/*
 * Runs a display host session. A background worker waits for host data-stream updates, sorts them
 * into presentation-space (PS) and OIA changes, and raises Updated with a queue entry. A session
 * can also be opened on a local host built from a file, whose batch and screen events are
 * forwarded. Keys, strings and cursor moves go to whichever host is current. The pending host wait
 * and the outstanding-PS flag are shared under LockObject and reset by Disconnect. While the host
 * stays busy and intermediate screens are suppressed, AlteredAsync calls itself again, bounded by
 * IntermediateWait.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
  public class DisplayHostSession : HostSession, IDisplayHostSession
  {
    /// <summary>
    /// Set when a PS change arrives while the host is busy. The next update seen while not busy is
    /// then reported as a full PS and OIA change, whatever the host itself flagged. It is cleared
    /// when consumed and on Disconnect.
    /// </summary>
    private bool m_HasOutstandingPSUpdates;
    /// <summary>
    /// Backs IsConnectedRemotely. It is true after OnConnected, false for file-opened hosts, and
    /// false after Disconnect.
    /// </summary>
    private bool m_ConnectedRemotely;
    private const string SysReqShowMailMenuOption = "4";
    /// <summary>
    /// Cached cursor position. It is refreshed from Host on each update that carries a PS or OIA
    /// change, and written by the Cursor setter.
    /// </summary>
    protected int m_Cursor;

    public event NextScreenHandler NextScreen;

    public event BatchStartReachedHandler BatchStartReached;

    public event BatchEndReachedHandler BatchEndReached;

    public event OpenedHandler Opened;

    public event ClosedHandler Closed;

    public event UpdateHandler Updated;

    public new IDisplayHost Host => (IDisplayHost)base.Host;

    /// <summary>
    /// Falls back to a default RegionInfo when there is no host.
    /// </summary>
    public RegionInfo RegionInfo => Host?.RegionInfo ?? default(RegionInfo);

    protected virtual ILocalHost CreateLocalHost(string filePath)
    {
      return HostFactory.CreateLocalHost(filePath);
    }

    protected virtual void OnNextScreen()
    {
      NextScreen?.Invoke();
    }

    protected virtual void OnBatchStartReached()
    {
      BatchStartReached?.Invoke();
    }

    protected virtual void OnBatchEndReached()
    {
      BatchEndReached?.Invoke();
    }

    protected virtual void OnUpdated(HostScreenDataQueueEntry update)
    {
      Updated?.Invoke(update);
    }

    public DisplayHostSession(
      IHostSessionSettings configuration,
      ICommonUserConfiguration credentialsProvider,
      IHostFactory hostFactory,
      Utilities.Logging.ILoggerFactory loggerFactory)
      : base(configuration, credentialsProvider, hostFactory, loggerFactory)
    { }

    /// <summary>
    /// The session is marked remote before the Connected handlers and the worker run, so the first
    /// host screen is already handled as a remote one.
    /// </summary>
    protected override void OnConnected()
    {
      m_ConnectedRemotely = true;
      base.OnConnected();
    }

    protected override void Disconnect(ExceptionDispatchInfo exception)
    {
      // Resets per-connection state. Dropping UpdatedTask under the lock makes the next
      // InnerUpdatedAsync start a fresh wait on the current host instead of awaiting one left over
      // from the old connection.
      m_ConnectedRemotely = false;
      m_HasOutstandingPSUpdates = false;
      lock (LockObject)
        UpdatedTask = null;
      base.Disconnect(exception);
    }

    /// <summary>
    /// Waits for one host update and builds a queue entry from it. The entry has no screen data for
    /// no-change or OIA-only updates, and has full screen data otherwise. timeOffset is the
    /// deadline for suppressing busy intermediate screens; null means no deadline has been set yet.
    /// </summary>
    private async Task<HostScreenDataQueueEntry> AlteredAsync(
      CancellationToken cancelToken,
      DateTimeOffset? timeOffset)
    {
      cancelToken.ThrowIfCancellationRequested();
      HostDataStreamUpdate dataStreamUpdate = await InnerUpdatedAsync(cancelToken, GetRemainingTime(timeOffset)).ConfigureAwait(false);
      var tuple = TranslateWhatsUpdated(dataStreamUpdate.WhatsUpdated);
      PsState psState = tuple.Item1;
      OiaState oiaState = tuple.Item2;
      
      lock (LockObject)
      {
        cancelToken.ThrowIfCancellationRequested();
        // Nothing changed, so no screen data is read. The Busy bit is set if the host is busy or a
        // non-busy key was sent.
        if (psState == PsState.NotChanged && oiaState == OiaState.NotChanged)
        {
          bool busy = IsHostBusy || Host.NonBusyKeySent;
          m_CommsApiLogger.Trace($"DisplayHostSession.AlteredAsync: No PS or OIA. Returning {busy}");
          return new HostScreenDataQueueEntry(psState, oiaState, busy ? dataStreamUpdate.Status | StatusIndicators.Busy : dataStreamUpdate.Status & ~StatusIndicators.Busy);
        }
        
        m_Cursor = Host.Cursor;
        SessionState state = !IsHostBusy ? SessionState.NotBusy : SessionState.Busy;
        var status = state == SessionState.Busy ? dataStreamUpdate.Status | StatusIndicators.Busy : dataStreamUpdate.Status & ~StatusIndicators.Busy;
        // Example: a PS change arrives while busy, so the flag is set. Later an OIA-only update
        // arrives while not busy; it is promoted to a PS and OIA change so the screen is read.
        if (m_HasOutstandingPSUpdates && state == SessionState.NotBusy)
        {
          m_CommsApiLogger.Info("DisplayHostSession.AlteredAsync: Has outstanding PS changes and is not busy");
          psState = PsState.Changed;
          oiaState = OiaState.Changed;
          m_HasOutstandingPSUpdates = false;
        }
        else if (psState == PsState.Changed && state == SessionState.Busy)
        {
          m_CommsApiLogger.Info("DisplayHostSession.AlteredAsync: Flagging outstanding PS changes as host is busy");
          m_HasOutstandingPSUpdates = true;
        }

        // An OIA-only update with no pending PS changes returns without reading the screen.
        if (oiaState == OiaState.Changed && psState != PsState.Changed && !m_HasOutstandingPSUpdates)
        {
          m_CommsApiLogger.Trace($"DisplayHostSession.AlteredAsync: Returning OIA Update {state}");
          return new HostScreenDataQueueEntry((HostScreenData)null, psState, oiaState, status);
        }
        
        HostScreenData screenData = Host.ScreenData;
        // Busy state is re-read after ScreenData is taken, so the returned status matches the
        // moment of capture.
        state = !IsHostBusy ? SessionState.NotBusy : SessionState.Busy;
        status = state == SessionState.Busy ? dataStreamUpdate.Status | StatusIndicators.Busy : dataStreamUpdate.Status & ~StatusIndicators.Busy;
        HostScreenDataQueueEntry insert = new HostScreenDataQueueEntry(screenData, psState, oiaState, status);
        m_CommsApiLogger.Trace($"DisplayHostSession.AlteredAsync: Retrieving screen data (PS={insert.PsState}, OIA={insert.OiaState}, Busy={state})");
        
        // With suppression off, or the host not busy, the screen is returned at once.
        if (!m_Preferences.SuppressIntermediateScreen || !IsHostBusy)
        {
          m_CommsApiLogger.Trace($"DisplayHostSession.AlteredAsync: Returning {state}");
          return insert;
        }
        
        // The deadline has passed, so the busy screen is returned rather than waiting longer.
        if (timeOffset.HasValue && DateTimeOffset.Now > timeOffset.GetValueOrDefault())
        {
          m_CommsApiLogger.Trace("DisplayHostSession.AlteredAsync: Returning Busy");
          return insert;
        }
        
        if (!timeOffset.HasValue)
        {
          m_CommsApiLogger.Trace("DisplayHostSession.AlteredAsync: Busy");
          // First busy pass. With IntermediateWait at 500, the deadline is 500 ms ahead. Each
          // later pass hands the remaining time to InnerUpdatedAsync as its timeout.
          timeOffset = DateTimeOffset.Now + TimeSpan.FromMilliseconds(m_Preferences.IntermediateWait);
        }
        else
        {
          m_CommsApiLogger.Trace("DisplayHostSession.AlteredAsync: Still Busy");
        }
      }
      // The retry runs outside the lock. It carries the same deadline, so repeated busy screens
      // keep shrinking the remaining wait.
      return await AlteredAsync(cancelToken, timeOffset).ConfigureAwait(false);
    }

    /// <summary>
    /// Maps the host's update kind to PS and OIA flags. Any unlisted value counts as no change.
    /// </summary>
    private static (PsState, OiaState) TranslateWhatsUpdated(WhatsUpdated whatsUpdated)
    {
      PsState psState = PsState.NotChanged;
      OiaState oiaState = OiaState.NotChanged;
      switch (whatsUpdated)
      {
        case WhatsUpdated.BOTHUPDATED:
          psState = PsState.Changed;
          oiaState = OiaState.Changed;
          break;
        case WhatsUpdated.PSUPDATED:
          psState = PsState.Changed;
          break;
        case WhatsUpdated.OIAUPDATED:
          oiaState = OiaState.Changed;
          break;
        default:
          psState = PsState.NotChanged;
          oiaState = OiaState.NotChanged;
          break;
      }
      return (psState, oiaState);
    }

    /// <summary>
    /// The one pending host wait, shared between calls. A call that times out leaves it in place,
    /// so the next call awaits the same host task instead of starting another.
    /// </summary>
    private Task<HostDataStreamUpdate> UpdatedTask { get; set; }

    /// <summary>
    /// Waits for the host's next update, or for the timeout when one is given. A null timeout waits
    /// without limit. A timeout of zero, which GetRemainingTime gives once a deadline has passed,
    /// races an already-due delay against the host wait.
    /// </summary>
    private async Task<HostDataStreamUpdate> InnerUpdatedAsync(
      CancellationToken cancelToken,
      TimeSpan? timeout)
    {
      lock (LockObject)
      {
        cancelToken.ThrowIfCancellationRequested();
        if (UpdatedTask == null)
        {
          UpdatedTask = Host.UpdatedAsync(cancelToken);
        }
      }
      Task<HostDataStreamUpdate> dataStreamUpdateTask = null;
      if (!timeout.HasValue)
      {
        dataStreamUpdateTask = UpdatedTask;
      }
      else
      {
        // When the delay elapses, a synthetic update marked as both PS and OIA changed is returned
        // with the current Status. This makes AlteredAsync re-read the screen and then see that
        // its deadline has passed.
        Task<HostDataStreamUpdate> delayTask = Task.Run(async () =>
        {
          await Task.Delay(timeout.Value, cancelToken).ConfigureAwait(false);
          return new HostDataStreamUpdate(WhatsUpdated.BOTHUPDATED, Status);
        }, cancelToken);
        dataStreamUpdateTask = await Task.WhenAny(UpdatedTask, delayTask).ConfigureAwait(false);
        if (dataStreamUpdateTask == delayTask)
        {
          m_CommsApiLogger.Trace("DisplayHostSession.InnerUpdatedAsync: Operation timed out");
        }
      }
      
      lock (LockObject)
      {
        // UpdatedTask is cleared only when the host wait itself finished. If the delay won, the
        // wait is kept for the next call.
        if (dataStreamUpdateTask == UpdatedTask)
        {
          UpdatedTask = null;
        }
      }
      
      // Awaiting the chosen task rethrows its fault or cancellation to the caller.
      HostDataStreamUpdate dataStreamUpdate = await dataStreamUpdateTask.ConfigureAwait(false);
      m_CommsApiLogger.Trace($"DisplayHostSession.InnerUpdatedAsync: Returning {dataStreamUpdate}");
      return dataStreamUpdate;
    }

    public virtual void SysReq(SysReqOptions option)
    {
      // Every option sends this key. Only ShowMailStatus follows it with the menu option string
      // and a further key.
      SendKey((VirtualKey)193);
      if (option != SysReqOptions.ShowMailStatus)
        return;
      SendString("4", true);
      SendKey((VirtualKey)13);
    }

    public virtual async Task OpenFileAsync(string filename)
    {
      // Any previous host is first disconnected, unhooked and disposed.
      CloseFile();
      try
      {
        ILocalHost localHost = CreateLocalHost(filename);
        localHost.BatchStartReached += new BatchStartReachedHandler(OnBatchStartReached);
        localHost.BatchEndReached += new BatchEndReachedHandler(OnBatchEndReached);
        localHost.NextScreen += new NextScreenHandler(OnNextScreen);
        // The host swap happens under the lock so the worker and InnerUpdatedAsync see one
        // consistent host. Clearing the remote flag makes IsConnectedLocally true once connected.
        lock (LockObject)
        {
          m_Host = localHost;
          m_ConnectedRemotely = false;
        }
        await m_Host.ConnectAsync(CancellationToken.None).ConfigureAwait(false);
        ConnectStage = HostConnectionStage.Connected;
        Opened?.Invoke(filename);
        // The worker starts only after the connection stage is set and Opened is raised.
        StartWorkerTask();
      }
      catch (Exception)
      {
        Disconnect();
        throw;
      }
    }

    public virtual void CloseFile()
    {
      // Closed is raised even when no host was open.
      Disconnect();
      if (m_Host != null)
      {
        if (m_Host is ILocalHost localHost)
        {
          localHost.BatchStartReached -= new BatchStartReachedHandler(OnBatchStartReached);
          localHost.BatchEndReached -= new BatchEndReachedHandler(OnBatchEndReached);
          localHost.NextScreen -= new NextScreenHandler(OnNextScreen);
        }
        m_Host.Dispose();
        m_Host = null;
      }
      Closed?.Invoke();
    }

    public virtual bool IsConnectedLocally => IsConnected && !IsConnectedRemotely;

    public virtual bool IsConnectedRemotely => m_ConnectedRemotely;

    public virtual int Cursor
    {
      get
      {
        return m_Cursor;
      }
      set
      {
        // The cached value is updated even when there is no host to forward it to.
        m_Cursor = value;
        if (Host == null)
          return;
        Host.Cursor = value;
      }
    }

    public virtual IDisposable BeginSendScope()
    {
      if (Host == null)
      {
        throw new NewlookRuntimeException("Host is not available");
      }
      return Host.BeginSendScope();
    }

    public virtual void SendKey(string szKey)
    {
      if (Host == null)
      {
        throw new NewlookRuntimeException("Host is not available");
      }
      Host.SendKey(szKey);
    }

    public virtual void SendKey(VirtualKey virtualKey)
    {
      if (Host == null)
      {
        throw new NewlookRuntimeException("Host is not supported.");
      }
      // The virtual key is turned into a key string through KeyTable. A key with no entry, or with
      // a blank one, is rejected before anything is sent.
      string str = KeyTable.Instance.FindVirtualKey(virtualKey);
      if (string.IsNullOrWhiteSpace(str))
      {
        throw new NewlookRuntimeException(string.Format("VirtualKey {0} is not supported.", virtualKey));
      }
      
      try
      {
        Host.SendKey(str);
      }
      catch (HostDisconnectException e)
      {
        // A host disconnect tears down the session with the inner cause captured, and the original
        // exception still reaches the caller.
        Disconnect(ExceptionDispatchInfo.Capture(e.InnerException ?? e));
        throw;
      }
    }

    public virtual void SendString(string data, bool writeDataToTrace)
    {
      if (Host == null)
      {
        throw new NewlookRuntimeException("Host is not available");
      }
      try
      {
        Host.SendString(data, writeDataToTrace);
      }
      catch (HostDisconnectException e)
      {
        Disconnect(ExceptionDispatchInfo.Capture(e.InnerException ?? e));
        throw;
      }
    }

    public virtual uint[] PS
    {
      get
      {
        if (Host == null)
        {
          throw new NewlookRuntimeException("Host is not available");
        }
        return Host.PS;
      }
    }

    public virtual string BatchFile
    {
      get
      {
        // Non-local hosts have no batch file and give an empty string.
        return !(Host is ILocalHost localHost) ? string.Empty : localHost.BatchFile;
      }
    }

    public virtual string ScreenFile
    {
      get
      {
        return !(Host is ILocalHost localHost) ? string.Empty : localHost.ScreenFile;
      }
    }

    /// <summary>
    /// Loops until cancellation, checking the host license on every pass. If the session is no
    /// longer Connected after the wait, the loop ends without raising Updated. HostException code
    /// 12 ends the loop without disconnecting. Other HostException codes disconnect but let the
    /// loop go on, while any other exception disconnects and ends it.
    /// </summary>
    protected override async Task CreateWorkerTask(CancellationToken cancellationToken)
    {
      while (!cancellationToken.IsCancellationRequested)
      {
        try
        {
          await CheckHostLicenseAsync().ConfigureAwait(false);
          HostScreenDataQueueEntry hostScreenDataQueueEntry = await AlteredAsync(cancellationToken, new DateTimeOffset?()).ConfigureAwait(false);
          if (ConnectStage != HostConnectionStage.Connected)
          {
            break;
          }
          OnUpdated(hostScreenDataQueueEntry);
        }
        catch (OperationCanceledException)
        {
          break;
        }
        catch (HostException ex)
        {
          if (ex.ErrorCode != 12)
          {
            Disconnect(ExceptionDispatchInfo.Capture(ex));
          }
          else
          {
            break;
          }
        }
        catch (Exception ex)
        {
          Disconnect(ExceptionDispatchInfo.Capture(ex));
          break;
        }
      }
    }

    /// <summary>
    /// Turns a deadline into a timeout. Null gives null, meaning wait without limit. A deadline 300
    /// ms ahead gives about 300 ms, and one already 50 ms past is clamped to zero.
    /// </summary>
    internal static TimeSpan? GetRemainingTime(DateTimeOffset? dateTimeOffset)
    {
      var timeSpan = default(TimeSpan?);
      if (dateTimeOffset.HasValue)
      {
        timeSpan = dateTimeOffset.HasValue ? new TimeSpan?(dateTimeOffset.GetValueOrDefault() - DateTimeOffset.Now) : new TimeSpan?();
        TimeSpan? nullable = timeSpan;
        TimeSpan zero = TimeSpan.Zero;
        if (nullable.HasValue && nullable.GetValueOrDefault() < zero)
        {
          timeSpan = new TimeSpan?(TimeSpan.Zero);
        }
      }
      return timeSpan;
    }
  }
}
