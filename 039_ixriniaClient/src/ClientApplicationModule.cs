using System.Windows;
using Autofac;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;
using Squirrel;

namespace ixrinia.Client
{
    /// <summary>
    ///     The module required to start the client application.
    /// </summary>
    public class ClientApplicationModule : RuntimeApplicationModule
    {
        public ClientApplicationModule(Window window, CommandLineParameters commandLineParameters
            , IDispatcher dispatcher)
            : base(window, commandLineParameters, dispatcher)
        {
        }

        protected override void Load(ContainerBuilder containerBuilder)
        {
            // The base registrations come first. Autofac uses the last registration for a service,
            // so types registered below take precedence.
            base.Load(containerBuilder);

            // The window passed to the constructor is registered so components can have it
            // injected.
            containerBuilder.RegisterInstance(Window);

            // This has no lifetime modifier, so each resolution creates a new UpdateManager.
            containerBuilder
                .RegisterType<UpdateManager>()
                .As<IUpdateManager>();

            // Deployment controls http connections to the deployment server to
            // check if updates are available and help the application
            // switch to the new version. This behavior is only desirable
            // when signing in through the SmartClient.
            containerBuilder
                .RegisterType<DeploymentClientUpdater>()
                .As<IDeploymentClientUpdater>()
                .SingleInstance();

            // As a single instance, the handler resolved in Main is the one shared by every
            // component that depends on it.
            containerBuilder
                .RegisterType<DeploymentClientHandler>()
                .AsSelf()
                .SingleInstance();

            // A single instance serves both as itself and as IRuntimeWindow. The view model set as
            // the window's data context is therefore the same object that IRuntimeWindow consumers
            // receive.
            containerBuilder
                .RegisterType<ClientWindowViewModel>()
                .AsSelf()
                .As<IRuntimeWindow>()
                .SingleInstance();
        }
    }
}
