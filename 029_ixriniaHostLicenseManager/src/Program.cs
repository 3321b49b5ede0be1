using System;
using System.Windows.Threading;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;

namespace ixrinia.HostLicenseManager
{
    /// <summary>
    /// ixrinia.nlhlm: the host licence manager. Its hidden window answers the licence requests of
    /// the client processes until none of them is left.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            ILoggerFactory loggerFactory = DebugSingleton.LoggerFactory;
            ILogger logger = loggerFactory.CreateLogger(LogCategory.LicenseManager);
            var dispatcher = new ApplicationDispatcher(Dispatcher.CurrentDispatcher);
            var modalDialogService = new Lazy<IModalDialogService>(() => new HostLicenseModalDialogService(new ViewInitializationService()));

            using (var hostLicenseCollection = new HostLicenseCollection(new MemoryMappedFileProvider(), loggerFactory, dispatcher, modalDialogService))
            using (var hostLicenseWindow = new HostLicenseWindow(hostLicenseCollection, logger))
            {
                hostLicenseWindow.Run();
            }

            return 0;
        }
    }
}
