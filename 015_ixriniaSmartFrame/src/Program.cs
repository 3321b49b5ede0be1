/*
 * Entry point of the SmartFrame application. Main picks the page to load, builds an Autofac
 * container around the App and the single SmartFrameWindow, and logs version, license and path
 * details. It stops early on invalid arguments or when HTA conversion returns nothing. The
 * deployment client handler is always started, but the window's view model is created and the WPF
 * app run only when SquirrelState is None. CreateRuntimeViewModel is the factory that view model
 * calls to build each runtime client.
 */
using Autofac;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;
using System;
using System.Runtime.CompilerServices;
using IRuntimeClient = ixrinia.RuntimeClient.IRuntimeClient;

namespace ixrinia.SmartFrame
{
    public static class Program
    {
        /// <summary>
        /// WPF windows need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            LanguageHelper.SetDefaultCulture();

            // Newlook.SmartFrame replaces the single '\' with a '\\' for url encoding.
            // We need to use this converted path here for correct sessions path.
            if (DeploymentConfiguration.DeploymentConfigurationFileExists)
            {
                DataPathResolver.BasePath = AppPathResolver.BasePath;
            }
            CommandLineParameters startupParams = new CommandLineParameters(args);

            // StartupHtml wins when it is given; otherwise the options' SmartFrameURL is used as
            // the starting value.
            string smartFrameUrl = !string.IsNullOrWhiteSpace(startupParams.StartupHtml)
                ? startupParams.StartupHtml : OptionsSingleton.Options.SmartFrameURL;

            // The solution file is read only when StartupHtml is blank; an empty SmartFrameURL in
            // it keeps the options value.
            if (string.IsNullOrWhiteSpace(startupParams.StartupHtml) && !string.IsNullOrWhiteSpace(startupParams.StartupSolution))
            {
                GeneralSettings settings = new IniGeneralSettings(new IniFile { FileName = startupParams.StartupSolution });

                if (!string.IsNullOrWhiteSpace(settings.SmartFrameURL))
                {
                    smartFrameUrl = settings.SmartFrameURL;
                }
            }

            ProgramStaticInitialization.Initialise();

            var app = new App();
            var applicationDispatcher = new ApplicationDispatcher(app.Dispatcher);
            var smartFrameWindow = new SmartFrameWindow();

            var builder = new ContainerBuilder();
            builder.RegisterModule(new SmartframeApplicationModule(app, smartFrameWindow, startupParams));

            // The container is disposed when app.Run returns or on any early return.
            using (var container = builder.Build())
            {
                var loggerFactory = container.Resolve<ILoggerFactory>();
                ILogger logger = loggerFactory.CreateLogger(LogCategory.Runtime);
                // Set here because CreateRuntimeViewModel reads it later, so it must be assigned
                // before any runtime client is built.
                DebugSingleton.LoggerFactory = loggerFactory;

                new VersionInformation(ProductType.Smartframe).WriteVersionTo(logger);
                LocalLicenseDetails.WriteTo(logger);
                logger.Trace(FormattableStringFactory.Create("Smartframe data path: '{0}'", DataPathResolver.BasePath));
                logger.Trace(FormattableStringFactory.Create("Smartframe template: '{0}'", smartFrameUrl));

                IMessageBoxService messageBoxService = container.Resolve<IMessageBoxService>();

                // The check comes after logging, so version and license details are logged even
                // when the arguments are invalid.
                if (!startupParams.IsValid)
                {
                    messageBoxService.Show(
                        "Command line args '" + string.Join(" ", args) +
                        "' contains invalid parameters '" + startupParams.InvalidParameters + "'", "SmartFrame",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                ILicenseProvider licenceProvider = container.Resolve<ILicenseProvider>();
                // CreateRuntimeViewModel passes LicenseSingleton.LicenseProvider on, so it has to
                // be set before the window runs.
                LicenseSingleton.LicenseProvider = licenceProvider;
                LicenseSingleton.LicenseProvider.License = licenceProvider.LicenseFactory.CreateLicense();

                if (startupParams.SquirrelState == SquirrelState.None)
                {
                    // We have to convert "Test like app" hta assembly to smartframe here
                    smartFrameUrl = SmartFrameWindowViewModel.ConvertHtaFileName(messageBoxService, smartFrameUrl);
                    // An empty result from the conversion ends the program without opening a
                    // window.
                    if (string.IsNullOrEmpty(smartFrameUrl))
                    {
                        return;
                    }
                }

                DeploymentClientHandler deploymentClientHandler = container.Resolve<DeploymentClientHandler>();
                // Started for every SquirrelState, including those where no window is shown.
                deploymentClientHandler.Start();

                if (startupParams.SquirrelState == SquirrelState.None)
                {
                    IDeploymentClientUpdater deploymentClientUpdater = container.Resolve<IDeploymentClientUpdater>();

                    // Declared before its assignment so the factory lambda can capture it; the
                    // lambda runs only later, when viewModel is set, so viewModel! is not null
                    // there.
                    SmartFrameWindowViewModel? viewModel = null;
                    viewModel = new SmartFrameWindowViewModel(startupParams,
                        container.Resolve<ILoggerFactory>(),
                        new SmartFrameRuntimeSettings(GlobalUserSettings.Instance, "SmartFrame"),
                        deploymentClientUpdater,
                        messageBoxService,
                        (commandLineParameters, options) => Program.CreateRuntimeViewModel(smartFrameWindow,
                            viewModel!, commandLineParameters, options, applicationDispatcher)) {
                        FileName = smartFrameUrl
                    };

                    smartFrameWindow.DataContext = viewModel;

                    // Blocks until the application shuts down.
                    app.Run(smartFrameWindow);
                }
            }

            // Runs only when Main reaches its end, after the container has been disposed; the
            // early returns skip it.
            ixrinia.Common.ResourceCache.ClearAllResources();
        }

        /// <summary>
        /// Each runtime session gets its own container; it is disposed when that session's view
        /// model closes. The IDE's SmartFrame preview builds its clients here too.
        /// </summary>
        public static IRuntimeClient CreateRuntimeViewModel(SmartFrameWindow window, IRuntimeWindow runtimeWindow, CommandLineParameters commandLineParameters, SmartFrameClientOptions options, IDispatcher dispatcher)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new RuntimeApplicationModule(window, commandLineParameters, LicenseSingleton.LicenseProvider, DebugSingleton.LoggerFactory, dispatcher));
            // The caller's runtime window is registered as the single instance that this session's
            // container hands out.
            builder.RegisterInstance<IRuntimeWindow>(runtimeWindow).As<IRuntimeWindow>().SingleInstance();


            // Nullable so the Closed handler can clear it after disposal.
            IContainer? container = builder.Build();

            // The TypedParameter gives this session's command-line parameters to the view model's
            // constructor.
            var runtimeViewModel = container.Resolve<MultiSessionViewModel>((new TypedParameter(typeof(CommandLineParameters), commandLineParameters)));

            runtimeViewModel.MultiSessionEventsFilter = options.MultiSessionEventsFilter;

            runtimeViewModel.Closed += (sender, args) =>
            {
                container?.Dispose();
                // Clearing the field turns a second Closed event into a no-op instead of a second
                // Dispose.
                container = null;
            };
            return runtimeViewModel;
        }
    }
}
