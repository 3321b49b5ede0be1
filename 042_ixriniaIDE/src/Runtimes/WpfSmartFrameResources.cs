using System;
using ixrinia.License;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.SmartFrame;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;
using ShowScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowScreenEventArgs;
using WindowClosedEventArgs = ixrinia.RuntimeClient.Interfaces.WindowClosedEventArgs;
using ShowHostScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowHostScreenEventArgs;
using IDebugger = ixrinia.Runtime.IDebugger;

namespace ixrinia.IDE.Runtimes
{
    /// <summary>
    /// The SmartFrame hosted inside the IDE for a preview of the solution's SmartFrame page, built as
    /// 015's start builds it: a SmartFrameWindow over its SmartFrameWindowViewModel, whose clients
    /// come from 015's Program.CreateRuntimeViewModel (037's runtime over the IDE's licence provider)
    /// and open the IDE's solution. Its own licence module is not used, so the IDE's licence stays
    /// the one in force. As the runtime client the IDE sees, it passes the window's close on; the
    /// clients are placed and run by the page, so the IDE runs and debugs nothing here.
    /// </summary>
    public class WpfSmartFrameResources : IRuntimeResources, IRuntimeClient
    {
        private readonly SmartFrameWindowViewModel m_ViewModel;

        public WpfSmartFrameResources(ISolution solution, string hostUri)
        {
            var window = new SmartFrameWindow();
            var dispatcher = new ApplicationDispatcher(window.Dispatcher);
            var messageBoxService = new MessageBoxService { OwnerWindow = window };
            var deploymentClientUpdater = new DeploymentClientUpdater(window, urlOrPath => new Squirrel.UpdateManager(urlOrPath), messageBoxService,
                new ModalDialogService(new ViewInitializationService()) { OwnerWindow = window }, DebugSingleton.LoggerFactory, LicenseSingleton.LicenseProvider, dispatcher);
            m_ViewModel = new SmartFrameWindowViewModel(new CommandLineParameters(), DebugSingleton.LoggerFactory,
                new SmartFrameRuntimeSettings(GlobalUserSettings.Instance, "SmartFrame"), deploymentClientUpdater, messageBoxService,
                (commandLineParameters, options) =>
                {
                    commandLineParameters.StartupSolution = solution.SettingsFileName;
                    return ixrinia.SmartFrame.Program.CreateRuntimeViewModel(window, m_ViewModel, commandLineParameters, options, dispatcher);
                })
            {
                FileName = hostUri
            };
            m_ViewModel.WindowClosed += (sender, args) => WindowClosed?.Invoke(this, new WindowClosedEventArgs());
            window.DataContext = m_ViewModel;
            RuntimeWindow = window;
        }

        public IRuntimeClient RuntimeClient => this;

        public IModelessWindowView RuntimeWindow { get; }

        /// <summary>
        /// Nothing is held: each client's container goes when the client closes.
        /// </summary>
        public void Dispose()
        {
        }

        public IDebugger Debugger => null;

        public bool IsDebuggingEnabled { get; set; }

        public bool IsWindowClosed => m_ViewModel.IsWindowClosed;

        public IRuntimeEnvironment RuntimeEnvironment => m_ViewModel.RuntimeEnvironment;

        public bool StepIntoOnLoad { get; set; }

        public string UserRunnable { get; set; }

        public bool CloseWindow() => m_ViewModel.CloseWindow();

        public void Run(string runnable, bool stepInto)
        {
        }

        public void ReloadSettings()
        {
        }

        public void ReloadBreakPoints(string runnable)
        {
        }

        public event EventHandler<RunnableEventArgs> RunnableStarted;

        public event EventHandler<RunnableEventArgs> RunnableFinished;

        public event EventHandler<ShowScreenEventArgs> ShowScreen;

        public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

        public event EventHandler<WindowClosedEventArgs> WindowClosed;
    }
}
