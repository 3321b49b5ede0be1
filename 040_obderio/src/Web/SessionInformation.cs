/*
 * Tracks one HTTP session for a session monitor, recording host details, access times, caption and
 * whether a request is running. BeginRequest and EndRequest bracket each request. Dispose tears
 * the session down only when no request is active; otherwise it marks the session so the next
 * EndRequest finishes the job. Mutable state is guarded by a private lock object.
 */
using System;

using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Recognition;


namespace obderio.Web
{
  /// <summary>
  /// Session information used by session monitor, state of session
  /// </summary>
  public class SessionInformation
  {
    #region Constructors and Destructors

    public SessionInformation( ClientType clientType, IHttpSession session, ISharedSessionResourceManager sharedResourceManager, ISessionMonitor sessionMonitor )
    {
      ClientType = clientType;
      Session = session;
      SharedResourceManager = sharedResourceManager;
      SessionMonitor = sessionMonitor;

      FirstAccess = DateTime.Now;

      // Paired with RemoveThinClientSession in Dispose, so the monitor's count stays balanced.
      if (Session.IsLicenseSessionCountConsumer)
      {
        SessionMonitor.AddThinClientSession();
      }
    }

    #endregion

    #region Public Properties

    public ClientType ClientType { get; }

    public string HostName { get; private set; }

    public string HostIpAddress { get; private set; }

    public DateTime FirstAccess { get; }

    public DateTime LastAccess { get; private set; }

    public string Caption { get; private set; }

    public IHttpSession Session { get; private set; }

    public bool IsActive { get; private set; }

    public bool MarkedForDestruction
    {
      get { return m_MarkedForDestruction; }

      private set
      {
        lock (Lock)
        {
          m_MarkedForDestruction = value;
        }
      }
    }

    #endregion

    #region Public Methods and Operators

    public void Update( string userHostName, string userHostAddress )
    {
      lock (Lock)
      {
        HostName = userHostName;
        HostIpAddress = userHostAddress;
        LastAccess = DateTime.Now;
        // Caption falls back to an empty string once Dispose has set Session to null.
        Caption = Session?.Title ?? string.Empty;
      }
    }

    /// <summary>
    /// Marks the beginning of an http request.
    /// </summary>
    public void BeginRequest()
    {
      lock (Lock)
      {
        IsActive = true;
      }
    }

    /// <summary>
    /// Marks the end of an http request.
    /// </summary>
    public void EndRequest()
    {
      lock (Lock)
      {
        IsActive = false;
      }

      // This is checked after IsActive is cleared, so a Dispose that was deferred during the
      // request now goes through instead of returning false again.
      if (MarkedForDestruction)
      {
        Dispose();
      }
    }

    /// <summary>
    /// Destroys the session if it's not already destroyed.
    /// </summary>
    /// <returns></returns>
    public bool Dispose( bool force = false )
    {
      IHttpSession session;

      lock (Lock)
      {
        // A non-forced call records the intent first, then backs off if a request is running. A
        // forced call skips both steps and disposes immediately.
        if (!force)
        {
          MarkedForDestruction = true;
          if (IsActive)
          {
            return false;
          }
        }

        // Swapping Session to null inside the lock hands the session to exactly one caller. Later
        // calls see null and return true without disposing it twice.
        session = Session;
        Session = null;
      }

      if (session == null)
      {
        return true;
      }

      // Resources and ID are read before session.Dispose. They are released in finally, so shared
      // resources are freed even if removal or disposal throws.
      var resources = session.Resources;
      var sessionId = session.SessionID;

      try
      {
        if (session.IsLicenseSessionCountConsumer)
        {
          SessionMonitor.RemoveThinClientSession();
        }

        session.Dispose();
      }

      finally
      {
        SharedResourceManager.ReleaseResources( resources, sessionId );
      }

      return true;
    }

    #endregion

    #region Properties

    public bool Destroyed
    {
      get
      {
        lock (Lock)
        {
          // Also true after a forced Dispose, which sets Session to null without setting
          // MarkedForDestruction.
          return MarkedForDestruction || Session == null || Session.Disposed;
        }
      }
    }

    private object Lock { get; } = new object();

    private ISharedSessionResourceManager SharedResourceManager { get; }

    private ISessionMonitor SessionMonitor { get; }

    #endregion

    #region Fields

    private bool m_MarkedForDestruction;

    #endregion
  }
}
