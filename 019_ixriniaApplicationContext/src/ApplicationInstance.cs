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
using Process = ixrinia.Runtime.Process;
using ResourceString = ixrinia.Utilities.ResourceString;
using ResourceStrings = ixrinia.ResourceStrings.ResourceStrings;
using ixrinia.Utilities.Fonts;

namespace ixrinia.ApplicationContext;

/// <summary>
/// Base wiring for a client. Every dependency is created on first access and cached in its field.
/// Many getters read each other, so a new dependency between them can create a construction cycle.
/// </summary>
public abstract class ApplicationInstance : IDisposable
{
    /// <summary>
    /// Runs once, before the first instance, so system colours and the metadata registry are ready
    /// before any screen is built.
    /// </summary>
    static ApplicationInstance()
    {
        LookColor.LoadWindowsSystemColors();

        Initialiser.InitializeObjectMetaInfoRegistry();
    }

    protected ApplicationInstance()
        : this((ClientType)(-1))
    {

    }

    protected ApplicationInstance(ClientType clientType)
    {
        m_ClientType = clientType;
    }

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

    private readonly ClientType m_ClientType;
    private IBreakPointCollection m_BreakPointCollection;
    private ApplicationRuntimeEnvironment m_RuntimeEnvironment;
    private DynamicDisplayManager m_DisplayManager;
    private EventQueue m_EventQueue;
    private HostInstance m_HostInstance;
    private IKeyQueue m_KeyQueue;
    private LazyKeyIssuer m_KeyIssuer;
    private IBuiltins m_Builtins;
    private IClipboard m_Clipboard;
    private IHostSessionSettings m_HostSessionSettings;

    /// <summary>
    /// Static: clears resources for every instance in the process.
    /// </summary>
    public static void ClearResourceCache() => ResourceCache.clearAllResources();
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

    public HostInstance HostInstance
    {
        get
        {
            // The first read creates the session with the constructor's client type and
            // document-level recognition. ID and RecogLevel forward here, so touching them creates
            // it too.
            return m_HostInstance ??
                (m_HostInstance = new HostInstance
                {
                    ClientType = m_ClientType,
                    RecogLevel = RecognitionLevel.SIDdocument
                });
        }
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
        // RuntimeManager receives the collection current when it is first built. Assign
        // breakpoints before then. Assigning null makes the next read return the shared empty
        // instance.
        get { return m_BreakPointCollection ?? (m_BreakPointCollection = EmptyBreakPointCollection.Instance); }
        set { m_BreakPointCollection = value; }
    }

    public IDbConnectionFactory DbConnectionFactory
    {
        get
        {
            return m_DbConnectionFactory ??
                (m_DbConnectionFactory = new DbConnectionFactory(GetDbConnectionFuncs()));
        }
    }

    protected virtual IDictionary<DBServerType, Func<string, IDbConnection>> GetDbConnectionFuncs()
    {
        return new Dictionary<DBServerType, Func<string, IDbConnection>>
        {
            {DBServerType.AdoDbConnection, AdoDbConnection.Create},
            {DBServerType.DdmOciAccess, connectionString => new DdmDatabaseConnection(connectionString, ConnectionManager, CredentialsProvider)}
        };
    }

    /// <summary>
    /// The licence agent reads License each time it is created, so a provider set later applies
    /// only to agents created afterwards.
    /// </summary>
    public ILicenseProvider LicenseProvider
    {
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
        // LicenseFactory is assigned only after this constructor returns. CreateLocalLicense calls
        // back into LicenseFactory, so the factory must not invoke that delegate while it is being
        // constructed.
        return new LicenseFactory(Registry, CreateLocalLicense, CreateHostLicense, CreateDeveloperHostLicense);
    }

    protected virtual ILocalLicense CreateLocalLicense(ProductType type)
    {
        return LicenseFactory.CreateProtectionPlusLocalLicense(type);
    }

