using System;
using System.Runtime.InteropServices;
using System.Windows;
using Autofac;
using ixrinia.License;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;

namespace ixrinia.Client
{
    public static class Program
    {
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);
        private const int ATTACH_PARENT_PROCESS = -1;

        [STAThread]
        public static void Main(string[] args)
        {
            // Since we're still in a bootstrapper of sorts, don't
            // use `DataPathResolver` or calls to Format.ApplicationStorageFolderBasedOn(ProductType)
            // because data storage will not have been configured yet.
            if (DeploymentConfiguration.DeploymentConfigurationFileExists)
            {
                // This must run before anything reads DataPathResolver. It redirects data storage
                // to the application folder only when a deployment configuration file exists.
                DataPathResolver.BasePath = AppPathResolver.BasePath;
            }

            // Attaching to the parent's console lets the Console.WriteLine calls in the exception
            // handlers reach a launching terminal. The return value is ignored, so a start with no
            // parent console proceeds silently.
            AttachConsole(ATTACH_PARENT_PROCESS);
            LanguageHelper.SetDefaultCulture();

            var commandLineParameters = new CommandLineParameters(args);

            // Before creating anything within an application,
            // call initalizers that allows forming the base of
            // all objects within an application.
            ProgramStaticInitialization.Initialise();

            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                Console.WriteLine("Exception message: " + (eventArgs.ExceptionObject as Exception)?.Message);
                Console.WriteLine("Exception stacktrace: " + (eventArgs.ExceptionObject as Exception)?.StackTrace);
            };

            // The application, UI Dispatcher, window and container 
            // must be declared earlier for multi-threading and
            // and useful for splash screens.
            var application = new App();
            // The runtime dispatcher wraps the application's own dispatcher, so the App must be
            // created first.
            var dispatcher = new ApplicationDispatcher(application.Dispatcher);
            var runtimeWindow = new RuntimeWindow();
            application.DispatcherUnhandledException += (sender, eventArgs) =>
            {
                Console.WriteLine("Exception message: " + eventArgs.Exception.Message);
                Console.WriteLine("Exception stacktrace: " + eventArgs.Exception.StackTrace);
            };
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule(new ClientApplicationModule(runtimeWindow, commandLineParameters, dispatcher));

            // Dispose the container when we've released this window.
            using (var container = containerBuilder.Build())
            {
                var loggerFactory = container.Resolve<ILoggerFactory>();
                var applicationLogger = loggerFactory.CreateLogger(LogCategory.Application);
                new VersionInformation(ProductType.Client).WriteVersionTo(applicationLogger);
                LocalLicenseDetails.WriteTo(applicationLogger);

                // This is set only after the container builds the logger factory. Debug logging
                // used before this point cannot use it.
                DebugSingleton.LoggerFactory = loggerFactory;

                var licenseProvider = container.Resolve<ILicenseProvider>();

                // The provider is published to the singleton before the license is created, and
                // the license is then stored on that same provider.
                LicenseSingleton.LicenseProvider = licenseProvider;
                LicenseSingleton.LicenseProvider.License = licenseProvider.LicenseFactory.CreateLicense();

                // Check for client update before continuing.
                var deploymentClientHandler = container.Resolve<DeploymentClientHandler>();
                // The update check starts before the view model is resolved and before the window
                // runs.
                deploymentClientHandler.Start();

                // runtimeWindow is always non-null here because it is constructed above.
                if (runtimeWindow != null)
                {
                    runtimeWindow.DataContext = container.Resolve<ClientWindowViewModel>();
                }

                // This blocks until the application exits. Only then is the container disposed,
                // releasing the single instances.
                application.Run(runtimeWindow);
            }

            // This runs after the container has been disposed, so no container-owned object still
            // uses the cached resources.
            ixrinia.Common.ResourceCache.ClearAllResources();
        }
    }
}
