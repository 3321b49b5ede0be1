/*
 * Abstract base that builds and wires the application's services: licensing, database connections,
 * the runtime and debugger, screens, the display manager, key handling and host sessions. Most
 * services are created on first read of their property and cached in a field, and derived classes
 * swap implementations by overriding the virtual Create methods. The dispatcher, repository,
 * settings, credentials provider, user configuration and clipboard come only from the subclass.
 * Many constructors receive delegates or method groups instead of built objects, so the runtime
 * environment, builtins, global objects and key issuer can refer to each other without recursing
 * while they are built. Disposal releases only the display manager and runtime environment, and
 * only if they were ever created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Timers;
using ixrinia.Common;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.Web;
using ixrinia.WindowsScriptHost;
using ResourceStrings = ixrinia.Resources.ResourceStrings;
using ixrinia.Utilities.Fonts;
using ixrinia.Repository.Interfaces;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.ApplicationContext;

public abstract class ApplicationInstance : IDisposable
{
    /// <summary>
    /// Runs once per AppDomain before the type is first used, so system colors and object meta info
    /// are registered before any instance or derived instance exists.
    /// </summary>
    static ApplicationInstance()
    {
        LookColor.LoadWindowsSystemColors();

        ObjectMetaInfoRegistry.Current.RegisterApplicationObjectMetaInfo();
    }

    /// <summary>
    /// Casts -1 to ClientType; the value need not match a named member and is stored as is, then
    /// copied into HostInstance when that is first built.
    /// </summary>
    protected ApplicationInstance()
        : this((ClientType)(-1))
    {

    }

    protected ApplicationInstance(ClientType clientType)
    {
        m_ClientType = clientType;
    }

    /// <summary>
    /// Backing fields for the lazily built properties below; null means the service has not been
    /// built yet, and the getters test exactly that.
    /// </summary>
    private IDbConnectionFactory m_DbConnectionFactory;
    private ILicenseProvider m_LicenseProvider;
    private ILicenseFactory m_LicenseFactory;
    private IRegistry m_Registry;
    private IHostFactory m_HostFactory;
    private ActionManager m_ActionManager;
    private RuntimeManager m_RuntimeManager;
    private IRuntimeContextFactory m_RuntimeContextFactory;
    private ILogger m_RuntimeLogger;
    private IFieldFactory m_FieldFactory;
    private IScreenFactory m_ScreenFactory;
    private ICredentialsProvider m_CredentialsProvider;
    private ICommonUserConfiguration m_CommonUserConfiguration;

    /// <summary>
    /// Set once by the constructor and never changed, so every RecognitionConfiguration built later
    /// gets the same client type.
    /// </summary>
    private readonly ClientType m_ClientType;
    private ILoggerFactory m_LoggerFactory;
    private LayoutManager m_LayoutManager;
    private IBreakPointCollection m_BreakPointCollection;
    private ApplicationRuntimeEnvironment m_RuntimeEnvironment;
    private DynamicDisplayManager m_DisplayManager;
    private EventQueue m_EventQueue;
    /// <summary>
    /// Holds the RecognitionConfiguration that HostInstance and RecognitionConfiguration both
    /// return.
    /// </summary>
    private RecognitionConfiguration m_HostInstance;
    private IKeyQueue m_KeyQueue;
    private LazyKeyIssuer m_KeyIssuer;
    private IBuiltins m_Builtins;
    private IClipboard m_Clipboard;
    private IHostSessionSettings m_HostSessionSettings;

    public static void ClearResourceCache() => ResourceCache.clearAllResources();
    /// <summary>
    /// Static cleanup here only clears the resource cache.
    /// </summary>
    public static void CleanupStaticMembers() => ClearResourceCache();

    public abstract IDispatcher Dispatcher { get; }

    public abstract SidRepository Repository { get; }

    protected abstract ISettings InternalSettings { get; }

    protected abstract ICredentialsProvider CreateCredentialsProvider();
    protected abstract ICommonUserConfiguration CreateCommonUserConfiguration();
    protected abstract IClipboard CreateClipboard();

    public ClientType ClientType
    {
        get { return m_ClientType; }
    }

    /// <summary>
    /// The session's recognition configuration (the older name of the class was HostInstance).
    /// </summary>
    public RecognitionConfiguration HostInstance
    {
        get
        {
            // Built on first read, so setting ID or RecogLevel before anything else also creates
            // it; the initial level is SIDdocument until a caller changes it.
            return m_HostInstance ??
                (m_HostInstance = new RecognitionConfiguration
                {
                    ClientType = m_ClientType,
                    RecogLevel = RecognitionLevel.SIDdocument
                });
        }
    }

    public RecognitionConfiguration RecognitionConfiguration => HostInstance;

    /// <summary>
    /// The loggers of everything built here; the program's logger factory unless a client
    /// sets another before the first use.
    /// </summary>
    public ILoggerFactory LoggerFactory
    {
        // Assigning null makes the next read fall back to DebugSingleton.LoggerFactory again;
        // services already built keep whichever factory they received.
        get { return m_LoggerFactory ?? (m_LoggerFactory = DebugSingleton.LoggerFactory); }
        set { m_LoggerFactory = value; }
    }

    public int ID
    {
        get { return HostInstance.ID; }
        set { HostInstance.ID = value; }
    }

    public RecognitionLevel RecogLevel
    {
        get { return HostInstance.RecogLevel; }
        set { HostInstance.RecogLevel = value; }
    }

    public virtual IBreakPointCollection BreakPoints
    {
        // A null value is replaced by the shared empty collection on read; a collection assigned
        // after RuntimeManager was built is not seen by it, because BreakPointCollectionSource
        // captured the earlier one.
        get { return m_BreakPointCollection ?? (m_BreakPointCollection = EmptyBreakPointCollection.Instance); }
        set { m_BreakPointCollection = value; }
    }

    public IDbConnectionFactory DbConnectionFactory
    {
        get
        {
            // The connection map is read from GetDbConnectionFuncs once, when the factory is first
            // built; overriding that method later has no effect on an existing factory.
            return m_DbConnectionFactory ??
                (m_DbConnectionFactory = new DbConnectionFactory(LoggerFactory, GetDbConnectionFuncs()));
        }
    }

    /// <summary>
    /// Maps each server type to a delegate that builds a connection from a connection string. The
    /// lambdas read LoggerFactory, ConnectionManager and CredentialsProvider at call time, not when
    /// the map is built, and the DdmOciAccess entry hands over a factory that makes a fresh
    /// TelnetTcpClient on each call.
    /// </summary>
    protected virtual IDictionary<DBServerType, CreateDbConnectionDelegate> GetDbConnectionFuncs()
    {
        return new Dictionary<DBServerType, CreateDbConnectionDelegate>
        {
            {DBServerType.AdoDbConnection, connectionString => AdoDbConnection.Create(connectionString, LoggerFactory)},
            {DBServerType.DdmOciAccess, connectionString => new DdmDatabaseConnectionV2(connectionString, LoggerFactory, ConnectionManager, CredentialsProvider, () => new TelnetTcpClient(LoggerFactory))}
        };
    }

    public ILicenseProvider LicenseProvider
    {
        // Reading this builds the chain LicenseProvider, then LicenseFactory, then Registry, if
        // none exist yet.
        get { return m_LicenseProvider ?? (m_LicenseProvider = CreateLicenseProvider()); }
        set { m_LicenseProvider = value; }
    }

    protected virtual ILicenseProvider CreateLicenseProvider()
    {
        return new LicenseProvider() { LicenseFactory = LicenseFactory };
    }

    public ILicenseFactory LicenseFactory
    {
        get { return m_LicenseFactory ?? (m_LicenseFactory = CreateLicenseFactory()); }
    }

    protected virtual ILicenseFactory CreateLicenseFactory()
    {
        // The three Create methods go in as delegates, so a derived class's overrides decide which
        // license object a ProductType gets.
        return new LicenseFactory(Registry, CreateLocalLicense, CreateHostLicense, CreateDeveloperHostLicense);
    }

    protected virtual ILocalLicense CreateLocalLicense(ProductType type)
    {
        return License.LicenseFactory.CreateProtectionPlusLocalLicense(type);
    }

    protected virtual IHostLicense CreateHostLicense(ProductType type)
    {
        return new HostLicense(type);
    }

    protected virtual IDeveloperHostLicense CreateDeveloperHostLicense(ProductType type)
    {
        // Throws in this base, so any license path that needs a developer host license fails
        // unless a derived class overrides it.
        throw new NotSupportedException();
    }

    public IRegistry Registry
    {
        get { return m_Registry ?? (m_Registry = new Registry()); }
    }

    public virtual IRunnableManager RunnableManager => Repository.RunnableManager;

    protected virtual ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection)
    {
        // Reading LicenseProvider.License may build the provider; a developer host license gets
        // the null remote host, and any other license gets a LicenseAgent backed by a
        // HostLicenseManager.
        if (LicenseProvider.License is IDeveloperHostLicense)
        {
            return new NullLicenseRemoteHost(connection, CredentialsProvider);
        }
        return new LicenseAgent(LicenseProvider, new HostLicenseManager(CredentialsProvider), CredentialsProvider, connection);
    }

    protected virtual IHost CreateRemoteHost(Connection connection)
    {
        return new DisplayRemoteHost(connection);
    }

    protected virtual ILocalHost CreateLocalHost(string filePath)
    {
        return new OpenAccessLocalHost(filePath, LoggerFactory);
    }

    protected IHostFactory HostFactory
    {
        // Forwards each call to this instance's protected virtual methods, so hosts made through
        // the factory follow a derived class's overrides.
        get { return m_HostFactory ?? (m_HostFactory = new InternalHostFactory(this)); }
    }

    public ActionManager ActionManager
    {
        get { return m_ActionManager ?? (m_ActionManager = new ActionManager()); }
    }

    public RuntimeManager RuntimeManager
    {
        get { return m_RuntimeManager ?? (m_RuntimeManager = CreateRuntimeManager()); }
    }

    protected virtual RuntimeManager CreateRuntimeManager()
    {
        // Reads BreakPoints at this moment; the source wraps that one collection for the runtime
        // manager's life.
        return new RuntimeManager(RuntimeContextFactory, new BreakPointCollectionSource(BreakPoints), Dispatcher, LoggerFactory);
    }

    public IDebugger Debugger
    {
        get { return RuntimeManager; }
    }

    protected IRuntimeContextFactory RuntimeContextFactory
    {
        get { return m_RuntimeContextFactory ?? (m_RuntimeContextFactory = CreateRuntimeContextFactory()); }
    }

    private IRuntimeContextFactory CreateRuntimeContextFactory()
    {
        // Keyed by runnable type; each delegate casts the runnable to its concrete type and
        // forwards to an overridable creator.
        return new RuntimeContextFactory(new Dictionary<Type, RuntimeContextCreateDelegate>
        {
            {typeof(IScript), (environment, runnable) => CreateScriptRuntimeContext(environment, (Script)runnable)},
            {typeof(Macro), (environment, runnable) => CreateMacroRuntimeContext(environment, (Macro)runnable)}
        });
    }

    protected virtual RuntimeContext CreateScriptRuntimeContext(IRuntimeEnvironment runtimeEnvironment, Script script)
    {
        // Scripts reach the screen's controls by name through the control invoke helpers.
        return new ScriptRuntimeContext(runtimeEnvironment, new ControlInvokeHelperFactory(Dispatcher), script);
    }

    protected virtual RuntimeContext CreateMacroRuntimeContext(IRuntimeEnvironment runtimeEnvironment, Macro macro)
    {
        return new MacroRuntime(runtimeEnvironment, RuntimeLogger, macro);
    }

    private ILogger RuntimeLogger
    {
        // A dedicated runtime trace logger, not taken from LoggerFactory.
        get { return m_RuntimeLogger ?? (m_RuntimeLogger = new TraceLogger(TraceMode.RUNTIME)); }
    }

    public virtual ApplicationRuntimeEnvironment RuntimeEnvironment
    {
        get { return m_RuntimeEnvironment ?? (m_RuntimeEnvironment = CreateRuntimeEnvironment()); }
    }

    public EventQueue EventQueue
    {
        // Building the event queue builds RuntimeEnvironment first, and with it RunnableManager,
        // RuntimeManager and Builtins.
        get { return m_EventQueue ?? (m_EventQueue = new EventQueue(RuntimeEnvironment, LoggerFactory)); }
    }

    public IFieldFactory FieldFactory
    {
        get { return m_FieldFactory ?? (m_FieldFactory = CreateFieldFactory()); }
    }

    protected virtual IFieldFactory CreateFieldFactory()
    {
        // Gets CreateDbNavigator as a delegate, so each request makes a new navigator that shares
        // the single DbConnectionFactory.
        return new FieldFactory(CreateDbNavigator, LoggerFactory);
    }

    private DbNavigator CreateDbNavigator(DBServerType dbServerType)
    {
        return new DbNavigator(dbServerType, DbConnectionFactory);
    }

    public virtual DynamicDisplayManager DisplayManager
    {
        get { return m_DisplayManager ?? (m_DisplayManager = CreateDisplayManager()); }
    }

    public ConnectionManager ConnectionManager => Repository.ConnectionManager;

    public ISettings Settings => InternalSettings;

    public IScreenFactory ScreenFactory
    {
        get { return m_ScreenFactory ?? (m_ScreenFactory = CreateScreenFactory()); }
        // A value assigned here only reaches the display manager if set before DisplayManager is
        // first built, because CreateDisplayManager reads ScreenFactory once.
        set { m_ScreenFactory = value; }
    }

    protected virtual IScreenFactory CreateScreenFactory()
    {
        // One delegate makes an empty screen, the other a screen from host data; both give the
        // screen the same shared services.
        return new ScreenFactory(InternalCreateScreen, InternalCreateHostScreen);
    }

    private Screen InternalCreateScreen()
    {
        // CreateScreenRuntimeEnvironment goes in as a method group, so each screen picks its
        // environment from its own design-mode flag.
        return
            new Screen(
                RecognitionConfiguration,
                Settings,
                Repository,
                FieldFactory,
                LayoutManager,
                CreateScreenRuntimeEnvironment,
                LicenseProvider,
                EventQueue);
    }

    private Screen InternalCreateHostScreen(HostScreenData screenData)
    {
        return
            new Screen(screenData,
                RecognitionConfiguration,
                Settings,
                Repository,
                FieldFactory,
                LayoutManager,
                CreateScreenRuntimeEnvironment,
                LicenseProvider,
                EventQueue);
    }

    public LayoutManager LayoutManager => m_LayoutManager ?? (m_LayoutManager = new LayoutManager());

    public IRuntimeEnvironment CreateScreenRuntimeEnvironment(Screen screen)
    {
        // A design-mode screen gets a new DesignTimeRuntimeEnvironment on each call; any other
        // screen shares the application's single runtime environment.
        return screen.IsDesignMode
            ? new DesignTimeRuntimeEnvironment(screen, Dispatcher, Builtins)
            : (IRuntimeEnvironment)RuntimeEnvironment;
    }

    public Libraries Libraries
    {
        get { return RuntimeEnvironment.Libraries; }
    }
     
    public virtual IKeyQueue KeyQueue
    {
        get { return m_KeyQueue ?? (m_KeyQueue = CreateKeyQueue()); }
    }

    protected virtual IKeyQueue CreateKeyQueue()
    {
        // KeyIssuer here is the lazy wrapper, so building the key queue does not yet need the
        // runtime manager behind the real issuer.
        return new KeyQueue(DisplayManager, EventQueue, KeyIssuer, LoggerFactory, 100);
    }

    protected virtual IOpenAccessJob CreateOpenAccessJob()
    {
        // Each call makes a new job and new web services, while all jobs share the one
        // OpenAccessCache.
        return new OpenAccessJob(new OpenAccessWebServices(new Communications.HttpWebRequestHelperFactory(), LoggerFactory), Dispatcher, LoggerFactory, OpenAccessCache);
    }

    private OpenAccessCache m_OpenAccessCache;
    /// <summary>
    /// One cache per application instance, built on first use.
    /// </summary>
    protected OpenAccessCache OpenAccessCache => m_OpenAccessCache ?? (m_OpenAccessCache = new OpenAccessCache(LoggerFactory));

    public ICredentialsProvider CredentialsProvider
    {
        get { return m_CredentialsProvider ?? (m_CredentialsProvider = CreateCredentialsProvider()); }
    }

    public ICommonUserConfiguration CommonUserConfiguration
    {
        get { return m_CommonUserConfiguration ?? (m_CommonUserConfiguration = CreateCommonUserConfiguration()); }
    }

    /// <summary>
    /// The real issuer needs the display manager and the runtime environment, so it is only built
    /// on the first IssueKey call; KeyQueue can then be built before them.
    /// </summary>
    public IKeyIssuer KeyIssuer => m_KeyIssuer ?? (m_KeyIssuer =
        new LazyKeyIssuer(() => new KeyIssuer(DisplayManager, RuntimeEnvironment.RuntimeManager, LoggerFactory)));

    /// <summary>
    /// The default Lazy&lt;T&gt; mode runs the factory at most once even under concurrent calls; if
    /// the factory throws, the exception is cached and rethrown on later IssueKey calls.
    /// </summary>
    public class LazyKeyIssuer : IKeyIssuer
    {
        private Lazy<IKeyIssuer> KeyIssuer { get; }

        public LazyKeyIssuer(Func<IKeyIssuer> createKeyIssuer)
        {
            KeyIssuer = new Lazy<IKeyIssuer>(createKeyIssuer);
        }

        public bool IssueKey(KeyPlusModifiers keyPlusModifiers)
        {
            return KeyIssuer.Value.IssueKey(keyPlusModifiers);
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);

        // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
        GC.SuppressFinalize(this); //prevent destructor to be called
    }

    protected virtual void Dispose(bool disposing)
    {
        // Reads the fields rather than the properties, so disposal never builds a service just to
        // dispose it; the finalizer path skips this because other managed objects may already be
        // finalized.
        if (disposing)
        {
            m_DisplayManager?.Dispose();
            m_RuntimeEnvironment?.Dispose();
        }
    }

    ~ApplicationInstance()
    {
        Dispose(false);
    }

    #endregion

    protected virtual ApplicationRuntimeEnvironment CreateRuntimeEnvironment()
    {
        // Builtins and the global objects reach back to RuntimeEnvironment, whose
        // field is still null until this constructor returns. The global objects are therefore
        // created through a callback, not eagerly; building them here would re-enter this method
        // with no end.
        return new ApplicationRuntimeEnvironment(
            RunnableManager,
            RuntimeManager,
            Builtins,
            new ApplicationGlobalObjectCollection(
                CreateApplicationObject,
                CreateSystemObject,
                CreateClipboardObject),
            LoggerFactory,
            Dispatcher);
    }

    /// <summary>
    /// Hands the breakpoints of the collection to the runtime manager, with the temporary ones
    /// the debugger adds while stepping.
    /// </summary>
    private class BreakPointCollectionSource : IBreakPointSource
    {
        private readonly IBreakPointCollection m_BreakPoints;
        /// <summary>
        /// Breakpoints added while stepping; kept apart from the user's collection so clearing them
        /// leaves that collection untouched.
        /// </summary>
        private readonly List<BreakPoint> m_Temporary = new List<BreakPoint>();

        public BreakPointCollectionSource(IBreakPointCollection breakPoints)
        {
            m_BreakPoints = breakPoints;
        }

        public IEnumerable<BreakPoint> ForRunnable(string runnableName, bool isScript)
        {
            // Filters by runnable name alone; ToList snapshots the result, so later AddTemporary
            // or ClearTemporary calls do not change a list already handed out.
            return m_BreakPoints.Concat(m_Temporary).Where(breakPoint => breakPoint.RunnableName == runnableName).ToList();
        }

        public void AddTemporary(BreakPoint breakPoint) => m_Temporary.Add(breakPoint);

        public void ClearTemporary() => m_Temporary.Clear();
    }

    private class InternalHostFactory : IHostFactory
    {
        /// <summary>
        /// The owning instance, whose protected create methods each call is passed on to.
        /// </summary>
        private ApplicationInstance Instance { get; }

        public InternalHostFactory(ApplicationInstance appInstance)
        {
            Instance = appInstance;
        }

        public ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection)
        {
            return Instance.CreateLicenseRemoteHost(connection);
        }

        public IHost CreateRemoteHost(Connection connection)
        {
            return Instance.CreateRemoteHost(connection);
        }

        public ILocalHost CreateLocalHost(string filePath)
        {
            return Instance.CreateLocalHost(filePath);
        }
    }

    /// <summary>
    /// Registration runs through a delegate because RegisterBuiltins needs RuntimeEnvironment, and
    /// Builtins is handed to the environment's constructor before the environment field is set.
    /// </summary>
    protected virtual IBuiltins Builtins => m_Builtins ??
        (m_Builtins = new Builtins(() => ApplicationBuiltins.RegisterBuiltins(RuntimeEnvironment, Repository).ToArray()));

    protected virtual ApplicationObject CreateApplicationObject()
    {
        // This wiring has no printer session.
        return new ApplicationObject(DisplayManager, null, RecognitionConfiguration, Settings, Repository, EventQueue,
            RuntimeEnvironment, LicenseProvider, Dispatcher, CreateFtpObject, CreateRpcObject, CreateTransactionPlayer, CreateDbConnectionObject, LoggerFactory);
    }

    protected virtual FtpObject CreateFtpObject()
    {
        return new FtpObject(CredentialsProvider, ConnectionManager, RuntimeEnvironment, LicenseProvider, LoggerFactory, Dispatcher);
    }

    protected virtual ITransactionPlayer CreateTransactionPlayer()
    {
        // Reads RuntimeEnvironment.Globals, so this needs the runtime environment to be already
        // built or buildable.
        return new TransactionPlayer(DisplayManager, EventQueue, RuntimeEnvironment.Globals, Repository.Transactions, Dispatcher);
    }

    protected virtual SystemObject CreateSystemObject()
    {
        return new SystemObject(DisplayManager, Repository, RuntimeEnvironment, EventQueue, KeyQueue, LoggerFactory);
    }

    protected virtual ClipboardObject CreateClipboardObject()
    {
        return new ClipboardObject(Clipboard);
    }

    protected virtual RpcObject CreateRpcObject()
    {
        return new RpcObject(CredentialsProvider, ConnectionManager, RuntimeEnvironment, LicenseProvider, () => new TelnetTcpClient(LoggerFactory), Dispatcher);
    }

    public virtual DbConnectionObject CreateDbConnectionObject(string name, DBServerType dbServerType, string connectionString)
    {
        // Shares the instance's single DbConnectionFactory and hands the runtime globals to the
        // new connection object.
        return new DbConnectionObject(name, dbServerType, connectionString, DbConnectionFactory, RuntimeEnvironment.Globals);
    }

    public IClipboard Clipboard
    {
        get
        {
            // Built from the subclass's CreateClipboard on first read; ClipboardObject gets this
            // same instance.
            return m_Clipboard ?? (m_Clipboard = CreateClipboard());
        }
    }

    protected virtual DynamicDisplayManager CreateDisplayManager()
    {
        // The Open Access host session is wrapped in Lazy, so it and the host session under it are
        // built only when the display manager first reads Value.
        return new DynamicDisplayManager(Repository, Settings, ScreenFactory, Dispatcher, EventQueue, LoggerFactory, RecognitionConfiguration,
            new Lazy<IOpenAccessDisplayHostSession>(CreateOpenAccessDisplayHostSession));
    }

    protected IHostSessionSettings HostSessionSettings
    {
        // Adapts the general Settings to what host sessions read, built once per instance.
        get { return m_HostSessionSettings ?? (m_HostSessionSettings = new InternalHostSessionSettings(Settings)); }
    }

    protected IDisplayHostSession CreateDisplayHostSession()
    {
        // Each call makes a new host session that shares the settings adapter, user configuration
        // and host factory.
        return new DisplayHostSession(HostSessionSettings, CommonUserConfiguration, HostFactory, LoggerFactory);
    }

    protected IOpenAccessDisplayHostSession CreateOpenAccessDisplayHostSession()
    {
        // Gets the job and host-session creators as factories, so the Open Access session decides
        // when to build them.
        return new OpenAccessDisplayHostSession(HostSessionSettings, CreateOpenAccessJob, CreateDisplayHostSession);
    }

    private class InternalHostSessionSettings : IHostSessionSettings
    {
        private ISettings Settings { get; }

        public InternalHostSessionSettings(ISettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// These properties read Settings.Preferences on every access, so later changes to
        /// preferences are seen by the host session.
        /// </summary>
        public int IntermediateWait => Settings.Preferences.IntermediateWait;
        public bool SuppressIntermediateScreen => Settings.Preferences.SuppressIntermediateScreen;
        /// <summary>
        /// The directory of the INI file when settings are INI based with a file set, else empty;
        /// for example IniFile "C:\cfg\app.ini" gives "C:\cfg", and a bare "app.ini" gives an empty
        /// directory.
        /// </summary>
        public string PrinterSearchPath => Settings is IIniSettings iniSettings && !string.IsNullOrEmpty(iniSettings.IniFile) ? System.IO.Path.GetDirectoryName(iniSettings.IniFile) : string.Empty;
        public TimeSpan? KeepAlive => Settings.Preferences.KeepAlive;
        public int TimeoutRetryLimit => Settings.Preferences.TimeoutRetryLimit;
    }
}
