/*
 * The IDE's application instance builds its main services on demand and routes repository and
 * settings access through one developer solution. Solution, EmbeddedServer and ModalDialogService
 * are each created on first read and then cached. The credentials provider, license provider and
 * host licenses come from base-class factory overrides and use the product type from the command
 * line. Dispatcher and CommandLineParameters are set only in the constructor.
 */
using ixrinia.Designer;
using ixrinia.License;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Services;
using ixrinia.ApplicationContext;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using ixrinia.Utilities.UI;
using ixrinia.Repository;
using ixrinia.Configuration;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.IDE
{
    public class DeveloperApplicationInstance : ApplicationInstance
    {
        private DeveloperSolution m_Solution;
        private DeveloperEmbeddedServer m_EmbeddedServer;
        private IModalDialogService m_ModalDialogService;

        public CommandLineParameters CommandLineParameters { get; }
        public override IDispatcher Dispatcher { get; }
        public IViewInitializationService ViewInitializationService { get; } = new ViewInitializationService();
        public IMessageBoxService MessageBoxService { get; } = new MessageBoxService();

        public override SidRepository Repository
        {
            // Reading Repository or InternalSettings creates the solution if it does not exist
            // yet.
            get { return Solution.Repository; }
        }

        protected override ISettings InternalSettings
        {
            get { return Solution.Settings; }
        }

        protected override ICredentialsProvider CreateCredentialsProvider()
        {
            // Reads CommonUserConfiguration, ModalDialogService and Repository, so the first call
            // here can also create the solution and the dialog service.
            return new InteractiveCredentialsProvider(CommandLineParameters.ProductType, CommonUserConfiguration, ModalDialogService, Repository, Dispatcher);
        }

        protected override ICommonUserConfiguration CreateCommonUserConfiguration()
        {
            return new CommonUserConfiguration(Registry);
        }

        protected override IClipboard CreateClipboard()
        {
            return new WindowsClipboard();
        }

        public DeveloperSolution Solution
        {
            get { return m_Solution ?? (m_Solution = CreateDeveloperSolution()); }
        }

        public DeveloperApplicationInstance(
            CommandLineParameters commandLineParameters,
            IDispatcher dispatcher
        )
        {
            CommandLineParameters = commandLineParameters;
            Dispatcher = dispatcher;
        }

        private DeveloperSolution CreateDeveloperSolution()
        {
            // The object initializer sets ResynchronisationEnabled on the solution's own
            // repository; it does not assign a new repository.
            return new DeveloperSolution(CommandLineParameters, LicenseProvider, new WindowsUserContext(), CreateScreenFactory, Dispatcher) { Repository = { ResynchronisationEnabled = true } };
        }

        public DeveloperEmbeddedServer EmbeddedServer
        {
            // The wrapper subscribes to the solution's property changes in its constructor, so
            // caching it keeps a single subscription.
            get { return m_EmbeddedServer ?? (m_EmbeddedServer = new DeveloperEmbeddedServer(Solution, CommonUserConfiguration)); }
        }

        protected override ILicenseProvider CreateLicenseProvider()
        {
            ILicenseProvider provider = base.CreateLicenseProvider();
            // Replaces the license on the base provider with one built for the command-line
            // product type.
            provider.License = provider.LicenseFactory.CreateLicense(CommandLineParameters.ProductType);
            return provider;
        }

        protected override IHostLicense CreateHostLicense(ProductType type)
        {
            // Any host license requested here is a developer host license.
            return CreateDeveloperHostLicense(type);
        }

        protected override IDeveloperHostLicense CreateDeveloperHostLicense(ProductType type)
        {
            return new DeveloperHostLicense(type, new HostLicenseManager(CredentialsProvider), CommonUserConfiguration);
        }

        public IModalDialogService ModalDialogService
        {
            get
            {
                return m_ModalDialogService ?? (m_ModalDialogService = new ModalDialogService(ViewInitializationService));
            }
        }
    }
}