    protected virtual IHostLicense CreateHostLicense(ProductType type)
    {
        return new HostLicense(type);
    }

    /// <summary>
    /// Throws unless a derived client overrides it.
    /// </summary>
    protected virtual IDeveloperHostLicense CreateDeveloperHostLicense(ProductType type)
    {
        throw new NotSupportedException();
    }

    public IRegistry Registry
    {
        get { return m_Registry ?? (m_Registry = new Registry()); }
    }

    /// <summary>
    /// Not cached; each read goes to the current Repository.
    /// </summary>
    public virtual IRunnableManager RunnableManager => Repository.RunnableManager;

    protected virtual ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection)
    {
        // A developer licence needs no remote licence agent.
        if (LicenseProvider.License is IDeveloperHostLicense)
        {
            return new NullLicenseRemoteHost();
        }
        return new LicenseAgent(LicenseProvider.License, new HostLicenseManager(CredentialsProvider), connection);
    }

    protected virtual IHost CreateRemoteHost(Connection connection)
    {
        return new DisplayRemoteHost(connection);
    }

    protected virtual ILocalHost CreateLocalHost(string filePath)
    {
        return new OpenAccessLocalHost(filePath);
    }

    protected IHostFactory HostFactory
    {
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
        return new RuntimeManager(BreakPoints, Dispatcher, RuntimeContextFactory);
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
        // Keyed by type. A runnable reaching the IScript entry must actually be a Script, or the
        // cast throws.
        return new RuntimeContextFactory(new Dictionary<Type, RuntimeContextCreateDelegate>
        {
            {typeof(IScript), (environment, runnable, stepInto) => CreateScriptRuntimeContext(environment, (Script)runnable, stepInto)},
            {typeof(Macro), (environment, runnable, stepInto) => CreateMacroRuntimeContext(environment, (Macro)runnable, stepInto)}
        });
    }

    protected virtual RuntimeContext CreateScriptRuntimeContext(IRuntimeEnvironment runtimeEnvironment, Script script, bool stepInto)
    {
        return new ScriptRuntimeContext(runtimeEnvironment, script, stepInto);
    }

    protected virtual RuntimeContext CreateMacroRuntimeContext(IRuntimeEnvironment runtimeEnvironment, Macro macro, bool stepInto)
    {
        return new MacroRuntime(runtimeEnvironment, RuntimeLogger, macro, stepInto);
    }

    private ILogger RuntimeLogger
    {
        get { return m_RuntimeLogger ?? (m_RuntimeLogger = new TraceLogger(TraceMode.RUNTIME)); }
    }

    public virtual ApplicationRuntimeEnvironment RuntimeEnvironment
    {
        get { return m_RuntimeEnvironment ?? (m_RuntimeEnvironment = CreateRuntimeEnvironment()); }
    }

    public EventQueue EventQueue
    {
        get { return m_EventQueue ?? (m_EventQueue = new EventQueue(RuntimeEnvironment)); }
    }

    public IFieldFactory FieldFactory
    {
        get { return m_FieldFactory ?? (m_FieldFactory = CreateFieldFactory()); }
    }

    protected virtual IFieldFactory CreateFieldFactory()
    {
        return new FieldFactory(CreateDbNavigator);
    }

    private DbNavigator CreateDbNavigator(DBServerType dbServerType)
    {
        // Connections opened by the navigator carry an empty name.
        return new DbNavigator(dbServerType, (type, connectionString) => CreateDbConnectionObject(string.Empty, type, connectionString));
    }

    public virtual DynamicDisplayManager DisplayManager
    {
        get { return m_DisplayManager ?? (m_DisplayManager = CreateDisplayManager()); }
    }

    public ConnectionManager ConnectionManager => Repository.ConnectionManager;

    public ISettings Settings => InternalSettings;

    /// <summary>
    /// DisplayManager takes the factory current when it is built. A replacement must be set before
    /// then.
    /// </summary>
    public IScreenFactory ScreenFactory
    {
        get { return m_ScreenFactory ?? (m_ScreenFactory = CreateScreenFactory()); }
        set { m_ScreenFactory = value; }
    }

    protected virtual IScreenFactory CreateScreenFactory()
    {
        return new ScreenFactory(InternalCreateScreen, InternalCreateHostScreen);
    }

    private Screen InternalCreateScreen()
    {
        return
            new Screen(
                HostInstance,
                Settings,
                Repository,
                FieldFactory,
                CreateScreenRuntimeEnvironment,
                EventQueue);
    }

    private Screen InternalCreateHostScreen(HostScreenData screenData)
    {
        return
            new Screen(screenData,
                HostInstance,
                Settings,
                Repository,
                FieldFactory,
                CreateScreenRuntimeEnvironment,
                EventQueue);
    }

    public IRuntimeEnvironment CreateScreenRuntimeEnvironment(Screen screen)
    {
        // Design-mode screens each get their own environment. Run-time screens share the single
        // application environment.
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
        return new KeyQueue(KeyIssuer, 100);
    }

    protected virtual IOpenAccessJob CreateOpenAccessJob()
    {
        return new OpenAccessJob(new OpenAccessWebServices(new HttpWebRequestHelperFactory()), Dispatcher);
    }

    public ICredentialsProvider CredentialsProvider
    {
        get { return m_CredentialsProvider ?? (m_CredentialsProvider = CreateCredentialsProvider()); }
    }

    public ICommonUserConfiguration CommonUserConfiguration
    {
        get { return m_CommonUserConfiguration ?? (m_CommonUserConfiguration = CreateCommonUserConfiguration()); }
    }

    /// <summary>
    /// KeyQueue is built from KeyIssuer, and RuntimeEnvironment needs KeyQueue. The real issuer
    /// needs RuntimeEnvironment, so it is only built on the first IssueKey call; building it here
    /// would recurse.
    /// </summary>
    public IKeyIssuer KeyIssuer => m_KeyIssuer ?? (m_KeyIssuer =
        new LazyKeyIssuer(() => new KeyIssuer(DisplayManager, RuntimeEnvironment.RuntimeManager, EventQueue)));

    /// <summary>
    /// Forwards to an issuer created on first use. Lazy&lt;T&gt; in its default mode creates it
    /// once across threads and rethrows a creation exception on every later call.
    /// </summary>
    public class LazyKeyIssuer : IKeyIssuer
    {
        private Lazy<IKeyIssuer> KeyIssuer { get; }

        public LazyKeyIssuer(Func<IKeyIssuer> createKeyIssuer)
        {
            KeyIssuer = new Lazy<IKeyIssuer>(createKeyIssuer);
        }

        public bool IssueKey(VirtualKey keyCode)
        {
            return KeyIssuer.Value.IssueKey(keyCode);
        }

        public void IssueKey(Screen screen, VirtualKey keyCode, IssueKeyOptions options)
        {
            KeyIssuer.Value.IssueKey(screen, keyCode, options);
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this); //prevent destructor to be called
    }

    /// <summary>
    /// Only the display manager and runtime environment are released, and only if already created,
    /// so disposing never forces creation. The display manager goes first because it was built on
    /// the runtime environment.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            m_DisplayManager?.Dispose();
            m_RuntimeEnvironment?.Dispose();
        }
    }

    /// <summary>
    /// The finalizer path passes false and so releases nothing.
    /// </summary>
    ~ApplicationInstance()
    {
        Dispose(false);
    }

    #endregion

    protected virtual ApplicationRuntimeEnvironment CreateRuntimeEnvironment()
    {
        // Builtins, KeyQueue and the global objects all reach back to RuntimeEnvironment, whose
        // field is still null until this constructor returns. The global objects are therefore
        // created through a callback, not eagerly; building them here would re-enter this method
        // with no end.
        return new ApplicationRuntimeEnvironment(
            RunnableManager,
            RuntimeManager,
            Builtins,
            new ApplicationGlobalObjectCollection(() => new object[]
            {
                CreateApplicationObject(),
                CreateSystemObject(),
                CreateClipboardObject()
            }),
            KeyQueue,
            Dispatcher)
            {
                InvokeHelperFactory = new ControlInvokeHelperFactory(Dispatcher)
            };
    }

    /// <summary>
    /// Exposes the protected virtual host creators as an IHostFactory, so overrides in derived
    /// clients are honoured.
    /// </summary>
    private class InternalHostFactory : IHostFactory
    {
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
    /// Registration runs through a callback because it needs RuntimeEnvironment, which may still be
    /// under construction when Builtins is first read.
    /// </summary>
    protected virtual IBuiltins Builtins => m_Builtins ??
        (m_Builtins = new Builtins(() => ApplicationBuiltins.RegisterBuiltins(RuntimeEnvironment, Repository).ToArray()));

    protected virtual ApplicationObject CreateApplicationObject()
    {
        return new ApplicationObject(DisplayManager, HostInstance, Settings, Repository, EventQueue,
            RuntimeEnvironment, LicenseProvider, CreateRpcObject, CreateDbConnectionObject);
    }

    protected virtual SystemObject CreateSystemObject()
    {
        return new SystemObject(DisplayManager, Repository, RuntimeEnvironment, EventQueue, KeyQueue);
    }

    protected virtual ClipboardObject CreateClipboardObject()
    {
        return new ClipboardObject(Clipboard);
    }

    protected virtual RpcObject CreateRpcObject()
    {
        return new RpcObject(CredentialsProvider, ConnectionManager, RuntimeEnvironment, LicenseProvider);
    }

    public virtual DbConnectionObject CreateDbConnectionObject(string name, DBServerType dbServerType, string connectionString)
    {
        return new DbConnectionObject(name, dbServerType, connectionString, DbConnectionFactory, RuntimeEnvironment.Globals);
    }

    public IClipboard Clipboard
    {
        get
        {
            return m_Clipboard ?? (m_Clipboard = CreateClipboard());
        }
    }

    protected virtual DynamicDisplayManager CreateDisplayManager()
    {
        // The OpenAccess host session is only created when the display manager first asks for it.
        return new DynamicDisplayManager(Repository, Settings, ScreenFactory, RuntimeEnvironment, EventQueue, HostInstance,
            new Lazy<IOpenAccessDisplayHostSession>(CreateOpenAccessDisplayHostSession));
    }

    protected IHostSessionSettings HostSessionSettings
    {
        get { return m_HostSessionSettings ?? (m_HostSessionSettings = new InternalHostSessionSettings(Settings)); }
    }

    protected IDisplayHostSession CreateDisplayHostSession()
    {
        return new DisplayHostSession(HostSessionSettings, CommonUserConfiguration, HostFactory);
    }

    protected IOpenAccessDisplayHostSession CreateOpenAccessDisplayHostSession()
    {
        // Jobs and display sessions are passed as factories, so the session creates them when it
        // needs them.
        return new OpenAccessDisplayHostSession(HostSessionSettings, CreateOpenAccessJob, CreateDisplayHostSession);
    }

    /// <summary>
    /// Each property reads Preferences on every access, so preference changes apply to later reads.
    /// </summary>
    private class InternalHostSessionSettings : IHostSessionSettings
    {
        private ISettings Settings { get; }

        public InternalHostSessionSettings(ISettings settings)
        {
            Settings = settings;
        }

        public int IntermediateWait => Settings.Preferences.IntermediateWait;
        public bool SuppressBrowseScreen => Settings.Preferences.SuppressBrowseScreen;
        public TimeSpan? KeepAlive => Settings.Preferences.KeepAlive;
        public int TimeoutRetryLimit => Settings.Preferences.TimeoutRetryLimit;
    }
}
