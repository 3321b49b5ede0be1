/*
 * Registers the SmartFrame application's services in an Autofac container. These are the
 * configuration, license and utilities modules, the host window with a dispatcher and dialog
 * services tied to it, and the command-line parameters. It also registers the deployment, update,
 * license-info, user-context and credential services.
 */
using Autofac;
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.RuntimeClient.Services;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using Squirrel;
using System.Windows;

namespace ixrinia.SmartFrame
{
    public class SmartframeApplicationModule : Module
    {
        /// <summary>
        /// The application, window and command line are captured at construction so that Load can
        /// register them as ready-made instances.
        /// </summary>
        private Application App { get; }
        private Window Window { get; }
        private CommandLineParameters CommandLine { get; }

        public SmartframeApplicationModule(Application app, Window window, CommandLineParameters commandLine)
        {
            App = app;
            Window = window;
            CommandLine = commandLine;
        }

        protected override void Load(ContainerBuilder containerBuilder)
        {
            base.Load(containerBuilder);

            // Configuration is set up for the LdpServer client type, and licensing is set up for
            // the SmartFrame product type.
            containerBuilder.RegisterModule(new ConfigurationModule { ClientType = Recognition.ClientType.LdpServer });    
            containerBuilder.RegisterModule(new LicenseModule { ProductType = ProductType.SmartFrame });
            containerBuilder.RegisterModule(new UtilitiesModule());
            containerBuilder.RegisterInstance(Window);
            // Wraps the application's dispatcher, so components that resolve IDispatcher marshal
            // work onto the UI thread.
            containerBuilder.RegisterInstance<IDispatcher>(new Utilities.UI.ApplicationDispatcher(App.Dispatcher));
            // Both dialog services use the main window as owner, so their dialogs appear on top of
            // it.
            containerBuilder.RegisterInstance<IMessageBoxService>(new MessageBoxService { OwnerWindow = Window });
            containerBuilder.RegisterInstance<IModalDialogService>(new ModalDialogService(new ViewInitializationService()) { OwnerWindow = Window });
            containerBuilder.RegisterInstance(CommandLine);

            // No lifetime is set here, so Autofac's default of a new instance for each resolve
            // applies.
            containerBuilder.RegisterType<UpdateManager>().As<IUpdateManager>();
            // SingleInstance registrations share one instance per container, so all consumers see
            // the same updater, handler and providers.
            containerBuilder.RegisterType<DeploymentClientUpdater>().As<IDeploymentClientUpdater>().SingleInstance();
            containerBuilder.RegisterType<DeploymentClientHandler>().AsSelf().SingleInstance();
            containerBuilder.RegisterType<InteractiveHostLicenseInfoProvider>().As<IHostLicenseInfoProvider>().SingleInstance();

            containerBuilder.RegisterType<WindowsUserContext>().As<IUserContext>().SingleInstance();
            containerBuilder.RegisterType<CommonUserConfiguration>().As<ICommonUserConfiguration>().SingleInstance();
            containerBuilder.RegisterType<Communications.GlobalCredentialsProvider>().As<Communications.ICredentialsProvider>().SingleInstance();
        }
    }
}
