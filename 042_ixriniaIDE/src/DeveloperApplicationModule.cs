/*
 * Registers the IDE's services with an Autofac container. It adds the application and actions
 * modules, the command line, the dispatcher, licensing, dialog services owned by the main window,
 * and solution-level objects. Dialog, clipboard, frame and solution services are created once per
 * lifetime scope, while licensing, user configuration and credentials are single instances.
 * Repository, breakpoints, settings, user settings and keyboard settings are resolved from the
 * current solution rather than constructed.
 */
namespace ixrinia.IDE
{
	using Autofac;
	using ixrinia.Actions;
	using ixrinia.ApplicationContext;
	using ixrinia.Configuration;
	using ixrinia.License;
	using ixrinia.Recognition;
	using ixrinia.Repository;
	using ixrinia.Repository.Interfaces;
	using ixrinia.Runtime;
	using ixrinia.RuntimeClient;
	using ixrinia.RuntimeClient.Services;
	using ixrinia.Utilities;
	using ixrinia.Utilities.Platform;
	using ixrinia.Utilities.UI;
	using Microsoft.Win32;
	using System.Windows;
	using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

	public class DeveloperApplicationModule : Module
	{
		public DeveloperApplicationModule(
			Window window,
			CommandLineParameters commandLineParameters,
			IDispatcher dispatcher)
		{
			this.Window = window;
			this.CommandLineParameters = commandLineParameters;
			this.Dispatcher = dispatcher;
		}

		/// <summary>
		/// The constructor always replaces this empty-argument default.
		/// </summary>
		private CommandLineParameters CommandLineParameters { get; } = new CommandLineParameters(new string[0]);

		private IDispatcher Dispatcher { get; }

		private Window Window { get; }

		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

		    builder.RegisterModule(new ApplicationModule(this.CommandLineParameters.ProductType, ClientType.IDE));
			builder.RegisterModule<ActionsModule>();

			// One ViewInitializationService instance is shared by the modal and modeless dialog
			// services registered below.
			var viewInitializationService = new ViewInitializationService();

			builder.RegisterInstance(this.CommandLineParameters);
			builder.RegisterInstance(this.Dispatcher).As<IDispatcher>();
			builder.RegisterType<DeveloperHostLicense>().As<IDeveloperHostLicense>().As<IHostLicense>().SingleInstance();
			// Each dialog service gets the window passed to the constructor as its owner.
			builder.Register(c => new MessageBoxService { OwnerWindow = this.Window }).As<IMessageBoxService>().InstancePerLifetimeScope();
			builder.Register(c => new ModalDialogService(viewInitializationService) { OwnerWindow = this.Window }).As<IModalDialogService>().InstancePerLifetimeScope();
			builder.Register(c => new ModelessDialogService(viewInitializationService) { OwnerWindow = this.Window }).As<IModelessDialogService>().InstancePerLifetimeScope();
			builder.Register(c => new FileDialogService { OwnerWindow = this.Window }).As<IFileDialogService>().InstancePerLifetimeScope();
			builder.RegisterType<InteractiveHostLicenseInfoProvider>().As<IHostLicenseInfoProvider>();

			// D E V E L O P E R 

			builder.RegisterType<DeveloperSolution>().AsSelf().As<IDeveloperSolution>().As<ISolution>().InstancePerLifetimeScope();
			// These objects come from the resolved solution and are ExternallyOwned, so the
			// container never disposes them.
			builder.Register(c => c.Resolve<ISolution>().Repository).AsSelf().As<IRepository>().ExternallyOwned();
			builder.Register(c => c.Resolve<ISolution>().BreakPoints).AsSelf().As<IBreakPointCollection>().ExternallyOwned();
			builder.Register(c => c.Resolve<ISolution>().Settings).AsSelf().As<ISettings>().ExternallyOwned();
			builder.Register(c => c.Resolve<ISolution>().UserSettings).AsSelf().As<IUserSettings>().ExternallyOwned();
			builder.Register(c => c.Resolve<ISettings>().Keyboard).AsSelf().ExternallyOwned();
			builder.RegisterType<CommonUserConfiguration>().As<ICommonUserConfiguration>().SingleInstance();
			// The credentials provider receives the command line's product type as a typed
			// constructor argument.
			builder.RegisterType<InteractiveCredentialsProvider>().As<ICredentialsProvider>().WithParameter(new TypedParameter(typeof(ProductType), CommandLineParameters.ProductType)).SingleInstance();
			builder.RegisterType<WindowsUserContext>().As<IUserContext>();

			builder.RegisterType<WindowsClipboard>().As<IClipboard>().InstancePerLifetimeScope();
			builder.RegisterType<DeveloperFrameViewModel>().AsSelf().As<IDeveloperFrameViewModel>().InstancePerLifetimeScope();
			builder.RegisterType<DeveloperEmbeddedServer>().AsSelf().InstancePerLifetimeScope();
		}
	}
}
