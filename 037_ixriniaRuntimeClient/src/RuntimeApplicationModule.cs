/*
 * Builds the Autofac container setup for the runtime client, adding runtime-specific services on
 * top of the base application module. Load registers the solution, dialog services, keyboard
 * handling, session view models and product features. The other overrides add runtime,
 * communications, configuration, logging, per-session and per-application registrations. A nested
 * manager runs scripts on a separate STA thread while the calling dispatcher thread keeps pumping
 * messages. The window, dispatcher, license provider and logger factory are supplied by the
 * constructor and shared across these registrations.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Features.Scanning;
using ixrinia.Actions;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.RuntimeClient.Services;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.Platform;
using ixrinia.Utilities.UI;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Autofac module for the Runtime application.
    /// </summary>
    public class RuntimeApplicationModule : ApplicationModule
    {

        private IDispatcher Dispatcher { get; }
        /// <summary>
        /// Assigned as OwnerWindow on every dialog and message box service registered here, both
        /// the root singletons and the per-session ones.
        /// </summary>
        protected Window Window { get; }
        /// <summary>
        /// Null when the three-argument constructor is used, in which case Load registers no
        /// license provider and no remote host replacement.
        /// </summary>
        private ILicenseProvider LicenseProvider { get; }
        /// <summary>
        /// Null when the three-argument constructor is used, in which case LoadLogging adds nothing
        /// beyond the base registrations.
        /// </summary>
        private ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Passed as a typed parameter to InteractiveCredentialsProvider in Load.
        /// </summary>
        protected override ProductType ProductType => ProductType.RUNTIME;
        /// <summary>
        /// Copied onto each RuntimeRecognitionConfiguration when it is activated.
        /// </summary>
        protected override ClientType ClientType => ClientType.Runtime;

        /// <summary>
        /// Both constructors replace this default instance with the one the caller passes in, and
        /// Load registers that instance.
        /// </summary>
        private CommandLineParameters CommandLineParameters { get; } = new CommandLineParameters();

        /// <summary>
        /// The callback invoked when <see cref="SessionAwareViewInitializationService"/> cannot resolve
        /// a <see cref="SessionConfiguration"/> that we need to load a view in a session.
        /// </summary>
        public Action<string> SessionConfigurationCallback { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeApplicationModule"/> class.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="commandLineParameters"></param>
        /// <param name="licenseProvider"></param>
        /// <param name="loggerFactory"></param>
        /// <param name="dispatcher"></param>
        public RuntimeApplicationModule(Window window, CommandLineParameters commandLineParameters, ILicenseProvider licenseProvider, ILoggerFactory loggerFactory, IDispatcher dispatcher) : base(default(ProductType), (ClientType)(-1))
        {
            Window = window;
            Dispatcher = dispatcher;
            CommandLineParameters = commandLineParameters;
            LicenseProvider = licenseProvider;
            LoggerFactory = loggerFactory;
        }

        /// <summary>
        /// This constructor will be removed after the <see cref="ILicenseProvider"/> is resolved outside of a module.
        /// A second constructor was created to avoid breaking other implementations.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="commandLineParameters"></param>
        /// <param name="dispatcher"></param>
        public RuntimeApplicationModule(Window window, CommandLineParameters commandLineParameters, IDispatcher dispatcher) : base(default(ProductType), (ClientType)(-1))
        {
            // LicenseProvider and LoggerFactory stay null here, so the license and logger-factory
            // registrations in Load and LoadLogging are skipped.
            Window = window;
            CommandLineParameters = commandLineParameters;
            Dispatcher = dispatcher;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Base registrations come first so that, with Autofac's last-registration-wins rule,
            // the runtime registrations below override any base ones for the same service.
            base.Load(builder);
            builder.RegisterModule<ActionsModule>();

            builder.RegisterInstance(CommandLineParameters);

            builder.RegisterInstance(Dispatcher).As<IDispatcher>();

            if (LicenseProvider != null)
            {
                // Returns the provider passed to the constructor rather than constructing a new
                // one.
                builder.Register(c => LicenseProvider).AsSelf().SingleInstance();
                if (LicenseProvider.License is DeveloperHostLicense)
                {
                    // With a developer host license, ILicenseRemoteHost resolves to
                    // NullLicenseRemoteHost instead of any earlier registration.
                    builder.RegisterType<NullLicenseRemoteHost>().As<ILicenseRemoteHost>();
                }
            }

            builder.RegisterType<ViewInitializationService>().As<IViewInitializationService>().SingleInstance();
            builder.Register(c => new MessageBoxService { OwnerWindow = Window }).As<IMessageBoxService>().SingleInstance();
            // Root-level dialog services use the root IViewInitializationService;
            // RegisterSessionConfiguration re-registers them per session so they use the
            // session-aware one.
            builder.Register(c => new ModalDialogService(c.Resolve<IViewInitializationService>()) { OwnerWindow = Window })
                .As<IModalDialogService>().SingleInstance();
            builder.Register(c => new ModelessDialogService(c.Resolve<IViewInitializationService>()) { OwnerWindow = Window })
                .As<IModelessDialogService>().SingleInstance();
            builder.Register(c => new FileDialogService { OwnerWindow = Window })
                .As<IFileDialogService>().SingleInstance();
            // The typed parameter supplies this module's ProductType (RUNTIME) to the provider's
            // constructor, and each lifetime scope gets its own provider.
            builder.RegisterType<InteractiveCredentialsProvider>()
                .As<ICredentialsProvider>().WithParameter(new TypedParameter(typeof(ProductType), ProductType))
                .InstancePerLifetimeScope();

            builder.RegisterType<InteractiveHostLicenseInfoProvider>().As<IHostLicenseInfoProvider>().SingleInstance();

            // One shared solution backs both IRuntimeSolution and ISolution, and OnActivating
            // loads it before any consumer receives it.
            builder.RegisterType<RuntimeSolution>()
                .As<IRuntimeSolution>().As<ISolution>()
                .SingleInstance()
                .OnActivating(args => OnRuntimeSolutionActivating(args));
            builder.RegisterType<WindowsUserContext>().As<IUserContext>().SingleInstance();
            builder.RegisterType<CommonUserConfiguration>().As<ICommonUserConfiguration>().SingleInstance();
            builder.RegisterInstance(new RuntimePrintService()).AsImplementedInterfaces();

            // These services are taken from the singleton solution's properties; ExternallyOwned
            // stops the container from disposing them when a scope or the container is disposed.
            builder.Register(c => c.Resolve<IRuntimeSolution>().Repository)
                .As<IRepository>()
                .AsSelf()
                .ExternallyOwned();
            builder.Register(c => c.Resolve<IRuntimeSolution>().BreakPoints)
                .As<IBreakPointCollection>()
                .ExternallyOwned();
            builder.Register(c => c.Resolve<IRuntimeSolution>().Settings)
                .As<ISettings>()
                .ExternallyOwned();
            builder.Register(c => c.Resolve<IRuntimeSolution>().UserSettings)
                .As<IUserSettings>()
                .ExternallyOwned();
            builder.Register(c => c.Resolve<IRuntimeSolution>().Settings.Keyboard)
                .As<IKeyboardSettings>()
                .ExternallyOwned();
            builder.Register(c => new KeyboardListener())
                .As<IKeyboardListener>()
                .SingleInstance();
            builder.RegisterType<KeyboardBuffer>()
                .As<IKeyboardBuffer>()
                .SingleInstance();
            builder.RegisterType<WindowsKeyIssuer>()
                .As<IWindowsKeyIssuer>()
                .SingleInstance();

            // One SessionViewModel per lifetime scope, so each session scope has its own view
            // model, which FtpObject activation and the runtime control delegate resolve.
            builder.RegisterType<SessionViewModel>().AsSelf()
                .As<IRuntimeClient>() // for backward compatibility. Don't expand usage of this reference into other projects
                .InstancePerLifetimeScope();

            // register all features that are assignable to the runtime
            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                .Where(type => typeof(IProductFeature).IsAssignableFrom(type))
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RuntimeWindowViewModel>().AsSelf().As<IRuntimeWindow>().SingleInstance();
            // The runtime window view model is shared, while each lifetime scope gets its own
            // shell.
            builder.RegisterType<MultiSessionViewModel>().AsSelf().As<IRuntimeShell>().InstancePerLifetimeScope();
            // Each runtime control is resolved from the session's own lifetime scope, so
            // per-session registrations apply. The session, message popup and the shell's menus are
            // passed as typed parameters.
            builder.Register<CreateRuntimeControlDelegate>(c => (parameters, session, messagePopup, menus) =>
                ((IComponentContext)session.LifetimeScope).Resolve<SessionViewModel>(
                    new TypedParameter(typeof(ISession), session),
                    new TypedParameter(typeof(IMessagePopup), messagePopup),
                    new TypedParameter(typeof(IRuntimeMenusViewModel), menus)));
        }

        protected override void LoadRuntime(ContainerBuilder builder)
        {
            base.LoadRuntime(builder);

            // Break points come from RegistryBreakPointSource, and ThreadedRuntimeManager (nested
            // below) takes over script execution.
            builder.RegisterType<RegistryBreakPointSource>().As<IBreakPointSource>().SingleInstance();
            builder.RegisterType<ThreadedRuntimeManager>().As<IRuntimeManager>().SingleInstance();

        }

        protected override void LoadCommunications(ContainerBuilder builder)
        {
            base.LoadCommunications(builder);

            builder.RegisterType<Services.HttpWebRequestHelperFactory>().As<IHttpWebRequestHelperFactory>().SingleInstance();

            // The logger factory and command-line parameters are resolved once, when the delegate
            // is built, and captured for every later call.
            builder.Register((c, p) =>
            {
                var loggerFactory = c.Resolve<ILoggerFactory>();
                var commandLineParameters = c.Resolve<CommandLineParameters>();
                return new CreateTelnetClientDelegate((connection, options) =>
                {
                    // Each call builds a new client for the given connection and copies the
                    // NoTelnetEnvVar3270 flag from the command line onto it.
                    var telnetClient = CreateTelnetClient(connection, loggerFactory, options);
                    telnetClient.NoTelnetEnvVar3270 = commandLineParameters.NoTelnetEnvVar3270;
                    return telnetClient;
                });
            }).AsSelf().ExternallyOwned();
        }

        protected override void LoadConfiguration(ContainerBuilder builder)
        {
            base.LoadConfiguration(builder);

            // Each lifetime scope gets its own configuration, and OnActivated stamps it with this
            // module's ClientType and the EditEverythingInEmulator command-line flag, which
            // becomes IsSuperEmulatorMode.
            builder.RegisterType<RuntimeRecognitionConfiguration>()
               .As<RecognitionConfiguration>()
               .OnActivated(args =>
               {
                   var commandLineParameters = args.Context.Resolve<CommandLineParameters>();
                   args.Instance.ClientType = ClientType;
                   args.Instance.IsSuperEmulatorMode = commandLineParameters.EditEverythingInEmulator;
               })
               .InstancePerLifetimeScope();
        }

        protected override void LoadLogging(ContainerBuilder builder)
        {
            base.LoadLogging(builder);

            if (LoggerFactory != null)
            {
                // ExternallyOwned leaves disposal of the caller-supplied factory to the caller,
                // not to the container.
                builder.RegisterInstance(LoggerFactory).As<ILoggerFactory>().ExternallyOwned();
            }
        }

        protected override void RegisterSessionConfiguration(ContainerBuilder builder, string name, ISolution solution, ILoggerFactory parentLoggerFactory)
        {
            base.RegisterSessionConfiguration(builder, name, solution, parentLoggerFactory);

            // When a callback is set, it is invoked with the session's name. The session-aware
            // services below are registered either way.
            if (SessionConfigurationCallback != null)
            {
                SessionConfigurationCallback.Invoke(name);
            }

            // The session name is passed as the string constructor argument, so view
            // initialization and message boxes are tied to this session.
            builder.RegisterType<SessionAwareViewInitializationService>().As<IViewInitializationService>()
                .WithParameter(new TypedParameter(typeof(string), name))
                .InstancePerLifetimeScope();

            // Registered in the session's builder after the session-aware view service, so these
            // dialog services resolve that service rather than the root one.
            builder.Register(c => new ModalDialogService(c.Resolve<IViewInitializationService>()) { OwnerWindow = Window })
                .As<IModalDialogService>().InstancePerLifetimeScope();
            builder.Register(c => new ModelessDialogService(c.Resolve<IViewInitializationService>()) { OwnerWindow = Window })
                .As<IModelessDialogService>().InstancePerLifetimeScope();
            builder.RegisterType<SessionAwareMessageBoxService>().As<IMessageBoxService>()
                .WithParameter(new TypedParameter(typeof(string), name))
                .WithProperty(nameof(IMessageBoxService.OwnerWindow), Window)
                .InstancePerLifetimeScope();
        }

        protected override void LoadApplication(ContainerBuilder builder)
        {
            base.LoadApplication(builder);

            // The same per-scope instance is returned for IDisplayManager, DisplayManager and
            // RuntimeDisplayManager.
            builder.RegisterType<RuntimeDisplayManager>()
                .As<IDisplayManager>()
                .As<DisplayManager>()
                .AsSelf()
                .InstancePerLifetimeScope();

            // The ResolvedParameter matches only a constructor parameter of type IHostSession
            // named printerSession and fills it with a PrinterSession. Renaming that parameter
            // would stop the match, and all other parameters are resolved normally.
            builder.RegisterType<RuntimeApplicationObject>()
                .As<IApplicationObject>()
                .WithParameter(new ResolvedParameter(
                    (pi, ctx) => pi.ParameterType == typeof(IHostSession) && pi.Name == "printerSession",
                    (pi, ctx) => ctx.Resolve<PrinterSession>()
                ))
                .InstancePerLifetimeScope();

            builder.RegisterType<RuntimeSystemObject>()
                .As<SystemObject>()
                .InstancePerLifetimeScope();

            // Script keys without wait go through the session's keyboard buffer, behind the keys
            // the user typed.
            builder.RegisterType<KeyIssuer>().As<ApplicationContext.IKeyIssuer>().InstancePerLifetimeScope();
            // One key queue per lifetime scope, alongside the scope's KeyIssuer.
            builder.RegisterType<RuntimeKeyQueue>().As<IKeyQueue>().InstancePerLifetimeScope();

            // Every resolution returns the shared WindowsClipboard.Default instance.
            builder.Register(c => WindowsClipboard.Default)
                .As<IClipboard>()
                .InstancePerLifetimeScope();

            // A new FtpObject is created per resolution and is not disposed by the container.
            builder.RegisterType<FtpObject>()
                .AsSelf()
                .ExternallyOwned()
                .OnActivated(
                    arg =>
                    {
                        // Resolves the SessionViewModel of the scope doing the resolving, so FTP
                        // notifications and certificate checks reach that session's view model.
                        var vm = arg.Context.Resolve<SessionViewModel>();
                        arg.Instance.FtpNotifyEvent += vm.OnFtpNotifyEvent;
                        arg.Instance.VerifyCertificate += vm.OnFtpVerifyCertificate;
                    });
        }

        /// <summary>
        /// Runs while the singleton solution is being activated, so the solution is loaded once,
        /// before anything that depends on it uses it.
        /// </summary>
        private static void OnRuntimeSolutionActivating(IActivatingEventArgs<RuntimeSolution> args)
        {
            var solution = args.Instance;
            var commandLineParameters = args.Context.Resolve<CommandLineParameters>();

            // A null, empty or whitespace StartupSolution falls back to "newlook.ini"; for
            // example, "  " becomes "newlook.ini", which is then converted to an absolute path
            // under the data path.
            var startupIni = string.IsNullOrWhiteSpace(commandLineParameters.StartupSolution)
                                 ? "newlook.ini"
                                 : commandLineParameters.StartupSolution;
            solution.Load(DataPathResolver.RelativeToAbsolute(startupIni));
        }

        /// <summary>
        /// Wraps script execution so that calls arriving on the dispatcher thread run on a worker
        /// thread while the dispatcher keeps processing messages.
        /// </summary>
        private class ThreadedRuntimeManager : RuntimeManager
        {
            int? m_ThreadId;

            public ThreadedRuntimeManager(IBreakPointSource breakPoints,
                                          IRuntimeContextFactory runtimeContextFactory,
                                          IDispatcher dispatcher,
                                          ILoggerFactory loggerFactory)
                : base(runtimeContextFactory, breakPoints, dispatcher, loggerFactory)
            {
            }

            /// <summary>
            /// Picks one of three routes from the runnable type, the calling thread and whether
            /// debugging is enabled.
            /// </summary>
            protected override RuntimeManager.RuntimeExecuteResult InternalExecuteRuntimeContext(RuntimeContext runtimeContext,
                                                                                                               string function,
                                                                                                               object[] args,
                                                                                                               EventId? @event,
                                                                                                               ExecuteOptions executeOptions)
            {
                // Running a Macro on the dispatcher thread doesn't have to use a different thread because the dispatcher should
                // still be responsive during such execution.
                if (runtimeContext.Runnable is Macro && Dispatcher.CheckAccess() && !IsDebuggingEnabled)
                {
                    return base.InternalExecuteRuntimeContext(runtimeContext, function, args, @event, executeOptions);
                }

                // Any other call made on the dispatcher thread runs on a new worker thread.
                if (Dispatcher.CheckAccess())
                {
                    var dispatcherFrame = new DispatcherFrame();
                    var thread = new ThreadWorker(dispatcherFrame,
                                                  base.InternalExecuteRuntimeContext,
                                                  runtimeContext,
                                                  function,
                                                  args,
                                                  @event,
                                                  executeOptions);

                    var t = new Thread(thread.Execute);
                    // STA is set before Start, since apartment state must be fixed before the
                    // thread runs, so code that needs a single-threaded apartment, such as WPF or
                    // COM objects, can run on the worker.
                    t.SetApartmentState(ApartmentState.STA);

                    t.Start();
                    m_ThreadId = t.ManagedThreadId;
                    // Runs a nested message loop on the calling thread until the worker sets the
                    // frame's Continue to false in its finally block, keeping the UI responsive
                    // during execution.
                    System.Windows.Threading.Dispatcher.PushFrame(dispatcherFrame);
                    // The frame ends only once the worker finishes, so Join returns promptly and
                    // makes the worker's Result and exception visible to this thread.
                    t.Join();

                    // A nested frame also ends when dispatcher shutdown starts, so the run is
                    // reported as cancelled instead of returning a result.
                    if (System.Windows.Threading.Dispatcher.CurrentDispatcher.HasShutdownStarted)
                    {
                        throw new OperationCanceledException();
                    }

                    // Rethrows a worker exception on this thread with its original stack trace; if
                    // there is none, the worker's result is returned.
                    thread.ExceptionDispatchInfo?.Throw();

                    return thread.Result;
                }

                // Everything else
                return base.InternalExecuteRuntimeContext(runtimeContext, function, args, @event, executeOptions);
            }

            /// <summary>
            /// Carries the execution arguments to the worker thread and brings back either the
            /// result or the captured exception.
            /// </summary>
            private class ThreadWorker
            {
                private readonly ExecuteRuntimeContextDelegate m_ExecuteDelegate;
                private readonly RuntimeContext m_RuntimeContext;
                private readonly string m_Function;
                private readonly object[] m_Args;
                private readonly EventId? m_Event;
                private readonly ExecuteOptions m_ExecuteOptions;
                private readonly DispatcherFrame m_DispatcherFrame;

                public ThreadWorker(DispatcherFrame dispatcherFrame,
                                    ExecuteRuntimeContextDelegate executeDelegate,
                                    RuntimeContext runtimeContext,
                                    string function,
                                    object[] args,
                                    EventId? @event,
                                    ExecuteOptions executeOptions)
                {
                    m_DispatcherFrame = dispatcherFrame;
                    m_ExecuteDelegate = executeDelegate;
                    m_RuntimeContext = runtimeContext;
                    m_Function = function;
                    m_Args = args;
                    m_ExecuteOptions = executeOptions;
                    m_Event = @event;
                }

                public void Execute()
                {
                    try
                    {
                        // Runs the base manager's execution logic, which was passed in as the
                        // delegate.
                        Result = m_ExecuteDelegate(m_RuntimeContext, m_Function, m_Args, m_Event, m_ExecuteOptions);
                    }
                    catch (Exception e)
                    {
                        // The exception is captured rather than thrown so the caller can rethrow
                        // it on its own thread.
                        ExceptionDispatchInfo = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        // Set in finally so the caller's nested frame always ends, whether
                        // execution succeeded or threw.
                        m_DispatcherFrame.Continue = false;
                    }
                }

                public ExceptionDispatchInfo ExceptionDispatchInfo { get; private set; }
                public RuntimeExecuteResult Result { get; private set; }
            }

            /// <summary>
            /// Matches the signature of the base InternalExecuteRuntimeContext so that method can
            /// be handed to ThreadWorker.
            /// </summary>
            private delegate RuntimeManager.RuntimeExecuteResult ExecuteRuntimeContextDelegate(RuntimeContext runtimeContext,
                                                                                     string function,
                                                                                     object[] args,
                                                                                     EventId? @event,
                                                                                     ExecuteOptions executeOptions);
        }
    }
}
