/*
 * Wires the application's services into an Autofac container. Load runs eight virtual registration
 * steps in a fixed order (configuration, logging, licensing, runtime, repository, sessions,
 * communications, application), and a subclass can override any one of them. The product and
 * client types given to the constructor flow into the configuration and licensing submodules. Each
 * session lives in its own child lifetime scope, built by CreateSession, which the session
 * provider receives as a delegate. That scope re-registers the solution, repository and logger
 * factory, so per-scope services resolved inside it bind to that session's solution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Autofac.Features.OwnedInstances;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.License;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.WindowsScriptHost;
using ixrinia.ApplicationContext.Session;
using Objects = ixrinia.Objects;
using Macro = ixrinia.Runtime.Macro;
using ixrinia.RuntimeClient;

namespace ixrinia.ApplicationContext
{
    public class ApplicationModule : Autofac.Module
    {
        /// <summary>
        /// Adapts three container-generated factory funcs to IHostFactory, so callers get a new
        /// host per connection or file path without touching the container. Autofac matches the
        /// single argument of each Func to the host constructor parameter of the same type. The
        /// hosts are registered ExternallyOwned, so the caller, not the scope, must dispose each
        /// one.
        /// </summary>
        private class InternalHostFactory : IHostFactory
        {
            private readonly Func<Connection, ILicenseRemoteHost> m_CreateLicenseRemoteHost;
            private readonly Func<Connection, IHost> m_CreateRemoteHost;
            private readonly Func<String, ILocalHost> m_CreateLocalHost;
            public InternalHostFactory(Func<Connection, ILicenseRemoteHost> createLicenseRemoteHost, Func<Connection, IHost> createRemoteHost, Func<String, ILocalHost> createLocalHost)
            {
                m_CreateLicenseRemoteHost = createLicenseRemoteHost;
                m_CreateRemoteHost = createRemoteHost;
                m_CreateLocalHost = createLocalHost;
            }

            public ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection)
            {
                return m_CreateLicenseRemoteHost(connection);
            }

            public IHost CreateRemoteHost(Connection connection)
            {
                return m_CreateRemoteHost(connection);
            } 
            public ILocalHost CreateLocalHost(string filePath)
            {
                return m_CreateLocalHost(filePath);
            }
        }
        /// <summary>
        /// Set only in the constructor, but virtual: a subclass that overrides the getter supplies
        /// the value that LoadConfiguration and LoadLicensing read, and the constructor argument is
        /// then ignored.
        /// </summary>
        protected virtual ProductType ProductType { get; }
        protected virtual ClientType ClientType { get; }

        /// <summary>
        /// Reads through to ISettings on every get instead of copying values, so a preference
        /// changed after resolution is seen at once. It is registered with the default lifetime, so
        /// each resolve gets a new instance.
        /// </summary>
        private class HostSessionSettings : IHostSessionSettings
        {
            private ISettings Settings { get; }

            public HostSessionSettings(ISettings settings)
            {
                Settings = settings;
            }
            
            public int IntermediateWait
            {
                get { return Settings.Preferences.IntermediateWait; }
            }

            public bool SuppressIntermediateScreen
            {
                get { return Settings.Preferences.SuppressIntermediateScreen; }
            }

            public TimeSpan? KeepAlive
            {
                get { return Settings.Preferences.KeepAlive; }
            }

            public int TimeoutRetryLimit
            {
                get { return Settings.Preferences.TimeoutRetryLimit; }
            }

            public String PrinterSearchPath
            {
                get
                {
                    var iniSettings = Settings as IIniSettings;
                    // Only INI-backed settings with a non-empty file name yield a path, for
                    // example a file "cfg\app.ini" gives "cfg". Any other settings object, or an
                    // empty name, gives an empty string rather than null.
                    return iniSettings != null && !string.IsNullOrEmpty(iniSettings.IniFile) ? Path.GetDirectoryName(iniSettings.IniFile) : string.Empty;
                }
            }
        }
        


        public ApplicationModule(ProductType productType = 0, ClientType clientType = ClientType.Unspecified)
        {
            ProductType = productType;
            ClientType = clientType;
        }


        /// <summary>
        /// The order matters because in Autofac the last registration of a service becomes its
        /// default. IGlobalObjectCollection is registered in LoadRuntime and again in
        /// LoadApplication, so ApplicationGlobalObjectCollection wins only because LoadApplication
        /// runs later.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            LoadConfiguration(builder);
            LoadLogging(builder);
            LoadLicensing(builder);
            LoadRuntime(builder);
            LoadRepository(builder);
            LoadSessions(builder);
            LoadCommunications(builder);
            LoadApplication(builder);
        }

        protected virtual void LoadConfiguration(ContainerBuilder builder)
        {
            builder.RegisterModule(new ConfigurationModule { ClientType = ClientType });
        }

        protected virtual void LoadLogging(ContainerBuilder builder)
        {
            builder.RegisterModule(new UtilitiesModule());
        }

        protected virtual void LoadLicensing(ContainerBuilder builder)
        {
            builder.RegisterModule(new LicenseModule { ProductType = ProductType });
        }

        protected virtual void LoadRuntime(ContainerBuilder builder)
        {
            // No-op singletons, so the repository and printer writers that need a dispatcher or
            // breakpoints always receive one.
            builder.RegisterInstance<IDispatcher>(NullDispatcher.Instance);
            builder.RegisterInstance<IBreakPointCollection>(EmptyBreakPointCollection.Instance);
            builder.RegisterInstance<IBreakPointSource>(EmptyBreakPointSource.Instance);

            // Registered as the concrete ActionManager, which is the type SidRepository's pinned
            // constructor asks for. There is one instance for the whole container.
            builder.Register(CreateActionManager).SingleInstance();
            builder.Register(CreateRuntimeContextFactory)
                .As<IRuntimeContextFactory>()
                .InstancePerLifetimeScope();
            builder.RegisterType<RuntimeManager>()
                .As<IRuntimeManager>()
                .InstancePerLifetimeScope();
            builder.Register(CreateBuiltins)
                .As<IBuiltins>()
                .InstancePerLifetimeScope();
            builder
                .RegisterType<EventQueue>()
                .AsSelf()
                .As<IEventQueue>().InstancePerLifetimeScope();
            builder.RegisterType<GlobalObjectCollection>().As<IGlobalObjectCollection>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// Collects every ActionInfo registered anywhere in the container and registers each with a
        /// new manager. With no ActionInfo registrations the enumerable is empty and the manager
        /// starts with no actions.
        /// </summary>
        private static ActionManager CreateActionManager(IComponentContext c)
        {
            var actionManager = new ActionManager();
            c.Resolve<IEnumerable<ActionInfo>>()
                .ForEach(actionInfo => actionManager.RegisterAction(actionInfo));
            return actionManager;
        }

        private static Builtins CreateBuiltins(IComponentContext c)
        {
            // Only the factories are resolved here. The runtime environment and repository are
            // resolved when Builtins invokes the delegate, not while the Builtins instance is
            // being constructed.
            var runtimeEnvironmentFunc = c.Resolve<Func<IRuntimeEnvironment>>();
            var repositoryFunc = c.Resolve<Func<IRepository>>();
            return new Builtins(() => ApplicationBuiltins.RegisterBuiltins(runtimeEnvironmentFunc(), repositoryFunc()).ToArray());
        }

        /// <summary>
        /// Maps a runnable's type to the delegate that builds its runtime context. Scripts get a
        /// ScriptRuntimeContext and macros get a MacroRuntime. One invoke-helper factory and one
        /// System-category logger are shared by every context this factory creates.
        /// </summary>
        private static RuntimeContextFactory CreateRuntimeContextFactory(IComponentContext c)
        {
            var macroLogger = c.Resolve<ILoggerFactory>().CreateLogger(LogCategory.System);
            var invokeHelperFactory = new Objects.InvokeHelperFactory();
            var runtimeContextCreators = new Dictionary<Type, RuntimeContextCreateDelegate>
                {
                    {typeof (IScript), (runtimeEnvironment, runnable) => new ScriptRuntimeContext(runtimeEnvironment, invokeHelperFactory, (Script)runnable)},
                    {typeof (Macro), (runtimeEnvironment, runnable) => new MacroRuntime(runtimeEnvironment, macroLogger, (Macro)runnable)}
                };
            return new RuntimeContextFactory(runtimeContextCreators);
        }

        protected virtual void LoadRepository(ContainerBuilder builder)
        {
            // UsingConstructor pins the three-argument constructor, so Autofac never picks another
            // overload even when more services become resolvable.
            builder.RegisterType<SidRepository>()
                .AsSelf()
                .As<IRepository>()
                .UsingConstructor(typeof(ActionManager), typeof(IDispatcher), typeof(ILoggerFactory))
                .InstancePerLifetimeScope();
            // Taken from the scope's own IRepository, so the runnable and connection managers
            // always belong to the same repository instance as the rest of that scope.
            builder.Register(c => c.Resolve<IRepository>().RunnableManager)
                .As<IRunnableManager>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<IRepository>().ConnectionManager)
                .As<IConnectionManager>().InstancePerLifetimeScope();
        }

        protected virtual void LoadSessions(ContainerBuilder builder)
        {
            // One provider for the whole container. It receives CreateSession as its session
            // factory, and OnActivated makes it create the startup session as soon as it is first
            // resolved.
            builder.RegisterType<SessionProvider>().As<ISessionProvider>()
                .WithParameter(new TypedParameter(typeof(SessionFactoryDelegate), new SessionFactoryDelegate(CreateSession)))
                .SingleInstance()
                .OnActivated(args => args.Instance.CreateStartupSession());
        }

        private Owned<ISession> CreateSession(ILifetimeScope parentScope, String name, SessionOptions sessionOptions, ClientType clientType, ISolution solution)
        {
            // Resolved from the parent before the child scope exists. Inside the child,
            // ILoggerFactory resolves to the SessionLoggerFactory itself, so the wrapper needs the
            // parent's factory to delegate to.
            var parentLoggerFactory = parentScope.Resolve<ILoggerFactory>();
            // The scope is tagged with the session name, for example "Main" becomes
            // "Session_Main". Per-scope registrations from the parent, such as the runtime
            // environment, display manager and event queue, get fresh instances here that bind to
            // the child's repository.
            var scope = parentScope.BeginLifetimeScope($"Session_{name}", builder => RegisterSessionConfiguration(builder, name, solution, parentLoggerFactory));
            var applicationRuntimeEnvironment = scope.Resolve<IApplicationRuntimeEnvironment>();
            var displayManager = scope.Resolve<DisplayManager>();
            var loggerFactory = scope.Resolve<ILoggerFactory>();
            var recognitionConfiguration = scope.Resolve<RecognitionConfiguration>();
            var eventQueue = scope.Resolve<IEventQueue>();
            var session = new ChildSession(scope, name, eventQueue, applicationRuntimeEnvironment, loggerFactory, displayManager, recognitionConfiguration, sessionOptions);
            // SessionsObject is a container-wide singleton, so every session's globals hold the
            // same instance.
            session.RuntimeEnvironment.Globals.Add(parentScope.Resolve<SessionsObject>());
            // Owned ties the session to its scope, so disposing the Owned wrapper disposes the
            // scope and everything it created.
            return new Owned<ISession>(session, scope);
        }

        /// <summary>
        /// Overrides inside a session scope. The solution and its repository are ExternallyOwned,
        /// so ending the session scope does not dispose objects that belong to the solution.
        /// </summary>
        protected virtual void RegisterSessionConfiguration(ContainerBuilder builder, String name, ISolution solution, ILoggerFactory parentLoggerFactory)
        {
            builder.RegisterInstance(solution).As<ISolution>().ExternallyOwned();
            builder.Register(c => new SessionLoggerFactory(parentLoggerFactory, name)).As<ILoggerFactory>().InstancePerLifetimeScope();
            builder.Register(c => solution.Repository).As<IRepository>().AsSelf().InstancePerLifetimeScope().ExternallyOwned();
            builder.Register(c => solution.Repository.RunnableManager).As<IRunnableManager>().InstancePerLifetimeScope();
            builder.Register(c => solution.Repository.ConnectionManager).As<IConnectionManager>().InstancePerLifetimeScope();
        }

        protected virtual void LoadCommunications(ContainerBuilder builder)
        {
            builder.RegisterType<HostSessionSettings>().As<IHostSessionSettings>();
            
            builder.RegisterType<HttpWebRequestHelperFactory>().As<IHttpWebRequestHelperFactory>().SingleInstance();
            builder.RegisterType<HttpClientWrapper>().As<IHttpClient>();
            builder.RegisterType<OpenAccessWebServices>().As<IOpenAccessWebServices>();
            
            
            builder.RegisterType<DisplayRemoteHost>().As<IHost>().ExternallyOwned();
            // The logger factory is captured from the resolving scope. The returned delegate
            // yields null for device types that CreateHostDataStream does not handle.
            builder.Register((ctx, p) =>
                {
                    var loggerFactory = ctx.Resolve<ILoggerFactory>();
                    return new CreateDataStreamDelegate(
                        (deviceType, client) =>
                            CreateHostDataStream(deviceType, client, loggerFactory));
                })
                .AsSelf()
                .ExternallyOwned();
            builder.Register((ctx, p) =>
                {
                    var loggerFactory = ctx.Resolve<ILoggerFactory>();
                    return new CreateTelnetClientDelegate(
                        (connection, options) => CreateTelnetClient(connection, loggerFactory, options));
                })
                .AsSelf()
                .ExternallyOwned();
            builder.RegisterType<TelnetTcpClient>().As<ITcpClient>().ExternallyOwned();
            builder.RegisterType<OpenAccessLocalHost>().As<ILocalHost>().ExternallyOwned();
            builder.RegisterType<HostLicenseManager>().As<IHostLicenseManager>();
            builder.RegisterType<LicenseAgent>().As<ILicenseRemoteHost>().ExternallyOwned();
            // One factory per scope, so hosts it creates resolve their dependencies from that
            // scope, for example a session's logger factory.
            builder.RegisterType<InternalHostFactory>().As<IHostFactory>().InstancePerLifetimeScope();
            builder.RegisterType<DisplayHostSession>().As<IDisplayHostSession>().ExternallyOwned();
            // A single cache is shared by all sessions.
            builder.RegisterType<OpenAccessCache>().SingleInstance();
            builder.RegisterType<OpenAccessJob>().As<IOpenAccessJob>();
            builder.RegisterType<PrinterSession>().As<IPrinterHostSession>().InstancePerLifetimeScope();
            // Fills only the constructor parameter whose type is CreateSCSWriterDelegate. Other
            // parameters are resolved normally.
            builder.RegisterType<SCSPrinterRemoteHost>().AsSelf()
                .WithParameter(new ResolvedParameter(
                    (pi, ctx)=> pi.ParameterType==typeof(CreateSCSWriterDelegate),
                    (pi, ctx) => ResolveCreateScsWriterDelegate(pi, ctx)));

            // Each call of the supplied delegate opens a new Win32Printer for the given printer
            // name.
            builder.RegisterType<HPTPrinterRemoteHost>().AsSelf()
                .WithParameter(new ResolvedParameter(
                    (pi, ctx) => pi.ParameterType == typeof(CreateLocalPrinterrDelegate),
                    (pi, ctx) => new CreateLocalPrinterrDelegate(printerName =>new Win32Printer(printerName))));
            
            
        }

        private static CreateSCSWriterDelegate ResolveCreateScsWriterDelegate(ParameterInfo pi, IComponentContext ctx)
        {
            // The ctx passed to a resolve callback is only valid during that resolve. Resolving
            // IComponentContext gives a context the closure can keep and use on later calls.
            var componentContext = ctx.Resolve<IComponentContext>();
            return (type, connection) =>
            {
                var loggerFactory = componentContext.Resolve<ILoggerFactory>();
                // The logger factory and dispatcher are resolved on each call, not once. A printer
                // or PDF writer also gets the dispatcher, while a text writer does not. Any other
                // SCSType throws ArgumentOutOfRangeException.
                switch (type)
                {
                    case SCSType.Printer:
                        return new SCSPrinterWriter(loggerFactory, connection, componentContext.Resolve<IDispatcher>());
                    case SCSType.Text:
                        return new SCSTextWriter(loggerFactory, connection);
                    case SCSType.PDF:
                        return new SCSPdfWriter(loggerFactory, connection, componentContext.Resolve<IDispatcher>());
                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }
            };
        }

        /// <summary>
        /// A 5250 device gets its stream from HostDataStreamFactory and a 3270 device gets an
        /// IBM3270DataStream. Any other device type returns null, which callers must handle.
        /// </summary>
        private static HostDataStream CreateHostDataStream(ConnectionDevices deviceType, ITelnetClient client, ILoggerFactory loggerFactory)
        {
            switch (deviceType)
            {
                case ConnectionDevices.Ip5250:
                    return HostDataStreamFactory.Create(client, loggerFactory);
                case ConnectionDevices.Ip3270:
                    return new IBM3270DataStream(client, loggerFactory);
            }
            return null;
        }

        /// <summary>
        /// Both telnet connection types share one TelnetClient implementation. Every other
        /// connection type returns null.
        /// </summary>
        protected static ITelnetClient CreateTelnetClient(Connection connection, ILoggerFactory loggerFactory, TelnetClientOptions options)
        {
            switch (connection.ConnectionType)
            {
                case ConnectionTypes.TelnetTcpIp5250:
                case ConnectionTypes.TelnetTcpIp3270:
                    return new TelnetClient(connection, loggerFactory, options);
            }

            return null;
        }

        protected virtual void LoadApplication(ContainerBuilder builder)
        {
            builder.RegisterType<InMemoryClipboard>().As<IClipboard>().InstancePerLifetimeScope();
            // The parameter typed ITransactionRules and named transactionRules gets the current
            // scope's repository transactions. Renaming that constructor parameter would stop the
            // match. Each resolve creates a new player.
            builder.RegisterType<TransactionPlayer>()
                .WithParameter(new ResolvedParameter((pi, ctx) => pi.ParameterType == typeof(ITransactionRules) && pi.Name == "transactionRules", (pi, ctx) => ctx.Resolve<IRepository>().Transactions))
                .As<ITransactionPlayer>();
            // The App object plays transactions through this delegate, one new player each time.
            builder.Register(c =>
            {
                var componentContext = c.Resolve<IComponentContext>();
                return new CreateTransactionPlayerDelegate(() => componentContext.Resolve<ITransactionPlayer>());
            }).AsSelf();
            builder.RegisterType<FtpObject>().AsSelf().ExternallyOwned();
            builder.RegisterType<RpcObject>().AsSelf().ExternallyOwned();
            builder.RegisterType<ApplicationObject>().As<IApplicationObject>().InstancePerLifetimeScope().ExternallyOwned();
            builder.RegisterType<SystemObject>().AsSelf().InstancePerLifetimeScope().ExternallyOwned();
            builder.RegisterType<ClipboardObject>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<HttpObject>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<SessionsObject>().AsSelf().SingleInstance();
            // Objects are supplied as funcs, so each global is resolved only when it is first
            // requested. The list order is App, System, Clipboard, then Http.
            builder.Register(context =>
            {
                var componentContext = context.Resolve<IComponentContext>();
                return new ApplicationGlobalObjectCollection(new List<Func<Object>>
                    {
                        () => componentContext.Resolve<IApplicationObject>(), 
                        () => componentContext.Resolve<SystemObject>(), 
                        () => componentContext.Resolve<ClipboardObject>(),
                        ()=> componentContext.Resolve<HttpObject>(),
                    }.ToArray());
            }).As<IGlobalObjectCollection>().InstancePerLifetimeScope();
            builder.RegisterType<ApplicationRuntimeEnvironment>().As<IApplicationRuntimeEnvironment>()
                .As<IRuntimeEnvironment>().InstancePerLifetimeScope();
            builder.RegisterType<DesignTimeRuntimeEnvironment>().AsSelf().ExternallyOwned();
            // Design-mode screens get a new DesignTimeRuntimeEnvironment built with that screen as
            // its IScreen, and the caller must dispose it. Every other screen gets the scope's
            // shared runtime environment, the same instance on each call within that scope.
            builder.Register((c, p) =>
            {
                var context = c.Resolve<IComponentContext>();
                var runtimeEnvironmentFunc = c.Resolve<Func<IRuntimeEnvironment>>();
                return new CreateRuntimeEnvironmentDelegate(screen =>
                {
                    if (screen.IsDesignMode)
                        return context.Resolve<DesignTimeRuntimeEnvironment>(new TypedParameter(typeof(IScreen), screen));
                    return runtimeEnvironmentFunc();
                });
            });
            builder.RegisterType<DdmDatabaseConnectionV2>().AsSelf().ExternallyOwned();
            // The managed DDM connection opens its socket through this callback.
            builder.Register(c =>
            {
                var componentContext = c.Resolve<IComponentContext>();
                return new as400recio.CreateTcpClientDelegate(() => componentContext.Resolve<ITcpClient>());
            }).AsSelf();
            builder.Register(c =>
            {
                var loggerFactory = c.Resolve<ILoggerFactory>();
                CreateDbConnectionDelegate adoDbDelegate = connectionString => AdoDbConnection.Create(connectionString, loggerFactory);
                // The older native DDM connection is not built; the managed one serves DDM whatever Features.UseManagedDdm says.
                var createDdmConnection = c.Resolve<Func<String, DdmDatabaseConnectionV2>>();
                // The generated func passes the connection string to DdmDatabaseConnectionV2's
                // string parameter and returns a new, externally owned connection on each call.
                var ddmDelegate = (CreateDbConnectionDelegate) (connectionString => createDdmConnection(connectionString));
                // Only the ADO and DDM server types have connection delegates registered here.
                return new DbConnectionFactory(loggerFactory, new Dictionary<DBServerType, CreateDbConnectionDelegate>
                {
                    {DBServerType.ADO, adoDbDelegate }, {DBServerType.DDM, ddmDelegate}
                });
            }).As<IDbConnectionFactory>().InstancePerLifetimeScope();
            builder.RegisterType<DbConnectionObject>().AsSelf().ExternallyOwned();
            builder.Register(c =>
            {
                var componentContext = c.Resolve<IComponentContext>();
                // NamedParameter matches by constructor parameter name, so DbConnectionObject's
                // parameters must stay named name, type and connectionString, or resolution fails
                // at run time.
                return new CreateDbConnectionObjectDelegate((name, type, connectionString) => componentContext.Resolve<DbConnectionObject>(new NamedParameter("name", name), new NamedParameter("type", type), new NamedParameter("connectionString", connectionString)));
            }).AsSelf();
            builder.RegisterType<DbNavigator>().AsSelf().ExternallyOwned();
            builder.RegisterType<FieldFactory>().As<IFieldFactory>().InstancePerLifetimeScope();
            builder.RegisterType<Screen>().AsSelf().As<IScreen>().ExternallyOwned();
            builder.RegisterType<ScreenFactory>().As<IScreenFactory>().InstancePerLifetimeScope();
            // One layout manager is shared across all sessions.
            builder.RegisterType<LayoutManager>().AsSelf().SingleInstance();
            builder.RegisterType<OpenAccessDisplayHostSession>().As<IOpenAccessDisplayHostSession>().ExternallyOwned();
            // One per scope, so each session scope gets its own display manager, which
            // CreateSession resolves and hands to the session.
            builder.RegisterType<DisplayManager>().AsSelf().As<IDisplayManager>().AsSelf().InstancePerLifetimeScope();
        }
    }
}
