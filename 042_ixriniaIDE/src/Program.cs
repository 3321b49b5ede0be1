/*
 * Starts the IDE. It checks the command line and sets up process-wide state: colors, tracing, text
 * measurement and the embedded Chromium engine. It then builds the application instance and pushes
 * a service provider carrying its repository, settings and UI services. Inside that scope it wires
 * the main frame view model and window and runs the WPF message loop. When the loop ends, the
 * provider scope is disposed first and then the instance.
 */
using System.Windows;
using ixrinia.License;
using ixrinia.Resources;
using CefSharp;
using CefSharp.Wpf;
using ixrinia.ApplicationContext;
using ixrinia.Controls;
using ixrinia.RuntimeClient;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.Fonts;
using ixrinia.Repository;
using ixrinia.NativeRuntimeClient;
using ixrinia.Database;
using ixrinia.Objects;

namespace ixrinia.IDE
{
    public static class Program
    {
		/// <summary>
		/// WPF requires the main thread to be a single-threaded apartment.
		/// </summary>
		[System.STAThread]
        public static void Main(string[] args)
        {
            // This call is made only while a debugger is attached.
            if (System.Diagnostics.Debugger.IsAttached)
                BreakDebuggerTraceListener.PreventDefaultListenerFromLockingUpApplication();

            CommandLineParameters commandLineParameters = new CommandLineParameters(args);
            // The app is created before the validity check so that the error dialog can run inside
            // it.
            DeveloperApp app = new DeveloperApp(commandLineParameters);
            
            if (!commandLineParameters.IsValid)
            {
                CommandLineArgumentsDialog dialog = new CommandLineArgumentsDialog();
                // Closing the dialog ends the app with exit code -1, and Main then returns without
                // any further setup.
                dialog.Closed += (sender, eventArgs) => app.Shutdown(-1);
                app.Run(dialog);
                return;
            }

            LookColor.LoadWindowsSystemColors();
            ObjectMetaInfoRegistry.Current.RegisterApplicationObjectMetaInfo();
            DebugSingleton.TraceHandler += DebugSingleton.TraceToFileHandler;
            TextExtent.Current = new Helpers.TextExtent();
            // Cef.Initialize has to run before any browser control is created, so it happens
            // before the frame below is built.
            InitializeCefSettings();
            
            ApplicationDispatcher dispatcher = new ApplicationDispatcher(app.Dispatcher);

            using (DeveloperApplicationInstance instance = new DeveloperApplicationInstance(commandLineParameters, dispatcher))
            {
                // Everything built inside this block resolves these services, such as view models
                // that call ServiceProvider.Current.GetService<IRepository>(). The result of Push
                // is disposed once app.Run returns.
                using (ServiceProvider.Push(new ServiceProvider(
                    commandLineParameters,
                    dispatcher,
                    instance.Registry,
                    instance.CommonUserConfiguration,
                    instance.CredentialsProvider,
                    instance.Clipboard,
                    instance.ModalDialogService,
                    instance.MessageBoxService,
                    instance.Solution.Repository,
                    instance.Solution.Repository.RunnableManager,
                    instance.Solution.Settings,
                    instance.Solution.UserSettings)))
                {
                    LicenseSingleton.LicenseProvider = instance.LicenseProvider;
                    DbConnectionFactory.Instance = instance.DbConnectionFactory;

                    app.Solution = instance.Solution;
                    VersionInformation versionInformation = new VersionInformation(instance.LicenseProvider.License);
                    versionInformation.WriteVersionToTrace();

                    DeveloperFrameViewModel viewModel = new DeveloperFrameViewModel(instance.Solution, instance.CommonUserConfiguration, dispatcher)
                    {
                        EmbeddedServer = instance.EmbeddedServer
                    };
                    // After one of these five settings views is saved, the native runtime is told
                    // that settings changed; other saved views are ignored.
                    viewModel.DetailsPane.ViewSaved += (sender, eventArgs) =>
                    {
                        if (eventArgs.View is GeneralSettingsViewModel
                            || eventArgs.View is DisplaySettingsViewModel
                            || eventArgs.View is CommandsViewModel
                            || eventArgs.View is KeyboardDetailsViewModel
                            || eventArgs.View is PreferencesViewModel)
                        {
                            NativeRuntimeClient.Runtime.NotifySettingsChanged();
                        }
                    };

                    LicenseSingleton.LicenseFactory.CreateLicenseError += (sender, errorArgs) =>
                    {
                        HintAssistant.Current.ShowError(errorArgs.Exception.Message);
                    };

                    DeveloperFrame frame = new DeveloperFrame(commandLineParameters)
                    {
                        DataContext = viewModel
                    };
                    // Exit and CloseWindow ask the frame to close; its closing runs WindowClosingCommand.
                    viewModel.RequestCloseWindow += (sender, eventArgs) => frame.Close();
                    // Blocks until the application shuts down.
                    app.Run(frame);
                }
            }
        }

        private static void InitializeCefSettings()
        {
            var settings = new CefSettings();
            settings.DisableGpuAcceleration();
            settings.SetOffScreenRenderingBestPerformanceArgs();

            bool cefInitializeStatus = Cef.Initialize(settings);
        }
    }
}
