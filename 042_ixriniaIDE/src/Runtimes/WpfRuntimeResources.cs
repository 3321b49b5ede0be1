using System;
using System.Linq;
using Autofac;
using ixrinia.License;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;
using ShowScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowScreenEventArgs;
using WindowClosedEventArgs = ixrinia.RuntimeClient.Interfaces.WindowClosedEventArgs;
using ShowHostScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowHostScreenEventArgs;
using FormViewMode = ixrinia.RuntimeClient.Interfaces.FormViewMode;
using IDebugger = ixrinia.Runtime.IDebugger;

namespace ixrinia.IDE.Runtimes
{
    /// <summary>
    /// The in-process WPF runtime for the solution, built as the client start (039) and the
    /// SmartFrame (015) build it: one Autofac container over 037's RuntimeApplicationModule (with the
    /// IDE's licence provider) that opens the solution's settings file, a RuntimeWindow over its
    /// RuntimeWindowViewModel, and the MultiSessionViewModel behind it. 037's view models speak the
    /// older session API, so this class is the runtime client the IDE debugs through: it passes the
    /// calls on, raises WindowClosed when the window view model closes, and splits the session's
    /// ShowScreen into ShowScreen and ShowHostScreen. Breakpoints need no passing: the runtime reads
    /// them from the registry store the IDE's breakpoint collection writes to.
    /// </summary>
    public class WpfRuntimeResources : IRuntimeResources, IRuntimeClient
    {
        private readonly IContainer m_Container;
        private readonly RuntimeWindowViewModel m_WindowViewModel;
        private readonly MultiSessionViewModel m_Client;

        public WpfRuntimeResources(ISolution solution)
        {
            var window = new RuntimeWindow();
            var builder = new ContainerBuilder();
            builder.RegisterModule(new RuntimeApplicationModule(window, new CommandLineParameters { StartupSolution = solution.SettingsFileName },
                LicenseSingleton.LicenseProvider, DebugSingleton.LoggerFactory, new ApplicationDispatcher(window.Dispatcher)));
            m_Container = builder.Build();

            m_Client = m_Container.Resolve<MultiSessionViewModel>();
            m_WindowViewModel = m_Container.Resolve<RuntimeWindowViewModel>();
            m_WindowViewModel.WindowClosed += (sender, args) => WindowClosed?.Invoke(this, new WindowClosedEventArgs());
            m_Client.ShowScreen += (sender, args) =>
            {
                if (args.HostScreenData != null)
                {
                    ShowHostScreen?.Invoke(sender, new ShowHostScreenEventArgs(args.HostScreenData, args.Overrides, (FormViewMode)args.Mode));
                }
                else
                {
                    ShowScreen?.Invoke(sender, new ShowScreenEventArgs(args.Overrides.LastOrDefault(), (FormViewMode)args.Mode));
                }
            };
            window.DataContext = m_WindowViewModel;
            RuntimeWindow = window;
        }

        public IRuntimeClient RuntimeClient => this;

        public IModelessWindowView RuntimeWindow { get; }

        public void Dispose()
        {
            m_Container.Dispose();
        }

        public IDebugger Debugger => m_Client.Debugger;

        public bool IsDebuggingEnabled
        {
            get => m_Client.IsDebuggingEnabled;
            set => m_Client.IsDebuggingEnabled = value;
        }

        public bool IsWindowClosed => m_WindowViewModel.IsWindowClosed;

        public IRuntimeEnvironment RuntimeEnvironment => m_Client.RuntimeEnvironment;

        public bool StepIntoOnLoad
        {
            get => m_Client.StepIntoOnLoad;
            set => m_Client.StepIntoOnLoad = value;
        }

        public string UserRunnable
        {
            get => m_Client.UserRunnable;
            set => m_Client.UserRunnable = value;
        }

        public bool CloseWindow() => m_WindowViewModel.CloseWindow();

        public void Run(string runnable, bool stepInto) => m_Client.Run(runnable, stepInto);

        public void ReloadSettings() => m_Client.ReloadSettings();

        /// <summary>
        /// Nothing to reload: the runtime's breakpoint source reads the registry each time it looks.
        /// </summary>
        public void ReloadBreakPoints(string runnable)
        {
        }

        public event EventHandler<RunnableEventArgs> RunnableStarted
        {
            add => m_Client.RunnableStarted += value;
            remove => m_Client.RunnableStarted -= value;
        }

        public event EventHandler<RunnableEventArgs> RunnableFinished
        {
            add => m_Client.RunnableFinished += value;
            remove => m_Client.RunnableFinished -= value;
        }

        public event EventHandler<ShowScreenEventArgs> ShowScreen;

        public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

        public event EventHandler<WindowClosedEventArgs> WindowClosed;
    }
}
