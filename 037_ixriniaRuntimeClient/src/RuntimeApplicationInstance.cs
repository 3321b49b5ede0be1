/*
 * Builds the runtime client's application instance. It supplies the solution, licensing, dialog
 * services, keyboard buffer, key queue, runtime manager and script contexts that the base
 * ApplicationInstance asks for through its Create overrides. The solution is created on first use
 * unless a constructor supplies one, and the repository, breakpoints and settings are all read
 * through it. Dialog services and the keyboard buffer are created once, owned by the given window,
 * and shared by the view models the two factory methods build. Script callbacks run inside the
 * service provider scope that was current when their context was created.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using ixrinia.Utilities.UI;
using ixrinia.WindowsScriptHost;
using ixrinia.Recognition;
using ixrinia.Repository;
using User = ixrinia.Objects.User;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.RuntimeClient.Services;

namespace ixrinia.RuntimeClient
{
    public class RuntimeApplicationInstance : ApplicationInstance
    {
        private ISolution m_Solution;
        private IMessageBoxService m_MessageBoxService;
        private IModalDialogService m_ModalDialogService;
        private IModelessDialogService m_ModelessDialogService;
        private IFileDialogService m_FileDialogService;
        private IKeyboardBuffer m_KeyboardBuffer;

        public System.Windows.Window Window { get; }

        public ISolution Solution
        {
            get
            {
                // The solution is created lazily on first read, so whatever first reads
                // Repository, BreakPoints or InternalSettings triggers it. When the command line
                // names no startup solution, "newlook.ini" is used; for example, the empty default
                // CommandLineParameters falls back to it.
                if (m_Solution == null)
                {
                    var startupSolution = !string.IsNullOrWhiteSpace(CommandLineParameters.StartupSolution)
                        ? CommandLineParameters.StartupSolution : "newlook.ini";
                    
                    m_Solution = new Solution(CommandLineParameters, LicenseProvider, new WindowsUserContext(),  Dispatcher);
                    // The load-error handler is attached only while the settings file is assigned
                    // and resynchronisation is switched on. A repository load failure during those
                    // two steps shows a message and ends the application, while failures after the
                    // handler is removed are not handled here.
                    m_Solution.RepositoryLoadError += OnRepositoryLoadError;
                    m_Solution.SettingsFileName = DataPathResolver.RelativeToAbsolute(startupSolution);
                    m_Solution.Repository.ResynchronisationEnabled = true;
                    m_Solution.RepositoryLoadError -= OnRepositoryLoadError;
                }

                return m_Solution;
            }
            set
            {
                m_Solution = value;
            }
        }

        /// <summary>
        /// Appends the exception text on a new line only when it is non-empty, shows the result
        /// with a stop icon, then shuts down the current WPF application.
        /// </summary>
        private void OnRepositoryLoadError(object sender, RepositoryLoadErrorArgs e)
        {
            var exception = e.LoadException;
            var message = Resources.UIStrings.UnableToLoadRepository;
            if (!string.IsNullOrEmpty(exception.Message))
            {
                message = message + "\n" + exception.Message;
            }

            MessageBoxService.Show(message, Resources.UIStrings.SmartClients, System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Hand);
            System.Windows.Application.Current.Shutdown();
        }

        protected override ILicenseProvider CreateLicenseProvider()
        {
            // Builds the license factory with three creation delegates and immediately creates the
            // runtime product license. The third delegate throws NotSupportedException, so any
            // license kind routed to it is rejected rather than created.
            var provider = new LicenseProvider
            {
                LicenseFactory = new LicenseFactory(Registry,
                    LicenseFactory.CreateProtectionPlusLocalLicense,
                    type => new HostLicense(type),
                    type => { throw new NotSupportedException(); })
            };
            provider.License = provider.LicenseFactory.CreateLicense(ProductType.Runtime);
            return provider;
        }

        /// <summary>
        /// Each dialog service is created on first use with the instance window as owner and is
        /// then cached, so the application object and every view model receive the same instance.
        /// </summary>
        protected IMessageBoxService MessageBoxService => m_MessageBoxService ?? (m_MessageBoxService = new MessageBoxService { OwnerWindow = Window });
        protected IModalDialogService ModalDialogService => m_ModalDialogService ?? (m_ModalDialogService = new ModalDialogService(ViewInitializationService) { OwnerWindow = Window });
        protected IModelessDialogService ModelessDialogService => m_ModelessDialogService ?? (m_ModelessDialogService = new ModelessDialogService(ViewInitializationService) { OwnerWindow = Window });
        protected IFileDialogService FileDialogService => m_FileDialogService ?? (m_FileDialogService = new FileDialogService { OwnerWindow = Window });

        /// <summary>
        /// Defaults to an empty argument list, so the first constructor, which does not set it,
        /// still has parameters if the solution is ever created lazily.
        /// </summary>
        public CommandLineParameters CommandLineParameters { get; } = new CommandLineParameters(new string[0]);
        protected IViewInitializationService ViewInitializationService { get; } = new ViewInitializationService();

        /// <summary>
        /// Supplying a solution here bypasses the lazy creation in the Solution getter unless null
        /// is passed.
        /// </summary>
        public RuntimeApplicationInstance(System.Windows.Window window, ISolution solution, ILicenseProvider licenseProvider, IDispatcher dispatcher)
            : base(ClientType.Runtime)
        {
            Window = window;
            Dispatcher = dispatcher;
            Solution = solution;
            LicenseProvider = licenseProvider;
        }

        public RuntimeApplicationInstance(System.Windows.Window window, CommandLineParameters commandLineParameters, IDispatcher dispatcher)
        {
            Window = window;
            CommandLineParameters = commandLineParameters;
            Dispatcher = dispatcher;
        }

        public override IDispatcher Dispatcher { get; }
        public override SidRepository Repository => Solution.Repository;
        public override IBreakPointCollection BreakPoints => Solution.BreakPoints;
        protected override ISettings InternalSettings => Solution.Settings;

        protected override ICredentialsProvider CreateCredentialsProvider()
        {
            return new CommonCredentialsProvider(CommonUserConfiguration, ModalDialogService);
        }

        protected override ICommonUserConfiguration CreateCommonUserConfiguration()
        {
            return new CommonUserConfiguration(Registry);
        }

        protected override ApplicationObject CreateApplicationObject()
        {
            return new RuntimeApplicationObject(DisplayManager, HostInstance, Settings, Repository,
                EventQueue, RuntimeEnvironment, LicenseProvider, CreateRpcObject, CreateDbConnectionObject, Dispatcher, MessageBoxService, ModalDialogService);
        }

        protected override SystemObject CreateSystemObject()
        {
            // The window's DataContext is read through a delegate on every call, so the system
            // object always sees the current one, and it gets null when that context is not an
            // IRuntimeWindow.
            return new RuntimeSystemObject(() => Window.DataContext as IRuntimeWindow, DisplayManager, Repository, RuntimeEnvironment, EventQueue, KeyQueue);
        }

        protected override IClipboard CreateClipboard()
        {
            return new WindowsClipboard();
        }

        protected IKeyboardBuffer KeyboardBuffer
        {
            // The buffer is created once from the keyboard settings. The same buffer then feeds
            // the key queue and both view model factories.
            get { return m_KeyboardBuffer ?? (m_KeyboardBuffer = new KeyboardBuffer(Settings.Keyboard)); }
        }

        protected override IKeyQueue CreateKeyQueue()
        {
            return new RuntimeKeyQueue(KeyIssuer, KeyboardBuffer);
        }

        protected override RuntimeManager CreateRuntimeManager()
        {
            return new ThreadedRuntimeManager(BreakPoints, Dispatcher, RuntimeContextFactory);
        }

        public RuntimeViewModel CreateRuntimeViewModel(CommandLineParameters commandLineParameters)
        {
            return new RuntimeViewModel(Solution, DisplayManager,
                    RuntimeEnvironment, EventQueue, Clipboard, KeyboardBuffer, commandLineParameters)
                {
                    ModalDialogService = ModalDialogService,
                    ModelessDialogService = ModelessDialogService,
                    MessageBoxService = MessageBoxService,
                    FileDialogService = FileDialogService
                };
        }

        /// <summary>
        /// Uses the same wiring as CreateRuntimeViewModel but produces the window view model. The
        /// parameters may be omitted, in which case null is passed on.
        /// </summary>
        public RuntimeWindowViewModel CreateRuntimeWindowViewModel(CommandLineParameters commandLineParameters = null)
        {
            return new RuntimeWindowViewModel(Solution, DisplayManager,
                    RuntimeEnvironment, EventQueue, Clipboard, KeyboardBuffer, commandLineParameters)
                {
                    ModalDialogService = ModalDialogService,
                    ModelessDialogService = ModelessDialogService,
                    MessageBoxService = MessageBoxService,
                    FileDialogService = FileDialogService
                };
        }

        /// <summary>
        /// Routes execution by thread: when the caller has dispatcher access, the base execution is
        /// handed to Dispatcher.Run; otherwise the base execution runs directly on the calling
        /// thread.
        /// </summary>
        private class ThreadedRuntimeManager : RuntimeManager
        {
            public ThreadedRuntimeManager(IBreakPointCollection breakPointCollection, IDispatcher dispatcher, IRuntimeContextFactory runtimeContextFactory)
                : base(breakPointCollection, dispatcher, runtimeContextFactory) {}

            protected override RuntimeExecuteResult InternalExecute(IRuntimeEnvironment runtimeEnvironment, ixrinia.Repository.Interfaces.IRunnable runnable, string function, object[] args, short wEvent, ExecuteOptions executeOptions)
            {
                if (Dispatcher.CheckAccess())
                {
                    return Dispatcher.Run(() => base.InternalExecute(runtimeEnvironment, runnable, function, args, wEvent, executeOptions));
                }
                
                return base.InternalExecute(runtimeEnvironment, runnable, function, args, wEvent, executeOptions);
            }
        }

        protected override RuntimeContext CreateScriptRuntimeContext(IRuntimeEnvironment runtimeEnvironment, Script script, bool stepInto)
        {
            return new InternalScriptRuntimeContext(runtimeEnvironment, script, stepInto);
        }

        private class InternalScriptRuntimeContext : ScriptRuntimeContext
        {
            /// <summary>
            /// Holds a snapshot of ServiceProvider.Current taken on the thread that builds the
            /// context. Each script callback below pushes it for the duration of the base call, and
            /// the using block pops it again, so breakpoint, start and finish handling resolve
            /// services from that scope whichever thread raises them.
            /// </summary>
            private IServiceProvider CapturedServiceProvider { get; }

            public InternalScriptRuntimeContext(IRuntimeEnvironment runtimeEnvironment, Script script, bool stepInto)
                : base(runtimeEnvironment, script, stepInto)
            {
                CapturedServiceProvider = ServiceProvider.Current;
            }

            protected override void OnScriptBreak(BreakPointInfo nativeBreakPointInfo)
            {
                using (ServiceProvider.Push(CapturedServiceProvider))
                {
                    base.OnScriptBreak(nativeBreakPointInfo);
                }
            }

            protected override void OnScriptStarted()
            {
                using (ServiceProvider.Push(CapturedServiceProvider))
                {
                    base.OnScriptStarted();
                }
            }

            protected override void OnScriptFinished()
            {
                using (ServiceProvider.Push(CapturedServiceProvider))
                {
                    base.OnScriptFinished();
                }
            }
        }
    }
}
