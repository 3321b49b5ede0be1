/*
 * Implements the script App object. Its properties read through to the display manager, printer
 * session, recognition configuration, repository, licence provider and runtime environment handed
 * to the constructor; most of them give a neutral value when that dependency is null. Before
 * display-side connects, disconnects, file opens and form changes, the code calls
 * FlagContextWillChange so a running event learns its context will change. Connect and OpenFile
 * then start the work on the dispatcher and return at once. OnXxx scripts run through the event
 * queue, and FTP, RPC and database connections join the globals only after connecting. Dialog,
 * print and hourglass members are virtual for clients.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The script "App" object as the actions, built-in functions, screens and clients call it.
    /// <see cref="ApplicationObject"/> is the implementation.
    /// </summary>
    public interface IApplicationObject
    {
        IScreen ActiveForm { get; }
        IScreen MasterForm { get; }
        bool ShowForms { get; set; }
        HostKey LastAIDKey { get; set; }
        bool Overtype { get; set; }

        /// <summary>
        /// Each OnXxx holds the name of a runnable. An empty name makes TriggerEvent return
        /// TriggerResult.None without queuing anything.
        /// </summary>
        string OnOpen { get; set; }
        string OnClose { get; set; }
        string OnReceive { get; set; }
        string OnRefresh { get; set; }
        string OnResize { get; set; }
        string OnSend { get; set; }
        string OnShutdown { get; set; }
        string OnActivate { get; set; }
        string OnDeactivate { get; set; }
        string OnUnexpectedDisconnect { get; set; }

        TriggerResult TriggerEvent(string eventName, string runnableName);
        void CancelEvent();

        /// <summary>
        /// Returns true once the connect was started, not when it finished. It returns false for a
        /// blank connection, or for a connected session without ConnTerminate.
        /// </summary>
        bool Connect(string connection = "", int alreadyConnected = 0, string onFirstReceive = "");
        Task ConnectAsync(Connection connection);
        void Disconnect(DisconnectOption disconnectOption = DisconnectOption.Default);
        bool OpenFile(string fileName, int alreadyConnected = 1);
        void CloseFile();
        IScreen OpenForm(string formName, string tag = "");
        void CloseForm();
        void RefreshForm();
        bool GetPS(int row, int column, int width, int height);

        int MsgBox(string prompt, string title, int icon = 0, int buttons = 0);
        int InputBox(string prompt, string title, ref string value, string helpFile = "", int context = 0);
        void Hourglass(bool hourglassOn);
        void Print(int format);

        void FtpConnect(string name, string connectString);
        void RpcConnect(string name, string connectString);
        void DbConnect(string name, int server, string connectString);
        string[] PlayTransaction(string transactionName, bool showForms, string[] inArguments);
        object RunScript(string scriptName, string functionName, object[] arguments);
    }

    /// <summary>
    /// The script "App" object: the application-wide events, the forms of the display manager, the
    /// host connection and file, and the factories of the FTP, RPC and database connections a
    /// script opens (they are added to the globals under their names). The dialogs (MsgBox,
    /// InputBox), the hourglass and printing belong to a client; here MsgBox answers OK, InputBox
    /// answers Cancel and the others only log, and the clients override them.
    /// </summary>
    [ObjectClass(ObjectClass.App)]
    [ObjectName(ApplicationObjectName)]
    [IsSystemObject]
    public class ApplicationObject : IApplicationObject, IObjectMetaInfoAccessor
    {
        /// <summary>
        /// One name serves three places: the ObjectName attribute,
        /// IObjectMetaInfoAccessor.ObjectName and the globals lookup in
        /// ApplicationObjectExtensions.
        /// </summary>
        public const string ApplicationObjectName = "App";

        /// <summary>
        /// Dialog results in the Win32 numbering (IDOK 1, IDCANCEL 2), as returned by MsgBox and
        /// InputBox below.
        /// </summary>
        protected const int IDOK = 1;
        protected const int IDCANCEL = 2;

        /// <summary>
        /// Built once from the ApplicationObject type and shared by every instance through
        /// IObjectMetaInfoAccessor.
        /// </summary>
        private static ObjectMetaInfo StaticObjectMetaInfo { get; } = new ObjectMetaInfo(typeof(ApplicationObject));

        protected readonly IDisplayManager m_DisplayManager;
        protected readonly IPrinterHostSession m_PrinterSession;
        protected readonly RecognitionConfiguration m_RecognitionConfiguration;
        protected readonly ISettings m_Settings;
        protected readonly SidRepository m_Repository;
        protected readonly IEventQueue m_EventQueue;
        protected readonly IRuntimeEnvironment m_RuntimeEnvironment;
        protected readonly ILicenseProvider m_LicenseProvider;
        protected readonly IDispatcher m_DispatcherService;
        private readonly Func<FtpObject> m_FtpObjectFactory;
        private readonly Func<RpcObject> m_RpcObjectFactory;
        private readonly CreateTransactionPlayerDelegate m_TransactionPlayerDelegate;
        private readonly CreateDbConnectionObjectDelegate m_DbObjectDelegate;
        private readonly ILogger m_Logger;
        /// <summary>
        /// WatchDisconnect sets this on the first non-null session it sees and never clears it. The
        /// Disconnected handler is therefore added once per App object, however often Connect or
        /// ConnectAsync run.
        /// </summary>
        private bool m_DisconnectWatched;
        /// <summary>
        /// Backing field of ShowForms. Forms are shown until a caller turns this off.
        /// </summary>
        private bool m_ShowForms = true;

        public ApplicationObject(
            IDisplayManager displayManager,
            IPrinterHostSession printerSession,
            RecognitionConfiguration recognitionConfiguration,
            ISettings settings,
            SidRepository repository,
            IEventQueue eventQueue,
            IRuntimeEnvironment runtimeEnvironment,
            ILicenseProvider licenseProvider,
            IDispatcher dispatcher,
            Func<FtpObject> ftpObjectFactory,
            Func<RpcObject> rpcObjectFactory,
            CreateTransactionPlayerDelegate transactionPlayerDelegate,
            CreateDbConnectionObjectDelegate dbObjectDelegate,
            ILoggerFactory loggerFactory = null)
        {
            // Dependencies are stored as given, null included, except the event queue and the
            // logger. Members that use m_DisplayManager without ?. (Connect, OpenFile, the form
            // calls) need it non-null.
            m_DisplayManager = displayManager;
            m_PrinterSession = printerSession;
            m_RecognitionConfiguration = recognitionConfiguration;
            m_Settings = settings;
            m_Repository = repository;
            // A null queue becomes EmptyEventQueue.Default. TriggerEvent, CancelEvent and
            // FlagContextWillChange then need no null check.
            m_EventQueue = eventQueue ?? EmptyEventQueue.Default;
            m_RuntimeEnvironment = runtimeEnvironment;
            m_LicenseProvider = licenseProvider;
            m_DispatcherService = dispatcher;
            m_FtpObjectFactory = ftpObjectFactory;
            m_RpcObjectFactory = rpcObjectFactory;
            m_TransactionPlayerDelegate = transactionPlayerDelegate;
            m_DbObjectDelegate = dbObjectDelegate;
            // Without a factory, the NullLoggerFactory logger is used, so the log calls below need
            // no null check.
            m_Logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger(LogCategory.App);
        }

        #region Properties

        [PropertyCode(ApplicationPropertyCodes.Active)]
        public virtual bool Active { get; set; } = true;

        [PropertyCode(ApplicationPropertyCodes.ActiveForm), ReadOnly(true), Browsable(false)]
        public IScreen ActiveForm => m_DisplayManager?.ActiveScreen;

        [PropertyCode(ApplicationPropertyCodes.BackColor)]
        public LookColor BackColor
        {
            get => m_DisplayManager?.BackColor;
            set { if (m_DisplayManager != null) m_DisplayManager.BackColor = value; }
        }

        [PropertyCode(ApplicationPropertyCodes.BuildDate), ReadOnly(true)]
        public string BuildDate => System.IO.File.GetLastWriteTime(typeof(ApplicationObject).Assembly.Location).ToString("d");

        /// <summary>
        /// ClientType.ClientUnknown, as an int, when there is no recognition configuration.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.Client), ReadOnly(true)]
        public int Client => (int)(m_RecognitionConfiguration?.ClientType ?? ClientType.ClientUnknown);

        [PropertyCode(ApplicationPropertyCodes.Err), ReadOnly(true)]
        public object Err => m_RuntimeEnvironment?.Globals["Err"];

        /// <summary>
        /// A new snapshot on every read. The display manager is cast to IEnumerable (the cast
        /// throws if it isn't one) and its items to IScreen. A null display manager gives an empty
        /// collection.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.Forms), ReadOnly(true)]
        public Collection Forms => new Collection(string.Empty, typeof(IScreen), ((System.Collections.IEnumerable)m_DisplayManager)?.Cast<IScreen>().ToList() ?? new System.Collections.Generic.List<IScreen>());

        /// <summary>
        /// 0 means no window. Clients with a window override this.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.HWnd), ReadOnly(true)]
        public virtual int HWnd => 0;

        [PropertyCode(ApplicationPropertyCodes.Id), ReadOnly(true)]
        public int Id => m_RecognitionConfiguration?.ID ?? 0;

        /// <summary>
        /// An alias of Id, which comes from the recognition configuration (0 without one).
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.Instance), ReadOnly(true)]
        public int Instance => Id;

        [PropertyCode(ApplicationPropertyCodes.InstallPath), ReadOnly(true)]
        public string InstallPath => AppDomain.CurrentDomain.BaseDirectory;

        [PropertyCode(ApplicationPropertyCodes.LastAidKey)]
        public HostKey LastAIDKey { get; set; }

        [PropertyCode(ApplicationPropertyCodes.LicenseKey), ReadOnly(true)]
        public virtual string LicenseKey => string.Empty;

        [PropertyCode(ApplicationPropertyCodes.LinkRetry)]
        public int LinkRetry { get; set; }

        [PropertyCode(ApplicationPropertyCodes.LinkTimeout)]
        public int LinkTimeout { get; set; }

        [PropertyCode(ApplicationPropertyCodes.LocaleId), ReadOnly(true)]
        public int LocaleId => (int)Locale.UserDefaultLCID;

        [PropertyCode(ApplicationPropertyCodes.MasterForm), ReadOnly(true)]
        public IScreen MasterForm => m_DisplayManager?.MasterScreen;

        /// <summary>
        /// Empty when there is no licence provider, no licence or no product name.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.Name), ReadOnly(true)]
        public string Name => m_LicenseProvider?.License?.ProductName ?? string.Empty;

        /// <summary>
        /// Each holds a runnable name. It is empty by default, so the event does nothing until a
        /// script is set.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.OnActivate)] public string OnActivate { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnClose)] public string OnClose { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnDeactivate)] public string OnDeactivate { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnOpen)] public string OnOpen { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnReceive)] public string OnReceive { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnRefresh)] public string OnRefresh { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnResize)] public string OnResize { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnSend)] public string OnSend { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnShutdown)] public string OnShutdown { get; set; } = string.Empty;
        [PropertyCode(ApplicationPropertyCodes.OnUnexpectedDisconnect)] public string OnUnexpectedDisconnect { get; set; } = string.Empty;

        [PropertyCode(ApplicationPropertyCodes.OpenAccess), ReadOnly(true)]
        public OpenAccessObject OpenAccess
        {
            get
            {
                // A new OpenAccessObject wrapper on every read. It is null when there is no
                // display session or no open-access job.
                var job = m_DisplayManager?.DisplayHostSession?.OpenAccessJob;
                return job == null ? null : new OpenAccessObject(job);
            }
        }

        [PropertyCode(ApplicationPropertyCodes.Overtype)]
        public bool Overtype { get; set; }

        [PropertyCode(ApplicationPropertyCodes.Path), ReadOnly(true)]
        public string Path => DataPathResolver.BasePath;

        /// <summary>
        /// 0 without a printer session; otherwise the session status as an int.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.PrinterStatus), ReadOnly(true)]
        public int PrinterStatus => m_PrinterSession == null ? 0 : (int)m_PrinterSession.Status;

        [PropertyCode(ApplicationPropertyCodes.RegisteredCompany), ReadOnly(true)]
        public virtual string RegisteredCompany => string.Empty;

        [PropertyCode(ApplicationPropertyCodes.RegisteredUser), ReadOnly(true)]
        public virtual string RegisteredUser => Environment.UserName;

        [PropertyCode(ApplicationPropertyCodes.RegistrationNumber), ReadOnly(true)]
        public virtual string RegistrationNumber => string.Empty;

        [PropertyCode(ApplicationPropertyCodes.RemoteSession), ReadOnly(true)]
        public bool RemoteSession => (Environment.GetEnvironmentVariable("SESSIONNAME") ?? string.Empty).StartsWith("RDP", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A new wrapper on every read; null without a repository.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.Repository), ReadOnly(true)]
        public RepositoryObject Repository => m_Repository == null ? null : new RepositoryObject(m_Repository);

        /// <summary>
        /// Only INI-backed settings have a file name. Any other settings object gives an empty
        /// string.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.SettingsFile), ReadOnly(true)]
        public string SettingsFile => (m_Settings as IIniSettings)?.IniFile ?? string.Empty;

        [PropertyCode(ApplicationPropertyCodes.SharedSid), ReadOnly(true)]
        public string SharedSid => m_Repository?.SharedFileName ?? string.Empty;

        /// <summary>
        /// Whether forms are shown; a transaction hides them while it plays.
        /// </summary>
        [PropertyCode(ApplicationPropertyCodes.ShowForms)]
        public virtual bool ShowForms
        {
            // Plain storage. PlayTransaction sets it around a play and restores it afterwards;
            // because the property is virtual, an override sees both changes.
            get => m_ShowForms;
            set => m_ShowForms = value;
        }

        [PropertyCode(ApplicationPropertyCodes.Status), ReadOnly(true)]
        public int Status => m_DisplayManager == null ? 0 : (int)m_DisplayManager.Status;

        [PropertyCode(ApplicationPropertyCodes.UserSid), ReadOnly(true)]
        public string UserSid => m_Repository?.LocalFileName ?? string.Empty;

        [PropertyCode(ApplicationPropertyCodes.Version), ReadOnly(true)]
        public string Version => typeof(ApplicationObject).Assembly.GetName().Version.ToString();

        [PropertyCode(ApplicationPropertyCodes.View)]
        public DisplayMode View
        {
            // Graphical when there is no display manager. A set is then dropped.
            get => m_DisplayManager?.DisplayMode ?? DisplayMode.Graphical;
            set { if (m_DisplayManager != null) m_DisplayManager.DisplayMode = value; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs an App event (an OnXxx script) through the event queue.
        /// </summary>
        public virtual TriggerResult TriggerEvent(string eventName, string runnableName)
        {
            // A null, empty or blank runnable name returns TriggerResult.None without reaching the
            // queue.
            if (string.IsNullOrWhiteSpace(runnableName))
                return TriggerResult.None;
            // The App object itself is passed as the source of the event.
            return m_EventQueue.TriggerEvent(this, eventName, runnableName);
        }

        [NewlookMethod]
        public virtual void CancelEvent()
        {
            // Outside event processing there is nothing to cancel, so the call does nothing.
            if (m_EventQueue.IsProcessingEvents)
                m_EventQueue.CancelCurrentEvent();
        }

        /// <summary>
        /// Called when the host drops the display session; runs OnUnexpectedDisconnect.
        /// </summary>
        protected virtual void TriggerUnexpectedDisconnect(Connection connection, Exception exception)
        {
            // The base ignores the connection and the exception and only runs
            // OnUnexpectedDisconnect. Overrides receive both.
            TriggerEvent(nameof(OnUnexpectedDisconnect), OnUnexpectedDisconnect);
        }

        /// <summary>
        /// Tells the event queue that the running event is about to see its connection or screen
        /// context change. Outside event processing it does nothing. The connect, disconnect, file
        /// and form open or close calls make it before they act.
        /// </summary>
        protected void FlagContextWillChange()
        {
            if (m_EventQueue.IsProcessingEvents)
                m_EventQueue.CurrentEventChangingContext();
        }

        private void WatchDisconnect(IOpenAccessDisplayHostSession session)
        {
            if (m_DisconnectWatched || session == null)
                return;
            m_DisconnectWatched = true;
            // Only disconnects reported with an exception run OnUnexpectedDisconnect. One reported
            // with a null exception runs no script.
            session.Disconnected += (Connection connection, ExceptionDispatchInfo exception) =>
            {
                if (exception != null)
                    TriggerUnexpectedDisconnect(connection, exception.SourceException);
            };
        }

        #endregion

        #region Host connection and files

        /// <summary>
        /// Connects the display session to a repository connection (by name) or to a URL. With a
        /// session already connected, ConnTerminate disconnects it first; the other options keep it
        /// and return false. OnFirstReceive runs once when the first screen arrives.
        /// </summary>
        [NewlookMethod]
        public virtual bool Connect(string connection = "", int alreadyConnected = 0, string onFirstReceive = "")
        {
            // A blank connection name returns false before the session is touched.
            if (string.IsNullOrWhiteSpace(connection))
                return false;

            var session = m_DisplayManager.DisplayHostSession;
            if (session.IsConnected)
            {
                // A connected session is only replaced for ConnTerminate: the context change is
                // flagged, the session is disconnected and the connect goes on. Any other
                // alreadyConnected value keeps the session and returns false.
                if (alreadyConnected != (int)AlreadyConnected.ConnTerminate)
                    return false;
                FlagContextWillChange();
                session.Disconnect();
            }

            // A connection of that name in the repository wins; otherwise the text is taken as a
            // URL. When neither yields a connection, NO_SUCH_CONNECTION is thrown with the name.
            var target = m_Repository?.ConnectionManager?.Find(connection)
                         ?? Connection.MakeUrlConnection(Locale.UserDefaultLCID, connection);
            if (target == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NO_SUCH_CONNECTION, connection);

            if (!string.IsNullOrWhiteSpace(onFirstReceive))
            {
                // Declared as null first so the lambda can refer to itself. It unsubscribes before
                // triggering, so OnFirstReceive runs for the first received screen only.
                EventHandler<ScreenEventArgs> firstReceive = null;
                firstReceive = (sender, args) =>
                {
                    m_DisplayManager.ReceivedScreen -= firstReceive;
                    TriggerEvent("OnFirstReceive", onFirstReceive);
                };
                m_DisplayManager.ReceivedScreen += firstReceive;
            }

            // The disconnect handler is in place before the connect starts, so a drop during the
            // connect is already watched.
            WatchDisconnect(session);
            FlagContextWillChange();
            // The connect runs on the dispatcher and is not awaited. True means started; a failure
            // doesn't surface here as an exception or a false result.
            m_DispatcherService.Run(() => session.ConnectAsync(target), CancellationToken.None);
            return true;
        }

        /// <summary>
        /// Connects the display session, or the printer session for a printer device, to a chosen connection.
        /// </summary>
        public virtual Task ConnectAsync(Connection connection)
        {
            // Only a connection that is a printer device and not a display device goes to the
            // printer session, and only if one exists. Everything else, including a device that is
            // both, connects the display session. Unlike Connect, this returns the task so the
            // caller can await the outcome.
            if (connection.IsPrinterDevice && !connection.IsDisplayDevice && m_PrinterSession != null)
                return m_PrinterSession.ConnectAsync(connection);
            var session = m_DisplayManager.DisplayHostSession;
            WatchDisconnect(session);
            FlagContextWillChange();
            return session.ConnectAsync(connection);
        }

        [NewlookMethod]
        public virtual void Disconnect(DisconnectOption disconnectOption = DisconnectOption.Default)
        {
            // DisconnectOption.Printer skips the display session and DisconnectOption.Display
            // skips the printer. Any other option, such as Default, disconnects both when they are
            // connected. Only the display disconnect flags a context change.
            if (disconnectOption != DisconnectOption.Printer && m_DisplayManager.DisplayHostSession.IsConnected)
            {
                FlagContextWillChange();
                m_DisplayManager.DisplayHostSession.Disconnect();
            }
            if (disconnectOption != DisconnectOption.Display && m_PrinterSession != null && m_PrinterSession.IsConnected)
            {
                m_PrinterSession.Disconnect();
            }
        }

        /// <summary>
        /// Opens a saved screen file (relative names are taken from the data folder) in the
        /// display session, under the same already-connected rule as Connect.
        /// </summary>
        [NewlookMethod]
        public virtual bool OpenFile(string fileName, int alreadyConnected = 1)
        {
            // A blank file name returns false before the session is touched.
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            var session = m_DisplayManager.DisplayHostSession;
            if (session.IsConnected)
            {
                if (alreadyConnected != (int)AlreadyConnected.ConnTerminate)
                    return false;
                FlagContextWillChange();
                // With ConnTerminate, a session showing a local file has the file closed, and one
                // connected to a host is disconnected.
                if (session.IsConnectedLocally)
                    session.CloseFile();
                else
                    session.Disconnect();
            }

            // A rooted path is used as given. A relative one, such as "screens\\start.scr", is
            // resolved through DataPathResolver.RelativeToAbsolute.
            var path = System.IO.Path.IsPathRooted(fileName) ? fileName : DataPathResolver.RelativeToAbsolute(fileName);
            FlagContextWillChange();
            // As in Connect, the open runs on the dispatcher without waiting, so true means the
            // open was started.
            m_DispatcherService.Run(() => session.OpenFileAsync(path), CancellationToken.None);
            return true;
        }

        [NewlookMethod]
        public virtual void CloseFile()
        {
            var session = m_DisplayManager.DisplayHostSession;
            // Only a locally opened file is closed; a host connection is left alone.
            if (session.IsConnectedLocally)
            {
                FlagContextWillChange();
                session.CloseFile();
            }
        }

        /// <summary>
        /// Reads a block of the presentation space (rows and columns count from 1) and tells whether
        /// it could be read: there is a host screen and the block lies on it.
        /// </summary>
        [NewlookMethod]
        public virtual bool GetPS(int row, int column, int width, int height)
        {
            // The base screen is preferred, then the active one. Either counts only if it is a
            // Screen with a host screen whose presentation space exists.
            var screen = m_DisplayManager.BaseScreen as Screen ?? m_DisplayManager.ActiveScreen as Screen;
            var hostScreen = screen?.HostScreen;
            if (hostScreen == null || !hostScreen.HasPS)
                return false;

            var ps = hostScreen.PS;
            // The result is this bounds test. On a 24 × 80 space, row 24, column 1, width 80,
            // height 1 gives 24 + 1 − 1 = 24 ≤ 24 and 1 + 80 − 1 = 80 ≤ 80, so true. Height 2
            // reaches row 25 and gives false, as does any zero or negative size.
            return row >= 1 && column >= 1 && width > 0 && height > 0
                && row + height - 1 <= ps.Rows && column + width - 1 <= ps.Columns;
        }

        #endregion

        #region Forms

        [NewlookMethod]
        public virtual IScreen OpenForm(string formName, string tag = "")
        {
            FlagContextWillChange();
            // A null tag is passed on as empty.
            return m_DisplayManager.OpenForm(formName, tag ?? string.Empty);
        }

        [NewlookMethod]
        public virtual void CloseForm()
        {
            FlagContextWillChange();
            m_DisplayManager.CloseForm();
        }

        /// <summary>
        /// Calculates the properties of the shown screens again, after a change they may read
        /// (such as a disconnect).
        /// </summary>
        public virtual void UpdateFormProperties()
        {
            // Walks the screen stack from the active screen down through Below until it ends,
            // recalculating each screen. An active screen that isn't a Screen ends the walk at
            // once.
            for (var screen = m_DisplayManager.ActiveScreen as Screen; screen != null; screen = screen.Below)
                screen.CalculateAllProperties();
        }

        [NewlookMethod]
        public virtual void RefreshForm()
        {
            m_DisplayManager.RenewAllScreens(true);
        }

        #endregion

        #region Client services

        [NewlookMethod]
        public virtual int MsgBox(string prompt, string title, int icon = 0, int buttons = 0)
        {
            // Logs and answers IDOK, whatever icon and buttons ask for.
            m_Logger.Info($"MsgBox('{title}', '{prompt}') answered OK: no message box here.");
            return IDOK;
        }

        [NewlookMethod]
        public virtual int InputBox(string prompt, string title, ref string value, string helpFile = "", int context = 0)
        {
            // Logs and answers IDCANCEL, leaving value unchanged.
            m_Logger.Info($"InputBox('{title}', '{prompt}') cancelled: no input box here.");
            return IDCANCEL;
        }

        /// <summary>
        /// Does nothing here; a client with a cursor overrides it.
        /// </summary>
        [NewlookMethod]
        public virtual void Hourglass(bool hourglassOn)
        {
        }

        [NewlookMethod]
        public virtual void Print(int format)
        {
            m_Logger.Info($"Print({format}) skipped: no printer service here.");
        }

        #endregion

        #region Connections, transactions and scripts

        /// <summary>
        /// Opens an FTP connection and adds it to the globals under its name.
        /// </summary>
        [NewlookMethod]
        public virtual void FtpConnect(string name, string connectString)
        {
            // Each call gets a new FtpObject from the factory and connects it as
            // ConnectServer.FTP.
            AddConnected(m_FtpObjectFactory(), name, ConnectServer.FTP, connectString);
        }

        /// <summary>
        /// Opens an RPC connection and adds it to the globals under its name.
        /// </summary>
        [NewlookMethod]
        public virtual void RpcConnect(string name, string connectString)
        {
            // RPC connections use ConnectServer.UNIT as their server kind.
            AddConnected(m_RpcObjectFactory(), name, ConnectServer.UNIT, connectString);
        }

        /// <summary>
        /// Connects the object and adds it to the globals; an object that fails to connect is
        /// disposed.
        /// </summary>
        private void AddConnected<T>(T connectObject, string name, ConnectServer server, string connectString) where T : ConnectObject, IDisposable
        {
            try
            {
                // The object reaches the globals only after Connect returns. On failure it is
                // disposed, and throw; rethrows the exception with its original stack.
                connectObject.Connect(name, server, connectString);
            }
            catch
            {
                connectObject.Dispose();
                throw;
            }
            m_RuntimeEnvironment.Globals.Add(connectObject);
        }

        /// <summary>
        /// Opens a database connection of the given server type and adds it to the globals under
        /// its name; a connection that fails to connect is disposed.
        /// </summary>
        [NewlookMethod]
        public virtual void DbConnect(string name, int server, string connectString)
        {
            // server is cast to DBServerType without a range check, so any int passes through.
            var connection = m_DbObjectDelegate(name, (DBServerType)server, connectString);
            try
            {
                // Same rule as AddConnected: connect first, dispose and rethrow on failure, and
                // add to the globals only on success.
                connection.Connect();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            m_RuntimeEnvironment.Globals.Add(connection);
        }

        /// <summary>
        /// Plays a recorded transaction of the repository with the given inputs and returns its
        /// outputs; forms stay hidden while it plays unless showForms is set.
        /// </summary>
        [NewlookMethod]
        public virtual string[] PlayTransaction(string transactionName, bool showForms, string[] inArguments)
        {
            // No repository, or no transaction of that name, throws UNKNOWNTRANS with the name.
            var transaction = m_Repository?.Transactions.Find(transactionName)
                              ?? throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.UNKNOWNTRANS, transactionName);
            // The delegate supplies a new player for each play.
            var player = m_TransactionPlayerDelegate();
            // ShowForms is restored in finally, even when the play throws. With ShowForms true and
            // showForms false, forms are hidden during the play and shown again afterwards.
            bool previous = ShowForms;
            try
            {
                ShowForms = showForms;
                // A null input list is played as an empty one.
                return player.Play(transaction, inArguments ?? new string[0]);
            }
            finally
            {
                ShowForms = previous;
            }
        }

        /// <summary>
        /// Runs a function of a repository script and returns what it returns.
        /// </summary>
        [NewlookMethod]
        public virtual object RunScript(string scriptName, string functionName, object[] arguments)
        {
            // An unknown script name throws NOMACRO with the name.
            var runnable = m_RuntimeEnvironment.RunnableManager.Find(scriptName)
                           ?? throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NOMACRO, scriptName);
            // A null argument list runs as an empty one. The function's return value comes back
            // through the out parameter.
            m_RuntimeEnvironment.RuntimeManager.Execute(m_RuntimeEnvironment, runnable, functionName, arguments ?? new object[0],
                out object returnValue, null, ExecuteOptions.None);
            return returnValue;
        }

        #endregion

        #region Web services

        /// <summary>
        /// Created on first use and kept for the life of the App object. The service set up by
        /// WebDescription is therefore the one that later WebCall calls reach.
        /// </summary>
        private ixrinia.Tools.Web.Services.DynamicProxy.DynamicWebServiceProxy m_WebServiceProxy;

        /// <summary>
        /// The SOAP client of the web service that <see cref="WebDescription"/> described last.
        /// </summary>
        private ixrinia.Tools.Web.Services.DynamicProxy.DynamicWebServiceProxy WebServiceProxy =>
            m_WebServiceProxy ?? (m_WebServiceProxy = new ixrinia.Tools.Web.Services.DynamicProxy.DynamicWebServiceProxy());

        /// <summary>
        /// Calls an operation of the web service described last and returns its result as the only
        /// element.
        /// </summary>
        [NewlookMethod]
        public virtual object[] WebCall(string sOperation, uint dwTimeOut, params object[] args)
        {
            // No return arguments are passed, so the result is only in the returned array.
            return WebCallEx(sOperation, dwTimeOut, args, new LValue[0]);
        }

        /// <summary>
        /// As <see cref="WebCall"/>; the result is also stored in the first return argument when
        /// one is given. The arguments are converted to the operation's parameter types.
        /// </summary>
        [NewlookMethod]
        public virtual object[] WebCallEx(string sOperation, uint dwTimeOut, object[] args, LValue[] returnArgs)
        {
            // The licence is checked before any argument is converted or anything is sent.
            CheckWebServiceLicense();
            // Script Value objects become plain .NET objects through ToObject; other arguments
            // pass unchanged. A null list is sent as empty.
            var arguments = (args ?? new object[0]).Select(arg => arg is Value value ? value.ToObject() : arg).ToArray();
            var result = WebServiceProxy.WebCall(sOperation, arguments);
            // Only the first return argument is set; any further ones are left alone.
            if (returnArgs != null && returnArgs.Length > 0)
            {
                returnArgs[0].Set(Value.Converter.ToValue(result));
            }
            return new[] { result };
        }

        /// <summary>
        /// Reads the WSDL (address, file or text) of a web service and builds its client, which
        /// <see cref="WebCall"/> then uses.
        /// </summary>
        [NewlookMethod]
        public virtual void WebDescription(string wsdl, string sOperation, string sAlias = "")
        {
            CheckWebServiceLicense();
            WebServiceProxy.WebDescription(wsdl, sOperation, sAlias);
        }

        /// <summary>
        /// Web services need a licence that allows them; nothing is sent without one.
        /// </summary>
        private void CheckWebServiceLicense()
        {
            try
            {
                // The != true test treats a missing provider, a missing licence and a licence that
                // forbids web services the same way.
                if (m_LicenseProvider?.License?.IsWebServiceSupportAllowed != true)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FEATURE_NOT_LICENSED);
                }
            }
            catch (ixrinia.License.LicenseException ex)
            {
                // A LicenseException from reading the licence becomes a runtime exception. It
                // keeps the same message and carries the original as its inner exception.
                throw new NewlookRuntimeException(ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// Explicit implementation, so the shared meta info and the App name are reachable only
        /// through IObjectMetaInfoAccessor.
        /// </summary>
        ObjectMetaInfo IObjectMetaInfoAccessor.ObjectMetaInfo => StaticObjectMetaInfo;

        string IObjectMetaInfoAccessor.ObjectName => ApplicationObjectName;
    }

    /// <summary>
    /// Finds the App object among the globals.
    /// </summary>
    public static class ApplicationObjectExtensions
    {
        /// <summary>
        /// The "App" global as an <see cref="ApplicationObject"/>, or null.
        /// </summary>
        public static ApplicationObject AppObject(IGlobalObjectCollection globals)
        {
            // Null globals, or an App global that isn't an ApplicationObject, give null.
            return globals?[ApplicationObject.ApplicationObjectName] as ApplicationObject;
        }
    }
}
